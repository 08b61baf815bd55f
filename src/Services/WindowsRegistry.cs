/*
 * Gives Windows code access to the registry through IRegistry. It opens a base key for a hive and
 * view and wraps that key in a RegistryKeyWrapper.
 */
using System.Runtime.Versioning;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

/// <summary>
/// Windows implementation of <see cref="IRegistry" />
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsRegistry : IRegistry
{
    /// <inheritdoc />
    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        return new RegistryKeyWrapper(Microsoft.Win32.RegistryKey.OpenBaseKey(hKey, view));
    }
}
