/*
 * Kinds of field component: application, module or service, numbered zero to two.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Enumerations;

public enum FieldComponentType
{
    Application,
    Module,
    Service
}
