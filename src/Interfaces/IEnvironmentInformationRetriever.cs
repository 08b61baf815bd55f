/*
 * Exposes machine, process, user and platform facts that mirror members of System.Environment.
 * Code that reads them can then be given substitute values. GetFolderPath resolves special folder
 * paths.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface IEnvironmentInformationRetriever
{
    bool Is64BitOperatingSystem { get; }

    string MachineName { get; }

    string NewLine { get; }

    OperatingSystem OperatingSystem { get; }

    int ProcessId { get; }

    int ProcessorCount { get; }

    string ProcessPath { get; }

    TimeZoneInfo TimeZone { get; }

    string UserDomainName { get; }

    bool UserInteractive { get; }

    string UserName { get; }

    /// <summary>
    /// option defaults to None, the same default as Environment.GetFolderPath.
    /// </summary>
    string GetFolderPath(
        Environment.SpecialFolder folder,
        Environment.SpecialFolderOption option = Environment.SpecialFolderOption.None
    );
}
