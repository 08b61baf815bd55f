/*
 * Checks a file's signature, with issuer, operating system trust and optional thumbprint checks
 * chosen per call. It can also check the calling application's signature.
 */
using System.IO.Abstractions;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface ISignatureVerifier
{
    bool IsSignatureValid(IFileInfo file,
        bool verifyIssuer = true,
        bool verifyOperatingSystemTrust = true,
        string? expectedThumbprint = null);

    bool IsCallingApplicationSignatureValid();
}
