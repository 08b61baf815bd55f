/*
 * Resolves the signature verifier from a real service collection with logging routed to a
 * recording logger. It checks that unsigned, missing and self-signed inputs are all rejected, that
 * the test host itself is rejected, and that null is refused. Each instance uses its own temporary
 * folder and provider, and Dispose releases both.
 */
using System.IO.Abstractions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ellera.FieldComponentLibrary.Abstractions.Constants;
using Ellera.FieldComponentLibrary.Abstractions.Extensions;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Light.GuardClauses.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public sealed class SignatureVerifierTests : IDisposable
{
    private readonly RecordingLogger _logger = new();
    private readonly ServiceProvider _provider;
    private readonly ISignatureVerifier _verifier;
    private readonly FileSystem _fileSystem = new();
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public SignatureVerifierTests()
    {
        // The verifier comes from the same registration the application uses, so any dependency it
        // needs is resolved the real way.
        _provider = new ServiceCollection()
            .AddLogging(builder => builder.AddProvider(_logger))
            .AddDigitalSignatureServices()
            .BuildServiceProvider();
        _verifier = _provider.GetRequiredService<ISignatureVerifier>();
    }

    public void Dispose()
    {
        _provider.Dispose();
        Directory.Delete(_root, true);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void An_unsigned_or_missing_file_is_not_valid_and_the_failure_is_logged(bool fileExists)
    {
        // When fileExists is false the path is never written, so the verifier gets a file that
        // does not exist.
        var path = Path.Combine(_root, "program.exe");
        if (fileExists)
        {
            File.WriteAllBytes(path, [0x4D, 0x5A, 1, 2, 3, 4]);
        }

        Assert.False(_verifier.IsSignatureValid(_fileSystem.FileInfo.New(path)));
        // Both the missing and the unsigned case must log an error, not only return false.
        Assert.Contains(_logger.Entries, entry => entry.Level == LogLevel.Error);
    }

    [Fact]
    public void A_self_signed_certificate_with_an_expected_name_is_not_valid()
    {
        var path = Path.Combine(_root, "signer.cer");
        using var key = RSA.Create(2048);
        // The certificate's subject carries the expected signer name, so rejecting it shows that a
        // matching name alone is not enough, even with operating system trust turned off.
        var request = new CertificateRequest($"CN={CertificateConstants.ElleraProductionCodeSigningCertificateName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        File.WriteAllBytes(path, certificate.Export(X509ContentType.Cert));

        Assert.False(_verifier.IsSignatureValid(_fileSystem.FileInfo.New(path), verifyOperatingSystemTrust: false));
    }

    [Fact]
    public void The_unsigned_test_host_is_not_valid()
    {
        // The test host process is not signed with the expected certificate, so checking the
        // calling application fails.
        Assert.False(_verifier.IsCallingApplicationSignatureValid());
    }

    [Fact]
    public void A_null_file_is_refused()
    {
        // A null file is rejected by the guard before any verification runs.
        Assert.Throws<ArgumentNullGuardException>(() => _verifier.IsSignatureValid(null!));
    }
}
