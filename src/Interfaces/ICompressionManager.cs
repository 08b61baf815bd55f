/*
 * Contract for zip operations on System.IO.Abstractions file and directory objects, so a
 * substitute file system can stand in. It covers extracting, creating and opening archives, and
 * adding or removing single entries.
 */
using System.IO.Abstractions;
using System.IO.Compression;

namespace Ellera.FieldComponentLibrary.Abstractions.Interfaces;

public interface ICompressionManager
{
    /// <summary>
    /// overwriteFiles defaults to true, so existing destination files are replaced unless the
    /// caller opts out.
    /// </summary>
    void ExtractZipToDirectory(IFileInfo sourceFile,
        IDirectoryInfo destinationDirectory,
        bool overwriteFiles = true);

    /// <summary>
    /// ZipArchive is disposable, so the caller owns the returned archive and must dispose it.
    /// </summary>
    ZipArchive GetZipFile(IFileInfo sourceFile);

    ZipArchive GetZipFile(IFileInfo sourceFile, ZipArchiveMode mode);

    void CreateZipFromDirectory(IDirectoryInfo sourceDirectory,
        IFileInfo destinationFile,
        CompressionLevel compressionLevel = CompressionLevel.Optimal,
        bool includeBaseDirectory = false);

    void AddFileToZip(IFileInfo sourceFile, IFileInfo zipFile);

    void RemoveFileFromZip(IFileInfo zipFile, string entryName);
}
