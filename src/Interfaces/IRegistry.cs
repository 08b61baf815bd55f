/*
 * Wraps opening a registry base key so that registry access can be substituted.
 */
using Microsoft.Win32;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IRegistry
{
    IRegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view);
}
