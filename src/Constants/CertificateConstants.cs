namespace Ellera.FieldComponentLibrary.Abstractions.Constants;

/// <summary>
/// Common constants used for certificates options
/// </summary>
public static class CertificateConstants
{
    /// <summary>
    /// The name of the development certificate as defined in the SubjectDN field of the X509 certificate.
    /// </summary>
    public static readonly string ElleraDevelopmentCodeSigningCertificateName = "Northwind Field Management - Code Signing Certificate";

    /// <summary>
    /// The name of the production certificate as defined in the SubjectDN field of the X509 certificate.
    /// </summary>
    public static readonly string ElleraProductionCodeSigningCertificateName = "Northwind Labs Inc";

    /// <summary>
    /// The name of the certificates Subject Name for use in Resilient Field Device Communications API
    /// </summary>
    public static readonly string SslHostingCertificateSubjectName = "Northwind Field Management - Local Hosting Certificate";
}
