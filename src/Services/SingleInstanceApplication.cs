using System;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Ellera.FieldComponentLibrary.Abstractions.Exceptions;
using Light.GuardClauses;
using Light.GuardClauses.Exceptions;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

/// <summary>
/// Ensures single instance of application on local machine
/// </summary>
[SupportedOSPlatform("windows")]
public class SingleInstanceApplication : IDisposable
{
    public SingleInstanceApplication(string applicationName, TimeSpan? timeOut = null)
    {
        // A zero wait means a second instance fails at once instead of blocking.
        timeOut ??= TimeSpan.Zero;

        // Use a Semaphore rather than Mutex to avoid HandleProcessCorruptedStateExceptions,
        // see https://learn.microsoft.com/en-us/windows-hardware/drivers/debugger/bug-check---system-service-exception-0x3b
        var securityIdentity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        // Granting everyone full control lets processes under other accounts open the same global
        // semaphore.
        var accessRule = new SemaphoreAccessRule(securityIdentity, SemaphoreRights.FullControl, AccessControlType.Allow);
        SemaphoreSecurity semaphoreSecurity = new();
        semaphoreSecurity.AddAccessRule(accessRule);

        // Only one Semaphore will be granted per applicationName per computer.
        // Do not use backslashes in applicationName, the name is derived from this argument.
        // See https://docs.microsoft.com/en-us/windows/win32/termserv/kernel-object-namespaces for why applicationName has been prefixed by Global\\
        var semaphoreName = @"Global\" + applicationName.Replace(" ", string.Empty).Replace(@"\", string.Empty);
        // If the named semaphore already exists, this opens it and ignores the initial count.
        _semaphore = new Semaphore(1, 1, semaphoreName);
        _semaphore.SetAccessControl(semaphoreSecurity);

        // Semaphore will be released by OS when this process ends or crashes
        try
        {
            // With a count of one, only the first holder succeeds; every later caller times out.
            _hasHandle = _semaphore.WaitOne((TimeSpan)timeOut, false);

            // Failed to get the semaphore within the specified timeOut, another instance of the application must be running
            if (_hasHandle == false)
            {
                _semaphore.Close();
                throw new SingleInstanceApplicationException(applicationName, semaphoreName, (TimeSpan)timeOut);
            }
        }
        catch (AbandonedMutexException)
        {
            _hasHandle = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        // Only release the semaphore if this instance has actually obtained it.
        if (disposing && _semaphore != null)
        {
            // Releasing without holding a count would throw SemaphoreFullException, because the
            // maximum count is one.
            if (_hasHandle)
            {
                _semaphore.Release();
            }

            _semaphore.Close();
        }

        _disposed = true;
    }

    private bool _disposed;
    private readonly bool _hasHandle;
    private readonly Semaphore _semaphore;
}
