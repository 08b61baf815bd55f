/*
 * Adapts a Microsoft.Win32 RegistryKey to IRegistryKey so callers can work with the interface
 * instead of the concrete class. Each member forwards to the wrapped key. Members that produce
 * another key wrap the result in a new RegistryKeyWrapper, so navigation through the tree stays
 * behind the interface. Each returned wrapper holds its own handle, which the caller releases with
 * Dispose or Close. The wrapper keeps no state beyond the wrapped key.
 */
using System.Security.AccessControl;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class RegistryKeyWrapper : IRegistryKey
{
    /// <summary>
    /// The single wrapped key. Every instance member reads or changes it, and Close and Dispose
    /// release its handle.
    /// </summary>
    private readonly RegistryKey _registryKey;

    public RegistryKeyWrapper(RegistryKey registryKey)
    {
        _registryKey = registryKey;
    }

    /// <summary>
    /// Writes pending changes for this key to storage immediately instead of leaving that to the
    /// system.
    /// </summary>
    public void Flush()
    {
        _registryKey.Flush();
    }

    /// <summary>
    /// Close and Dispose both release the same handle. After either call, further calls on the
    /// wrapped key fail.
    /// </summary>
    public void Close()
    {
        _registryKey.Close();
    }

    public void Dispose()
    {
        _registryKey.Dispose();
    }

    /// <summary>
    /// Opens the subkey if it exists, or creates it and any missing intermediate keys. The result
    /// has a handle independent of this key, so disposing this wrapper does not close it.
    /// </summary>
    public IRegistryKey CreateSubKey(string subkey)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey));
    }

    public IRegistryKey CreateSubKey(string subkey, bool writable)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey, writable));
    }

    public IRegistryKey CreateSubKey(string subkey, bool writable, RegistryOptions options)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey, writable, options));
    }

    public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey, permissionCheck));
    }

    /// <summary>
    /// The RegistrySecurity argument only takes effect when the key is newly created.
    /// </summary>
    public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistryOptions registryOptions, RegistrySecurity registrySecurity)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey, permissionCheck, registryOptions, registrySecurity));
    }

    public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistrySecurity registrySecurity)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey, permissionCheck, registrySecurity));
    }

    public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck, RegistryOptions registryOptions)
    {
        return new RegistryKeyWrapper(_registryKey.CreateSubKey(subkey, permissionCheck, registryOptions));
    }

    /// <summary>
    /// Throws if the subkey is missing or still has child keys. The bool overload with false
    /// ignores a missing key, and DeleteSubKeyTree removes children as well.
    /// </summary>
    public void DeleteSubKey(string subkey)
    {
        _registryKey.DeleteSubKey(subkey);
    }

    public void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
    {
        _registryKey.DeleteSubKey(subkey, throwOnMissingSubKey);
    }

    /// <summary>
    /// Removes the subkey together with all of its descendants and their values.
    /// </summary>
    public void DeleteSubKeyTree(string subkey)
    {
        _registryKey.DeleteSubKeyTree(subkey);
    }

    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
        _registryKey.DeleteSubKeyTree(subkey, throwOnMissingSubKey);
    }

    /// <summary>
    /// Throws when the value does not exist. The overload taking false for throwOnMissingValue
    /// makes a missing value a no-op.
    /// </summary>
    public void DeleteValue(string name)
    {
        _registryKey.DeleteValue(name);
    }

    public void DeleteValue(string name, bool throwOnMissingValue)
    {
        _registryKey.DeleteValue(name, throwOnMissingValue);
    }

    /// <summary>
    /// These factory methods call static RegistryKey members and ignore this wrapper's key, so any
    /// instance can be used to open a root.
    /// </summary>
    public IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
    {
        return new RegistryKeyWrapper(RegistryKey.OpenBaseKey(hKey, view));
    }

    public IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName)
    {
        return new RegistryKeyWrapper(RegistryKey.OpenRemoteBaseKey(hKey, machineName));
    }

    public IRegistryKey OpenRemoteBaseKey(RegistryHive hKey, string machineName, RegistryView view)
    {
        return new RegistryKeyWrapper(RegistryKey.OpenRemoteBaseKey(hKey, machineName, view));
    }

    /// <summary>
    /// A missing subkey is returned as null rather than wrapped, so callers must check for null.
    /// Keys opened by this overload are read-only.
    /// </summary>
    public IRegistryKey OpenSubKey(string name)
    {
        var subKey = _registryKey.OpenSubKey(name);
        if (subKey == null)
        {
            return null;
        }

        return new RegistryKeyWrapper(subKey);
    }

    /// <summary>
    /// Pass true for writable to allow SetValue, DeleteValue and subkey changes on the result.
    /// </summary>
    public IRegistryKey OpenSubKey(string name, bool writable)
    {
        var subKey = _registryKey.OpenSubKey(name, writable);
        if (subKey == null)
        {
            return null;
        }

        return new RegistryKeyWrapper(subKey);
    }

    public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck)
    {
        var subKey = _registryKey.OpenSubKey(name, permissionCheck);
        if (subKey == null)
        {
            return null;
        }

        return new RegistryKeyWrapper(subKey);
    }

    public IRegistryKey OpenSubKey(string name, RegistryRights rights)
    {
        var subKey = _registryKey.OpenSubKey(name, rights);
        if (subKey == null)
        {
            return null;
        }

        return new RegistryKeyWrapper(subKey);
    }

    public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck, RegistryRights rights)
    {
        var subKey = _registryKey.OpenSubKey(name, permissionCheck, rights);
        if (subKey == null)
        {
            return null;
        }

        return new RegistryKeyWrapper(subKey);
    }

    public RegistrySecurity GetAccessControl()
    {
        return _registryKey.GetAccessControl();
    }

    public RegistrySecurity GetAccessControl(AccessControlSections includeSections)
    {
        return _registryKey.GetAccessControl(includeSections);
    }

    public void SetAccessControl(RegistrySecurity registrySecurity)
    {
        _registryKey.SetAccessControl(registrySecurity);
    }
    
    #region IRegistryKey

    public int SubKeyCount => _registryKey.SubKeyCount;

    public RegistryView View => _registryKey.View;

    public SafeRegistryHandle Handle => _registryKey.Handle;

    /// <summary>
    /// Wraps an existing native handle. The given view controls which 32- or 64-bit view later
    /// opens use.
    /// </summary>
    public IRegistryKey FromHandle(SafeRegistryHandle handle)
    {
        return new RegistryKeyWrapper(RegistryKey.FromHandle(handle));
    }

    public IRegistryKey FromHandle(SafeRegistryHandle handle, RegistryView view)
    {
        return new RegistryKeyWrapper(RegistryKey.FromHandle(handle, view));
    }

    public string[] GetSubKeyNames()
    {
        return _registryKey.GetSubKeyNames();
    }

    #endregion
    
    #region IRegistryValues

    public int ValueCount => _registryKey.ValueCount;

    public string[] GetValueNames()
    {
        return _registryKey.GetValueNames();
    }

    /// <summary>
    /// Returns null when the value is absent. Expandable strings have environment variables
    /// expanded unless RegistryValueOptions.DoNotExpandEnvironmentNames is passed to the
    /// three-argument overload.
    /// </summary>
    public object GetValue(string name)
    {
        return _registryKey.GetValue(name);
    }

    public object GetValue(string name, object defaultValue)
    {
        return _registryKey.GetValue(name, defaultValue);
    }

    public object GetValue(string name, object defaultValue, RegistryValueOptions options)
    {
        return _registryKey.GetValue(name, defaultValue, options);
    }

    public RegistryValueKind GetValueKind(string name)
    {
        return _registryKey.GetValueKind(name);
    }

    #endregion

    #region IRegistryCommon
    
    public string Name => _registryKey.Name;

    /// <summary>
    /// The value kind is inferred from the object. For example, int maps to DWord, string to
    /// String, string[] to MultiString and byte[] to Binary.
    /// </summary>
    public void SetValue(string name, object value)
    {
        _registryKey.SetValue(name, value);
    }

    public void SetValue(string name, object value, RegistryValueKind valueKind)
    {
        _registryKey.SetValue(name, value, valueKind);
    }

    #endregion

    /// <summary>
    /// Returns the key's full path, such as HKEY_CURRENT_USER\Software.
    /// </summary>
    public override string ToString()
    {
        return _registryKey.ToString();
    }
}
