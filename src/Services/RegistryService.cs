/*
 * Exposes the registry roots and one-shot value reads and writes through IRegistryService. Each
 * root property opens a new base key on every read, so callers should dispose each result rather
 * than expect a shared instance.
 */
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Microsoft.Win32;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

[SmartAssembly.Attributes.ObfuscateTo("RegistryService")]
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class RegistryService : IRegistryService
{
    public IRegistryKey CurrentUser => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default));

    public IRegistryKey LocalMachine => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default));

    public IRegistryKey ClassesRoot => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default));

    public IRegistryKey Users => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Default));

    public IRegistryKey PerformanceData => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.PerformanceData, RegistryView.Default));

    public IRegistryKey CurrentConfig => new RegistryKeyWrapper(RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView.Default));

    /// <summary>
    /// keyName must be a full path that starts with a root name, such as
    /// HKEY_CURRENT_USER\Software\Example. Returns null when the key is missing and defaultValue
    /// when only the value is missing.
    /// </summary>
    public object? GetValue(string keyName, string valueName, object? defaultValue)
    {
        return Registry.GetValue(keyName, valueName, defaultValue);
    }

    /// <summary>
    /// Creates the key named by keyName if it does not exist yet.
    /// </summary>
    public void SetValue(string keyName, string valueName, object value)
    {
        Registry.SetValue(keyName, valueName, value);
    }

    public void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
    {
        Registry.SetValue(keyName, valueName, value, valueKind);
    }
}
