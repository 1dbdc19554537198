/*
 * Builds an old-layout session database from a raw SQL script, runs the pre-7 migration on it
 * through DocumentPersistencyHelpers, and checks the result both through a loaded session document
 * and by querying the new file's tables directly. Migrate hands the migration a factory that
 * creates and loads a session document at whatever path it chooses, and a resolver that answers
 * every conflict the same way. One test covers a target name that is already taken, one the full
 * migration of album, folders, counters and capture settings, and one a session stored in a folder
 * whose name contains braces.
 */
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// A session file of the old layout (version 607: the VERSION table, the old capture pilot table) is
/// upgraded to the last old version on a copy and migrated into a new session file: its album with its
/// image, its favourite, capture and selects folders and its counters, capture naming and capture pilot settings.
/// </summary>
public class LegacySessionMigrationTests : DocumentHost
{
    /// <summary>
    /// Entity ids 1 and 2 name the album and folder kinds; ZCOLLECTION row 1 is the album Picks,
    /// rows 2 to 4 are the Favourite, Capture and Selects folders, and the album's one stack links
    /// through ZIMAGEINDEX to Capture/a.jpg. The session row points its capture and move-to columns
    /// at rows 3 and 4 and stores counter 12 with increment 2, which the second test reads back as
    /// the capture and selects folders and the naming counter.
    /// </summary>
    private const string c_oldSession =
        "CREATE TABLE VERSION (NUMBER INTEGER, AUTHOR VARCHAR, FORMAT VARCHAR, COMPATIBILITY VARCHAR);" +
        "INSERT INTO VERSION VALUES (607, '-- Win', '-- Win', '5.2.0 Mac / 4.0.0 Win');" +
        "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);" +
        "INSERT INTO Z_PRIMARYKEY VALUES (1, 'AlbumCollection', 0, 3), (2, 'FolderCollection', 0, 3), (3, 'SmartCollection', 0, 3);" +
        "CREATE TABLE ZCOLLECTION (Z_ENT INTEGER, Z_PK INTEGER PRIMARY KEY, Z_OPT INTEGER, ZSORTORDER VARCHAR, ZSESSION INTEGER, ZNAME VARCHAR, ZFOLDERPATH VARCHAR, ZSEARCHCRITERIA VARCHAR, ZSERVEDBYCAPTUREPILOT BOOL);" +
        "INSERT INTO ZCOLLECTION VALUES (1, 1, 1, NULL, 1, 'Picks', NULL, NULL, 0), (2, 2, 1, NULL, 1, '', '||./Favourite', NULL, 0), (2, 3, 1, NULL, 1, '', '||./Capture', NULL, 0), (2, 4, 1, NULL, 1, '', '||./Selects', NULL, 0);" +
        "CREATE TABLE ZSTACK (Z_PK INTEGER PRIMARY KEY, ZCOLLECTION INTEGER);" +
        "INSERT INTO ZSTACK VALUES (1, 1);" +
        "CREATE TABLE ZIMAGE (Z_PK INTEGER PRIMARY KEY, ZPATH VARCHAR);" +
        "INSERT INTO ZIMAGE VALUES (1, '||./Capture/a.jpg');" +
        "CREATE TABLE ZIMAGEINDEX (ZSTACK INTEGER, ZIMAGE INTEGER);" +
        "INSERT INTO ZIMAGEINDEX VALUES (1, 1);" +
        "CREATE TABLE ZCAPTUREPILOT (ZPASSWORD VARCHAR, ZPORTSETBYUSER BOOL, ZSERVERNAME VARCHAR, ZSERVERPORT INTEGER, ZALLOWCAPTURING BOOL, ZALLOWRATING BOOL, ZALLOWCOLORTAGGING BOOL);" +
        "INSERT INTO ZCAPTUREPILOT VALUES ('secret', 1, 'Studio', 5000, 1, 1, 1);" +
        "CREATE TABLE ZSESSION (Z_ENT INTEGER, Z_PK INTEGER PRIMARY KEY, Z_OPT INTEGER, ZCAPTURECOLLECTION INTEGER, ZMOVETOCOLLECTION INTEGER, ZPROCESSCOLLECTION INTEGER, ZTRASHCOLLECTION INTEGER," +
        " ZCAPTURECOUNTER INTEGER, ZCAPTURECOUNTERINCREMENT INTEGER, ZIMPORTCOUNTER INTEGER, ZIMPORTCOUNTERINCREMENT INTEGER, ZPROCESSCOUNTER INTEGER, ZPROCESSCOUNTERINCREMENT INTEGER," +
        " ZCAPTURENAMINGNAME STRING, ZCAPTURENAMINGFORMAT STRING, ZCAPTURENAMINGTOKENBASEDFORMAT STRING);" +
        "INSERT INTO ZSESSION VALUES (4, 1, 1, 3, 4, NULL, NULL, 12, 2, 0, 1, 0, 1, 'Shoot', '{0}_{1}', NULL);";

    /// <summary>
    /// Writes the script into Shoot.session in the test folder, with argMore run after it in the
    /// same command so a test can alter rows, and returns the file's path.
    /// </summary>
    private string WriteOldSession(string argMore = "")
    {
        string oldFile = Path.Combine(m_folder, "Shoot.session");
        using var connection = new SQLiteConnection("Data Source=" + oldFile);
        connection.Open();
        using var command = new SQLiteCommand(c_oldSession + argMore, connection);
        command.ExecuteNonQuery();
        return oldFile;
    }

    /// <summary>
    /// argNewName is the file name the migration should use, and on return it holds the name it
    /// chose. The factory creates and loads a session at the path the migration gives; callers pass
    /// a null resolver where no conflict should be resolved.
    /// </summary>
    private static bool Migrate(string argOldFile, ref string argNewName, IMigrationConlictResolver argResolver) =>
        DocumentPersistencyHelpers.MigratePre7SessionDatabaseFile(argOldFile, s_author,
            new DocumentMigrationExtraData(new Dictionary<string, float>()), ref argNewName, path =>
            {
                var created = (ISessionDocument)CreateDocument(path, BriviVelDocumentType.Session);
                created.LoadDocument();
                return created;
            }, argResolver);

    /// <summary>
    /// Answers both conflict kinds with the method it was made with and leaves the proposed name
    /// unchanged.
    /// </summary>
    private sealed class Resolver : IMigrationConlictResolver
    {
        private readonly MigrationConflictResolveMethod m_method;
        public Resolver(MigrationConflictResolveMethod argMethod) => m_method = argMethod;
        public MigrationConflictResolveMethod ResolveDatabaseExistsConflict(ref string newFileName) => m_method;
        public MigrationConflictResolveMethod ResolveAlbumImageMissingConflict(ref string imagePath, string containingAlbumName) => m_method;
    }

    [Fact]
    public void ATakenNameStopsTheMigrationOrIsNumberedAsTheResolverSays()
    {
        // Its album has no images: beside another session file the migrated session makes none (see the README).
        string oldFile = WriteOldSession("DELETE FROM ZIMAGEINDEX;");
        // A session migrated before has the name.
        string taken = Path.Combine(m_folder, "Shoot.cosessiondb");
        var before = CreateDocument(taken, BriviVelDocumentType.Session);
        before.LoadDocument();
        before.Dispose();
        // Pooled connections are closed before the length is taken, so the size compared below is
        // that of the closed file.
        SQLiteConnection.ClearAllPools();
        long length = new FileInfo(taken).Length;

        string newName = "Shoot.cosessiondb";
        // With no resolver the taken name stops the migration, and the unchanged length shows the
        // existing session was not overwritten.
        Assert.False(Migrate(oldFile, ref newName, null));
        Assert.Equal(length, new FileInfo(taken).Length);

        // GenerateNewValue makes the migration number the name: Shoot becomes Shoot_1, and the ref
        // parameter returns it.
        Assert.True(Migrate(oldFile, ref newName, new Resolver(MigrationConflictResolveMethod.GenerateNewValue)));
        Assert.Equal("Shoot_1.cosessiondb", newName);
        // Ordinal order puts '.' before '_', so Shoot.cosessiondb and Shoot.session come before
        // Shoot_1.cosessiondb; the old file stays and no other file is made.
        Assert.Equal(new[] { "Shoot.cosessiondb", "Shoot.session", "Shoot_1.cosessiondb" }, Directory.GetFiles(m_folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(length, new FileInfo(taken).Length);
    }

    [Fact]
    public void OldSessionIsMigratedIntoANewSessionFile()
    {
        Directory.CreateDirectory(Path.Combine(m_folder, "Favourite"));
        Directory.CreateDirectory(Path.Combine(m_folder, "Capture"));
        Directory.CreateDirectory(Path.Combine(m_folder, "Selects"));
        using (var bitmap = new Bitmap(40, 30))
            bitmap.Save(Path.Combine(m_folder, "Capture", "a.jpg"), ImageFormat.Jpeg);
        string oldFile = WriteOldSession();

        string newName = "Shoot.cosessiondb";
        Assert.True(Migrate(oldFile, ref newName, null));
        Assert.Equal("Shoot.cosessiondb", newName);
        Assert.Equal(new[] { "Shoot.cosessiondb", "Shoot.session" }, Directory.GetFiles(m_folder).Select(Path.GetFileName).OrderBy(n => n));

        var session = (ISessionDocument)CreateDocument(Path.Combine(m_folder, newName), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
            // Collections load in the background after LoadDocument, so the album is polled for up
            // to 20 seconds before the checks.
            var deadline = DateTime.Now.AddSeconds(20);
            while (!session.Collections.OfType<IAlbumCollection>().Any() && DateTime.Now < deadline)
                Thread.Sleep(50);
            Assert.Single(session.Collections.OfType<IAlbumCollection>(), c => c.Name == "Picks");
            Assert.Equal(12, session.CaptureNamingCounter);
            Assert.Equal(2, session.CaptureNamingCounterIncrement);
            Assert.Equal("Shoot", session.CaptureNamingName);
            Assert.Equal("Studio", session.CapturePilotName);
            Assert.Equal(5000, (int)session.CapturePilotPort);
            // The variant count is read only after collection loading has finished.
            session.WaitForDocumentToCompleteCollectionLoading();
            Assert.Equal(1, session.Collections.OfType<IAlbumCollection>().Single(c => c.Name == "Picks").TotalNumberOfVariants);
            Assert.Equal(new[] { "Capture", "Selects" }, new[] { session.CaptureFolderCollection, session.SelectsFolderCollection }.Select(f => Path.GetFileName(f?.AbsoluteFileSystemPath)));
        }
        finally
        {
            session.Dispose();
        }

        // The album's image and the favourite folder, as stored.
        SQLiteConnection.ClearAllPools();
        // With the session disposed and the pools cleared, the new file is read directly, joining
        // the album, variant and image tables.
        using var stored = new SQLiteConnection("Data Source=" + Path.Combine(m_folder, newName));
        stored.Open();
        using var query = new SQLiteCommand("SELECT i.ZIMAGEFILENAME FROM ZVARIANTINCOLLECTION vc JOIN ZCOLLECTION c ON c.Z_PK = vc.ZCOLLECTION " +
            "JOIN ZVARIANT v ON v.Z_PK = vc.ZVARIANT JOIN ZIMAGE i ON i.Z_PK = v.ZIMAGE WHERE c.ZNAME = 'Picks'", stored);
        Assert.Equal("a.jpg", query.ExecuteScalar());
        // Folder collections are the rows without a name; their relative paths are joined in the
        // order the query returns them, Capture and Selects first, then Favourite.
        using var folders = new SQLiteCommand("SELECT group_concat(p.ZRELATIVEPATH, ';') FROM ZCOLLECTION c JOIN ZPATHLOCATION p ON p.Z_PK = c.ZLOCATION WHERE c.ZNAME IS NULL OR c.ZNAME = ''", stored);
        Assert.Equal("Capture;Selects;Favourite", folders.ExecuteScalar());
    }

    [Fact]
    public void ASessionInAFolderWithBracesIsMigratedWithTheAlbumImageBesideIt()
    {
        // A folder name containing braces; the session file is moved into it and its image path
        // rewritten to '||./a.jpg', so the album image lies beside the session file.
        string folder = Path.Combine(m_folder, "Shoot {1}");
        Directory.CreateDirectory(folder);
        using (var bitmap = new Bitmap(40, 30))
            bitmap.Save(Path.Combine(folder, "a.jpg"), ImageFormat.Jpeg);
        string oldFile = Path.Combine(folder, "Shoot.session");
        File.Move(WriteOldSession("UPDATE ZIMAGE SET ZPATH = '||./a.jpg';"), oldFile);

        string newName = "Shoot.cosessiondb";
        // Migration must succeed here, and the new file, written in that folder, must still link
        // Picks to a.jpg.
        Assert.True(Migrate(oldFile, ref newName, null));

        SQLiteConnection.ClearAllPools();
        using var stored = new SQLiteConnection("Data Source=" + Path.Combine(folder, newName));
        stored.Open();
        using var query = new SQLiteCommand("SELECT i.ZIMAGEFILENAME FROM ZVARIANTINCOLLECTION vc JOIN ZCOLLECTION c ON c.Z_PK = vc.ZCOLLECTION " +
            "JOIN ZVARIANT v ON v.Z_PK = vc.ZVARIANT JOIN ZIMAGE i ON i.Z_PK = v.ZIMAGE WHERE c.ZNAME = 'Picks'", stored);
        Assert.Equal("a.jpg", query.ExecuteScalar());
    }
}
