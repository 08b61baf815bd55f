/*
 * Process exit codes: zero means success and negative one means another instance is running.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Constants;

public static class ExitCodes
{
    public const int AnotherInstanceRunning = -1;
    public const int Error = 1;
    public const int ServiceError = 2;
    public const int Success = 0;
}
