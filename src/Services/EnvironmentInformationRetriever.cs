/*
 * Snapshots process and machine facts from Environment and TimeZoneInfo once, in the constructor,
 * and exposes them as get-only properties. Values such as the local time zone or UserInteractive
 * therefore keep what they were at construction. GetFolderPath is the only member that queries
 * Environment on each call.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Services;

using SmartAssembly.Attributes;

[ObfuscateTo("EnvironmentInformationRetriever")]
public class EnvironmentInformationRetriever : Interfaces.IEnvironmentInformationRetriever
{
    public bool Is64BitOperatingSystem { get; }
    
    public string MachineName { get; }
    
    public string NewLine { get; }

    public OperatingSystem OperatingSystem { get; }
    
    public int ProcessId { get; }

    public int ProcessorCount { get; }
    
    public string ProcessPath { get; }
    
    public TimeZoneInfo TimeZone { get; }
    
    public string UserDomainName { get; }
    
    public bool UserInteractive { get; }

    public string UserName { get; }

    public EnvironmentInformationRetriever()
    {
        Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
        MachineName = Environment.MachineName;
        NewLine = Environment.NewLine;
        OperatingSystem = Environment.OSVersion;
        ProcessId = Environment.ProcessId;
        ProcessorCount = Environment.ProcessorCount;
        // Environment.ProcessPath is nullable, so this property can hold null despite its declared
        // type. DirectoryRetriever.GetApplicationBinaryDirectory rejects null or empty values.
        ProcessPath = Environment.ProcessPath;
        TimeZone = TimeZoneInfo.Local;
        UserDomainName = Environment.UserDomainName;
        UserInteractive = Environment.UserInteractive;
        UserName = Environment.UserName;
    }

    public string GetFolderPath(Environment.SpecialFolder folder, Environment.SpecialFolderOption option = Environment.SpecialFolderOption.None)
    {
        return Environment.GetFolderPath(folder, option);
    }
}
