/*
 * Checks the Authenticode signature of a given file or of the running executable. Each check reads
 * the signer certificate from the file and verifies its chain. It can then compare the
 * certificate's thumbprint and require its subject name to be one of two code-signing names. Last,
 * it can ask the Windows WinVerifyTrust API to verify the file. Any failed step logs an error and
 * returns false. The nested structs and enums follow native WinTrust layouts, which
 * WinVerifyTrust(string) copies into unmanaged memory for the duration of the call.
 */
using System;
using System.Diagnostics;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ellera.FieldComponentLibrary.Abstractions.Abstractions;
using Ellera.FieldComponentLibrary.Abstractions.Constants;
using Ellera.FieldComponentLibrary.Abstractions.Interfaces;
using Light.GuardClauses;
using Light.GuardClauses.Exceptions;
using Microsoft.Extensions.Logging;
using SmartAssembly.Attributes;

namespace Ellera.FieldComponentLibrary.Abstractions.Services;

/// <inheritdoc />
[ObfuscateTo("SignatureVerifier")]
public class SignatureVerifier : ISignatureVerifier
{
    private readonly ILogger<SignatureVerifier> _logger;

    /// <inheritdoc />
    public SignatureVerifier(
        ILogger<SignatureVerifier> logger)
    {
        // Throws at construction when no logger is given, so the logging calls below never meet
        // null.
        _logger = logger.MustNotBeNull();
    }

    /// <inheritdoc />
    /// <exception cref="ArgumentNullGuardException"><c>file</c> is <c>null</c></exception>
    public bool IsSignatureValid(IFileInfo file, bool verifyIssuer = true, bool verifyOperatingSystemTrust = true, string expectedThumbprint = null)
    {
        file.MustNotBeNull();
        // Checks the argument and then delegates by full path. The defaults run every check except
        // the thumbprint comparison, which a null or empty expectedThumbprint skips.
        return IsSignatureValid(file.FullName, verifyIssuer, verifyOperatingSystemTrust, expectedThumbprint);
    }

    /// <inheritdoc />
    public bool IsCallingApplicationSignatureValid()
    {
        using var currentProcess = Process.GetCurrentProcess();
        var applicationPath = currentProcess.MainModule?.FileName;

        // A null or empty main module path gives false without any certificate check.
        if (string.IsNullOrEmpty(applicationPath))
        {
            return false;
        }

        // The running executable is held to every check, with no fixed thumbprint.
        return IsSignatureValid(applicationPath, true, true, null);
    }

    private bool IsSignatureValid(string filePath, bool verifyIssuer, bool verifyOperatingSystemTrust, string expectedThumbprint)
    {
        try
        {
            // The IsEnabled guard skips the log call entirely when trace logging is off.
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("Verifying signature of file \"{file}\"", filePath);
            }

            // Reads the signer certificate embedded in the file. An unsigned file throws
            // CryptographicException, which the catch below turns into false.
            using var x509 = X509Certificate.CreateFromSignedFile(filePath);
            // The X509Certificate2 form provides Verify, Thumbprint and GetNameInfo for the later
            // checks. Both objects are disposed on every return path.
            using var certificate2 = new X509Certificate2(x509);

            // Verify returns false rather than throwing when the chain is not trusted.
            if (!certificate2.Verify())
            {
                _logger.LogError("The certificate chain of the signature of file \"{file}\" is not trusted", filePath);
                return false;
            }

            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("Signature of file \"{file}\" is valid", filePath);
            }

            // The comparison is ordinal and ignores case, so an expected thumbprint written in
            // lower-case hex still matches the upper-case hex that Thumbprint returns.
            if (!string.IsNullOrEmpty(expectedThumbprint) && string.Compare(certificate2.Thumbprint, expectedThumbprint, StringComparison.OrdinalIgnoreCase) != 0)
            {
                _logger.LogError("The signature of file \"{file}\" has been signed by \"{ActualThumbprint}\" but was expected to be signed by \"{ExpectedThumbprint}\"", filePath, certificate2.Thumbprint, expectedThumbprint);
                return false;
            }

            if (verifyIssuer)
            {
                // The false argument selects the certificate's subject rather than its issuer, so
                // this is the signer's own simple name.
                var fileIssuer = certificate2.GetNameInfo(X509NameType.SimpleName, false);

                // Membership is exact and case-sensitive, so a name that differs only in letter
                // case fails.
                if (!_expectedElleraCodeSigningCertificateNames.Contains(fileIssuer, StringComparer.InvariantCulture))
                {
                    _logger.LogError("The signature of file \"{file}\" issued by \"{FileIssuer}\" does not match an expected issuer.", filePath, fileIssuer);
                    return false;
                }
            }

            // Runs last. Because of the &&, WinVerifyTrust is called only when the flag is set and
            // every earlier check has passed.
            if (verifyOperatingSystemTrust && !IsTrustedByOperatingSystem(filePath))
            {
                _logger.LogError("The signature of file \"{file}\" is untrusted by the operating system", filePath);
                return false;
            }
        }
        catch (CryptographicException exception)
        {
            // Only CryptographicException is handled here; other exception types from the calls
            // above reach the caller.
            _logger.LogError(exception, "No valid signature was found on the file \"{file}\"", filePath);
            return false;
        }

        // With both flags false and no thumbprint, the chain verification alone decides this
        // result.
        return true;
    }

    /// <summary>
    /// Any nonzero result from WinVerifyTrust counts as failure, whatever its code.
    /// </summary>
    private static bool IsTrustedByOperatingSystem(string fileName)
    {
        // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
        return WinVerifyTrust(fileName) == 0;
    }

    /// <summary>
    /// Action identifier given to WinVerifyTrust to choose the verification policy. It is marshaled
    /// into a new unmanaged buffer on every call.
    /// </summary>
    private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    [DllImport("wintrust.dll", PreserveSig = true, SetLastError = false)]
    private static extern uint WinVerifyTrust(
        IntPtr hWnd,
        IntPtr pgActionId,
        IntPtr pWinTrustData);

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    private static uint WinVerifyTrust(string fileName)
    {
        // Guid.Empty leaves pgKnownSubject at zero. The using declarations are disposed in reverse
        // order when the method returns, with wdata first.
        using var windowsTrustFileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty);
        using UnmanagedPointer guidPtr = new(Marshal.AllocHGlobal(Marshal.SizeOf<Guid>()), AllocMethod.HGlobal);
        using UnmanagedPointer wvtDataPtr = new(Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_DATA>()), AllocMethod.HGlobal);

        using WINTRUST_DATA wdata = new(windowsTrustFileInfo);
        var guidPtrRef = (IntPtr)guidPtr;
        var wvtDataPtrRef = (IntPtr)wvtDataPtr;

        Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, guidPtrRef, true);
        // wdata is copied by value into the block. Its pInfoStruct still points at memory that
        // wdata's Dispose frees, so the native call must finish before the using scope ends.
        Marshal.StructureToPtr(wdata, wvtDataPtrRef, true);

        return WinVerifyTrust(IntPtr.Zero, guidPtrRef, wvtDataPtrRef);
    }

    /// <summary>
    /// Accepted signer names for the verifyIssuer check.
    /// </summary>
    private static readonly string[] _expectedElleraCodeSigningCertificateNames = [CertificateConstants.ElleraDevelopmentCodeSigningCertificateName, CertificateConstants.ElleraProductionCodeSigningCertificateName];

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // The native API reads cbStruct as the structure's size, so it must equal the
            // marshaled size of this layout.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            // hFile stays zero, so the native side finds the file by pcwszFilePath alone.
            hFile = IntPtr.Zero;
        }

        /// <summary>
        /// Fields are laid out in declaration order under LayoutKind.Sequential. Reordering them
        /// would misplace every later member for the native code.
        /// </summary>
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Frees only a known-subject GUID that the constructor allocated. With Guid.Empty
            // there is nothing to free.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA : IDisposable
    {
        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            // The native structure holds a pointer to the file info, so the file info is copied
            // into its own unmanaged block. fDeleteOld is false because the block is new.
            pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
            dwUnionChoice = UnionChoice.File;
            pPolicyCallbackData = IntPtr.Zero;
            pSIPCallbackData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            // With Ignore, no state handle is kept, so no closing call to the API is needed
            // afterwards.
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }

        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPCallbackData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pInfoStruct;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        private readonly IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // DestroyStructure frees the path string marshaled inside the copied file info before
            // the block itself is freed.
            if (dwUnionChoice == UnionChoice.File)
            {
                Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
            }

            Marshal.FreeHGlobal(pInfoStruct);
        }
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    internal enum UiChoice
    {
        /// <summary>
        /// All is 1 and each later member counts up by one, so NoUI, the only value used here, is
        /// 2.
        /// </summary>
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    internal enum RevocationCheckFlags
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    internal enum UnionChoice
    {
        /// <summary>
        /// File is 1 and the rest follow in order up to Cert at 5. Only File is used here.
        /// </summary>
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    internal enum TrustProviderFlags
    {
        /// <summary>
        /// Each value is a single bit. WINTRUST_DATA sets only Safer.
        /// </summary>
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    // Copied from https://learn.microsoft.com/en-gb/troubleshoot/windows-client/setup-upgrade-and-drivers/create-and-verify-a-digital-signature-for-alerts
    internal enum UIContext
    {
        /// <summary>
        /// Execute is 0 and Install is 1.
        /// </summary>
        Execute, Install
    }
}
