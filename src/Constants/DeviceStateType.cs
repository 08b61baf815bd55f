/*
 * Names three levels of device state, with underlying values zero to two.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Constants;

public enum DeviceStateType
{
    Minimum,
    Standard,
    Advanced
}
