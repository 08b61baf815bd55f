using System;

namespace Ellera.FieldComponentLibrary.Abstractions.Exceptions;

/// <summary>
/// This exception is thrown when two instances of the same application attempt to run at once
/// </summary>
public class SingleInstanceApplicationException : ApplicationException
{
    /// <summary>
    /// Instantiates a <see cref="SingleInstanceApplicationException"/>
    /// </summary>
    /// <param name="applicationName">The application name for the single instance application</param>
    /// <param name="semaphoreName">The name given to the semaphore</param>
    /// <param name="timeOut">The time out duration to wait to acquire single instance access on</param>
    public SingleInstanceApplicationException(string applicationName, string semaphoreName, TimeSpan timeOut)
        : base($"Could not obtain single instance access to \"{applicationName}\" using semaphore \"{semaphoreName}\", or timed out after waiting {timeOut}.")
    {
    }
}
