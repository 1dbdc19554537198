namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using File = System.IO.File;
    using System.Linq;
    using System.Threading;
    using ALLATO.Core.Filters;
    using ALLATO.Core.Interfaces;
    using ALLATO.Core.Resources;
    using ALLATO.Core.Utilities;
    using ALLATO.FileSystem;
    using ALLATO.Framework;
    using static ALLATO.Framework.Log;
    using ALLATO.Framework.UserAnalytics;
    using ALLATO.ModelEntities;
    using ALLATO.ModelEntities.FeatureSpecific;

    /// <summary>
    /// Turns a pre-7 session database into a new session file in the same folder, via
    /// LegacySessionReader and a session document built by the caller.
    /// </summary>
    internal static class DocumentPersistencyLegacyMigration
    {
        #region Private Constants

        /// <summary>
        /// Documents with a version number above this are treated as already in the new format and
        /// are not migrated.
        /// </summary>
        private const long LastLegacyDocumentVersionNumber = 608;
        #endregion

        #region Nested Types

        /// <summary>
        /// Bridges the legacy reader's callbacks to the optional progress sink, conflict resolver
        /// and result collector. Each of the three may be null.
        /// </summary>
        private class MigrationCallbackHandler : LegacySessionReader.IErrorsSink
        {
            #region Private Structs

            /// <summary>
            /// Immutable copy of the progress state at one moment, so the sink sees values that do
            /// not change under it.
            /// </summary>
            private struct ProgressDataSnapshot : IMigrationProgressData
            {
                #region Private Members

                private readonly int mTotalSteps;
                private readonly int mCurrentStep;
                private readonly MigrationItemType mCurrentlyMigratingItem;
                private readonly MigrationStage mCurrentMigrationStage;
                private readonly string mCurrentlyMigratingItemName;
                #endregion

                public ProgressDataSnapshot(int totalSteps, int currentStep, MigrationItemType currentlyMigratingItem,
                    MigrationStage currentMigrationStage, string currentlyMigratingItemName)
                {
                    // Negative totals are clamped to 0, which makes TotalProgress null.
                    mTotalSteps = Math.Max(totalSteps, 0);
                    // The step is capped at the raw total, not the clamped one, so a negative
                    // total also gives a negative current step.
                    mCurrentStep = Math.Min(currentStep, totalSteps);
                    mCurrentlyMigratingItem = currentlyMigratingItem;
                    mCurrentMigrationStage = currentMigrationStage;
                    mCurrentlyMigratingItemName = currentlyMigratingItemName;
                }

                #region Public Properties

                /// <summary>
                /// <para>The total number of steps that the migration has to do.
                /// This includes major and minor steps as separate steps.
                ///
                /// Major steps would be moving from one task to another within the
                /// migration overall task.</para>
                /// <para>Minor steps would be migrating a collection or a given image.</para>
                /// </summary>
                /// <value>The steps count.</value>
                public int StepsCount
                {
                    get { return mTotalSteps; }
                }

                /// <summary>
                /// Gets the current step that was just completed.
                /// </summary>
                /// <value>The current step.</value>
                public int CurrentStep
                {
                    get { return mCurrentStep; }
                }

                /// <summary>
                /// Gets the total migration progress as a percent complete value.
                /// This value is mean to be a human friendly value for things
                /// like showing a progress bar during the migration process.
                /// </summary>
                /// <value>The total progress.</value>
                public int? TotalProgress
                {
                    get
                    {
                        // No steps known yet (e.g. before SetTotalSteps), so no percentage is
                        // reported rather than a division by zero.
                        if (StepsCount <= 0)
                        {
                            return null;
                        }

                        // Rounded percentage, e.g. 7 of 12 steps gives 58.33, which rounds to 58.
                        return (int)Math.Round(CurrentStep * 100.0 / StepsCount);
                    }
                }

                /// <summary>
                /// Gets the type of the currently migrating item.
                /// </summary>
                /// <value>The type of the currently migrating item.</value>
                public MigrationItemType CurrentlyMigratingItem
                {
                    get { return mCurrentlyMigratingItem; }
                }

                /// <summary>
                /// Gets the current stage of migration.
                /// </summary>
                /// <value>
                /// The current migration stage.
                /// </value>
                public MigrationStage CurrentMigrationStage
                {
                    get { return mCurrentMigrationStage; }
                }

                /// <summary>
                /// Gets the name of the currently migrating item (if applicable).
                /// </summary>
                /// <value>The name of the currently migrating item.</value>
                public string CurrentlyMigratingItemName
                {
                    get { return mCurrentlyMigratingItemName; }
                }

                #endregion

            }
            #endregion

            #region Private Readonly Members

            private readonly IMigrationProgressSink mMigrationProgressSink;
            private readonly IMigrationConlictResolver mConflictResolver;
            private readonly Func<string, ISessionDocument> mSessionCreationFunction;
            #endregion

            #region Private Fields

            private int mTotalSteps;
            private int mCurrentStep;
            private MigrationItemType mCurrentItemType;
            private string mCurrentItemName;
            private MigrationStage mCurrentStage;
            private IMigrationResult mMigrationResult;

            #endregion

            #region Private Properties

            private IMigrationProgressSink ProgressSink
            {
                get { return mMigrationProgressSink; }
            }

            private IMigrationConlictResolver ConflictResolver
            {
                get { return mConflictResolver; }
            }

            /// <summary>
            /// Gets the migration result session.
            /// </summary>
            /// <value>
            /// The migration result.
            /// </value>
            private IMigrationResult MigrationResult
            {
                get { return mMigrationResult; }
            }

            #endregion

            #region Constructors

            public MigrationCallbackHandler(Func<string, ISessionDocument> createSessionFunction,
                IMigrationProgressSink progressSink, IMigrationConlictResolver resolver,
                IMigrationResult migrationResult)
            {
                mSessionCreationFunction = createSessionFunction;
                mMigrationProgressSink = progressSink;
                mConflictResolver = resolver;
                mMigrationResult = migrationResult;

                mCurrentStep = 0;
                mTotalSteps = 0;
                mCurrentItemName = string.Empty;
                mCurrentItemType = MigrationItemType.Unknown;
                mCurrentStage = MigrationStage.Unknown;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Also sends a notification, so the sink sees the new total at once even before any
            /// step finishes.
            /// </summary>
            public void SetTotalSteps(int totalSteps)
            {
                mTotalSteps = totalSteps;
                SendProgressNotification();
            }

            public void StepFinished()
            {
                StepsFinished(1);
            }

            public void StepsFinished(int stepsCount)
            {
                // Not clamped here; the snapshot caps it at the total when progress is reported.
                mCurrentStep += stepsCount;
                SendProgressNotification();
            }

            public void UpdateProcessedItem(MigrationItemType newItemType, string newItemName)
            {
                mCurrentItemType = newItemType;
                mCurrentItemName = newItemName;
                SendProgressNotification();
            }

            private void SendProgressNotification()
            {
                if (ProgressSink != null)
                {
                    // Don't want to keep the expensive instance of the migration progress data around, so just use a struct
                    // that is cheap to allocate. This is meant to be a one time thing.
                    ProgressSink.MigrationProgressChanged(new ProgressDataSnapshot(mTotalSteps, mCurrentStep,
                        mCurrentItemType, mCurrentStage, mCurrentItemName));
                }
            }

            /// <summary>
            /// Sets the current migration stage.
            /// </summary>
            /// <param name="stage">The stage.</param>
            public void SetCurrentMigrationStage(MigrationStage stage)
            {
                mCurrentStage = stage;
                SendProgressNotification();
            }

            /// <summary>
            /// Without a resolver, any existing destination file stops the migration.
            /// </summary>
            public MigrationConflictResolveMethod ResolveDatabaseExistsConflict(ref string databaseNameToUse)
            {
                if (ConflictResolver == null)
                {
                    return MigrationConflictResolveMethod.BreakMigration;
                }

                var newName = databaseNameToUse;
                // Works on a copy so that the caller's name changes only when the resolver asks
                // for its provided value to be used.
                var result = ConflictResolver.ResolveDatabaseExistsConflict(ref newName);
                if (result == MigrationConflictResolveMethod.UseProvidedValue)
                {
                    databaseNameToUse = newName;
                }

                return result;
            }

            /// <summary>
            /// Without a resolver, a missing album image stops the migration.
            /// </summary>
            public MigrationConflictResolveMethod ResolveAlbumImageMissingConflict(
                ref string imageFullPathFileName, String albumName)
            {
                if (ConflictResolver == null)
                {
                    return MigrationConflictResolveMethod.BreakMigration;
                }

                string newPath = imageFullPathFileName;
                var result = ConflictResolver.ResolveAlbumImageMissingConflict(ref newPath, albumName);
                // There is no way to invent a replacement image path, so GenerateNewValue is
                // handled like BreakMigration.
                if (result == MigrationConflictResolveMethod.GenerateNewValue)
                {
                    // Automatic new value generation is not supported for this type of conflict.
                    result = MigrationConflictResolveMethod.BreakMigration;
                }
                else if (result == MigrationConflictResolveMethod.UseProvidedValue)
                {
                    imageFullPathFileName = newPath;
                }

                return result;
            }

            /// <summary>
            /// Returns null when no creation function was given; MigrateDatabase treats that as a
            /// failed migration.
            /// </summary>
            public ISessionDocument RetrieveSessionDocument(string documentDatabasePath)
            {
                if (mSessionCreationFunction != null)
                {
                    return mSessionCreationFunction(documentDatabasePath);
                }

                return null;
            }

            public void ReportWarning(string warning, string details)
            {
                if (MigrationResult != null)
                {
                    MigrationResult.AddWarning(warning, details);
                }

                // The two strings are joined with no separator in the log line.
                LogMigrationMessage(warning + details);
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Returns true also when the file is already in the new format, where nothing is done.
        /// False means the migration failed or was stopped; exceptions are caught and logged. The
        /// ref name may come back changed by conflict resolution.
        /// </summary>
        public static bool MigrateSessionToNewFormat(string oldSessionFileDatabasePath, AuthorInfo versionInfo,
            DocumentMigrationExtraData argDocumentMigrationExtraData, ref string newDatabaseFileName,
            Func<string, ISessionDocument> createSessionFunction, IMigrationProgressSink progressSink = null,
            IMigrationConlictResolver resolver = null, IMigrationResult migrationResult = null)
        {
            LogMigrationMessage("Starting session database migration ({0}) ", oldSessionFileDatabasePath);

            if (string.IsNullOrEmpty(newDatabaseFileName))
            {
                // Checked before the old path, so a call with both missing reports this argument.
                throw new ArgumentException("newDatabaseFileName");
            }
            if (string.IsNullOrWhiteSpace(oldSessionFileDatabasePath))
            {
                throw new ArgumentException("oldSessionFileDatabasePath");
            }
            if (createSessionFunction == null)
            {
                throw new ArgumentNullException("createSessionFunction");
            }

            var callbackHandler = new MigrationCallbackHandler(createSessionFunction, progressSink, resolver, migrationResult);

            callbackHandler.SetCurrentMigrationStage(MigrationStage.ValidatingDatabase);
            LegacySessionReader legacySessionReader = null;
            try
            {
                //
                // Get and validate the document.
                //
                var documentInfo = DocumentInfoProvider.GetDocumentInfo(oldSessionFileDatabasePath, versionInfo, argDocumentMigrationExtraData);
                // Invalid or unreadable documents are not migrated and count as failures.
                if (documentInfo == null || !documentInfo.IsValid)
                {
                    return false;
                }

                if (documentInfo.DocumentVersionNumber > LastLegacyDocumentVersionNumber)
                {
                    //
                    // Not a pre 7.0 session, so there is nothing to migrate.
                    //
                    return true;
                }

                LogMigrationMessage("Validating new database file name");

                //
                // Check if the destination is okay, if not then come up with one.
                // 
                var directoryPath = Path.GetDirectoryName(oldSessionFileDatabasePath);
                // GetDirectoryName gives null or empty for a root path or a bare file name; a
                // folder is needed to place the new database.
                if (string.IsNullOrEmpty(directoryPath))
                {
                    throw new ArgumentException("Path must be rooted", "oldSessionFileDatabasePath");
                }

                var fileNameUsed = newDatabaseFileName;
                string newPath;

                // Runs until a usable name is found, the resolver allows overwriting, or the
                // resolver stops the migration. A resolver that keeps returning Retry, or
                // UseProvidedValue with a name that already exists, loops again.
                do
                {
                    newPath = Path.Combine(directoryPath, fileNameUsed);
                    if (!File.Exists(newPath))
                    {
                        // Path is okay to use then, no conflicts, move along.
                        break;
                    }

                    var methodToDealWithFileExisting = callbackHandler.ResolveDatabaseExistsConflict(ref fileNameUsed);
                    // Ignore keeps the existing name; that file is deleted before the reader is
                    // created.
                    if (methodToDealWithFileExisting == MigrationConflictResolveMethod.Ignore)
                    {
                        // Keep the current file name, the conflicting file gets replaced.
                        break;
                    }
                    else if (methodToDealWithFileExisting == MigrationConflictResolveMethod.BreakMigration)
                    {
                        // Nothing can be done, we cannot migrate this file, so fail.
                        return false;
                    }

                    // The other options are to try again, using a provided value
                    // or generating a value automatically.

                    if (methodToDealWithFileExisting == MigrationConflictResolveMethod.Retry)
                    {
                        // Simply go through the loop again.
                    }
                    else if (methodToDealWithFileExisting == MigrationConflictResolveMethod.GenerateNewValue)
                    {
                        // Generate a new file name automatically.
                        // Since we are here, the file already exists with this name as well, so we will auto generate a new name
                        // by appending a number to it.
                        int counter = 1;
                        // Numbering starts from the current name, e.g. "Session.cosessiondb"
                        // becomes "Session_1.cosessiondb", then "Session_2", until a free name is
                        // found.
                        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileNameUsed);
                        var extension = Path.GetExtension(fileNameUsed);
                        do
                        {
                            fileNameUsed = $"{fileNameWithoutExtension}_{counter++}{extension}";
                        }
                        while (File.Exists(Path.Combine(directoryPath, fileNameUsed)));

                        // We should have a good file name now, break out of the loop...
                        break;
                    }
                } while (true);

                // The final name is handed back through the ref parameter even if a later step
                // fails.
                newDatabaseFileName = fileNameUsed;

                // We could have redefined the fileNameUsed at this point.
                newPath = Path.Combine(directoryPath, newDatabaseFileName);

                LogMigrationMessage("Creating database backup to work on");
                callbackHandler.SetCurrentMigrationStage(MigrationStage.BackingUpdatabase);

                // Remove the file if already exists...

                if (File.Exists(Path.Combine(directoryPath, newDatabaseFileName)))
                {
                    // Only reached after an Ignore resolution, since every other path ends with a
                    // name that does not exist.
                    LogMigrationMessage("WARNING : Removing conflicting file from disc.");
                    File.Delete(Path.Combine(directoryPath, newDatabaseFileName));
                }

                // Initialize the reader and migrate the contents.
                legacySessionReader = new LegacySessionReader(oldSessionFileDatabasePath, directoryPath, versionInfo, argDocumentMigrationExtraData);

                // Only the reported stage depends on this; the upgrade work itself is done by the
                // reader.
                if (legacySessionReader.NeedsUpgrading())
                {
                    callbackHandler.SetCurrentMigrationStage(MigrationStage.Upgrading);
                }

                try
                {
                    // A separate catch here keeps reader start-up failures apart from the general
                    // catch and reports them to analytics.
                    if (!legacySessionReader.Initialize(null, argDocumentMigrationExtraData))
                    {
                        LogMigrationMessage("ERROR : Initialization of legacy database reader failed.");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    UserAnalyticsMonitor.TrackException(false, ex, "Session migration : Legacy reader initialization.");
                    LogMigrationMessage($"Session reader initialization failed : {ex} : {ex.Message}");
                    return false;
                }

                LogMigrationMessage("Migrating database.");
                if (!MigrateDatabase(newPath, legacySessionReader, callbackHandler, argDocumentMigrationExtraData))
                {
                    // This is a failed migration, no need to do anything more...
                    return false;
                }

                LogMigrationMessage("Migration Complete");
                return true;
            }
            catch (Exception ex)
            {
                LogMigrationMessage("WARNING : Exception during migration process : {0} : {1}", ex, ex.Message);
                return false;
            }
            finally
            {
                LogMigrationMessage("Cleaning up");
                callbackHandler.SetCurrentMigrationStage(MigrationStage.Finishing);

                if (legacySessionReader != null)
                {
                    // Runs on every exit after the reader was created, including early returns and
                    // caught exceptions.
                    legacySessionReader.Terminate();
                }

                LogMigrationMessage("Clean up complete");
            }
        }

        /// <summary>
        /// Migrates the database from the pre 7 format to the new 7 and above format.
        /// </summary>
        /// <param name="destinationDatabasePath">The destination database path (the new session database
        /// to create).</param>
        /// <param name="legacySessionReader">The legacy session reader.</param>
        /// <param name="callbackHandler">The callback handler to take in any progress update requests
        /// or general error reporting requests.</param>
        /// <param name="argDocumentMigrationExtraData">The document migration extra data that is used to provide
        /// the information for documents that are not new format ones.</param>
        /// <returns>True if migration of the database was successful, false otherwise.</returns>
        private static bool MigrateDatabase(string destinationDatabasePath, LegacySessionReader legacySessionReader,
            MigrationCallbackHandler callbackHandler, DocumentMigrationExtraData argDocumentMigrationExtraData)
        {
            // Reads every collection and the session settings first, before the destination
            // document is created.
            callbackHandler.SetCurrentMigrationStage(MigrationStage.ReadingOldDatabaseContents);
            List<LegacySessionReader.LegacyCollectionContent> uselessCollections;
            LegacySessionReader.LegacySessionContent sessionContent;
            if (!legacySessionReader.ReadContents(callbackHandler, argDocumentMigrationExtraData, null, CancellationToken.None, out uselessCollections, out sessionContent))
            {
                // Session reading has failed...
                return false;
            }

            //
            // Note that we do not add the images, just the collections that contain the image migration
            // data, and then loop the images back, this is so that we can track updates on progress.
            // The downside to this is that we end up reading the image path data twice, once for the image count
            // prior to updating, and once for the actual data migration.
            //
            var destinationSession = callbackHandler.RetrieveSessionDocument(destinationDatabasePath);
            if (destinationSession == null)
            {
                return false;
            }

            // Images are held back until all collections and session settings exist, so
            // collections are added before any of their images.
            Queue<KeyValuePair<ICollection, IReadOnlyList<CrossPlatformPath>>> imagesToMigrate = new Queue<KeyValuePair<ICollection, IReadOnlyList<CrossPlatformPath>>>();
            try
            {
                // Now get the statistics to display migration progress.
                int totalSteps = 0;
                // Each collection counts one step plus one per image, and the session settings add
                // one more. For example, 2 albums with 3 and 5 images give 2+8+1 = 11 steps.
                foreach (var legacyCollection in uselessCollections)
                {
                    ++totalSteps;
                    totalSteps += legacyCollection.ImageFilesInCollection.Count;
                }

                // Last step to migrate is the session level stuff...
                ++totalSteps;
                callbackHandler.SetCurrentMigrationStage(MigrationStage.WritingNewDatabaseContents);
                callbackHandler.SetTotalSteps(totalSteps);

                // Snapshot of the collections the new session already had, used only to detect
                // name clashes. Collections added during migration are not part of it.
                var presentCollections = ((ICollectionsProvider)destinationSession).Collections.ToArray();
                foreach (var legacyCollection in uselessCollections)
                {
                    //
                    // Create the collection that we want to use :
                    //
                    MigrationItemType itemType;
                    string itemName;
                    ICollection collectionToUse = null;
                    switch (legacyCollection.EntryType)
                    {
                        case LegacySessionReader.LegacyCollectionContent.Type.Album:
                            itemType = MigrationItemType.Album;
                            itemName = legacyCollection.Name;
                            var albumCreationParams = CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(
                                PreProcessCollectionName<IAlbumCollection>(legacyCollection.Name, presentCollections));
                            if (destinationSession.CanCreateCollection<IAlbumCollection>(albumCreationParams))
                            {
                                collectionToUse = destinationSession.CreateCollection<IAlbumCollection>(albumCreationParams);
                            }
                            break;

                        // Favourites are persisted in session files as strings.
                        case LegacySessionReader.LegacyCollectionContent.Type.Folder:
                            itemType = MigrationItemType.Favorite;
                            itemName = legacyCollection.Path.AbsoluteFileSystemPath;
                            if (string.IsNullOrWhiteSpace(legacyCollection.Path.AbsoluteFileSystemPath))
                            {
                                callbackHandler.ReportWarning("Migrating a favourite folder", "A favourite folder cannot be migrated because the path is missing");
                            }
                            else
                            {
                                var folderCreationParams = CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(
                                    legacyCollection.Path.AbsoluteFileSystemPath);
                                if (destinationSession.CanCreateCollection<IFolderCollection>(folderCreationParams))
                                {
                                    collectionToUse = destinationSession.CreateCollection<IFolderCollection>(folderCreationParams);
                                    // A favourite that was stored relative to the session stays
                                    // relative after migration.
                                    if (collectionToUse != null && legacyCollection.Path.IsRelative)
                                    {
                                        ((IEditablePathProvider)collectionToUse).MakeRelativeIfPossible();
                                    }
                                }
                            }
                            break;

                        case LegacySessionReader.LegacyCollectionContent.Type.SmartAlbum:
                            itemType = MigrationItemType.SmartAlbum;
                            itemName = legacyCollection.Name;
                            var smartAlbumCreationParams = CollectionCreationArgumentsFactory.GetParamsForISmartCollection(
                                PreProcessCollectionName<ISmartCollection>(legacyCollection.Name, presentCollections),
                                SearchManager.Deserialize(legacyCollection.SearchCriteria) ?? new SearchCriteria(false));

                            if (destinationSession.CanCreateCollection<ISmartCollection>(smartAlbumCreationParams))
                            {
                                collectionToUse = destinationSession.CreateCollection<ISmartCollection>(smartAlbumCreationParams);
                            }

                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    // Reported even when the collection could not be created, so progress still
                    // names the item.
                    callbackHandler.UpdateProcessedItem(itemType, itemName);
                    if (collectionToUse != null && destinationSession.CanAddCollection(collectionToUse))
                    {
                        // Now update the common settings...
                        SortedOrder destinationSortOrder;
                        bool destinationOrdering;
                        SortOrderParser.SortStringToCollectionValue(legacyCollection.SortOrder, out destinationSortOrder, out destinationOrdering);
                        collectionToUse.SortedOrder = destinationSortOrder;
                        collectionToUse.SortAscending = destinationOrdering;
                        // A smart album already received its search through the creation
                        // parameters.
                        if (!(collectionToUse is ISmartCollection))
                        {
                            // For smart albums, no need to do this setting, as that is where the search criteria was taken from
                            // directly.
                            collectionToUse.Search(SearchManager.Deserialize(legacyCollection.SearchCriteria));
                        }

                        // Don't do it just yet, the images are added after the setup is done.
                        if (legacyCollection.ImageFilesInCollection.Count > 0)
                        {
                            // Only collections that are actually added get their images queued; a
                            // skipped collection also skips its images.
                            imagesToMigrate.Enqueue(new KeyValuePair<ICollection, IReadOnlyList<CrossPlatformPath>>(collectionToUse,
                                legacyCollection.ImageFilesInCollection));
                        }

                        // Add the collection itself to the session...
                        destinationSession.AddCollection(collectionToUse);

                        // We do this, so that we can, when performing automatic setup, check if a given
                        // folder collection has been marked as automatic.
                        if (legacyCollection.IsCapturePilotServed)
                        {
                            // If several legacy collections have this flag, the last one wins.
                            destinationSession.ServedCollection = collectionToUse;
                        }

                        callbackHandler.StepFinished();
                    }
                    else
                    {
                        // Report the failure here...
                        callbackHandler.StepsFinished(legacyCollection.ImageFilesInCollection.Count + 1);
                        // Counts the skipped collection and all its images as finished, so the
                        // progress total still adds up.
                        LogMigrationMessage("ERROR : Failed to migrate {0} ({1})", legacyCollection.Name, legacyCollection.EntryType);
                    }
                }

                // Migrate the per session settings...
                callbackHandler.UpdateProcessedItem(MigrationItemType.Settings, string.Empty);
                // Fails only when the session or the legacy content is null.
                if (!SetSessionSettings(destinationSession, sessionContent))
                {
                    return false;
                }

                callbackHandler.StepFinished();

                //
                // And finally, start migrating the image inside the collections...
                //
                while (imagesToMigrate.Count > 0)
                {
                    var collectionToFillUp = imagesToMigrate.Dequeue();
                    foreach (var imageToMigrate in collectionToFillUp.Value)
                    {
                        // Setup progress updates...
                        callbackHandler.UpdateProcessedItem(MigrationItemType.Image, imageToMigrate.AbsoluteFileSystemPath);
                        try
                        {
                            if (!imageToMigrate.IsPathResolved)
                            {
                                // If there is nothing to migrate as there is not even a valid path for it, then do note about it.
                                LogMigrationMessage("WARNING : Invalid file : we don't support migrating unresolved files");
                                // The finally block still counts the step, so progress stays in
                                // step with the precomputed total.
                                continue;
                            }

                            IImage imageKey;
                            // Migrate the image...
                            string imagePathToUse = imageToMigrate.AbsoluteFileSystemPath;
                            // Repeats until an image is found, or the resolver chooses Ignore or
                            // BreakMigration. Retry with an unchanged path can loop again.
                            do
                            {
                                // No need to update the metadata version of the image for these simple image references in a session, it
                                // will be time/location queried when clicked anyway.
                                imageKey = destinationSession.GetOrCreateImageForPath(imagePathToUse,
                                    ImagePersistency.DefaultImageSettingsLoaderCallback);

                                if (imageKey != null)
                                {
                                    break;
                                }

                                // Need confirmation on what to do here...
                                var solveMethod = callbackHandler.ResolveAlbumImageMissingConflict(ref imagePathToUse,
                                    collectionToFillUp.Key.Name);

                                // Returning from inside the try still runs the finally that
                                // deletes the partial destination file.
                                if (solveMethod == MigrationConflictResolveMethod.BreakMigration)
                                {
                                    // We do not want to continue to migrate, fail it...
                                    return false;
                                }
                                
                                if (solveMethod == MigrationConflictResolveMethod.Ignore)
                                {
                                    // Leave this image out of the collection.
                                    break;
                                }

                                if (solveMethod == MigrationConflictResolveMethod.UseProvidedValue)
                                {
                                    // No break, the replaced path is tried on the next pass of the loop
                                    // and then we break out of this loop anyway...
                                }
                                else if (solveMethod == MigrationConflictResolveMethod.Retry)
                                {
                                    // We do not need to change the file name, as that is okay, so just
                                    // retry opening it...
                                }
                            } while (true);

                            // Only reached when the image was skipped through Ignore.
                            if (imageKey == null)
                            {
                                continue;
                            }

                            // Note that there is now data to migrate for the variants, since the percentage calculated
                            // here may become wrong in case of problems. Ignoring this for now, pre 7.0 stuff is kind of
                            // a one off situation, and also people who had variants would have had them migrated already
                            // by the current engines (VIP+ documents converts on first read if has variants, but not the
                            // album stuff and not the non VIP+ stuff).

                            if (!imageKey.SettingsLoaded)
                            {
                                // Settings must be loaded before the Variants are read or a new
                                // one is created.
                                imageKey.LoadSettings();
                            }

                            // At this stage we have an image key for our image reference that will be added to the session.
                            if (imageKey.Variants.Count == 0)
                            {
                                // This makes sense since the collections will apply themselves. This is done for performance
                                // reasons only.
                                imageKey.CreateVariant(ProcessingEngineHelper.CurrentVersionEngine, null, false,
                                    argDocumentMigrationExtraData.AspectRatioDictionary);
                            }

                            // The variants are added only if the collection accepts them;
                            // otherwise the image is left out without a warning.
                            if (collectionToFillUp.Key.CanAddVariants(imageKey.Variants))
                            {
                                collectionToFillUp.Key.AddVariants(imageKey.Variants);
                            }
                        }
                        finally
                        {
                            // Counted for every image whatever the outcome, including skipped,
                            // unresolved and failed images.
                            callbackHandler.StepFinished();
                        }
                    }
                }

                LogMigrationMessage("Persisting new session.");
                // Saved synchronously so the file is complete before it is disposed. Setting the
                // reference to null stops the finally block from deleting the new file.
                destinationSession.PersistDocument(false);
                destinationSession.Dispose();
                destinationSession = null;

                return true;
            }
            finally
            {
                // Remove this file as any time we fail to complete the migration, we cannot count on that file
                // really containing anything useful... although stages in between might be repeated...
                if (destinationSession != null)
                {
                    // The path is read before disposal, since it may not be available afterwards.
                    var fullPath = destinationSession.Path;
                    ((IDisposable)destinationSession).Dispose();

                    // Note that we remove it not to clutter the file system with no longer used files...
                    try
                    {
                        if (File.Exists(fullPath))
                        {
                            File.Delete(fullPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A leftover file is only logged; it does not change the migration result.
                        Log.LogLine(TraceLevel.Warning, TraceTag.Session, $"Exception while trying to delete temporary session file during migration : {ex} - {ex.Message}");
                        UserAnalyticsMonitor.TrackException(false, ex, "MIGRATION : Failed to remove temporary session file.");
                    }
                }
            }
        }

        /// <summary>
        /// Adds a localized marker to the name when a collection of the same type with exactly the
        /// same name (ordinal compare) is already in the target session. Only one marker is
        /// appended; clashes between migrated collections are not checked.
        /// </summary>
        private static string PreProcessCollectionName<T>(string migratedCollectionName, ICollection[] presentCollections) where T : ICollection
        {
            if (presentCollections != null)
            {
                for (int i = 0; i < presentCollections.Length; i++)
                {
                    if (presentCollections[i] is T && string.Compare(migratedCollectionName, presentCollections[i].Name, StringComparison.Ordinal) == 0)
                    {
                        return migratedCollectionName + " (" + I18N.MIGRATION_MIGRATED_COLLECTION_INDICATION + ")";
                    }
                }
            }

            return migratedCollectionName;
        }

        /// <summary>
        /// Sets the migrated session settings.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="legacysessionContent">Content of the legacysession.</param>
        /// <returns></returns>
        private static bool SetSessionSettings(ISessionDocument session, LegacySessionReader.LegacySessionContent legacysessionContent)
        {
            // Null inputs count as failure; MigrateDatabase then gives up and the partial file is
            // deleted.
            if (session == null ||
                legacysessionContent == null)
            {
                return false;
            }

            // Location stuff here
            if (IsPathValid(legacysessionContent.OutputLocation))
            {
                // A location is set only if it is valid and resolved; otherwise the new session's
                // default is kept.
                session.SetStandardLocation(legacysessionContent.OutputLocation, StandardLocationType.Output);
            }
            if (IsPathValid(legacysessionContent.SelectsLocation))
            {
                session.SetStandardLocation(legacysessionContent.SelectsLocation, StandardLocationType.Selects);
            }
            if (IsPathValid(legacysessionContent.CaptureLocation))
            {
                session.SetStandardLocation(legacysessionContent.CaptureLocation, StandardLocationType.Capture);
            }
            if (IsPathValid(legacysessionContent.TrashLocation))
            {
                session.SetStandardLocation(legacysessionContent.TrashLocation, StandardLocationType.Trash);
            }

            // Capture stuff here
            session.CaptureNamingCounter = legacysessionContent.CaptureCounter;
            session.CaptureNamingCounterIncrement = legacysessionContent.CaptureCounterIncrement;
            session.OutputCounter = legacysessionContent.OutputCounter;
            session.OutputCounterIncrement = legacysessionContent.OutputCounterIncrement;
            session.ImportNamingCounter = legacysessionContent.ImportCounter;
            session.ImportNamingCounterIncrement = legacysessionContent.ImportCounterIncrement;

            session.CaptureNamingName = legacysessionContent.CaptureNamingName;
            session.CaptureNamingFormat = legacysessionContent.CaptureNamingNameFormat;
            session.CaptureNamingTokenBasedFormat = legacysessionContent.CaptureNamingTokenFormat;

            // Capture pilot stuff here
            session.CapturePilotName = legacysessionContent.CapturePilotServerName;
            session.CapturePilotPassword = legacysessionContent.CapturePilotServerPassword;
            session.CapturePilotPort = legacysessionContent.CapturePilotPortNumber;
            session.CapturePilotPortSetByUser = legacysessionContent.CapturePilotIsPortSetByUser;

            return true;
        }

        /// <summary>
        /// A null path counts as invalid.
        /// </summary>
        private static bool IsPathValid(IPathProvider argPath)
        {
            return argPath != null && argPath.IsValidPath && argPath.IsPathResolved;
        }

        /// <summary>
        /// Simple format method so that logging is formatted properly before sent to the logging framework.
        /// </summary>
        private static void LogMigrationMessage(string message, params object[] args)
        {
            // The message is used as a composite format string, so braces in paths or exception
            // text that is concatenated into it can make string.Format throw.
            Log.LogLine(TraceLevel.Verbose, TraceTag.Session, string.Format("MIGRATION : " + message, args));
        }
    }
}
