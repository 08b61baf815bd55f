/*
 * Thin wrappers over System.IO.Compression.ZipFile that take abstracted file and directory infos
 * and work on their full paths. Extraction and creation each run in a single call. The GetZipFile
 * overloads hand an open archive to the caller. The add and remove methods open the archive in
 * Update mode, which writes the changes back when the archive is disposed at the end of the
 * method.
 */
namespace Ellera.FieldComponentLibrary.Abstractions.Services;

using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.IO.Compression;
using Interfaces;
using SmartAssembly.Attributes;

[ExcludeFromCodeCoverage(Justification = "No abstraction exists to allow us to easily test this in isolation.")]
[ObfuscateTo("CompressionManager")]
public class CompressionManager : ICompressionManager
{
    public void ExtractZipToDirectory(IFileInfo sourceFile, IDirectoryInfo destinationDirectory, bool overwriteFiles = true)
    {
        ZipFile.ExtractToDirectory(sourceFile.FullName, destinationDirectory.FullName, overwriteFiles);
    }

    public ZipArchive GetZipFile(IFileInfo sourceFile)
    {
        // Opens the archive read-only. The caller owns the returned archive and must dispose it to
        // release the file.
        return ZipFile.OpenRead(sourceFile.FullName);
    }

    public ZipArchive GetZipFile(IFileInfo sourceFile, ZipArchiveMode mode)
    {
        return ZipFile.Open(sourceFile.FullName, mode);
    }
    
    public void CreateZipFromDirectory(IDirectoryInfo sourceDirectory, IFileInfo destinationFile, CompressionLevel compressionLevel = CompressionLevel.Optimal, bool includeBaseDirectory = false)
    {
        ZipFile.CreateFromDirectory(sourceDirectory.FullName, destinationFile.FullName, compressionLevel, includeBaseDirectory);
    }

    public void AddFileToZip(IFileInfo sourceFile, IFileInfo zipFile)
    {
        // open the ZIP file and add (or overwrite) the input file.
        using var zip = ZipFile.Open(zipFile.FullName, ZipArchiveMode.Update);
        // ZipArchive allows duplicate entry names, so any entry with the file's name is removed
        // first. The new entry is stored under the bare file name at the archive root.
        zip.GetEntry(sourceFile.Name)?.Delete();
        zip.CreateEntryFromFile(sourceFile.FullName, sourceFile.Name);
    }

    public void RemoveFileFromZip(IFileInfo zipFile, string entryName)
    {
        // open the ZIP file and find the specified entry
        using var zip = ZipFile.Open(zipFile.FullName, ZipArchiveMode.Update);
        var entry = zip.GetEntry(entryName);
        
        // if the entry somehow doesn't exist, return early.
        if (entry is null)
        {
            return;
        }
        
        // otherwise, delete the entry 
        entry.Delete();
    }
}
