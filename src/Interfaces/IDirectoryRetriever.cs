/*
 * Resolves the directories that field components use as IDirectoryInfo objects on an abstract file
 * system. These cover binaries, scripts, configs, logs, downloads, uploads, modules, state and
 * maintenance. Overloads that take a code, a Version or a subdirectory name narrow a base
 * directory. The ensureDirectoryExists flags let callers ask for the directory to be created.
 */
using System.IO.Abstractions;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IDirectoryRetriever
{
    IDirectoryInfo GetApplicationBinaryDirectory();

    IDirectoryInfo GetApplicationBinaryScriptsDirectory();

    IDirectoryInfo GetConfigsDirectory();

    IDirectoryInfo GetCoreServicesLogsDirectory();

    IDirectoryInfo GetDownloadsDirectory();

    IDirectoryInfo GetDownloadsDirectory(string code, Version version);

    IDirectoryInfo GetFieldControllerBinaryDirectory();

    IDirectoryInfo GetFieldRecoveryAgentBinaryDirectory();

    IDirectoryInfo GetLogsDirectory();

    IDirectoryInfo GetMaintenanceCliDirectory();

    IDirectoryInfo GetMaintenanceDirectory();

    IDirectoryInfo GetMaintenanceScriptsDirectory();

    /// <summary>
    /// ensureDirectoryExists defaults to false, so the returned object may refer to a directory
    /// that does not yet exist on disk.
    /// </summary>
    IDirectoryInfo GetModuleDirectory(string code, bool ensureDirectoryExists = false);

    IDirectoryInfo GetModulesDirectory();

    IDirectoryInfo GetStateDirectory();

    IDirectoryInfo GetModuleStateDirectory(string code, bool ensureDirectoryExists = false);

    IDirectoryInfo GetModuleVersionDirectory(string code,
        Version version,
        bool ensureDirectoryExists = false
    );

    /// <summary>
    /// Turns an Environment.SpecialFolder value into a directory object.
    /// </summary>
    IDirectoryInfo GetSpecialDirectory(Environment.SpecialFolder specialFolder);

    IDirectoryInfo GetUploadsDirectory();

    IDirectoryInfo GetUploadsDirectory(string directory, bool ensureDirectoryExists = false);
}
