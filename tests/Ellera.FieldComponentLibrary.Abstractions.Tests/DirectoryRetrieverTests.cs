/*
 * Checks where DirectoryRetriever places its folders and when it creates them. A fake environment
 * maps the local application data folder to one temporary path and every other special folder to
 * another. A mock file system records directory creation, so no real folders are made. Tests build
 * a retriever with chosen interactive and process-path values and compare full paths against the
 * base folder name joined with the expected subfolders. A final test uses the real environment
 * with the mock file system.
 */
using System.IO.Abstractions;
using System.IO.Abstractions.TestingHelpers;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Ellera.FieldComponentLibrary.Abstractions.Services;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public class DirectoryRetrieverTests
{
    private const string BaseName = "Fabrikam Cloud Connector";
    /// <summary>
    /// These paths exist only inside the mock file system; the temp path just gives them a valid
    /// root for this platform.
    /// </summary>
    private static readonly string ProgramData = Path.Combine(Path.GetTempPath(), "common");
    private static readonly string LocalData = Path.Combine(Path.GetTempPath(), "local");

    private readonly MockFileSystem _fileSystem = new();

    /// <summary>
    /// Only UserInteractive and ProcessPath can vary between tests; every other member returns a
    /// fixed value.
    /// </summary>
    private sealed class TestEnvironment : IEnvironmentInformationRetriever
    {
        public bool Is64BitOperatingSystem => true;
        public string MachineName => "device";
        public string NewLine => "\n";
        public OperatingSystem OperatingSystem => Environment.OSVersion;
        public int ProcessId => 1;
        public int ProcessorCount => 1;
        public string ProcessPath { get; init; } = "";
        public TimeZoneInfo TimeZone => TimeZoneInfo.Utc;
        public string UserDomainName => "domain";
        public bool UserInteractive { get; init; }
        public string UserName => "user";

        public string GetFolderPath(Environment.SpecialFolder folder, Environment.SpecialFolderOption option = Environment.SpecialFolderOption.None)
        {
            // Only LocalApplicationData maps to the local root; any other folder, such as
            // CommonApplicationData, maps to the program data root.
            return folder == Environment.SpecialFolder.LocalApplicationData ? LocalData : ProgramData;
        }
    }

    /// <summary>
    /// The defaults describe a non-interactive process whose path is unknown, the case that the
    /// error test relies on.
    /// </summary>
    private DirectoryRetriever Retriever(bool userInteractive = false, string processPath = "")
    {
        return new DirectoryRetriever(new TestEnvironment { UserInteractive = userInteractive, ProcessPath = processPath }, _fileSystem);
    }

    private void AssertCreatedAt(IDirectoryInfo directory, params string[] parts)
    {
        // The expected path is the program data root, then the base name, then the parts; the
        // directory must also exist in the mock file system, proving it was created.
        Assert.Equal(Path.Combine([ProgramData, BaseName, .. parts]), directory.FullName);
        Assert.True(_fileSystem.Directory.Exists(directory.FullName));
    }

    [Fact]
    public void Well_known_folders_lie_under_program_data_and_are_created()
    {
        var retriever = Retriever();
        var version = new Version(1, 2, 3);

        AssertCreatedAt(retriever.GetConfigsDirectory(), "Configs");
        AssertCreatedAt(retriever.GetLogsDirectory(), "Logs");
        AssertCreatedAt(retriever.GetModuleStateDirectory("mod", true), "State", "mod");
        // Version 1.2.3 becomes the folder "1.2.3" through its three-part string form.
        AssertCreatedAt(retriever.GetModuleVersionDirectory("mod", version, true), "Modules", "mod", "1.2.3");
        AssertCreatedAt(retriever.GetDownloadsDirectory("mod", version), "Downloads", "mod", "1.2.3");
    }

    [Fact]
    public void Module_and_upload_folders_are_created_only_when_asked()
    {
        var retriever = Retriever();

        // Without the create flag the retriever returns the path only, so Exists stays false until
        // the flag is passed.
        Assert.False(retriever.GetModuleDirectory("mod").Exists);
        Assert.False(retriever.GetUploadsDirectory("batch").Exists);
        Assert.True(retriever.GetModuleDirectory("mod", true).Exists);
        Assert.True(retriever.GetUploadsDirectory("batch", true).Exists);
    }

    [Fact]
    public void Uploads_lie_under_program_data_for_a_service_and_local_data_for_a_user()
    {
        // A non-interactive process, such as a service, gets uploads under program data, while an
        // interactive user gets them under local data.
        Assert.Equal(Path.Combine(ProgramData, BaseName, "Uploads"), Retriever(userInteractive: false).GetUploadsDirectory().FullName);
        Assert.Equal(Path.Combine(LocalData, BaseName, "Uploads"), Retriever(userInteractive: true).GetUploadsDirectory().FullName);
    }

    [Fact]
    public void Empty_process_path_and_empty_download_code_are_refused()
    {
        var retriever = Retriever(processPath: "");

        // An empty process path has no directory to take, so the call fails with the stated
        // message instead of returning a relative path.
        var exception = Assert.Throws<ArgumentException>(() => retriever.GetApplicationBinaryDirectory());
        Assert.Contains("application path could not be determined", exception.Message);
        // An empty module name is refused as well, even with a valid version.
        Assert.Throws<ArgumentException>(() => retriever.GetDownloadsDirectory("", new Version(1, 0)));
    }

    [Fact]
    public void With_the_real_environment_folders_land_under_this_machines_paths()
    {
        // The real environment supplies the paths, while the mock file system still absorbs any
        // folder creation.
        var retriever = new DirectoryRetriever(new EnvironmentInformationRetriever(), _fileSystem);
        var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        Assert.Equal(Path.Combine(commonApplicationData, BaseName, "Configs"), retriever.GetConfigsDirectory().FullName);
        // The binary directory is the folder that contains the running test host's executable.
        Assert.Equal(Path.GetDirectoryName(Environment.ProcessPath), retriever.GetApplicationBinaryDirectory().FullName);
    }
}
