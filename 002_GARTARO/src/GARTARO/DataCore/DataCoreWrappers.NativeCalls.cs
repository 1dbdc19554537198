/*
 * Bridges the managed DataCore wrappers to a native database library. Each wrapper keeps raw
 * pointers to native objects made through NativeModule and calls it through DataCoreCalls.Call, so
 * failures reach callers as DataCoreException. Native UTF-8 strings and structs are copied into
 * managed strings and objects. Private release methods free native memory and null each pointer,
 * so a second call does nothing. Keyword content keeps an editable managed list of '|' paths;
 * SyncNative pushes that list to the native data before an import or a library write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using StandardLayouts;

namespace GARTARO.DataCore
{
    /// <summary>
    /// The managed halves of the wrapper classes: they hand the calls to the database library through
    /// NativeModule and copy what it returns into managed objects.
    /// </summary>
    internal static class DataCoreCalls
    {
        /// <summary>
        /// Errors of the library arrive as DataCoreException; any other exception is wrapped in one.
        /// </summary>
        public static T Call<T>(Func<T> argCall)
        {
            try
            {
                return argCall();
            }
            catch (DataCoreException)
            {
                // A bare throw keeps the library's own exception and stack trace instead of
                // wrapping it a second time.
                throw;
            }
            catch (Exception e)
            {
                // Every other failure inside the call becomes a DataCoreException, so callers only
                // need to catch one type.
                throw new DataCoreException(e);
            }
        }
    }

    public partial class DataCoreException
    {
        public DataCoreException(EnumErrorType argType, uint argNumber, string argDescription, string argDetail) :
            base(argDescription)
        {
            this.Source = "DataCore";
            // The error type is kept twice: once as its underlying uint and once, on the next
            // lines, as its enum name.
            this.m_type = (uint)argType;
            this.m_number = argNumber;
            this.m_typeName = argType.ToString();
            this.m_description = argDescription;
            // A null detail becomes an empty string, so readers of the detail never see null.
            this.m_detail = argDetail ?? string.Empty;
        }
    }

    public partial class DataCoreProgressEventArgs
    {
        internal static DataCoreProgressEventArgs Create(string argMessage, double argProgress, EnumProgressSource argSource)
        {
            // The fields are set directly, so OnProgress can build the event arguments in one
            // step.
            return new DataCoreProgressEventArgs { m_message = argMessage, m_progress = argProgress, m_SourceType = argSource };
        }
    }

    internal partial class BriviVelDatabaseVersionInfo
    {
        public unsafe BriviVelDatabaseVersionInfo(string argAuthor, string argCompatibility, string argFormat)
        {
            // Allocates a raw native block the size of the struct, then constructs the version
            // info in place. The pointer returned by the construct call is the one kept and later
            // released.
            DatabaseVersionInfo* ptr = (DatabaseVersionInfo*)NativeModule.@new((ulong)sizeof(DatabaseVersionInfo));
            this.m_pDatabaseVersionInfo = NativeModule.ConstructDatabaseVersionInfo(ptr, argAuthor, argCompatibility, argFormat);
        }

        ~BriviVelDatabaseVersionInfo()
        {
            // A finalizer passes false, marking that the call comes from the garbage collector and
            // not from user code.
            this.Dispose(false);
        }

        /// <summary>
        /// Each getter decodes the native UTF-8 field anew on every read, so it is only valid while
        /// the native struct is alive.
        /// </summary>
        public virtual unsafe string Author => DataCoreNetHelpers.ToStringFromUTF8(&this.m_pDatabaseVersionInfo->Author);

        public virtual unsafe string Compatibility => DataCoreNetHelpers.ToStringFromUTF8(&this.m_pDatabaseVersionInfo->Compatibility);

        public virtual unsafe string Format => DataCoreNetHelpers.ToStringFromUTF8(&this.m_pDatabaseVersionInfo->Format);

        private unsafe void ReleaseNativeVersionInfo()
        {
            DatabaseVersionInfo* ptr = this.m_pDatabaseVersionInfo;
            if (ptr != null)
            {
                // The struct is destroyed before its block is deleted, and delete gets the same
                // size that was allocated. Nulling the pointer afterwards makes a repeated release
                // a no-op.
                NativeModule.DestroyDatabaseVersionInfo(ptr);
                NativeModule.delete((void*)ptr, (ulong)sizeof(DatabaseVersionInfo));
                this.m_pDatabaseVersionInfo = (DatabaseVersionInfo*)null;
            }
        }
    }

    internal partial class BriviVelDatabaseCreationInfo
    {
        public unsafe BriviVelDatabaseCreationInfo(string argPath, Enum argDatabaseType, string argUUID, IBriviVelDatabaseVersionInfo argVersionInfo)
        {
            DatabaseCreationInfo* ptr = (DatabaseCreationInfo*)NativeModule.@new(200ul);
            // The version info must be a BriviVelDatabaseVersionInfo; the cast throws
            // InvalidCastException for any other implementation of the interface.
            this.m_pDatabaseCreationInfo = NativeModule.ConstructDatabaseCreationInfo(ptr, argPath, argUUID,
                ((BriviVelDatabaseVersionInfo)argVersionInfo).GetNativePtr());
            // The database type is not passed to the native construct call; it is set afterwards
            // through the DatabaseType property.
            this.DatabaseType = argDatabaseType;
        }

        ~BriviVelDatabaseCreationInfo()
        {
            this.Dispose(false);
        }

        public virtual unsafe string Path => DataCoreNetHelpers.ToStringFromUTF8(&this.m_pDatabaseCreationInfo->Path);

        public virtual unsafe string UUID => DataCoreNetHelpers.ToStringFromUTF8(&this.m_pDatabaseCreationInfo->UUID);
    }

    internal abstract partial class BriviVelDatabase
    {
        public event IBriviVelDatabaseHandler.DatabaseProgressEventHandler DatabaseProgressEvent
        {
            add { this.m_delegateProgressEventHandler += value; }
            remove { this.m_delegateProgressEventHandler -= value; }
        }

        ~BriviVelDatabase()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Progress is raised on the dispatcher of the thread that made the database.
        /// </summary>
        public virtual void OnProgress(string argMessage, double argProgress, EnumProgressSource argSource)
        {
            DataCoreProgressEventArgs args = DataCoreProgressEventArgs.Create(argMessage, argProgress, argSource);
            // On the dispatcher's own thread, handlers run at once. From any other thread (for
            // example a native worker), BeginInvoke queues the call and returns without waiting.
            // The queued lambda reads the handler field only when it runs, so handlers removed in
            // between are not called.
            if (this.m_dispatcher.CheckAccess())
            {
                this.m_delegateProgressEventHandler?.Invoke(this, args);
            }
            else
            {
                this.m_dispatcher.BeginInvoke(new Action(() => this.m_delegateProgressEventHandler?.Invoke(this, args)));
            }
        }

        public virtual unsafe bool UpdateVersionInfo(IBriviVelDatabaseVersionInfo argVersionInfo)
        {
            // Requires the concrete BriviVelDatabaseVersionInfo; any other implementation fails
            // the cast.
            DatabaseVersionInfo* version = ((BriviVelDatabaseVersionInfo)argVersionInfo).GetNativePtr();
            return DataCoreCalls.Call(() => NativeModule.DatabaseUpdateVersionInfo(this.m_pDatabase, version));
        }

        public virtual unsafe bool AttempFixDatabase()
        {
            return DataCoreCalls.Call(() => NativeModule.DatabaseFix(this.m_pDatabase));
        }

        public virtual unsafe bool RunDatabaseCheck(bool argQuickCheck)
        {
            // A quick check runs the integrity stage only; a full check combines the integrity,
            // structure and content flags into one value.
            EnumCheckStages stages = argQuickCheck
                ? EnumCheckStages.kCheckStage_Integrity
                : EnumCheckStages.kCheckStage_Integrity | EnumCheckStages.kCheckStage_Structure | EnumCheckStages.kCheckStage_Content;
            return DataCoreCalls.Call(() => NativeModule.DatabaseCheck(this.m_pDatabase, stages));
        }

        public virtual unsafe bool MigrateDatabase(IBriviVelDatabaseVersionInfo argVersionInfo, Dictionary<string, float> argAspectRatios)
        {
            DatabaseVersionInfo* version = ((BriviVelDatabaseVersionInfo)argVersionInfo).GetNativePtr();
            return DataCoreCalls.Call(() => NativeModule.DatabaseMigrate(this.m_pDatabase, version, argAspectRatios));
        }

        public virtual unsafe bool BackupDatabase(string argBackupPath, bool argCheckIntegrityBeforeBackup, bool argOptimizeBeforeBackup)
        {
            return DataCoreCalls.Call(() => NativeModule.DatabaseBackup(this.m_pDatabase, argBackupPath, argCheckIntegrityBeforeBackup, argOptimizeBeforeBackup));
        }

        private unsafe void ReleaseNativeDatabase()
        {
            if (this.m_pDatabase != null)
            {
                // The database is closed before its progress handler is destroyed, because the
                // database was opened with that handler's pointer.
                NativeModule.CloseDatabase(this.m_pDatabase);
                this.m_pDatabase = (IBriviVelDatabase*)null;
            }
            if (this.m_pDataCoreCallback != null)
            {
                NativeModule.DestroyProgressHandler(this.m_pDataCoreCallback);
                NativeModule.delete((void*)this.m_pDataCoreCallback, 24ul);
                this.m_pDataCoreCallback = (DataCoreNativeProgressHandler*)null;
            }
        }
    }

    /// <summary>
    /// The handler of a session or catalog database file.
    /// </summary>
    internal class BriviVelDocumentDatabase : BriviVelDatabase
    {
        public unsafe BriviVelDocumentDatabase(string path, bool @readonly) :
            base(path, @readonly)
        {
            // Reads the callback pointer after the base constructor has run. Func<T> cannot take a
            // pointer type, so the native result travels as IntPtr and ToPointer turns it back
            // into a pointer.
            IntPtr callback = (IntPtr)this.m_pDataCoreCallback;
            this.m_pDatabase = (IBriviVelDatabase*)DataCoreCalls.Call(() => (IntPtr)NativeModule.OpenDatabase(path, @readonly, (DataCoreNativeProgressHandler*)callback)).ToPointer();
        }
    }

    internal partial class BriviVelSessionContent
    {
        private unsafe void Initialize(string path)
        {
            // The four lists exist before any native call, so they are not null even if opening
            // the document throws.
            this.m_favorites = new List<ISessionFavorite>();
            this.m_sessionFolders = new List<ISessionFolder>();
            this.m_SmartAlbums = new List<ISessionSmartAlbum>();
            this.m_albums = new List<ISessionAlbum>();
            this.m_pDocument = (IBriviVelDocument*)DataCoreCalls.Call(() => (IntPtr)NativeModule.OpenDocument(path)).ToPointer();
            // The reader is made from the open document, which must stay open until the reader is
            // destroyed. Each loop below asks the reader for the count of one collection kind,
            // then takes every item by index.
            this.m_pSessionReader = (IBriviVelSessionReader*)DataCoreCalls.Call(() => (IntPtr)NativeModule.CreateSessionReader(this.m_pDocument)).ToPointer();
            IBriviVelSessionReader* reader = this.m_pSessionReader;
            for (int i = 0; i < NativeModule.SessionCollectionCount(reader, NativeModule.SessionCollectionKind.Favorite); i++)
            {
                this.m_favorites.Add(new SessionFavorite((Structs.SessionFavorite*)NativeModule.SessionCollectionAt(reader, NativeModule.SessionCollectionKind.Favorite, i)));
            }
            for (int i = 0; i < NativeModule.SessionCollectionCount(reader, NativeModule.SessionCollectionKind.Folder); i++)
            {
                this.m_sessionFolders.Add(new SessionFolder((Structs.SessionFolder*)NativeModule.SessionCollectionAt(reader, NativeModule.SessionCollectionKind.Folder, i)));
            }
            for (int i = 0; i < NativeModule.SessionCollectionCount(reader, NativeModule.SessionCollectionKind.SmartAlbum); i++)
            {
                this.m_SmartAlbums.Add(new SessionSmartAlbum((Structs.SessionSmartAlbum*)NativeModule.SessionCollectionAt(reader, NativeModule.SessionCollectionKind.SmartAlbum, i)));
            }
            for (int i = 0; i < NativeModule.SessionCollectionCount(reader, NativeModule.SessionCollectionKind.Album); i++)
            {
                this.m_albums.Add(new SessionAlbum(NativeModule.SessionCollectionAt(reader, NativeModule.SessionCollectionKind.Album, i)));
            }
            // The four standard folders come from a single destinations struct of the reader.
            this.m_locations = new SessionStandardLocations(NativeModule.SessionDestinations(reader));
        }

        private unsafe void DisposeOfSessionContent()
        {
            // Releases in reverse order of creation: the reader first, then the document it was
            // made from.
            if (this.m_pSessionReader != null)
            {
                NativeModule.DestroySessionReader(this.m_pSessionReader);
                this.m_pSessionReader = (IBriviVelSessionReader*)null;
            }
            if (this.m_pDocument != null)
            {
                NativeModule.CloseDocument(this.m_pDocument);
                this.m_pDocument = (IBriviVelDocument*)null;
            }
        }
    }

    internal partial class SessionStandardLocations
    {
        private unsafe void Initialize(Structs.SessionDestinations* db)
        {
            // Each PathLocation is built from a field inside the same destinations struct.
            this.m_captureLocation = new PathLocation(&db->Capture);
            this.m_outputLocation = new PathLocation(&db->Output);
            this.m_selectsLocation = new PathLocation(&db->Selects);
            this.m_trashLocation = new PathLocation(&db->Trash);
        }
    }

    internal partial class SessionCollection
    {
        private unsafe void Initialize(Structs.Collection* db)
        {
            this.m_name = DataCoreNetHelpers.ToStringFromUTF8(&db->Name);
            this.m_location = new PathLocation(&db->Location);
            this.m_settings = new CollectionSettings(&db->Settings);
            // The native flag is an integer; any nonzero value reads as valid.
            this.m_valid = db->Valid != 0;
        }
    }

    internal partial class SessionAlbum
    {
        private unsafe void Initialize(Structs.SessionAlbum* session)
        {
            // Images + i steps by whole SessionImage structs. An ImageCount of 0 adds no images.
            for (int i = 0; i < session->ImageCount; i++)
            {
                this.m_images.Add(new SessionImage(session->Images + i));
            }
        }
    }

    internal partial class SessionImage
    {
        public unsafe SessionImage(Structs.SessionImage* db)
        {
            this.m_imageFileName = DataCoreNetHelpers.ToStringFromUTF8(&db->FileName);
            this.m_imageLocation = new PathLocation(&db->Location);
        }
    }

    internal partial class CollectionSearchCriteria
    {
        private unsafe void Initialize(Structs.Criteria* db)
        {
            this.m_searchCriteria = DataCoreNetHelpers.ToStringFromUTF8(&db->Search);
            this.m_filterCriteria = DataCoreNetHelpers.ToStringFromUTF8(&db->Filter);
            this.m_smartCriteria = DataCoreNetHelpers.ToStringFromUTF8(&db->Smart);
        }
    }

    internal partial class PathLocation
    {
        private unsafe void Initialize(Structs.PathLocation* db)
        {
            this.m_winRoot = DataCoreNetHelpers.ToStringFromUTF8(&db->WinRoot);
            this.m_macRoot = DataCoreNetHelpers.ToStringFromUTF8(&db->MacRoot);
            this.m_relativePath = DataCoreNetHelpers.ToStringFromUTF8(&db->RelativePath);
            this.m_volume = DataCoreNetHelpers.ToStringFromUTF8(&db->Volume);
            this.m_winAttributes = DataCoreNetHelpers.ToStringFromUTF8(&db->WinAttribute);
            // Like Valid, any nonzero IsRelative reads as true.
            this.m_isRelative = db->IsRelative != 0;
        }
    }

    internal partial class BriviVelKeywordLibraryContent
    {
        /// <summary>
        /// A keyword is a full path of its levels: "Animals|Birds|Owl" is Owl under Birds under
        /// Animals.
        /// </summary>
        private const char LevelSeparator = '|';

        /// <summary>
        /// Reads the keywords of a library file, or of a document's database when argIsDocumentLibrary is set.
        /// argName, when given, replaces the name stored in the library.
        /// </summary>
        public unsafe BriviVelKeywordLibraryContent(string argPath, string argName, bool argIsDocumentLibrary)
        {
            // Two locks are used. m_libraryDataLock guards the native pointer during import and
            // disposal, and the m_keywords list locks itself. Import takes the native lock first
            // and then the list lock through SyncNative, so no code may take them in the opposite
            // order.
            this.m_libraryDataLock = new object();
            this.m_pLibraryData = (IBriviVelKeywordLibraryData*)DataCoreCalls.Call(() => (IntPtr)NativeModule.OpenKeywordLibraryData(argPath, argIsDocumentLibrary)).ToPointer();
            // A null argName falls back to the name stored in the library.
            this.m_name = argName ?? DataCoreNetHelpers.ToStringFromUTF8(NativeModule.KeywordLibraryName(this.m_pLibraryData));
            // new Guid throws FormatException when the stored UUID is not a GUID string. That
            // exception is not routed through DataCoreCalls.
            this.m_uuid = new Guid(DataCoreNetHelpers.ToStringFromUTF8(NativeModule.KeywordLibraryUUID(this.m_pLibraryData)));
            this.m_keywords = this.ReadKeywords();
        }

        private unsafe List<string> ReadKeywords()
        {
            // Builds a fresh list in the library's native order; callers decide whether it
            // replaces m_keywords.
            List<string> keywords = new List<string>();
            int count = NativeModule.KeywordLibraryKeywordCount(this.m_pLibraryData);
            for (int i = 0; i < count; i++)
            {
                keywords.Add(DataCoreNetHelpers.ToStringFromUTF8(NativeModule.KeywordLibraryKeywordAt(this.m_pLibraryData, i)));
            }
            return keywords;
        }

        internal unsafe IBriviVelKeywordLibraryData* GetNativePtr()
        {
            return this.m_pLibraryData;
        }

        /// <summary>
        /// The library is persisted by its identity: its UUID followed by its name.
        /// </summary>
        public virtual string GetPersistencyString()
        {
            // The result has the form "<uuid>|<name>", using the same separator as keyword levels.
            return this.m_uuid.ToString() + LevelSeparator + this.m_name;
        }

        /// <summary>
        /// Hands the file to the library's importer, then takes the keywords it holds afterwards.
        /// </summary>
        private unsafe bool Import(string argImportPath, EnumKeywordLibraryImporterType argType)
        {
            lock (this.m_libraryDataLock)
            {
                // Pushes the in-memory edits first, so the importer starts from them instead of
                // from stale native data.
                this.SyncNative();
                bool imported = DataCoreCalls.Call(() => NativeModule.KeywordLibraryImport(this.m_pLibraryData, argImportPath, argType));
                List<string> keywords = this.ReadKeywords();
                lock (this.m_keywords)
                {
                    // The list is refilled in place rather than reassigned, because m_keywords is
                    // also the lock object and the same instance must stay locked by everyone.
                    this.m_keywords.Clear();
                    this.m_keywords.AddRange(keywords);
                }
                // Returns the importer's result; the keywords are re-read even when the import
                // reports false.
                return imported;
            }
        }

        /// <summary>
        /// Gives the library data the keywords edited here, so that imports and writes start from them.
        /// </summary>
        internal unsafe void SyncNative()
        {
            lock (this.m_keywords)
            {
                NativeModule.KeywordLibrarySetKeywords(this.m_pLibraryData, this.m_keywords);
            }
        }

        public virtual bool ExportToLightroom(string argExportPath, bool argOverwrite)
        {
            // Returns false only when the file exists and overwriting is off. File write errors
            // propagate as they are, not as DataCoreException.
            if (!argOverwrite && File.Exists(argExportPath))
            {
                return false;
            }
            StringBuilder text = new StringBuilder();
            foreach (string keyword in this.Keywords)
            {
                string[] levels = keyword.Split(LevelSeparator);
                // Writes only the leaf, indented by one tab per ancestor. For example,
                // "Animals|Birds|Owl" has 3 levels, so it becomes two tabs, then "Owl", then CRLF.
                text.Append('\t', levels.Length - 1).Append(levels[levels.Length - 1]).Append("\r\n");
            }
            // UTF8Encoding(false) writes the file without a byte-order mark.
            File.WriteAllText(argExportPath, text.ToString(), new UTF8Encoding(false));
            return true;
        }

        public virtual bool AddKeyword(string argKeyword)
        {
            lock (this.m_keywords)
            {
                // True when at least one level of the path was new.
                return this.AddWithAncestors(argKeyword);
            }
        }

        public virtual bool AddKeywords(IEnumerable<string> argKeywords)
        {
            lock (this.m_keywords)
            {
                bool added = false;
                foreach (string keyword in argKeywords)
                {
                    // Uses |= rather than ||, so every keyword is still added after the first
                    // success.
                    added |= this.AddWithAncestors(keyword);
                }
                return added;
            }
        }

        /// <summary>
        /// Gives the keyword at argOldKeyword the value argNewValue; its descendants follow it.
        /// </summary>
        public virtual bool EditKeyword(string argOldKeyword, string argNewValue)
        {
            lock (this.m_keywords)
            {
                if (!this.m_keywords.Contains(argOldKeyword) || string.IsNullOrWhiteSpace(argNewValue))
                {
                    return false;
                }
                // Example: old "A|B" and new value "C" give parentEnd 1, so the new path is "A|" +
                // "C" = "A|C". A top-level "A" becomes just "C". A missing old keyword or a blank
                // value returns false.
                int parentEnd = argOldKeyword.LastIndexOf(LevelSeparator);
                string newPath = parentEnd < 0 ? argNewValue : argOldKeyword.Substring(0, parentEnd + 1) + argNewValue;
                return this.Replace(argOldKeyword, newPath);
            }
        }

        public virtual bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath)
        {
            lock (this.m_keywords)
            {
                bool moved = false;
                // Works on a snapshot, so the loop is unaffected if the argument enumerates the
                // very list being changed.
                foreach (string path in argPathsToMove.ToList())
                {
                    if (!this.m_keywords.Contains(path))
                    {
                        continue;
                    }
                    // LastIndexOf gives -1 for a top-level path, so +1 takes the whole string as
                    // the leaf.
                    string value = path.Substring(path.LastIndexOf(LevelSeparator) + 1);
                    // An empty or null parent moves the keyword to the top level.
                    string newPath = string.IsNullOrEmpty(argNewParentPath) ? value : argNewParentPath + LevelSeparator + value;
                    // Skips a move to the same place and a move into the keyword's own subtree.
                    // For example, moving "A" under "A|B" gives "A|B|A", which starts with "A|",
                    // so it is skipped.
                    if (newPath != path && !newPath.StartsWith(path + LevelSeparator))
                    {
                        if (!string.IsNullOrEmpty(argNewParentPath))
                        {
                            // The new parent and its ancestors are made to exist before the
                            // subtree is renamed under it.
                            this.AddWithAncestors(argNewParentPath);
                        }
                        moved |= this.Replace(path, newPath);
                    }
                }
                return moved;
            }
        }

        public virtual bool RemoveKeyword(string argKeyword)
        {
            lock (this.m_keywords)
            {
                // Removes the keyword and all its descendants. The separator in the test keeps
                // "AB" when "A" is removed.
                return this.m_keywords.RemoveAll(k => k == argKeyword || k.StartsWith(argKeyword + LevelSeparator)) > 0;
            }
        }

        /// <summary>
        /// Each removal locks on its own, so the batch as a whole is not atomic.
        /// </summary>
        public virtual bool RemoveKeywords(IEnumerable<string> argKeywords)
        {
            bool removed = false;
            foreach (string keyword in argKeywords)
            {
                removed |= this.RemoveKeyword(keyword);
            }
            return removed;
        }

        private bool AddWithAncestors(string argKeyword)
        {
            // RemoveEmptyEntries drops empty levels: "A||B|" becomes ["A","B"], which adds "A" and
            // "A|B". An empty string adds nothing and returns false. Callers must already hold the
            // m_keywords lock.
            string[] levels = argKeyword.Split(new[] { LevelSeparator }, StringSplitOptions.RemoveEmptyEntries);
            bool added = false;
            for (int i = 1; i <= levels.Length; i++)
            {
                string path = string.Join(LevelSeparator.ToString(), levels, 0, i);
                if (!this.m_keywords.Contains(path))
                {
                    this.m_keywords.Add(path);
                    added = true;
                }
            }
            return added;
        }

        /// <summary>
        /// Renames a path and every path below it; a path that exists already is not taken twice.
        /// </summary>
        private bool Replace(string argOldPath, string argNewPath)
        {
            List<string> renamed = new List<string>();
            // Collects the new names while removing the old ones, then re-adds them through
            // AddWithAncestors. New paths that already exist are merged rather than duplicated.
            // For example, with "A|B" and "A|B|X" moved to "C|B", the result is "C", "C|B" and
            // "C|B|X". Callers must hold the m_keywords lock.
            this.m_keywords.RemoveAll(k =>
            {
                if (k == argOldPath)
                {
                    renamed.Add(argNewPath);
                    return true;
                }
                if (k.StartsWith(argOldPath + LevelSeparator))
                {
                    renamed.Add(argNewPath + k.Substring(argOldPath.Length));
                    return true;
                }
                return false;
            });
            foreach (string path in renamed)
            {
                this.AddWithAncestors(path);
            }
            return renamed.Count > 0;
        }

        private unsafe void DisposeOfKeywordLibraryContent()
        {
            // Takes the native lock, so the library data cannot be freed in the middle of an
            // import.
            lock (this.m_libraryDataLock)
            {
                if (this.m_pLibraryData != null)
                {
                    NativeModule.CloseKeywordLibraryData(this.m_pLibraryData);
                    this.m_pLibraryData = (IBriviVelKeywordLibraryData*)null;
                }
            }
        }
    }

    internal partial class BriviVelKeywordLibraryWriter
    {
        public unsafe BriviVelKeywordLibraryWriter(string argPath)
        {
            this.m_pLibrary = (IBriviVelKeywordLibrary*)DataCoreCalls.Call(() => (IntPtr)NativeModule.OpenKeywordLibrary(argPath)).ToPointer();
            // The writer is made on the opened library; disposal destroys the writer before
            // closing that library.
            this.m_pWriter = NativeModule.CreateKeywordLibraryWriter(this.m_pLibrary);
        }

        public virtual unsafe void WriteKeywordLibraryData(IBriviVelKeywordLibraryContent argContent)
        {
            BriviVelKeywordLibraryContent content = (BriviVelKeywordLibraryContent)argContent;
            // Syncs first, so the write stores the in-memory edits. The content must be a
            // BriviVelKeywordLibraryContent, or the cast throws.
            content.SyncNative();
            DataCoreCalls.Call(() => NativeModule.KeywordLibraryWrite(this.m_pWriter, content.GetNativePtr()));
        }

        private unsafe void DisposeOfKeywordLibraryWriter()
        {
            if (this.m_pWriter != null)
            {
                NativeModule.DestroyKeywordLibraryWriter(this.m_pWriter);
                this.m_pWriter = (IBriviVelKeywordLibraryWriter*)null;
            }
            if (this.m_pLibrary != null)
            {
                NativeModule.CloseKeywordLibrary(this.m_pLibrary);
                this.m_pLibrary = (IBriviVelKeywordLibrary*)null;
            }
        }
    }
}
