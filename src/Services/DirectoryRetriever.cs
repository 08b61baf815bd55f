/*
 * Resolves the program's directories under three roots: CommonApplicationData plus _baseName for
 * data folders, ProgramFiles plus _baseName for binaries, and CommonApplicationData plus
 * _coreServicesBaseName for core-services logs. Each fixed directory is built on first request and
 * cached in its field. Most data directories are also created at that moment through
 * EnsureDirectoryExists. Later calls return the cached object without checking the disk again.
 * Per-code and per-version subdirectories are built anew on each call and are created only when
 * the caller asks or the method always ensures them.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Services;

using System;
using System.IO.Abstractions;
using Light.GuardClauses;
using Serilog;
using Interfaces;
using SmartAssembly.Attributes;

[ObfuscateTo("DirectoryRetriever")]
public class DirectoryRetriever: IDirectoryRetriever
{
    private static readonly ILogger _logger = Log.ForContext("SourceContext", "DirectoryRetriever");
    
    private readonly IFileSystem _fileSystemAccessor;
    private readonly IEnvironmentInformationRetriever _environmentInformationRetriever;
    /// <summary>
    /// Cache fields are null until the matching getter first runs, and nothing resets them
    /// afterwards.
    /// </summary>
    private IDirectoryInfo? _baseApplicationDataDirectory;
    private IDirectoryInfo? _baseProgramDataDirectory;
    private IDirectoryInfo? _baseProgramFilesDirectory;
    private IDirectoryInfo? _configsDirectory;
    private IDirectoryInfo? _coreServicesBaseProgramDataDirectory;
    private IDirectoryInfo? _coreServicesLogsDirectory;
    private IDirectoryInfo? _downloadsDirectory;
    private IDirectoryInfo? _fieldControllerBinaryDirectory;
    private IDirectoryInfo? _fieldRecoveryAgentBinaryDirectory;
    private IDirectoryInfo? _logsDirectory;
    private IDirectoryInfo? _maintenanceCliDirectory;
    private IDirectoryInfo? _maintenanceDirectory;
    private IDirectoryInfo? _maintenanceScriptsDirectory;
    private IDirectoryInfo? _modulesDirectory;
    private IDirectoryInfo? _stateDirectory;
    private IDirectoryInfo? _uploadsDirectory;
    
    /// <summary>
    /// These are folder names joined under the roots. _maintenanceScriptsName is also reused for
    /// the scripts folder next to the executing assembly.
    /// </summary>
    private readonly string _baseName = "Fabrikam Cloud Connector";
    private readonly string _configsName = "Configs";
    private readonly string _coreServicesBaseName = "Fabrikam Core Services";
    private readonly string _downloadsName = "Downloads";
    private readonly string _fieldControllerBinariesName = "Field Controller";
    private readonly string _fieldRecoveryAgentBinariesName = "Field Recovery Agent";
    private readonly string _logsName = "Logs";
    private readonly string _maintenanceCliName = "CLI";
    private readonly string _maintenanceName = "Maintenance";
    private readonly string _maintenanceScriptsName = "Scripts";
    private readonly string _modulesName = "Modules";
    private readonly string _stateName = "State";
    private readonly string _uploadsName = "Uploads";

    public DirectoryRetriever(IEnvironmentInformationRetriever environmentInformationRetriever, IFileSystem fileSystemAccessor)
    {
        // Both dependencies are required, and a null argument throws at construction.
        _environmentInformationRetriever = environmentInformationRetriever.MustNotBeNull(nameof(environmentInformationRetriever));
        _fileSystemAccessor = fileSystemAccessor.MustNotBeNull(nameof(fileSystemAccessor));
    }

    private IDirectoryInfo CombineBaseApplicationDataDirectory(string directoryName)
    {
        return _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetBaseApplicationDataDirectory().FullName, directoryName));
    }

    private IDirectoryInfo CombineBaseProgramDataDirectory(string directoryName1, string directoryName2)
    {
        return _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetBaseProgramDataDirectory().FullName, directoryName1, directoryName2));
    }

    private IDirectoryInfo CombineBaseProgramDataDirectory(string directoryName)
    {
        return _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetBaseProgramDataDirectory().FullName, directoryName));
    }

    private IDirectoryInfo CombineBaseProgramFilesDirectory(string directoryName)
    {
        return _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetBaseProgramFilesDirectory().FullName, directoryName));
    }

    private IDirectoryInfo CombineCoreServicesBaseProgramDataDirectory(string directoryName)
    {
        return _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetCoreServicesBaseProgramDataDirectory().FullName, directoryName));
    }

    /// <summary>
    /// Refreshes before testing Exists because the info object can hold stale state, and refreshes
    /// again after Create so callers see the new state. Failures are logged as warnings and not
    /// rethrown, so a caller can receive a directory that does not exist.
    /// </summary>
    private static void EnsureDirectoryExists(IDirectoryInfo directoryInfo)
    {
        try
        {
            directoryInfo.Refresh();
            if (!directoryInfo.Exists)
            {
                _logger.Debug("Directory \"{directory}\" does not exist so creating it.", directoryInfo.FullName);
                directoryInfo.Create();
            }
            directoryInfo.Refresh();

        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "Failed to create directory \"{directory}\".", directoryInfo.FullName);
        }
    }

    public IDirectoryInfo GetApplicationBinaryDirectory()
    {
        // Throws if ProcessPath is null or empty, or if it has no parent directory, as with a root
        // path. Example: a ProcessPath of C:\App\agent.exe yields C:\App.
        _ = _environmentInformationRetriever.ProcessPath.MustNotBeNullOrEmpty(nameof(_environmentInformationRetriever.ProcessPath), "The application path could not be determined as the environment process path is not set.");
        
        var dir = _fileSystemAccessor.Path.GetDirectoryName(_environmentInformationRetriever.ProcessPath).MustNotBeNullOrEmpty(nameof(_environmentInformationRetriever.ProcessPath), "The application directory could not be determined from the the environment process path.");
        
        return _fileSystemAccessor.DirectoryInfo.New(dir);
    }

    public IDirectoryInfo GetApplicationBinaryScriptsDirectory()
    {
        // Uses the executing assembly's location instead of ProcessPath and appends "/Scripts" by
        // string concatenation. For an assembly at /opt/app/lib.dll this gives /opt/app/Scripts.
        // Nothing is created here.
        return _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + $"/{_maintenanceScriptsName}");
    }

    private IDirectoryInfo GetBaseApplicationDataDirectory()
    {
        // Local application data belongs to the user, so this guard throws for non-interactive
        // processes. GetUploadsDirectory checks the same flag and only reaches here when the
        // process is interactive.
        if (!_environmentInformationRetriever.UserInteractive)
        {
            throw new InvalidOperationException("UserInteractive must be true to get the users non-roaming application data directory.");
        }

        if (_baseApplicationDataDirectory is null)
        {
            _baseApplicationDataDirectory = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetSpecialDirectory(Environment.SpecialFolder.LocalApplicationData).FullName, _baseName));
            EnsureDirectoryExists(_baseApplicationDataDirectory);
        }

        return _baseApplicationDataDirectory;
    }
    
    private IDirectoryInfo GetBaseProgramDataDirectory()
    {
        if (_baseProgramDataDirectory is null)
        {
            // The root is created on first use, so every CombineBaseProgramDataDirectory call also
            // brings the shared root into being.
            _baseProgramDataDirectory = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetSpecialDirectory(Environment.SpecialFolder.CommonApplicationData).FullName, _baseName));
            EnsureDirectoryExists(_baseProgramDataDirectory);
        }

        return _baseProgramDataDirectory;
    }
    
    private IDirectoryInfo GetBaseProgramFilesDirectory()
    {
        if (_baseProgramFilesDirectory is null)
        {
            // The ProgramFiles root is only resolved, never created.
            _baseProgramFilesDirectory = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetSpecialDirectory(Environment.SpecialFolder.ProgramFiles).FullName, _baseName));
        }
        
        return _baseProgramFilesDirectory;
    }

    public IDirectoryInfo GetConfigsDirectory()
    {
        if (_configsDirectory is null)
        {
            _configsDirectory = CombineBaseProgramDataDirectory(_configsName);
            // The directory is ensured only once. If it is deleted later, later calls return the
            // cached object without recreating it.
            EnsureDirectoryExists(_configsDirectory);
        }

        return _configsDirectory;
    }
    
    private IDirectoryInfo GetCoreServicesBaseProgramDataDirectory()
    {
        if (_coreServicesBaseProgramDataDirectory is null)
        {
            // Uses its own _coreServicesBaseName root instead of _baseName, and this class never
            // creates it.
            _coreServicesBaseProgramDataDirectory = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetSpecialDirectory(Environment.SpecialFolder.CommonApplicationData).FullName, _coreServicesBaseName));
        }

        return _coreServicesBaseProgramDataDirectory;
    }

    public IDirectoryInfo GetCoreServicesLogsDirectory()
    {
        // Cached but not created, unlike GetLogsDirectory.
        _coreServicesLogsDirectory ??= CombineCoreServicesBaseProgramDataDirectory(_logsName);
        
        return _coreServicesLogsDirectory;
    }

    public IDirectoryInfo GetDownloadsDirectory()
    {
        if (_downloadsDirectory is null)
        {
            _downloadsDirectory = CombineBaseProgramDataDirectory(_downloadsName);
            EnsureDirectoryExists(_downloadsDirectory);
        }

        return _downloadsDirectory;
    }
    
    public IDirectoryInfo GetDownloadsDirectory(string code, Version version)
    {
        _ = code.MustNotBeNullOrEmpty();
        // For a Version, MustNotBeDefault rejects null.
        _ = version.MustNotBeDefault();
        
        // Example: code "abc" and version 1.2.3 give Downloads/abc/1.2.3. Version.ToString prints
        // only the components that were set, so versions 1.2 and 1.2.0 map to different folders.
        // The result is not cached and is always created.
        var directoryInfo = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetDownloadsDirectory().FullName, code, version.ToString()));
        EnsureDirectoryExists(directoryInfo);

        return directoryInfo;
    }

    public IDirectoryInfo GetFieldControllerBinaryDirectory()
    {
        // Path is ProgramFiles, then _baseName, then the binaries folder. It is cached but never
        // created.
        _fieldControllerBinaryDirectory ??= CombineBaseProgramFilesDirectory(_fieldControllerBinariesName);

        return _fieldControllerBinaryDirectory;
    }

    public IDirectoryInfo GetFieldRecoveryAgentBinaryDirectory()
    {
        _fieldRecoveryAgentBinaryDirectory ??= CombineBaseProgramFilesDirectory(_fieldRecoveryAgentBinariesName);

        return _fieldRecoveryAgentBinaryDirectory;
    }

    public IDirectoryInfo GetLogsDirectory()
    {
        if (_logsDirectory is null)
        {
            _logsDirectory = CombineBaseProgramDataDirectory(_logsName);
            EnsureDirectoryExists(_logsDirectory);
        }

        return _logsDirectory;
    }

    public IDirectoryInfo GetMaintenanceCliDirectory()
    {
        if (_maintenanceCliDirectory is null)
        {
            // Builds the two-level path Maintenance/CLI under the program data root. Creating it
            // also creates the intermediate Maintenance folder.
            _maintenanceCliDirectory = CombineBaseProgramDataDirectory(_maintenanceName, _maintenanceCliName);
            EnsureDirectoryExists(_maintenanceCliDirectory);
        }

        return _maintenanceCliDirectory;
    }

    public IDirectoryInfo GetMaintenanceDirectory()
    {
        if (_maintenanceDirectory is null)
        {
            _maintenanceDirectory = CombineBaseProgramDataDirectory(_maintenanceName);
            EnsureDirectoryExists(_maintenanceDirectory);
        }

        return _maintenanceDirectory;
    }

    public IDirectoryInfo GetMaintenanceScriptsDirectory()
    {
        if (_maintenanceScriptsDirectory is null)
        {
            _maintenanceScriptsDirectory = CombineBaseProgramDataDirectory(_maintenanceName, _maintenanceScriptsName);
            EnsureDirectoryExists(_maintenanceScriptsDirectory);
        }

        return _maintenanceScriptsDirectory;
    }

    public IDirectoryInfo GetStateDirectory()
    {
        if (_stateDirectory is null)
        {
            _stateDirectory = CombineBaseProgramDataDirectory(_stateName);
            EnsureDirectoryExists(_stateDirectory);
        }

        return _stateDirectory;
    }
    
    public IDirectoryInfo GetModuleDirectory(string code, bool ensureDirectoryExists = false)
    {
        _ = code.MustNotBeNullOrEmpty();
        // Goes through GetModulesDirectory, so the Modules root is created on first use even when
        // ensureDirectoryExists is false. The per-code folder itself is created only on request.
        var directoryInfo = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetModulesDirectory().FullName, code));
        
        if (ensureDirectoryExists)
        {
            EnsureDirectoryExists(directoryInfo);
        }

        return directoryInfo;
    }
    
    public IDirectoryInfo GetModulesDirectory()
    {
        if (_modulesDirectory is null)
        {
            _modulesDirectory = CombineBaseProgramDataDirectory(_modulesName);
            EnsureDirectoryExists(_modulesDirectory);
        }

        return _modulesDirectory;
    }
    
    public IDirectoryInfo GetModuleVersionDirectory(string code, Version version, bool ensureDirectoryExists = false)
    {
        _ = code.MustNotBeNullOrEmpty();
        // Calls GetModuleDirectory without ensuring it, but creating the version folder also
        // creates the code folder above it. Example: code "abc" with version 2.0 gives
        // Modules/abc/2.0.
        var directoryInfo = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetModuleDirectory(code).FullName, version.ToString()));
        
        if (ensureDirectoryExists)
        {
            EnsureDirectoryExists(directoryInfo);
        }

        return directoryInfo;
    }
    
    public IDirectoryInfo GetModuleStateDirectory(string code, bool ensureDirectoryExists = false)
    {
        _ = code.MustNotBeNullOrEmpty();
        // Module state lives under State rather than under Modules, so a module's state folder is
        // separate from its version folders.
        var directoryInfo = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetStateDirectory().FullName, code));
        
        if (ensureDirectoryExists)
        {
            EnsureDirectoryExists(directoryInfo);
        }

        return directoryInfo;
    }

    public IDirectoryInfo GetSpecialDirectory(Environment.SpecialFolder specialFolder)
    {
        // Every root passes through here, so the environment retriever's answer decides every
        // derived path.
        return _fileSystemAccessor.DirectoryInfo.New(_environmentInformationRetriever.GetFolderPath(specialFolder));
    }

    public IDirectoryInfo GetUploadsDirectory()
    {
        if (_uploadsDirectory is null)
        {
            // Non-interactive processes use the shared program data root, and interactive ones use
            // the user's local application data root. The choice is made on the first call and
            // cached.
            _uploadsDirectory = !_environmentInformationRetriever.UserInteractive ? CombineBaseProgramDataDirectory(_uploadsName) : CombineBaseApplicationDataDirectory(_uploadsName);
            EnsureDirectoryExists(_uploadsDirectory);
        }

        return _uploadsDirectory;
    }
    
    public IDirectoryInfo GetUploadsDirectory(string directory, bool ensureDirectoryExists = false)
    {
        _ = directory.MustNotBeNullOrEmpty();
        // Joins the caller's name under the cached uploads folder. The subfolder is created only
        // on request, while the uploads folder itself is created on first use.
        var directoryInfo = _fileSystemAccessor.DirectoryInfo.New(_fileSystemAccessor.Path.Combine(GetUploadsDirectory().FullName, directory));
        
        if (ensureDirectoryExists)
        {
            EnsureDirectoryExists(directoryInfo);
        }

        return directoryInfo;
    }
}
