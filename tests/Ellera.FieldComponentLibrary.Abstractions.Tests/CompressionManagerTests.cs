/*
 * Runs CompressionManager against real temporary files. Each test writes files under a "source"
 * folder and zips that folder to archive.zip with the helpers. It then extracts, adds or removes
 * entries and reads the archive back through GetZipFile. xUnit creates a new instance per test, so
 * every test gets its own temporary root, and Dispose deletes it.
 */
using System.IO.Abstractions;
using Ellera.FieldComponentLibrary.Abstractions.Services;

namespace Ellera.FieldComponentLibrary.Abstractions.Tests;

public sealed class CompressionManagerTests : IDisposable
{
    private readonly FileSystem _fileSystem = new();
    private readonly CompressionManager _manager = new();
    /// <summary>
    /// Each instance creates a fresh, unique temporary folder, so tests running in parallel do not
    /// share files.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_root, true);

    private IFileInfo WriteFile(string relativePath, string content)
    {
        var path = Path.Combine(_root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return _fileSystem.FileInfo.New(path);
    }

    /// <summary>
    /// Writing the files first and zipping afterwards is required because the zip is built from the
    /// folder's contents at call time.
    /// </summary>
    private IFileInfo ZipOf(params (string Name, string Content)[] files)
    {
        foreach (var (name, content) in files)
        {
            WriteFile(Path.Combine("source", name), content);
        }

        var zip = _fileSystem.FileInfo.New(Path.Combine(_root, "archive.zip"));
        _manager.CreateZipFromDirectory(_fileSystem.DirectoryInfo.New(Path.Combine(_root, "source")), zip);
        return zip;
    }

    private string[] EntryNames(IFileInfo zip)
    {
        using var archive = _manager.GetZipFile(zip);
        // The names are sorted so the assertions do not depend on the order in which the archive
        // stores its entries.
        return archive.Entries.Select(entry => entry.FullName).Order().ToArray();
    }

    [Fact]
    public void A_zip_made_from_a_folder_extracts_to_the_same_files()
    {
        var zip = ZipOf(("a.txt", "alpha"), (Path.Combine("sub", "b.txt"), "beta"));
        var target = _fileSystem.DirectoryInfo.New(Path.Combine(_root, "target"));

        _manager.ExtractZipToDirectory(zip, target);

        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target.FullName, "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(target.FullName, "sub", "b.txt")));
    }

    [Fact]
    public void AddFileToZip_replaces_an_entry_of_the_same_name()
    {
        var zip = ZipOf(("a.txt", "old"));

        // The new file lies in another folder but has the same name, so a single entry after the
        // add shows that matching is by entry name.
        _manager.AddFileToZip(WriteFile(Path.Combine("newer", "a.txt"), "new"), zip);

        using var archive = _manager.GetZipFile(zip);
        var entry = Assert.Single(archive.Entries);
        using var reader = new StreamReader(entry.Open());
        Assert.Equal("new", reader.ReadToEnd());
    }

    [Fact]
    public void RemoveFileFromZip_removes_the_entry_and_ignores_a_name_that_is_not_there()
    {
        var zip = ZipOf(("a.txt", "alpha"), ("b.txt", "beta"));

        // Removing a name that is not in the archive must neither throw nor change the remaining
        // entries.
        _manager.RemoveFileFromZip(zip, "missing.txt");
        Assert.Equal(["a.txt", "b.txt"], EntryNames(zip));

        _manager.RemoveFileFromZip(zip, "a.txt");
        Assert.Equal(["b.txt"], EntryNames(zip));
    }
}
