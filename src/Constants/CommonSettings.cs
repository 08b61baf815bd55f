using System;

namespace Ellera.FieldComponentLibrary.Abstractions.Constants;

/// <summary>
/// Common settings used by both Resilient Field Device Communications API and Datagateway
/// </summary>
public static class CommonSettings
{
    /// <summary>
    /// The name of the certificates Subject Name for use in Resilient Field Device Communications API
    /// </summary>
    public static readonly string FieldComponentClientCertificateSubjectName = "CN=Northwind Field Management - Component Client Certificate";

    /// <summary>
    /// The name of the folder in ProgramData where the application data is stored
    /// </summary>
    public static readonly string ProgramDataRootFolder = "Northwind Cloud Connector";

    /// <summary>
    /// Heartbeat interval
    /// </summary>
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Configuration watch interval
    /// </summary>
    public static readonly TimeSpan ConfigurationSettingsRequestInterval = TimeSpan.FromMinutes(5);
}
