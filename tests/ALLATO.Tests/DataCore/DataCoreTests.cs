/*
 * Tests the DataCore database layer against real SQLite files in a temporary folder. It covers
 * typed database creation, checks and backups with their progress events, and session content read
 * from rows inserted by raw SQL. It also covers keyword libraries imported from three formats and
 * the error codes raised as DataCoreException. Create makes an empty database of the given type,
 * and Sql changes a file directly, outside the library. Dispose clears the connection pools before
 * deleting the folder.
 */
using System.Data.SQLite;
using GARTARO.DataCore;
using Xunit;

namespace ALLATO.Tests.DataCore;

public class DataCoreTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder.
    /// </summary>
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "datacore-" + Guid.NewGuid().ToString("N"));

    public DataCoreTests() => Directory.CreateDirectory(m_folder);

    public void Dispose()
    {
        // Pooled connections may still hold the database files, so the pools are cleared before
        // the recursive delete.
        SQLiteConnection.ClearAllPools();
        Directory.Delete(m_folder, true);
    }

    /// <summary>
    /// Creates a database of the given type with a fresh GUID and fixed version info, asserts
    /// success and returns the path. Calling it again on an existing path throws, as
    /// ErrorsAndVersionsAreReportedAsDataCoreExceptions shows.
    /// </summary>
    private string Create(string name, EnumDatabaseType type)
    {
        string path = Path.Combine(m_folder, name);
        var version = DataCoreFactory.CreateDatabaseVersionInfo("tests", "10.0.0 Mac / 10.0.0 Win", "tests");
        Assert.True(DataCoreFactory.CreateBriviVelDatabase(DataCoreFactory.CreateDatabaseCreationInfo(path, type, Guid.NewGuid().ToString(), version)));
        return path;
    }

    /// <summary>
    /// Opens its own connection for one non-query statement. Both connection and command are
    /// disposed when the method returns.
    /// </summary>
    private static void Sql(string path, string sql)
    {
        using var connection = new SQLiteConnection("Data Source=" + path);
        connection.Open();
        using var command = new SQLiteCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    [Fact]
    public void CheckAndBackupReportProgress()
    {
        string path = Create("catalog.db", EnumDatabaseType.DatabaseTypeCatalog);
        var sources = new List<EnumProgressSource>();
        using (var handler = DataCoreFactory.CreateDocumentDatabaseHandler(path, false))
        {
            handler.DatabaseProgressEvent += (sender, args) => sources.Add(args.SourceType);
            Assert.True(handler.RunDatabaseCheck(false));
            Assert.True(handler.BackupDatabase(Path.Combine(m_folder, "backup", "catalog.db"), true, true));
        }
        Assert.Contains(EnumProgressSource.Checker, sources);
        // Apart from Checker events, the distinct sources must appear in this order: primary
        // database, backup, then secondary database.
        Assert.Equal(new[] { EnumProgressSource.PrimaryDatabase, EnumProgressSource.DatabaseBackup, EnumProgressSource.SecondaryDatabase },
            sources.Where(s => s != EnumProgressSource.Checker).Distinct().ToArray());
        Assert.True(File.Exists(Path.Combine(m_folder, "backup", "catalog.db")));
    }

    [Fact]
    public void SessionContentIsRead()
    {
        string path = Create("session.db", EnumDatabaseType.DatabaseTypeSession);
        // The expected reading is: Shoot as the only favorite, Capture as a session folder marked
        // invalid, Picks as the album holding a.iiq, and Rated as the smart album. The Lost row
        // must appear in none of these lists.
        Sql(path, @"INSERT INTO ZPATHLOCATION (Z_PK, ZWINROOT, ZRELATIVEPATH, ZISRELATIVE) VALUES (1, 'C:\', 'Capture', 1), (2, 'D:\', 'Shoot', 0), (3, 'C:\', 'Capture', 1);
            INSERT INTO ZCOLLECTION (Z_PK, Z_ENT, ZNAME, ZLOCATION, ZCAPTURECOLLECTION) VALUES (11, 7, 'Capture', 1, 11);
            INSERT INTO ZCOLLECTION (Z_PK, Z_ENT, ZNAME, ZLOCATION, ZSEARCHCRITERIA) VALUES (12, 7, 'Shoot', 2, 'red');
            INSERT INTO ZCOLLECTION (Z_PK, Z_ENT, ZNAME) VALUES (15, 38, 'Lost');
            INSERT INTO ZCOLLECTION (Z_PK, Z_ENT, ZNAME) VALUES (13, 6, 'Picks');
            INSERT INTO ZCOLLECTION (Z_PK, Z_ENT, ZNAME, ZSMARTCRITERIA) VALUES (14, 9, 'Rated', 'rating>3');
            INSERT INTO ZIMAGE (Z_PK, ZIMAGEFILENAME, ZIMAGELOCATION) VALUES (1, 'a.iiq', 3);
            INSERT INTO ZSTACK (Z_PK, ZCOLLECTION) VALUES (1, 13);
            INSERT INTO ZSTACKIMAGELINK (ZSTACK, ZIMAGE) VALUES (1, 1);");

        using var content = DataCoreFactory.GetSessionReader(path);

        var favorite = Assert.Single(content.Favorites);
        // The favorite takes root, relative path and flag from location row 2. Its search text
        // comes from ZSEARCHCRITERIA.
        Assert.Equal(("D:\\", "Shoot", false, "red"), (favorite.Location.WinRoot, favorite.Location.RelativePath, favorite.Location.IsRelative, favorite.Settings.SearchCriteria.Search));
        Assert.False(Assert.Single(content.SessionFolders).Valid);
        var album = Assert.Single(content.Albums);
        Assert.Equal("Picks", album.Name);
        // The album's image is reached through its stack: ZSTACK, then ZSTACKIMAGELINK, then
        // ZIMAGE.
        Assert.Equal("a.iiq", Assert.Single(album.Images).ImageFilename);
        Assert.Equal("rating>3", Assert.Single(content.SmartAlbums).Settings.SearchCriteria.Smart);
        Assert.Equal("Capture", content.Locations.CaptureLocation.RelativePath);
        Assert.True(content.Locations.CaptureLocation.IsRelative);
    }

    /// <summary>
    /// For BriviVel, the source is a library database built and filled through DataCore itself. The
    /// two text formats are written as tab-indented files.
    /// </summary>
    [Theory]
    [InlineData(EnumKeywordLibraryImporterType.Lightroom, "lr.txt")]
    [InlineData(EnumKeywordLibraryImporterType.MediaPro, "mp.txt")]
    [InlineData(EnumKeywordLibraryImporterType.BriviVel, "library.brivivellibrary")]
    public void KeywordLibraryImportsEachFormat(EnumKeywordLibraryImporterType type, string source)
    {
        string sourcePath = Path.Combine(m_folder, source);
        if (type == EnumKeywordLibraryImporterType.BriviVel)
        {
            Create(source, EnumDatabaseType.BriviVelKeywordLibraryFormat);
            using var sourceContent = DataCoreFactory.GetKeywordLibraryContent(sourcePath, null, false);
            sourceContent.AddKeywords(new[] { "Places|Paris", "People|Anna" });
            using var writer = DataCoreFactory.CreateKeywordLibraryWriter(sourcePath);
            writer.WriteKeywordLibraryData(sourceContent);
        }
        else
        {
            // In the Lightroom text, the top level is in brackets and the braced child line is
            // expected to add no keyword.
            File.WriteAllText(sourcePath, type == EnumKeywordLibraryImporterType.Lightroom
                ? "[Places]\n\tParis\n\t\t{Lutetia}\nPeople\n\tAnna\n"
                : "Places\n\tParis\nPeople\n\tAnna\n");
        }
        string libraryPath = Create("keywords.brivivellibrary", EnumDatabaseType.eCOCKeywordLibrary);

        using (var content = DataCoreFactory.GetKeywordLibraryContent(libraryPath, null, false))
        {
            bool imported = type switch
            {
                EnumKeywordLibraryImporterType.Lightroom => content.ImportFromLightroom(sourcePath),
                EnumKeywordLibraryImporterType.MediaPro => content.ImportFromMediaPro(sourcePath),
                _ => content.ImportFromBriviVel(sourcePath),
            };
            Assert.True(imported);
            using var writer = DataCoreFactory.CreateKeywordLibraryWriter(libraryPath);
            writer.WriteKeywordLibraryData(content);
        }

        using var reread = DataCoreFactory.GetKeywordLibraryContent(libraryPath, null, false);
        // The library name is expected to be the file name without its extension.
        Assert.Equal("keywords", reread.Name);
        // Each parent level is its own entry, so two two-level paths give four keywords. They are
        // sorted ordinally because stored order is not asserted.
        Assert.Equal(new[] { "People", "People|Anna", "Places", "Places|Paris" }, reread.Keywords.OrderBy(k => k, StringComparer.Ordinal));
    }

    [Fact]
    public void KeywordImportRefusesBadIndentation()
    {
        string sourcePath = Path.Combine(m_folder, "bad.txt");
        // The child is indented two tabs under a zero-tab parent, skipping one level.
        File.WriteAllText(sourcePath, "Places\n\t\tParis\n");
        using var content = DataCoreFactory.GetKeywordLibraryContent(Create("k.brivivellibrary", EnumDatabaseType.eCOCKeywordLibrary), null, false);

        var error = Assert.Throws<DataCoreException>(() => content.ImportFromLightroom(sourcePath));

        Assert.Equal((uint)EnumErrorType.kErrorType_DataCore, error.Type);
        Assert.Equal((uint)EnumDataCoreError.kDataCoreError_KeywordLibraryImporterInvalidIndentation, error.Number);
        // The refused import leaves the library empty rather than partly filled.
        Assert.Empty(content.Keywords);
    }

    [Fact]
    public void ErrorsAndVersionsAreReportedAsDataCoreExceptions()
    {
        string path = Create("session.db", EnumDatabaseType.DatabaseTypeSession);
        var exists = Assert.Throws<DataCoreException>(() => Create("session.db", EnumDatabaseType.DatabaseTypeSession));
        Assert.Equal((uint)EnumDataCoreError.kDataCoreError_DocumentAlreadyExists, exists.Number);

        // Passing true here opens the handler read-only, as the expected DatabaseIsReadOnly error
        // on a version update shows.
        using (var handler = DataCoreFactory.CreateDocumentDatabaseHandler(path, true))
        {
            var version = DataCoreFactory.CreateDatabaseVersionInfo("next", "11", "next");
            Assert.Equal((uint)EnumDataCoreError.kDataCoreError_DatabaseIsReadOnly,
                Assert.Throws<DataCoreException>(() => handler.UpdateVersionInfo(version)).Number);
        }

        // Raw version edits drive the checks: 99999 is expected to be refused as unsupported by
        // RunDatabaseCheck.
        Sql(path, "UPDATE ZVERSIONINFO SET ZVERSION = 99999");
        using (var handler = DataCoreFactory.CreateDocumentDatabaseHandler(path, false))
        {
            var tooRecent = Assert.Throws<DataCoreException>(() => handler.RunDatabaseCheck(true));
            Assert.Equal((uint)EnumErrorType.kErrorType_DataCore, tooRecent.Type);
            Assert.Equal((uint)EnumDataCoreError.kDataCoreError_DatabaseVersionIsNotSupported, tooRecent.Number);
        }

        // With 700, AttempFixDatabase is expected to report that the database needs migration.
        Sql(path, "UPDATE ZVERSIONINFO SET ZVERSION = 700");
        using (var handler = DataCoreFactory.CreateDocumentDatabaseHandler(path, false))
        {
            Assert.Equal((uint)EnumDataCoreError.kDataCoreError_DatabaseNeedsMigration,
                Assert.Throws<DataCoreException>(() => handler.AttempFixDatabase()).Number);
        }
    }
}
