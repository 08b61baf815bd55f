using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Abstractions.Enumerations;

/// <summary>
/// The member names are kept as they stand because the names may be stored or sent elsewhere.
/// </summary>
[DoNotObfuscateType]
public enum DeviceUploadType
{
    /// <summary>
    /// Used when a device's configuration is uploaded
    /// </summary>
    Configuration,

    /// <summary>
    /// Used when a device's metadata is uploaded
    /// </summary>
    Metadata,

    /// <summary>
    /// Used when a device's state is uploaded
    /// </summary>
    DeviceState,

    /// <summary>
    /// Used when a command's response is uploaded
    /// </summary>
    CommandResponse,

    /// <summary>
    /// Used when a device's telemetry is uploaded
    /// </summary>
    Telemetry
}
