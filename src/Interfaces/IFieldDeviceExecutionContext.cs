/*
 * Holds a current FieldDeviceContext: SetCurrent stores one and GetCurrent returns it.
 */
using Ellera.FieldComponentLibrary.Abstractions.ExecutionContext;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IFieldDeviceExecutionContext
{
    void SetCurrent(FieldDeviceContext context);

    FieldDeviceContext GetCurrent();
}
