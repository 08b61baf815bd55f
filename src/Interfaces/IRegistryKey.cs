/*
 * Wraps the platform registry key in an interface that tests can replace. It keeps the key's usual
 * members, but every member that opens, creates or wraps a key returns this interface instead of
 * the concrete class. Code that walks from a root to a subkey therefore never leaves the
 * abstraction. Each key this returns is a separate handle that the caller must dispose.
 */
using System.Security.AccessControl;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

/// <summary>
/// A registry key behind an interface so tests can replace it; disposing it closes the key.
/// </summary>
public interface IRegistryKey : IDisposable
{
    int SubKeyCount { get; }

    /// <summary>
    /// Selects the 32-bit or 64-bit registry view that this key was opened in on 64-bit Windows.
    /// </summary>
    RegistryView View { get; }

    SafeRegistryHandle Handle { get; }

    int ValueCount { get; }

    string Name { get; }

    void Flush();

    void Close();

    IRegistryKey CreateSubKey(string subkey);

    IRegistryKey CreateSubKey(string subkey, bool writable);

    IRegistryKey CreateSubKey(string subkey, bool writable, RegistryOptions options);

    IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck);

    IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistryOptions registryOptions, RegistrySecurity registrySecurity);

    IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistrySecurity registrySecurity);

    IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistryOptions registryOptions);

    /// <summary>
    /// With the platform key, this throws when the subkey still has children; DeleteSubKeyTree
    /// removes them recursively instead.
    /// </summary>
    void DeleteSubKey(string subkey);

    /// <summary>
    /// When throwOnMissingSubKey is false, a subkey that does not exist is ignored instead of
    /// raising an error.
    /// </summary>
    void DeleteSubKey(string subkey, bool throwOnMissingSubKey);

    void DeleteSubKeyTree(string subkey);

    void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey);

    void DeleteValue(string name);

    void DeleteValue(string name, bool throwOnMissingValue);

    /// <summary>
    /// Opens a hive root in an explicit view, such as reading 64-bit values from a 32-bit process.
    /// </summary>
    IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view);

    IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName);

    IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName, RegistryView view);

    /// <summary>
    /// Gives null when the subkey does not exist or cannot be opened, as do the other overloads.
    /// </summary>
    IRegistryKey OpenSubKey(string name);

    IRegistryKey OpenSubKey(string name, bool writable);

    IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck);

    IRegistryKey OpenSubKey(string name, RegistryRights rights);

    IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights);

    RegistrySecurity GetAccessControl();

    RegistrySecurity GetAccessControl(AccessControlSections includeSections);

    void SetAccessControl(RegistrySecurity registrySecurity);

    /// <summary>
    /// Wraps an already open native handle as a key, without opening it again by name.
    /// </summary>
    IRegistryKey FromHandle(SafeRegistryHandle handle);

    IRegistryKey FromHandle(SafeRegistryHandle handle, RegistryView view);

    string[] GetSubKeyNames();

    string[] GetValueNames();

    object GetValue(string name);

    /// <summary>
    /// The default value comes back when the named value does not exist.
    /// </summary>
    object GetValue(string name, object defaultValue);

    /// <summary>
    /// RegistryValueOptions.DoNotExpandEnvironmentNames returns expandable strings with their
    /// %NAME% references unexpanded.
    /// </summary>
    object GetValue(string name, object defaultValue, RegistryValueOptions options);

    RegistryValueKind GetValueKind(string name);

    /// <summary>
    /// The value's runtime type picks the registry kind, for example an int is stored as a DWORD.
    /// </summary>
    void SetValue(string name, object value);

    void SetValue(string name, object value, RegistryValueKind valueKind);
}
