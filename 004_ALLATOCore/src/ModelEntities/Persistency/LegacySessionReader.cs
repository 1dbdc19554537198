/*
 * Reads a legacy SQLite session database into plain in-memory objects for migration: a list of
 * collection entries (albums, folders, smart albums) and one sealed block of session settings. The
 * constructor checks the file and its version. If the file is older than
 * LatestKnownLegacySessionVersion, Initialize copies it to a uniquely named temp file and runs the
 * stepwise SQL upgrade on that copy, leaving the original untouched. ReadContents must follow a
 * successful Initialize: it loads seven tables into a DataSet over a read-only connection, maps
 * entity numbers to collection kinds, then builds collections and settings from the DataSet.
 * Terminate deletes the temp copy but never the original file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using ALLATO.Core.Interfaces;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// m_workingDatabasePath is the one piece of state that gates the calls: null means not yet
    /// readable. The expected order is constructor, Initialize when NeedsUpgrading is true,
    /// ReadContents, then Terminate.
    /// </summary>
    internal class LegacySessionReader
    {
        /// <summary>
        /// Receives non-fatal problems found while reading. ReadSessionSettings calls it with a
        /// short title and a details text when a stored location id cannot be turned into a path,
        /// and then carries on.
        /// </summary>
        public interface IErrorsSink
        {
            void ReportWarning(String warning, String details);
        }

        /// <summary>
        /// Immutable description of one collection row. Instances come only from the three factory
        /// methods, because the constructor is private, and which properties are filled depends on
        /// EntryType.
        /// </summary>
        public class LegacyCollectionContent
        {
            public enum Type
            {
                Album,
                Folder,
                SmartAlbum
            }

            /// <summary>
            /// Only album entries put paths here; folder and smart album entries keep it empty.
            /// </summary>
            private readonly List<CrossPlatformPath> mImageFiles = new List<CrossPlatformPath>();

            private LegacyCollectionContent()
            {
            }

            public Type EntryType { get; private set; }

            /// <summary>
            /// Set only for folder entries; it stays null for albums and smart albums.
            /// </summary>
            public CrossPlatformPath Path { get; private set; }

            /// <summary>
            /// Folder entries get String.Empty here rather than a stored name.
            /// </summary>
            public String Name { get; private set; }

            public String SortOrder { get; private set; }

            public String SearchCriteria { get; private set; }

            public bool IsCapturePilotServed { get; private set; }

            /// <summary>
            /// Returns the internal list itself through a read-only interface, not a copy.
            /// </summary>
            public IReadOnlyList<CrossPlatformPath> ImageFilesInCollection
            {
                get { return mImageFiles; }
            }

            /// <summary>
            /// imageFiles is enumerated once here by AddRange, so a lazy sequence such as the one
            /// from RetrieveImagesForAlbumCollection does all its lookups at this point. A null
            /// argument gives an empty image list.
            /// </summary>
            public static LegacyCollectionContent AlbumContent(String name, String searchCriteria, String sortOrder, IEnumerable<CrossPlatformPath> imageFiles, bool isCapturePilotServed)
            {
                LegacyCollectionContent newAlbum = new LegacyCollectionContent
                {
                    EntryType = Type.Album,
                    IsCapturePilotServed = isCapturePilotServed,
                    Name = name,
                    SortOrder = sortOrder,
                    SearchCriteria = searchCriteria
                };

                if (imageFiles != null)
                {
                    newAlbum.mImageFiles.AddRange(imageFiles);
                }

                return newAlbum;
            }

            /// <summary>
            /// Builds a folder entry with an empty name and no attached images; only this factory
            /// sets Path.
            /// </summary>
            public static LegacyCollectionContent FolderContent(CrossPlatformPath path, String searchCriteria, String sortOrder, bool isCapturePilotServed)
            {
                return new LegacyCollectionContent
                {
                    EntryType = Type.Folder,
                    IsCapturePilotServed = isCapturePilotServed,
                    Name = String.Empty,
                    Path = path,
                    SearchCriteria = searchCriteria,
                    SortOrder = sortOrder
                };
            }

            /// <summary>
            /// Builds a smart album entry with a name and search criteria but no path and an empty
            /// image list.
            /// </summary>
            public static LegacyCollectionContent SmartAlbumContent(String name, String searchCriteria, String sortOrder, bool isCapturePilotServed)
            {
                return new LegacyCollectionContent
                {
                    EntryType = Type.SmartAlbum,
                    IsCapturePilotServed = isCapturePilotServed,
                    Name = name,
                    SearchCriteria = searchCriteria,
                    SortOrder = sortOrder
                };
            }
        }

        /// <summary>
        /// Holder that is mutable first and frozen later. Each Set method fills one group of
        /// properties after calling ThrowIfSealed, and once Seal has run every Set call throws
        /// InvalidOperationException. Properties that were never set keep their defaults (null, 0
        /// or false).
        /// </summary>
        public class LegacySessionContent
        {
            public CrossPlatformPath SelectsLocation { get; private set; }

            public CrossPlatformPath OutputLocation { get; private set; }

            public CrossPlatformPath CaptureLocation { get; private set; }

            public CrossPlatformPath TrashLocation { get; private set; }

            public String CapturePilotServerPassword { get; private set; }

            public String CapturePilotServerName { get; private set; }

            public bool CapturePilotIsPortSetByUser { get; private set; }

            public ushort CapturePilotPortNumber { get; private set; }

            public int CaptureCounter { get; private set; }

            public int CaptureCounterIncrement { get; private set; }

            public int ImportCounter { get; private set; }

            public int ImportCounterIncrement { get; private set; }

            public int OutputCounter { get; private set; }

            public int OutputCounterIncrement { get; private set; }

            public String CaptureNamingName { get; private set; }

            public String CaptureNamingNameFormat { get; private set; }

            public String CaptureNamingTokenFormat { get; private set; }

            /// <summary>
            /// Only Seal writes this, and nothing sets it back to false.
            /// </summary>
            public bool IsSealed { get; private set; }

            public void SetLoadedLocations(CrossPlatformPath selectsLocation, CrossPlatformPath outputLocation, CrossPlatformPath captureLocation, CrossPlatformPath trashLocation)
            {
                ThrowIfSealed();

                this.SelectsLocation = selectsLocation;
                this.OutputLocation = outputLocation;
                this.CaptureLocation = captureLocation;
                this.TrashLocation = trashLocation;
            }

            public void SetCapturePilotSettings(String serverName, String password, bool isportSetByUser, ushort portNumber)
            {
                ThrowIfSealed();

                this.CapturePilotServerName = serverName;
                this.CapturePilotServerPassword = password;
                this.CapturePilotIsPortSetByUser = isportSetByUser;
                this.CapturePilotPortNumber = portNumber;
            }

            public void SetCaptureNamings(String name, String nameFormat, String tokenName)
            {
                ThrowIfSealed();

                this.CaptureNamingName = name;
                this.CaptureNamingNameFormat = nameFormat;
                this.CaptureNamingTokenFormat = tokenName;
            }

            /// <summary>
            /// The three counter/increment pairs are stored as given. ReadSessionSettings supplies
            /// 0 for a missing counter and 1 for a missing increment.
            /// </summary>
            public void SetSessionCounters(int capture, int captureIncrement, int import, int importIncrement, int output, int outputIncrement)
            {
                ThrowIfSealed();

                this.CaptureCounter = capture;
                this.CaptureCounterIncrement = captureIncrement;
                this.ImportCounter = import;
                this.ImportCounterIncrement = importIncrement;
                this.OutputCounter = output;
                this.OutputCounterIncrement = outputIncrement;
            }

            /// <summary>
            /// ReadSessionSettings calls this after all four groups are set and before handing the
            /// object out.
            /// </summary>
            public void Seal()
            {
                this.IsSealed = true;
            }

            private void ThrowIfSealed()
            {
                if (this.IsSealed)
                {
                    throw new InvalidOperationException("The object has been sealed, no set operations are allowed on this instance.");
                }
            }
        }

        /// <summary>
        /// The only legacy version ReadContents accepts. The constructor rejects any newer file,
        /// and the upgrade loop stops before it would run scripts keyed at this version or above.
        /// </summary>
        public const int LatestKnownLegacySessionVersion = 608;

        /// <summary>
        /// These are the names of the in-memory DataTables filled by ReadDatabese, not of the
        /// SQLite tables. For example, Entities holds rows from Z_PRIMARYKEY and Stacks2 holds rows
        /// from zimageindex.
        /// </summary>
        private const String TABLE_NAME_ENTITIES = "Entities";
        private const String TABLE_NAME_COLLECTIONS = "Collections";
        private const String TABLE_NAME_STACKS = "Stacks";
        private const String TABLE_NAME_STACKS_TO_IMAGES = "Stacks2";
        private const String TABLE_NAME_IMAGES = "Images";
        private const String TABLE_NAME_SESSION = "Session";
        private const String TABLE_NAME_CAPTURE_PILOT = "CapturePilot";

        /// <summary>
        /// The file given to the constructor. Initialize copies from it, and ReadContents uses its
        /// folder to resolve compact paths.
        /// </summary>
        private readonly String m_databasePath;
        /// <summary>
        /// Folder that receives the upgraded copy; Initialize creates it when it is missing.
        /// </summary>
        private readonly String m_tempWorkingDirectoryPath;

        /// <summary>
        /// Null until a readable database is known. It equals m_databasePath when the file was
        /// already at the latest version, or names the temp copy after Initialize succeeds.
        /// Terminate sets it back to null.
        /// </summary>
        private String m_workingDatabasePath;
        /// <summary>
        /// Passed to DocumentInfoProvider each time a file's metadata is read.
        /// </summary>
        private AuthorInfo versionInfo;

        /// <summary>
        /// Throws ArgumentException for a bad path, missing or invalid metadata, or a version above
        /// LatestKnownLegacySessionVersion. A file at exactly that version is used in place, so
        /// NeedsUpgrading is then false and Initialize returns at once without copying.
        /// </summary>
        public LegacySessionReader(String databaseFullPathFileName, String tempWorkingDirectory, AuthorInfo versionInfo, DocumentMigrationExtraData argDocumentMigrationExtraData)
        {
            if (!FileSystemUtilities.IsValidFileSystemPath(databaseFullPathFileName))
            {
                throw new ArgumentException("ERROR : database path is invalid", "databaseFullPathFileName");
            }

            if (!FileSystemUtilities.IsValidFileSystemPath(tempWorkingDirectory))
            {
                throw new ArgumentException("ERROR : temp working path is invalid", "tempWorkingDirectory");
            }

            // Metadata is read from the original file here; the working file is checked again in
            // ReadContents after any upgrade.
            IDocumentFileMetadata sessionDocumentInfo = DocumentInfoProvider.GetDocumentInfo(databaseFullPathFileName, versionInfo, argDocumentMigrationExtraData);
            if (sessionDocumentInfo == null || (!sessionDocumentInfo.IsValid))
            {
                throw new ArgumentException("ERROR : Invalid database");
            }

            if (sessionDocumentInfo.DocumentVersionNumber > LatestKnownLegacySessionVersion)
            {
                throw new ArgumentException("ERROR : Database too new.", "databaseFullPathFileName");
            }

            m_databasePath = databaseFullPathFileName;
            m_tempWorkingDirectoryPath = tempWorkingDirectory;
            this.versionInfo = versionInfo;
            if (sessionDocumentInfo.DocumentVersionNumber == LatestKnownLegacySessionVersion)
            {
                m_workingDatabasePath = m_databasePath;     // database is already the latest legacy version, we don't need to copy it aside
            }
        }

        /// <summary>
        /// True while no working database is set, meaning Initialize still has to copy and upgrade.
        /// After Terminate it is true again.
        /// </summary>
        public bool NeedsUpgrading()
        {
            return m_workingDatabasePath == null;
        }

        /// <summary>
        /// Copies and upgrades the database so that ReadContents can run. Returns false when the
        /// temp folder can't be created or the upgrade reports failure; exceptions from File.Copy
        /// are not caught here. The token, whether passed in or created here, is disposed when the
        /// method returns.
        /// </summary>
        public bool Initialize(OperationProgressToken argProgressToken, DocumentMigrationExtraData argDocumentMigrationExtraData)
        {
            using (OperationProgressToken token = argProgressToken ?? new OperationProgressToken(true))
            {
                // The database is already readable, either in place or from an earlier successful
                // call, so nothing is copied again.
                if (m_workingDatabasePath != null)
                {
                    return true;
                }

                String tempSessionPath = null;

                // initializing
                token.Initialize();
                // Ten steps in all: the count advances by 2 after the folder, 3 after the copy and
                // 5 after the upgrade.
                token.SetProgressInformation(0, 10);

                // create folders
                if (!System.IO.Directory.Exists(m_tempWorkingDirectoryPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(m_tempWorkingDirectoryPath);
                    }
                    catch (Exception e)
                    {
                        // A failure to create the folder is tracked and reported as false rather
                        // than thrown.
                        UserAnalyticsMonitor.TrackException(false, e, "Legacy session reader : Create temp working directory failed.");
                        return false;
                    }
                }

                token.IncrementFinishedSteps(2);

                // copy database
                do
                {
                    // A fresh GUID name is drawn until no file has it, because File.Copy without
                    // overwrite throws on an existing target.
                    tempSessionPath = System.IO.Path.Combine(m_tempWorkingDirectoryPath, Guid.NewGuid().ToString() + ".tmpsessiondb");
                }
                while (System.IO.File.Exists(tempSessionPath));

                // The upgrade below writes only to this copy, so the source file is left as it
                // was.
                System.IO.File.Copy(m_databasePath, tempSessionPath);

                token.IncrementFinishedSteps(3);

                // upgrade database
                if (!UpgradeDatabaseToMostRecentLegacyVersion(tempSessionPath, versionInfo, argDocumentMigrationExtraData))
                {
                    // The working path stays null here, so ReadContents will still refuse to run.
                    return false;
                }

                token.IncrementFinishedSteps(5);

                // done
                m_workingDatabasePath = tempSessionPath;
                // Set only after the upgrade succeeded; this is what lets ReadContents and
                // Terminate act on the copy.
                return true;
            }
        }

        /// <summary>
        /// Deletes the temp copy and clears the working path. It does nothing before Initialize, or
        /// when the original was used in place, so the source file is never deleted. A failed
        /// delete is logged and tracked, and the path is cleared anyway.
        /// </summary>
        public void Terminate()
        {
            if (m_workingDatabasePath == null || FileSystemUtilities.ArePathsEqual(m_workingDatabasePath, m_databasePath))
            {
                return;
            }

            try
            {
                if (System.IO.File.Exists(m_workingDatabasePath))
                {
                    System.IO.File.Delete(m_workingDatabasePath);
                }
            }
            catch (Exception e)
            {
                UserAnalyticsMonitor.TrackException(false, e, "Legacy database reader : deleting temp working file");
                LogReaderMessage("ERROR : Failed to delete temp working file {0} : {1}", e, e.Message);
            }

            m_workingDatabasePath = null;
        }

        /// <summary>
        /// Builds the collection list and session settings from the working database. Throws
        /// InvalidOperationException before initialization. Otherwise a wrong version or an
        /// exception gives false with both out values null; a false from the readout itself returns
        /// whatever the readout put into them.
        /// </summary>
        public bool ReadContents(
            IErrorsSink argErrorsSink,
            DocumentMigrationExtraData argDocumentMigrationExtraData,
            OperationProgressToken argProgressToken,
            CancellationToken cancellationToken,
            out List<LegacyCollectionContent> argSessionCollections,
            out LegacySessionContent argSessionContents)
        {
            if (m_workingDatabasePath == null)
            {
                throw new InvalidOperationException("ERROR : Reader must be initialized first.");
            }

            // The working file must carry exactly LatestKnownLegacySessionVersion, so only a file
            // stamped with that number is read.
            IDocumentFileMetadata sessionDocumentInfo = DocumentInfoProvider.GetDocumentInfo(m_workingDatabasePath, versionInfo, argDocumentMigrationExtraData);
            if ((sessionDocumentInfo == null) || (sessionDocumentInfo.DocumentVersionNumber != LatestKnownLegacySessionVersion))
            {
                argSessionCollections = null;
                argSessionContents = null;

                // A missing metadata object is logged as version 0.
                LogReaderMessage(
                    "ERROR : Unexpected Database Version Number [got : {0} ; expected : {1}], unable to migrate",
                    sessionDocumentInfo == null ? 0 : sessionDocumentInfo.DocumentVersionNumber, LatestKnownLegacySessionVersion);

                return false;
            }

            try
            {
                using (OperationProgressToken token = argProgressToken ?? new OperationProgressToken(true))
                {
                    // Compact paths are resolved against the original file's folder, not the temp
                    // folder that holds the copy.
                    return ReadoutLegacyDatabaseData(m_workingDatabasePath, System.IO.Path.GetDirectoryName(m_databasePath), token, cancellationToken, argErrorsSink, out argSessionCollections, out argSessionContents);
                }
            }
            catch (Exception e)
            {
                UserAnalyticsMonitor.TrackException(false, e, "Legacy Session Reader : readout of database failed");
                LogReaderMessage("ERROR : Readout of database failed : {0} - {1}", e, e.Message);
            }

            argSessionCollections = null;
            argSessionContents = null;
            return false;
        }

#region Database Upgrade

        /// <summary>
        /// Batch for version 4. One command text holds two CREATE TABLE statements, and the SQLite
        /// provider executes each semicolon-separated statement in turn.
        /// </summary>
        private const String SQL_CREATE_RECIPE_TABLES =
            "CREATE TABLE ZXENABLEDOUTPUTRECIPE (Z_ENT INTEGER, Z_PK INTEGER PRIMARY KEY, Z_OPT INTEGER, ZNAME VARCHAR); CREATE TABLE ZXSESSION (Z_ENT INTEGER, Z_PK INTEGER PRIMARY KEY, Z_OPT INTEGER, ZSESSIONUUID VARCHAR, ZSELECTEDRECIPENAME VARCHAR);";

        /// <summary>
        /// Registers entity numbers 20 and 21 in Z_PRIMARYKEY alongside the tables above. The
        /// version-5 batch later deletes every Z_PRIMARYKEY row with Z_ENT of 20 or more, which
        /// removes these two rows again.
        /// </summary>
        private const String SQL_INSERT_RECIPE_PRIMARY_KEYS =
            "INSERT INTO Z_PRIMARYKEY VALUES(20, 'XEnabledOutputRecipe', 0, 0); INSERT INTO Z_PRIMARYKEY VALUES(21, 'XSession', 0, 0);";

#region Schema Update sections

        /// <summary>
        /// Returns false if the metadata can't be read, and true with no work if the file is
        /// already at or above the latest version. Otherwise it opens a read-write connection and
        /// returns the result of LegacyDatabaseUpgrade.
        /// </summary>
        private static bool UpgradeDatabaseToMostRecentLegacyVersion(String databasePath, AuthorInfo versionInfo, DocumentMigrationExtraData argDocumentMigrationExtraData)
        {
            IDocumentFileMetadata documentInfo = DocumentInfoProvider.GetDocumentInfo(databasePath, versionInfo, argDocumentMigrationExtraData);

            if (documentInfo == null)
            {
                return false;
            }

            if (documentInfo.DocumentVersionNumber >= LatestKnownLegacySessionVersion)
            {
                return true;
            }

            using (SQLiteConnection connection = new SQLiteConnection("data source=" + databasePath + ";useutf8encoding=True"))
            {
                connection.Open();

                return LegacyDatabaseUpgrade(documentInfo.DocumentVersionNumber, connection);
            }
        }

        /// <summary>
        /// Builds every upgrade command up front, bound to the given connection, keyed by the
        /// version a batch upgrades from. Keys are added in ascending order, which
        /// LegacyDatabaseUpgrade relies on when it walks Keys by position to find the next version.
        /// The caller owns the commands and must dispose them.
        /// </summary>
        private static Dictionary<long, SQLiteCommand[]> GetLegacyDatabaseUpgradeScriptsDictionary(SQLiteConnection connection)
        {
            Dictionary<long, SQLiteCommand[]> commands = new Dictionary<long, SQLiteCommand[]>();

            // alter capturepilot table to include access
            SQLiteCommand versionCommand1 = SQLiteCommandFactory.create("ALTER TABLE ZCAPTUREPILOT ADD ZALLOWIMAGEADJUSTMENTS BOOL", connection);
            // ALTER TABLE ADD gives the new column NULL on existing rows, so each UPDATE that
            // follows an ALTER sets the new permission to 1 on every existing capture pilot row.
            SQLiteCommand commandUpdateVersion1 = SQLiteCommandFactory.create("UPDATE ZCAPTUREPILOT SET ZALLOWIMAGEADJUSTMENTS=1", connection);
            SQLiteCommand versionCommand2 = SQLiteCommandFactory.create("ALTER TABLE ZCAPTUREPILOT ADD ZALLOWCAPTURING BOOL", connection);
            SQLiteCommand commandUpdateVersion2 = SQLiteCommandFactory.create("UPDATE ZCAPTUREPILOT SET ZALLOWCAPTURING=1", connection);
            SQLiteCommand versionCommand3a = SQLiteCommandFactory.create("ALTER TABLE ZCAPTUREPILOT ADD ZALLOWRATING BOOL", connection);
            SQLiteCommand versionCommand3b = SQLiteCommandFactory.create("ALTER TABLE ZCAPTUREPILOT ADD ZALLOWCOLORTAGGING BOOL", connection);
            SQLiteCommand commandUpdateVersion3 = SQLiteCommandFactory.create("UPDATE ZCAPTUREPILOT SET ZALLOWRATING=1, ZALLOWCOLORTAGGING=1", connection);

            // adds Token capture naming format to session
            SQLiteCommand versionCommand4 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZCAPTURENAMINGTOKENBASEDFORMAT STRING", connection);

            // The version-601 batch creates the table with only four base columns and then inserts
            // a default row; the 604, 605 and 607 batches add the permission columns later.
            SQLiteCommand versionCommand5 =
                SQLiteCommandFactory.create(
@"CREATE TABLE ZCAPTUREPILOT (ZPASSWORD VARCHAR, ZPORTSETBYUSER BOOL, ZSERVERNAME VARCHAR, ZSERVERPORT INTEGER);",
            connection);

            // A single row with null server name and password, port 0, and the port not set by the
            // user. ReadSessionSettings reads only the first row of this table.
            SQLiteCommand versionCommand6 = SQLiteCommandFactory.create(@"INSERT INTO ZCAPTUREPILOT VALUES(NULL, 0, NULL, 0);", connection);

            SQLiteCommand versionCommand7 = SQLiteCommandFactory.create("ALTER TABLE ZCOLLECTION ADD ZSERVEDBYCAPTUREPILOT BOOL", connection);

            SQLiteCommand versionCommand8 = SQLiteCommandFactory.create("ALTER TABLE VERSION ADD AUTHOR VARCHAR", connection);

            SQLiteCommand versionCommand9 = SQLiteCommandFactory.create("ALTER TABLE VERSION ADD FORMAT VARCHAR", connection);

            SQLiteCommand versionCommand10 = SQLiteCommandFactory.create("ALTER TABLE VERSION ADD COMPATIBILITY VARCHAR", connection);

            SQLiteCommand versionCommand11 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZCAPTURENAMINGNAME STRING", connection);
            SQLiteCommand versionCommand14 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZCAPTURENAMINGFORMAT STRING", connection);

            SQLiteCommand versionCommand15 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZCAPTURECOUNTERINCREMENT INTEGER", connection);
            SQLiteCommand versionCommand16 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZPROCESSCOUNTERINCREMENT INTEGER", connection);
            SQLiteCommand versionCommand17 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZIMPORTCOUNTERINCREMENT INTEGER", connection);

            SQLiteCommand versionCommand18 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZCAPTURECOUNTER INTEGER", connection);
            SQLiteCommand versionCommand19 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZPROCESSCOUNTER INTEGER", connection);
            SQLiteCommand versionCommand20 = SQLiteCommandFactory.create("ALTER TABLE ZSESSION ADD ZIMPORTCOUNTER INTEGER", connection);

            SQLiteCommand versionCommand21 = SQLiteCommandFactory.create(SQL_CREATE_RECIPE_TABLES, connection);
            SQLiteCommand versionCommand22 = SQLiteCommandFactory.create(SQL_INSERT_RECIPE_PRIMARY_KEYS, connection);

            // IF EXISTS lets the version-5 batch run on files that never had these tables.
            SQLiteCommand versionCommand23 = SQLiteCommandFactory.create(@"DROP TABLE IF EXISTS ZRECIPE", connection);
            SQLiteCommand versionCommand24 = SQLiteCommandFactory.create(@"DROP TABLE IF EXISTS ZRECIPESELECTED", connection);
            SQLiteCommand versionCommand25 = SQLiteCommandFactory.create(@"DELETE FROM Z_PRIMARYKEY WHERE Z_ENT >= 20", connection);

            commands.Add(4, new[] { versionCommand21, versionCommand22 });
            commands.Add(5, new[] { versionCommand23, versionCommand24, versionCommand25 });
            commands.Add(6, new[] { versionCommand18, versionCommand19 });
            commands.Add(7, new[] { versionCommand20 });
            commands.Add(8, new[] { versionCommand15, versionCommand16, versionCommand17 });
            commands.Add(9, new[] { versionCommand11, versionCommand14 });
            commands.Add(10, new[] { versionCommand8, versionCommand9, versionCommand10 });
            // An empty batch: a version-11 file still finds its key, runs nothing inside its
            // transaction, and steps on to 601.
            commands.Add(11, new SQLiteCommand[0]);
            commands.Add(601, new[] { versionCommand5, versionCommand6, versionCommand7 });
            commands.Add(603, new[] { versionCommand4 });
            commands.Add(604, new[] { versionCommand3a, versionCommand3b, commandUpdateVersion3 });
            commands.Add(605, new[] { versionCommand2, commandUpdateVersion2 });
            commands.Add(607, new[] { versionCommand1, commandUpdateVersion1 });

            return commands;
        }

        /// <summary>
        /// Runs each batch from the matching version upward, then stamps the file with
        /// LatestKnownLegacySessionVersion. Returns true only if at least one batch ran. A version
        /// below every key (under 4) finds no starting key and returns false. SQL errors propagate
        /// to the caller, and the finally block disposes all commands either way.
        /// </summary>
        private static bool LegacyDatabaseUpgrade(long fromDatabaseVersion, SQLiteConnection connection)
        {
            bool databaseBatchModified = false;
            Dictionary<long, SQLiteCommand[]> commands = null;
            try
            {
                commands = GetLegacyDatabaseUpgradeScriptsDictionary(connection);

                // The keys are copied into an array so that the next version can be found by
                // index.
                long[] upgradeVersions = new long[commands.Count];
                commands.Keys.CopyTo(upgradeVersions, 0);
                int index = -1;

                // Keeps the last key that is not above the file's version. For a file at 603,
                // every key up to 601 qualifies and so does 603, so index ends at 9 and the start
                // version is 603.
                for (int a = 0; a < upgradeVersions.Length; a++)
                {
                    if (upgradeVersions[a] <= fromDatabaseVersion)
                    {
                        index = a;
                    }
                }

                if (index > -1)
                {
                    fromDatabaseVersion = upgradeVersions[index];
                }

                // Each pass runs one batch inside its own transaction and then steps to the next
                // key. From 603 it runs the 603, 604, 605 and 607 batches in turn. After 607,
                // ++index is 13, past the end, so the version becomes -1, ContainsKey fails and
                // the loop ends.
                while (commands.ContainsKey(fromDatabaseVersion) && fromDatabaseVersion < LatestKnownLegacySessionVersion)
                {
                    using (SQLiteCommand beginTransaction = SQLiteCommandFactory.create("BEGIN TRANSACTION", connection))
                    {
                        beginTransaction.ExecuteNonQuery();
                    }

                    foreach (SQLiteCommand sqLiteCommand in commands[fromDatabaseVersion])
                    {
                        sqLiteCommand.ExecuteNonQuery();
                    }

                    try
                    {
                        // Reading past the last key throws IndexOutOfRangeException, which is
                        // turned into -1; no key matches -1, so the loop ends.
                        fromDatabaseVersion = upgradeVersions[++index];
                    }
                    catch (Exception)
                    {
                        fromDatabaseVersion = -1;
                    }

                    databaseBatchModified = true;

                    using (SQLiteCommand commit = SQLiteCommandFactory.create("COMMIT", connection))
                    {
                        commit.ExecuteNonQuery();
                    }
                }

                // The version row is rewritten once, after all batches, with the latest number and
                // fixed author, format and compatibility strings. The version-10 batch is the one
                // that adds those three columns.
                if (databaseBatchModified)
                {
                    using (SQLiteCommand updateVersionInDatabase = SQLiteCommandFactory.create("UPDATE VERSION SET NUMBER = @NUMBER, AUTHOR = @AUTHOR, FORMAT = @FORMAT, COMPATIBILITY = @COMPATIBILITY", connection))
                    {
                        updateVersionInDatabase.Parameters.Add("NUMBER", DbType.Object);
                        updateVersionInDatabase.Parameters.Add("AUTHOR", DbType.Object);
                        updateVersionInDatabase.Parameters.Add("FORMAT", DbType.Object);
                        updateVersionInDatabase.Parameters.Add("COMPATIBILITY", DbType.Object);
                        updateVersionInDatabase.Parameters["NUMBER"].Value = LatestKnownLegacySessionVersion;
                        updateVersionInDatabase.Parameters["AUTHOR"].Value = "-- Win";
                        updateVersionInDatabase.Parameters["FORMAT"].Value = "-- Win";
                        updateVersionInDatabase.Parameters["COMPATIBILITY"].Value = "5.2.0 Mac / 4.0.0 Win";
                        updateVersionInDatabase.ExecuteNonQuery();

                        return true;
                    }
                }

                return false;
            }
            finally
            {
                if (commands != null)
                {
                    // Gathers the commands from every batch, skipping null entries, and disposes
                    // each one. Each command appears in exactly one batch, so none is disposed
                    // twice.
                    foreach (SQLiteCommand sqLiteCommand in commands.Values.SelectMany(commands => commands.Where(sqLiteCommand => sqLiteCommand != null)))
                    {
                        sqLiteCommand.Dispose();
                    }

                    commands.Clear();
                }
            }
        }

#endregion

#endregion

        /// <summary>
        /// The prefixed text is passed to String.Format as a format string, so literal braces in a
        /// message would need escaping. Every message, error or not, is logged at Information level
        /// under the migration tag.
        /// </summary>
        private static void LogReaderMessage(String message, params Object[] args)
        {
            Log.LogLine(Log.TraceLevel.Information, Log.TraceTag.MigrationProgress, String.Format("LEGACY SESSION READER: " + message, args));
        }

        /// <summary>
        /// Loads the DataSet, builds the entity map, then reads collections and session settings.
        /// Any exception is logged and gives false, and so does cancellation. Both out values are
        /// reset to null first so that an early exit leaves no stale results.
        /// </summary>
        private static bool ReadoutLegacyDatabaseData(String sourceDatabasePath,
            String originalDatabasePath,
            OperationProgressToken progressToken,
            CancellationToken cancellationToken,
            IErrorsSink errorsSink,
            out List<LegacyCollectionContent> oldDatabaseCollections,
            out LegacySessionContent legacysessionContent)
        {
            oldDatabaseCollections = null;
            legacysessionContent = null;

            using (progressToken)
            {
                try
                {
                    // The stages below ask for sub-operation tokens 0 to 3 in turn: loading
                    // tables, mapping entities, reading collections and reading session settings.
                    progressToken.Initialize(new byte[] { 50, 5, 30, 15 });

                    using (DataSet dataset = ReadDatabese(sourceDatabasePath, progressToken.GetSubOperationToken(0), cancellationToken))
                    {
                        // ReadDatabese returns null when cancelled, so this check has to come
                        // before anything touches the dataset.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        // Read Entities so we can distinguish between all collections
                        Dictionary<long, LegacyCollectionContent.Type> entitiesMap = new Dictionary<long, LegacyCollectionContent.Type>();

                        // Maps each Z_ENT number to a collection kind by its lower-cased Z_NAME,
                        // and both regular and temp folder collections become Folder. Names not
                        // listed stay out of the map, and ReadCollectionsContent then skips rows
                        // of those entities.
                        using (progressToken.GetSubOperationToken(1))
                        {
                            foreach (DataRow row in dataset.Tables[TABLE_NAME_ENTITIES].AsEnumerable())
                            {
                                // The adapter named the columns z_ent and z_name.
                                // DataColumnCollection falls back to a case-insensitive match, so
                                // these upper-case names still resolve.
                                long zEnt = row.Field<long>("Z_ENT");

                                switch (row.Field<String>("Z_NAME").ToLowerInvariant())
                                {
                                    case "albumcollection":
                                        entitiesMap[zEnt] = LegacyCollectionContent.Type.Album;
                                        break;
                                    case "smartcollection":
                                        entitiesMap[zEnt] = LegacyCollectionContent.Type.SmartAlbum;
                                        break;
                                    case "foldercollection":
                                        entitiesMap[zEnt] = LegacyCollectionContent.Type.Folder;
                                        break;
                                    case "tempfoldercollection":
                                        entitiesMap[zEnt] = LegacyCollectionContent.Type.Folder;
                                        break;
                                }
                            }
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        // && short-circuits, so session settings are read only when the
                        // collections were read. A false from ReadSessionSettings still leaves the
                        // collection list in its out parameter.
                        return ReadCollectionsContent(dataset, progressToken.GetSubOperationToken(2), cancellationToken, entitiesMap, originalDatabasePath, out oldDatabaseCollections) &&
                               ReadSessionSettings(dataset, progressToken.GetSubOperationToken(3), cancellationToken, originalDatabasePath, errorsSink, out legacysessionContent);
                    }
                }
                catch (Exception e)
                {
                    LogReaderMessage("ERROR : Exception while reading original database : {0} , {1}", e, e.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Builds the sealed settings from the first Session row and the first CapturePilot row in
        /// seven progress steps: four locations, counters, naming and capture pilot. Cancellation
        /// between groups returns false. Any exception, such as an empty table or a null port
        /// column, is logged and returns false.
        /// </summary>
        private static bool ReadSessionSettings(DataSet ds, OperationProgressToken progressToken, CancellationToken cancellationToken, String databaseDirectoryPath, IErrorsSink errorsSink, out LegacySessionContent legacysessionContent)
        {
            legacysessionContent = null;

            try
            {
                using (progressToken)
                {
                    if (ds == null)
                    {
                        return false;
                    }

                    progressToken.Initialize();
                    progressToken.SetProgressInformation(0, 7);

                    // Rows[0] throws on an empty table, and the catch below turns that into false.
                    DataRow sessionRow = ds.Tables[TABLE_NAME_SESSION].Rows[0];

                    if (sessionRow == null)
                    {
                        return false;
                    }

                    LegacySessionContent session = new LegacySessionContent();

                    // Session Locations
                    {
                        // Each location column holds a collection id. A null id just gives a null
                        // path, but a stored id that can't be resolved gives a null path plus a
                        // warning sent to the errors sink.
                        long? captureCollectionDBId = sessionRow.Field<long?>("ZCAPTURECOLLECTION");
                        CrossPlatformPath captureCollection = GetCollectionPathForId(ds.Tables[TABLE_NAME_COLLECTIONS], captureCollectionDBId, databaseDirectoryPath);
                        if (captureCollectionDBId.HasValue && captureCollection == null)
                        {
                            errorsSink.ReportWarning("Restoring Capture Folder", "The migration process could not restore the capture folder");
                        }

                        progressToken.IncrementFinishedSteps();

                        long? selectsCollectionDBId = sessionRow.Field<long?>("ZMOVETOCOLLECTION");
                        CrossPlatformPath selectsCollection = GetCollectionPathForId(ds.Tables[TABLE_NAME_COLLECTIONS], selectsCollectionDBId, databaseDirectoryPath);
                        if (selectsCollectionDBId.HasValue && selectsCollection == null)
                        {
                            errorsSink.ReportWarning("Restoring Selects Folder", "The migration process could not restore the selects folder");
                        }

                        progressToken.IncrementFinishedSteps();

                        long? outputCollectionDBId = sessionRow.Field<long?>("ZPROCESSCOLLECTION");
                        CrossPlatformPath outputCollection = GetCollectionPathForId(ds.Tables[TABLE_NAME_COLLECTIONS], outputCollectionDBId, databaseDirectoryPath);
                        if (outputCollectionDBId.HasValue && outputCollection == null)
                        {
                            errorsSink.ReportWarning("Restoring Output Folder", "The migration process could not restore the output folder");
                        }

                        progressToken.IncrementFinishedSteps();

                        long? trashCollectionDBId = sessionRow.Field<long?>("ZTRASHCOLLECTION");
                        CrossPlatformPath trashCollection = GetCollectionPathForId(ds.Tables[TABLE_NAME_COLLECTIONS], trashCollectionDBId, databaseDirectoryPath);
                        if (trashCollectionDBId.HasValue && trashCollection == null)
                        {
                            errorsSink.ReportWarning("Restoring Trash Folder", "The migration process could not restore the trash folder");
                        }

                        progressToken.IncrementFinishedSteps();

                        // The argument order is selects, output, capture, trash, which is not the
                        // order the locations were read in.
                        session.SetLoadedLocations(selectsCollection, outputCollection, captureCollection, trashCollection);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }
                    }

                    // Session Numeral Counters
                    {
                        // These columns are added by the version-6, 7 and 8 batches and are NULL
                        // on rows that existed before. A missing counter therefore starts at 0 and
                        // a missing increment at 1, and each long value is cast down to int.
                        int captureCounter = (int) (sessionRow.Field<long?>("ZCAPTURECOUNTER") ?? 0L);
                        int captureCounterIncrement = (int) (sessionRow.Field<long?>("ZCAPTURECOUNTERINCREMENT") ?? 1L);

                        int importCounter = (int) (sessionRow.Field<long?>("ZIMPORTCOUNTER") ?? 0L);
                        int importCounterIncrement = (int) (sessionRow.Field<long?>("ZIMPORTCOUNTERINCREMENT") ?? 1L);

                        // The PROCESS columns feed the output counter pair of
                        // LegacySessionContent.
                        int processCounter = (int) (sessionRow.Field<long?>("ZPROCESSCOUNTER") ?? 0L);
                        int processCounterIncrement = (int) (sessionRow.Field<long?>("ZPROCESSCOUNTERINCREMENT") ?? 1L);

                        session.SetSessionCounters(captureCounter, captureCounterIncrement, importCounter, importCounterIncrement, processCounter, processCounterIncrement);

                        progressToken.IncrementFinishedSteps();
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // File Naming Settings
                    {
                        // The naming columns added by the version-9 and 603 batches are NULL on
                        // older rows, and nulls are stored as they are.
                        String migratedCaptureNamingName = sessionRow.Field<String>("ZCAPTURENAMINGNAME");
                        String migratedCaptureNamingFormat = sessionRow.Field<String>("ZCAPTURENAMINGFORMAT");
                        String migratedCaptureNamingTokenFormat = sessionRow.Field<String>("ZCAPTURENAMINGTOKENBASEDFORMAT");

                        session.SetCaptureNamings(migratedCaptureNamingName, migratedCaptureNamingFormat, migratedCaptureNamingTokenFormat);

                        progressToken.IncrementFinishedSteps();
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    // Capture Pilot
                    {
                        // Only the first row is read. Field<long> and Field<bool> throw on a null
                        // value, which ends in the catch and a false result. The port is cast from
                        // the stored 64-bit integer down to 16 bits.
                        DataRow captureRow = ds.Tables[TABLE_NAME_CAPTURE_PILOT].Rows[0];

                        String capturePilotServerName = captureRow.Field<String>("ZSERVERNAME");
                        String capturePilotServerPassword = captureRow.Field<String>("ZPASSWORD");
                        UInt16 capturePilotServerPort = (UInt16)captureRow.Field<long>("ZSERVERPORT");
                        bool capturePilotServerPortSetByUser = captureRow.Field<bool>("ZPORTSETBYUSER");

                        session.SetCapturePilotSettings(capturePilotServerName, capturePilotServerPassword, capturePilotServerPortSetByUser, capturePilotServerPort);

                        progressToken.IncrementFinishedSteps();
                    }

                    // Sealed before it is handed out, so any later Set call on it throws.
                    session.Seal();

                    legacysessionContent = session;
                    return true;
                }
            }
            catch (Exception e)
            {
                LogReaderMessage("ERROR : Exception while loading legacy session settings : {0} ({1})", e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves a collection id to its folder path through the Collections table. Returns null
        /// for a null id, for an id with no row, or for a blank ZFOLDERPATH. Otherwise the compact
        /// path is expanded against the given folder.
        /// </summary>
        private static CrossPlatformPath GetCollectionPathForId(DataTable collectionsTable, long? collectionId, String databaseDirectoryPath)
        {
            if (!collectionId.HasValue)
            {
                return null;
            }

            // This scans the whole table on each lookup, and the first row whose Z_PK matches
            // wins.
            DataRow row = (collectionsTable.AsEnumerable().FirstOrDefault(r => r.Field<long>("Z_PK") == collectionId));

            if (row == null)
            {
                return null;
            }

            String path = row.Field<String>("ZFOLDERPATH");

            if (!String.IsNullOrWhiteSpace(path))
            {
                return CrossPlatformPathUtilities.CrossPlatformPathFromCompact(path, false, databaseDirectoryPath);
            }

            return null;
        }

        /// <summary>
        /// Copies seven legacy tables into a new DataSet in eight progress steps: one for creating
        /// the tables and one per fill. Returns null as soon as cancellation is seen between fills,
        /// and the caller must check for that. Exceptions from a fill propagate after the
        /// connection is closed.
        /// </summary>
        private static DataSet ReadDatabese(String sourceDatabasePath, OperationProgressToken progressToken, CancellationToken cancellationToken)
        {
            using (progressToken)
            {
                progressToken.Initialize();
                progressToken.SetProgressInformation(0, 8);

                DataSet dataset = new DataSet();

                // Read Only=True keeps this readout from changing the working copy.
                using (SQLiteConnection connection = new SQLiteConnection("data source=" + sourceDatabasePath + ";useutf8encoding=True;Read Only=True"))
                {
                    dataset.Tables.Add(new DataTable(TABLE_NAME_ENTITIES));
                    dataset.Tables.Add(new DataTable(TABLE_NAME_COLLECTIONS));
                    dataset.Tables.Add(new DataTable(TABLE_NAME_STACKS));
                    dataset.Tables.Add(new DataTable(TABLE_NAME_STACKS_TO_IMAGES));
                    dataset.Tables.Add(new DataTable(TABLE_NAME_IMAGES));
                    dataset.Tables.Add(new DataTable(TABLE_NAME_SESSION));
                    dataset.Tables.Add(new DataTable(TABLE_NAME_CAPTURE_PILOT));

                    progressToken.IncrementFinishedSteps();

                    try
                    {
                        // Only the entity number and name are needed to map entities to collection
                        // kinds.
                        using (SQLiteDataAdapter entityInfo = new SQLiteDataAdapter("select z_ent, z_name from Z_PRIMARYKEY", connection))
                        {
                            entityInfo.Fill(dataset.Tables[TABLE_NAME_ENTITIES]);
                        }

                        progressToken.IncrementFinishedSteps();

                        // The column list is fixed, and zservedbycapturepilot exists only after
                        // the version-601 batch, so this query needs the upgraded schema.
                        using (SQLiteDataAdapter collectionInfo = new SQLiteDataAdapter("SELECT z_ent, z_pk, zsortorder, zsession, zname, zfolderpath, zsearchcriteria, zservedbycapturepilot  FROM ZCOLLECTION", connection))
                        {
                            collectionInfo.Fill(dataset.Tables[TABLE_NAME_COLLECTIONS]);
                        }

                        progressToken.IncrementFinishedSteps();

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        using (SQLiteDataAdapter stackz = new SQLiteDataAdapter("select z_pk, zcollection from ZSTACK", connection))
                        {
                            stackz.Fill(dataset.Tables[TABLE_NAME_STACKS]);
                        }

                        progressToken.IncrementFinishedSteps();

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        using (SQLiteDataAdapter stacks2Resolver = new SQLiteDataAdapter("select zstack, zimage from zimageindex", connection))
                        {
                            stacks2Resolver.Fill(dataset.Tables[TABLE_NAME_STACKS_TO_IMAGES]);
                        }

                        progressToken.IncrementFinishedSteps();

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        using (SQLiteDataAdapter imageInfo = new SQLiteDataAdapter("select z_pk, zpath from ZIMAGE", connection))
                        {
                            imageInfo.Fill(dataset.Tables[TABLE_NAME_IMAGES]);
                        }

                        progressToken.IncrementFinishedSteps();

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        // select * also brings in the permission columns the upgrades added,
                        // though ReadSessionSettings reads only the four base ones.
                        using (SQLiteDataAdapter capturePilotInfo = new SQLiteDataAdapter("select * from ZCAPTUREPILOT", connection))
                        {
                            capturePilotInfo.Fill(dataset.Tables[TABLE_NAME_CAPTURE_PILOT]);
                        }

                        progressToken.IncrementFinishedSteps();

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        using (SQLiteDataAdapter sessionInfo = new SQLiteDataAdapter("select * from ZSESSION", connection))
                        {
                            sessionInfo.Fill(dataset.Tables[TABLE_NAME_SESSION]);
                        }

                        progressToken.IncrementFinishedSteps();
                    }
                    finally
                    {
                        connection.Close();
                    }
                }

                return dataset;
            }
        }

        /// <summary>
        /// Turns each Collections row that belongs to a session and has a mapped entity kind into a
        /// LegacyCollectionContent. The progress total is the row count, but skipped rows don't
        /// advance it. Returns false only for null input or cancellation, and the list stays null
        /// in those cases.
        /// </summary>
        private static bool ReadCollectionsContent(DataSet ds, OperationProgressToken progressToken, CancellationToken cancellationToken, IDictionary<long, LegacyCollectionContent.Type> entitiesMap, String databasePath, out List<LegacyCollectionContent> oldDatabaseCollections)
        {
            using (progressToken)
            {
                oldDatabaseCollections = null;

                if (ds == null || entitiesMap == null)
                {
                    return false;
                }

                List<LegacyCollectionContent> collections = new List<LegacyCollectionContent>();

                progressToken.Initialize();
                progressToken.SetProgressInformation(0, ds.Tables[TABLE_NAME_COLLECTIONS].Rows.Count);

                foreach (DataRow row in ds.Tables[TABLE_NAME_COLLECTIONS].AsEnumerable())
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    long? zSession = row.Field<long?>("ZSESSION");

                    // Rows with no session or with a ZSESSION of -1 are skipped.
                    if (!zSession.HasValue || zSession == -1)
                    {
                        continue;
                    }

                    long zEnt = row.Field<long>("Z_ENT");

                    // Entities that are not in the map, meaning any name other than the four
                    // mapped ones, are skipped.
                    if (!entitiesMap.ContainsKey(zEnt))
                    {
                        continue;
                    }

                    LegacyCollectionContent.Type entityType = entitiesMap[zEnt];

                    // we got a collection
                    String search = row.Field<String>("ZSEARCHCRITERIA");
                    String sortOrder = row.Field<String>("ZSORTORDER");
                    String name = row.Field<String>("ZNAME");
                    String folderPath = row.Field<String>("ZFOLDERPATH");
                    long id = row.Field<long>("Z_PK");
                    bool servedByCapturePilot = false;
                    // A null served flag counts as false.
                    bool? dummy = row.Field<bool?>("zservedbycapturepilot");

                    if (dummy != null)
                    {
                        servedByCapturePilot = (bool)dummy;
                    }

                    LegacyCollectionContent content;
                    switch (entityType)
                    {
                        case LegacyCollectionContent.Type.Album:
                            // The lazy image sequence is walked inside AlbumContent, while the
                            // DataSet is still alive.
                            IEnumerable<CrossPlatformPath> inputStackImages = RetrieveImagesForAlbumCollection(ds, id, databasePath);
                            content = LegacyCollectionContent.AlbumContent(name, search, sortOrder, inputStackImages, servedByCapturePilot);
                            break;
                        case LegacyCollectionContent.Type.Folder:
                            // Folder paths are expanded with the flag false, while image paths use
                            // true. Unlike GetCollectionPathForId, no blank check is made here
                            // before expanding.
                            CrossPlatformPath path = CrossPlatformPathUtilities.CrossPlatformPathFromCompact(folderPath, false, databasePath);

                            content = LegacyCollectionContent.FolderContent(path, search, sortOrder, servedByCapturePilot);
                            break;
                        case LegacyCollectionContent.Type.SmartAlbum:
                            content = LegacyCollectionContent.SmartAlbumContent(name, search, sortOrder, servedByCapturePilot);
                            break;
                        // entitiesMap is built above from the three kinds only, so this branch is
                        // reached only if a map holding other values is passed in.
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (content != null)
                    {
                        collections.Add(content);
                    }

                    progressToken.IncrementFinishedSteps();
                }

                oldDatabaseCollections = collections;
                return true;
            }
        }

        /// <summary>
        /// Runs lazily and reads nothing until enumerated. It follows the chain collection to
        /// stacks (ZSTACK.zcollection), stacks to index rows (zimageindex.zstack), and index rows
        /// to images (ZIMAGE.z_pk), yielding one expanded path per match in table row order. An
        /// image listed in two stacks of the album is yielded twice, and each inner Where scans its
        /// whole table.
        /// </summary>
        private static IEnumerable<CrossPlatformPath> RetrieveImagesForAlbumCollection(DataSet ds, long collectionId, String databasePath)
        {
            foreach (DataRow stackToLookAt in ds.Tables[TABLE_NAME_STACKS].AsEnumerable().Where(r => r.Field<long>("ZCOLLECTION") == collectionId))
            {
                long stackId = stackToLookAt.Field<long>("Z_PK");

                foreach (DataRow stackImageToLookAt in ds.Tables[TABLE_NAME_STACKS_TO_IMAGES].AsEnumerable().Where(r => r.Field<long>("ZSTACK") == stackId))
                {
                    long imageId = stackImageToLookAt.Field<long>("ZIMAGE");

                    foreach (DataRow image in ds.Tables[TABLE_NAME_IMAGES].AsEnumerable().Where(r => r.Field<long>("Z_PK") == imageId))
                    {
                        yield return CrossPlatformPathUtilities.CrossPlatformPathFromCompact(image.Field<String>("ZPATH"), true, databasePath);
                    }
                }
            }
        }
    }
}
