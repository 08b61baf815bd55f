using Microsoft.Win32;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

/// <summary>
/// Registry roots and whole-path value access behind an interface so tests can replace the
/// registry.
/// </summary>
public interface IRegistryService
{
    IRegistryKey CurrentUser { get; }

    IRegistryKey LocalMachine { get; }

    IRegistryKey ClassesRoot { get; }

    IRegistryKey Users { get; }

    IRegistryKey PerformanceData { get; }

    IRegistryKey CurrentConfig { get; }

    object? GetValue(string keyName, string valueName, object? defaultValue);

    void SetValue(string keyName, string valueName, object value);

    void SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind);
}
