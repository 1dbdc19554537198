/*
 * Each test instance gets its own temporary folder, made in the constructor and deleted in
 * Dispose. The test imports a tab-indented keyword text file into a library database, reloads it,
 * exports it and imports the export again, expecting the same four keyword paths each time. The
 * braced line under Paris gives none of them.
 */
using System.Data.SQLite;
using ALLATO.Core.Keyword;
using Xunit;

namespace ALLATO.Tests.Editing;

public class KeywordLibraryTests : IDisposable
{
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "keywords-" + Guid.NewGuid().ToString("N"));

    public KeywordLibraryTests() => Directory.CreateDirectory(m_folder);

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database files open, which would make deleting
        // the folder fail.
        SQLiteConnection.ClearAllPools();
        Directory.Delete(m_folder, true);
    }

    [Fact]
    public void LightroomImportIsKeptAndExportsBack()
    {
        string lightroomFile = Path.Combine(m_folder, "lightroom.txt");
        File.WriteAllText(lightroomFile, "Places\n\tParis\n\t\t{Lutetia}\nPeople\n\tAnna\n");
        string libraryPath = Path.Combine(m_folder, "mine.brivivellibrary");

        IKeywordLibrary imported = KeywordLibraryFactory.ImportCustomLibrary(libraryPath, lightroomFile, "tests", "tests", KeywordLibraryImportSource.LightroomTextFile);
        Assert.NotNull(imported);
        // A second import to a path that already holds a library returns null.
        Assert.Null(KeywordLibraryFactory.ImportCustomLibrary(libraryPath, lightroomFile, "tests", "tests", KeywordLibraryImportSource.LightroomTextFile));

        IKeywordLibrary reloaded = KeywordLibraryFactory.LoadCustomLibraryFromDatabase(libraryPath);
        string[] expected = { "People", "People|Anna", "Places", "Places|Paris" };
        Assert.Equal(expected, reloaded.GetKeywords().OrderBy(k => k, StringComparer.Ordinal));

        string exported = Path.Combine(m_folder, "exported.txt");
        Assert.True(reloaded.Export(exported));
        IKeywordLibrary roundTrip = KeywordLibraryFactory.ImportCustomLibrary(Path.Combine(m_folder, "copy.brivivellibrary"), exported, "tests", "tests", KeywordLibraryImportSource.LightroomTextFile);
        Assert.Equal(expected, roundTrip.GetKeywords().OrderBy(k => k, StringComparer.Ordinal));
    }
}
