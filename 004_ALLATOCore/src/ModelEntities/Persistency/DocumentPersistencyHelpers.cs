namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using ALLATO.Core.Interfaces;
    using ALLATO.FileSystem;
    using ALLATO.FileSystem.CoreExtensions;
    using ALLATO.FileSystem.Enums;
    using ALLATO.Framework;
    using ALLATO.Framework.Extensions;
    using static ALLATO.Framework.Log;
    using ALLATO.Framework.UserAnalytics;
    using ALLATO.ModelEntities;

    /// <summary>
    /// Helper class for sessions and album persistency related stuff.
    /// </summary>
    public static class DocumentPersistencyHelpers
    {
        #region Private Static Data Members

        /// <summary>
        /// Keyed by file object rather than path string, so a lookup has to scan the keys and
        /// compare paths. Entries are dropped by FileInfoItemChanged when the file is changed or
        /// removed.
        /// </summary>
        private static readonly ConcurrentDictionary<IFileInfo, IDocumentFileMetadata> mCachedDocumentInfos =
            new ConcurrentDictionary<IFileInfo, IDocumentFileMetadata>();
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the info about the document associated with that database path.
        /// If there is no document associated with this database path, it will
        /// return back an <see cref="IDocumentFileMetadata"/>
        /// value with <see cref="IDocumentFileMetadata.IsValid"/> set to false.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        /// <param name="currentVersion">The current version of the author.</param>
        /// <param name="fileSystem">The associated file system (from which the database path comes from).
        /// Needed to provide caching features. This can be null, if so no caching will be use.</param>
        /// <param name="argDocumentMigrationExtraData">The document migration extra data that is used to provide
        /// the information for documents that are not new format ones.</param>
        /// <param name="ignoreCache">if true, the file will be reloaded from the disc.</param>
        public static IDocumentFileMetadata GetDocumentDatabaseInfo(
            string databasePath, AuthorInfo currentVersion, IFileSystem fileSystem,
            DocumentMigrationExtraData argDocumentMigrationExtraData, bool ignoreCache = false)
        {
            //
            // Verify if the cache contains an element that points to the same document that the passed in path points to, if so
            // then return it back.
            //
            var utf8Path = databasePath.ConvertUnicodeToUTF8();
            // With ignoreCache set, the lookup is skipped, but the fresh result still overwrites
            // any cached entry for the same file further down.
            if (!ignoreCache)
            {
                // A bad path must not block the call; any failure while matching falls through to
                // reading the document from disc.
                try
                {
                    // Linear scan over all cached files using path equality instead of dictionary
                    // lookup, because the key is an IFileInfo and not the path text.
                    var fileInfo = mCachedDocumentInfos.Keys.FirstOrDefault(p => p.FileSystemPath.ArePathsEqual(utf8Path));
                    if (fileInfo != null)
                    {
                        // The indexer throws if another thread removed the entry between the scan
                        // and this read; the catch below turns that into a reload.
                        return mCachedDocumentInfos[fileInfo];
                    }
                }
                catch (Exception ex)
                {
                    // Most likely this is because the path is bad for some reason, just move on from this.
                    UserAnalyticsMonitor.TrackException(false, ex, "Trying to get a cached item from the Cached document infos.");
                    Log.LogLine(TraceLevel.Verbose, TraceTag.Session, $"Trying to get a cached item from the Cached document infos failed, will regenerate the info.");
                }
            }

            // Reached on a cache miss, on a failed cache lookup, or when the cache is bypassed. A
            // null result is returned as is and never cached.
            var result = DocumentInfoProvider.GetDocumentInfo(databasePath, currentVersion, argDocumentMigrationExtraData);
            
            //
            // Caches the document info if one was found, if the file system was passed in.
            //
            if (result != null && fileSystem != null)
            {
                // The cache is keyed by the file system's own file object, so nothing is cached
                // when the file system cannot map the path.
                var fileInfo = fileSystem.GetFile(utf8Path);
                if (fileInfo == null)
                {
                    var eCause = $"Could not get the file based on the path: {utf8Path}";
                    Log.LogLineAndDebugFail(TraceLevel.Verbose, TraceTag.Session, eCause);
                }
                else
                {
                    // Indexer assignment adds a new entry or replaces an existing one for the same
                    // file object; a new entry's file is watched so that FileInfoItemChanged drops it.
                    if (!mCachedDocumentInfos.ContainsKey(fileInfo))
                    {
                        fileInfo.ItemChanged += FileInfoItemChanged;
                    }
                    mCachedDocumentInfos[fileInfo] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the item from the cache if it is contained in the cache.
        /// </summary>
        /// <param name="info">The information.</param>
        private static void RemoveItemFromDocumentInfoCache(IFileInfo info)
        {
            // Callers pass the sender cast as IFileInfo, which is null for non-file senders such
            // as folders, so those are ignored.
            if (info == null)
            {
                return;
            }

            if (mCachedDocumentInfos.ContainsKey(info))
            {
                IDocumentFileMetadata temp;
                // TryRemove is already a no-op when the key is missing; the result is discarded
                // because a concurrent removal is equally fine.
                mCachedDocumentInfos.TryRemove(info, out temp);
            }
            info.ItemChanged -= FileInfoItemChanged;
        }

        /// <summary>
        /// File system notification handler. Only content changes and removal make a cached entry
        /// stale; the other operations leave it in place.
        /// </summary>
        private static void FileInfoItemChanged(IFileSystemInfo sender,
            IFileSystemInfoNotificationEventArgs args)
        {
            if (args != null)
            {
                switch (args.Operation)
                {
                    case FileSystemInfoOperationType.Created:
                    case FileSystemInfoOperationType.Renamed:
                    case FileSystemInfoOperationType.PathChanged:
                    case FileSystemInfoOperationType.Unknown:
                        break;
                    case FileSystemInfoOperationType.Updated:
                    case FileSystemInfoOperationType.Deleted:
                        RemoveItemFromDocumentInfoCache(sender as IFileInfo);
                        break;
                    default:
                        // A new operation value that is not listed here throws, so every added
                        // enum member must be sorted into one of the two groups.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Creates the database verifier instance based on the passed in file using the <see cref="DatabaseHandlerFactory"/> factory.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        /// <returns></returns>
        public static BriviVelDatabaseHandler CreateDatabaseVerifier(string databasePath)
        {
            return DatabaseHandlerFactory.CreateDatabaseHandler(databasePath);
        }

        /// <summary>
        /// Migrates a pre 7.0 session database file to the latest supported format.
        /// </summary>
        /// <param name="absoluteFileSystemPathToDatabaseFile">The absolute file
        /// system path to the existing database file.</param>
        /// <param name="versionInfo">The current version information for the application using this logic.</param>
        /// <param name="argDocumentMigrationExtraData">The document migration extra data that is used to provide
        /// the information for documents that are not new format ones.</param>
        /// <param name="newDatabaseFileNameToBeUsed">The new database file name to be used based on the name
        /// provided in <paramref name="absoluteFileSystemPathToDatabaseFile"/>.</param>
        /// <param name="sessionCreateFunction">The session create function that will be used to generate the session
        /// document itself.</param>
        /// <param name="conflictResolver">An <see cref="IMigrationConlictResolver"/> that is used to resolve migration
        /// conflict. This is optional, but without this, the migration is most likely going to stop on the first conflict
        /// that arises due to lack of functionality to resolve it.</param>
        /// <param name="progressSink">An optional <see cref="IMigrationProgressSink"/> that is used to report back the migration progress (Optional).</param>
        /// <param name="migrationResult">An <see cref="IMigrationResult"/> that will take in any used feed back during the migration.</param>
        /// <returns>True if the migration was successful, false otherwise.</returns>
        public static bool MigratePre7SessionDatabaseFile(string absoluteFileSystemPathToDatabaseFile,
            AuthorInfo versionInfo, DocumentMigrationExtraData argDocumentMigrationExtraData,
            ref string newDatabaseFileNameToBeUsed, Func<string, ISessionDocument> sessionCreateFunction,
            IMigrationConlictResolver conflictResolver = null, IMigrationProgressSink progressSink = null,
            IMigrationResult migrationResult = null)
        {
            // Note the argument order: the progress sink is passed before the conflict resolver,
            // the reverse of this method's own parameter list.
            return DocumentPersistencyLegacyMigration.MigrateSessionToNewFormat(absoluteFileSystemPathToDatabaseFile,
                versionInfo, argDocumentMigrationExtraData,
                ref newDatabaseFileNameToBeUsed, sessionCreateFunction, progressSink, conflictResolver, migrationResult);
        }
        #endregion
    }
}
