/*
 * Compares the files in catalog folder collections on disk with the file names stored in the
 * database, then acts on the difference. PreSynchronizeCatalogFolderCollection builds one
 * SynchronizeFolderOperationData per online folder collection, holding full paths of new files to
 * import and full paths of database entries whose files are gone. Those results feed
 * ExecuteImportOperations, which imports into a fresh recent-import album, and DeleteImages or
 * DeleteImagesAsync, which remove the missing images. They can also feed
 * CreateMissingImagesCollection, whose returned album PopulateMissingImagesCollection fills with
 * them. Every consumer takes the document from the first data item's collection, and presync
 * progress flows through a PresyncOperationProgressToken into an optional sink.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ALLATO.Core.Import;
using ALLATO.Core.Import.DuplicatesChecking;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Resources;
using ALLATO.Core.Utilities;
using ALLATO.FileSystem;
using ALLATO.Framework;
using System.Collections.Generic;
using System.IO;
using ALLATO.Framework.IO;
using ALLATO.Common.ImageCore;
using GARTARO.ResharperAnnotations;
using static ALLATO.Core.SynchronizeFolder.SynchronizeFolderCore;
// ReSharper disable SuggestVarOrType_Elsewhere

namespace ALLATO.Core.SynchronizeFolder
{
    public static class SynchronizeFolderCore
    {
        /// <summary>
        /// Expects every data item to belong to the same catalog document. Import paths from all
        /// items are merged into one import run, sorted by file name.
        /// </summary>
        public static void ExecuteImportOperations(
            IEnumerable<ISynchronizeFolderOperationData> argDatas,
            IImportHelperFunctionsProvider argFunctionsProvider,
            IImportSettings argImportSettings,
            AutoAdjustParameters argAutoAdjustSettings,
            IFileSystem argFileSystem,
            IEventLogger argLogger = null)
        {
            // Ok, this is the master import method

            // First, check whether we have something to import
            if (!CanContinueImport(argDatas))
            {
                // Returns quietly on null or empty input.
                return;
            }

            // The first item's document is used for every item. The "as" cast yields null for a
            // non-catalog document, in which case there is nothing to do.
            ICatalogDocument document = argDatas.First().Collection.Document as ICatalogDocument;
            if (document == null)
            {
                return;
            }

            // Set up duplicates management info
            var duplicateInfo = new DuplicatesCheckManager(document.CheckAndFetchDuplicatesFromDB);

            // This is a lazy query over the items' import lists, so an empty result is only found
            // by the Any check below.
            IEnumerable<string> imagesToBeImported = argDatas.SelectMany(d => d.ImagesToBeImported);

            if (document == null || imagesToBeImported == null || !imagesToBeImported.Any())
            {
                // No document, nothing to import, we're done
                return;
            }

            // We import to a newly created recent import collection
            IImportedCollection recentImportAlbum = null;

            // A recent-import album is only created when the document keeps a recent-imports list.
            // Otherwise recentImportAlbum stays null and the lazy value below carries nulls.
            if (document.RecentImportsCollection != null)
            {
                ICollectionCreationParameters args = CollectionCreationArgumentsFactory.GetParamsForIImportedCollection();
                recentImportAlbum = document.CreateCollection<IImportedCollection>(args);
                if (document.RecentImportsCollection.CanAddRecentCollection(recentImportAlbum))
                {
                    document.RecentImportsCollection.AddRecentCollection(recentImportAlbum);
                }
            }

            // The same album serves as both the imported collection and the image consumer. The
            // lazy value is only built if the import manager asks for it.
            var collection = new Lazy<(IImportedCollection, IImportedImageConsumerCollection, string)>(() => (recentImportAlbum, recentImportAlbum, null));

            // The settings must be bound to the document before ImportArgs is built and the import
            // runs.
            argImportSettings.SetDocument(document);

            // Create the import manager arguments and call its import method
            var importArgs = new ImportArgs(
                argDuplicatesManager: null, // no previous import/no database. leave null
                argSettings: argImportSettings,
                argFiles: imagesToBeImported,
                argFileSystem: argFileSystem,
                argFunctionsProvider: argFunctionsProvider,
                argImportBySettings: new ImportByCopySettings(false),
                argAutoAdjustSettings: argAutoAdjustSettings,
                argMetadataProvider: null,
                argPickedImagesImportFileFilter: null,
                argRecentImport: collection,
                argLogger: argLogger,
                argAbortMessageHandler: null,
                argOrder: SortedOrder.filename
                );
            // The import is done entirely by the document's ImageImportManager. This method just
            // assembles its arguments.
            document.ImageImportManager.ImportImages(importArgs);
        }

        private static bool CanContinueImport(IEnumerable<ISynchronizeFolderOperationData> argData)
        {
            // Count() walks the whole sequence, so a lazy argument is enumerated here once more
            // before the import uses it.
            return argData != null && argData.Count() > 0;
        }

        /// <summary>
        /// This is async void, so callers can't await it. An exception from the background
        /// delete is logged, and argActivityStop is still called when DeleteImages throws.
        /// </summary>
        public static async void DeleteImagesAsync(
            [NotNull] Action argActivityStop,
            [NotNull] IEnumerable<ISynchronizeFolderOperationData> argData,
            IImageDeletionMessageHandler argMessageHandler = null)
        {
            try
            {
                // Task.Run moves the deletion off the calling thread. An exception thrown inside
                // it resurfaces at this await and is caught below.
                await Task.Run(
                    () => DeleteImages(argActivityStop, argData, argMessageHandler));
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.General, $"Deleting images has failed: Message: {ex.Message}");
                argActivityStop?.Invoke();
            }
        }

        /// <summary>
        /// Turns each missing path into an image model object and deletes them together in one
        /// document call. argDatas must hold at least one item, since First() throws on an empty
        /// sequence.
        /// </summary>
        public static void DeleteImages(
            [NotNull] Action argActivityStop,
            IEnumerable<ISynchronizeFolderOperationData> argDatas, IImageDeletionMessageHandler argMessageHandler = null)
        {
            IBriviVelDocument document = argDatas.First().Collection.Document;

            IEnumerable<string> imagesToBeDeleted = argDatas.SelectMany(d => d.ImagesToBeDeleted);

            var imagesToBeDeletedAsModelObjects = new List<IImage>();
            foreach (string path in imagesToBeDeleted)
            {
                // GetOrCreateImageForPath supplies an image object for a path whether or not one
                // already exists, so the deletion call gets one object per path.
                var image = document.GetOrCreateImageForPath(path, ImageSettings.CreateEmpty);
                imagesToBeDeletedAsModelObjects.Add(image);
            }

            document.DeleteImages(imagesToBeDeletedAsModelObjects, null, argMessageHandler, null, true, true);

            // The stop callback runs only after DeleteImages on the document returns normally. On
            // an exception, DeleteImagesAsync calls it instead.
            if (argActivityStop != null)
            {
                argActivityStop();
            }
        }

        /// <summary>
        /// The localized format string takes the source collection's name as its only argument.
        /// </summary>
        private static string GetDefaultMissingImageCollectionName(string argOriginalCollectionName)
        {
            // Throw in the collection name
            return string.Format(I18N.DEFAULT_MISSING_IMAGE_COLLECTION, argOriginalCollectionName);
        }

        /// <summary>
        /// Returns null when there is no data, when the total count of images to delete is zero, or
        /// when the document is missing. Otherwise it returns an album named after the source
        /// collection, which is reused if one with that name already exists.
        /// </summary>
        [CanBeNull]
        public static IAlbumCollection CreateMissingImagesCollection(IEnumerable<ISynchronizeFolderOperationData> argDatas, bool argSelectAfterCreation)
        {
            if (argDatas == null ||
                !argDatas.Any() ||
                argDatas.Sum(x => x.ImagesToBeDeletedCount) == 0)
            {
                return null;
            }

            // We know that all operation data objects are derived from the same external collection.
            // Fetch the document reference from the first item's collection:
            ICatalogFolderCollection originalCollection = argDatas.First().Collection;
            // The document is read once from the first item's collection and used for all items.
            IBriviVelDocument document = originalCollection.Document;
            if (document == null)
            {
                return null;
            }

            // Create a single album for all images in order to facilitate cleanup
            string missingCollectionName = GetDefaultMissingImageCollectionName(originalCollection.DisplayName);

            // See whether or not there is an album with this name already
            IAlbumCollection missingCollection = (IAlbumCollection) document.Collections.FirstOrDefault(col => col.Name == missingCollectionName && (col is IAlbumCollection));

            // Matching is by exact name among album collections only, so a repeat sync reuses the
            // same album instead of adding a second one.
            if (missingCollection == null)
            {
                ICollectionCreationParameters args = CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(missingCollectionName);
                missingCollection = document.CreateCollection<IAlbumCollection>(args);
                // The new album has to be added to the document before it can be selected below.
                document.AddCollection(missingCollection, null, true);
            }

            if (argSelectAfterCreation)
            {
                // CurrentDispatcher belongs to the thread that calls this method, so the selection
                // only runs if that thread pumps dispatcher messages.
                var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                // The closure captures missingCollection and document, so it selects the album
                // that was found or created above.
                Action selectAction = () =>
                {
                    ISelectedCollection selection = CollectionSelectionFactory.CreateCollectionSelection(missingCollection);

                    if (document.CanSelectOnly(selection))
                    {
                        document.SelectOnly(selection);
                    }
                };

                // Queued at Background priority, so the selection happens after the current work
                // returns rather than inside this call.
                dispatcher.BeginInvoke(selectAction, System.Windows.Threading.DispatcherPriority.Background);
            }

            // This is returned right away, before the deferred selection has run.
            return missingCollection;
        }

        /// <summary>
        /// Fills an album from CreateMissingImagesCollection with the images for every data item's
        /// delete list. Does nothing for null or empty data or a missing document.
        /// </summary>
        public static void PopulateMissingImagesCollection(IEnumerable<ISynchronizeFolderOperationData> argDatas, IAlbumCollection argMissingCollection)
        {
            if (argDatas == null || !argDatas.Any())
            {
                return;
            }

            // Throw the missing images into the new collection
            // Get a backreference to the document model from the collection
            IBriviVelDocument document = argDatas.First().Collection.Document;
            if (document == null)
            {
                return;
            }
            // These are the full paths built by GetImagesToBeDeleted, combining the collection
            // folder with the stored file name.
            IEnumerable<string> missingImages = argDatas.SelectMany(d => d.ImagesToBeDeleted);

            var imagesToBeAdded = new List<IImage>();

            foreach (string filePath in missingImages)
            {
                // A sidecar path is made for each file using the current UTC time. The cast
                // assumes the document is a catalog document and throws if it is not.
                string path = ((ICatalogDocument) document).CreateSidecarPathForFile(filePath, DateTime.UtcNow);
                // Unlike DeleteImages, this builds images with ImageSettings tied to the core
                // image's undo manager and passes the sidecar path computed above.
                IImage image = document.GetOrCreateImageForPath(filePath, coreImage => new ImageSettings(coreImage.UndoManager), sidecarPath: path);
                // Paths for which no image can be made are skipped rather than failing the batch.
                if (image != null)
                {
                    imagesToBeAdded.Add(image);
                }
            }

            // The album holds variants, so every variant of each image is added in one call.
            argMissingCollection.AddVariants(imagesToBeAdded.SelectMany(i => i.Variants));
        }

        /// <summary>
        /// Returns null if any online collection's folder cannot be listed or if the worker is
        /// cancelled, so a caller never sees partial results. Otherwise it returns one entry per
        /// online collection processed.
        /// </summary>
        public static IEnumerable<ISynchronizeFolderOperationData> PreSynchronizeCatalogFolderCollection(
            [NotNull] ICatalogFolderCollection argCatalogFolderCollection,
            bool argIncludeSubfolders,
            bool argIncludePreviouslyAddedSubfolders,
            [NotNull] IUserLog argUserLog,
            BackgroundWorker argWorker = null,
            IPresyncProgressSink argProgressSink = null)
        {
            if (argCatalogFolderCollection == null)
            {
                throw new ArgumentNullException(nameof(argCatalogFolderCollection));
            }

            // The token is disposed when presync ends, whether it returns or throws. Its counters
            // accumulate across all collections processed here.
            using (var overallProgress = new PresyncOperationProgressToken(argProgressSink))
            {
                overallProgress.Initialize();

                IEnumerable<ICatalogFolderCollection> collections;

                // Without subfolders only the given collection is processed. With subfolders the
                // whole tree is gathered first.
                if (!argIncludeSubfolders)
                {
                    collections = new[] { argCatalogFolderCollection };
                }
                else
                {
                    // Collect all collections and subcollections first so that we can correctly resolve
                    // which files in the DB that we need to remove
                    // (and if we only are supposed to handle top level sub collection, this is no overhead)
                    collections = GetCollectionAndAllChildCollections(argCatalogFolderCollection);
                }

                // Filled only in the mode where subfolders are included but folders added earlier
                // are not handled one by one.
                var filesInDbByCollection = new Dictionary<ICatalogFolderCollection, IEnumerable<string>>();
                // In this mode the database names of every collection in the tree are gathered,
                // and then only the root is processed. Its disk listing is recursive, so the root
                // covers the whole folder tree in one pass.
                if (argIncludeSubfolders && !argIncludePreviouslyAddedSubfolders)
                {
                    // For each collection get the images in the DB so that we can correctly decide which file names to remove
                    // from the file system if we exclude sub folders we have already imported images from
                    foreach (ICatalogFolderCollection collection in collections)
                    {
                        filesInDbByCollection.Add(collection, GetFileNamesForCollectionFromDb(collection));
                    }

                    collections = new[] { argCatalogFolderCollection };
                }

                // Materialized once so the loop does not enumerate a lazy sequence more than once.
                ICatalogFolderCollection[] arrCollections = collections as ICatalogFolderCollection[] ?? collections.ToArray();

                var returnValue = new List<ISynchronizeFolderOperationData>();

                foreach (ICatalogFolderCollection subFolderCollection in arrCollections)
                {
                    // Offline collections are skipped and get no entry in the result.
                    if (!subFolderCollection.IsOnline)
                    {
                        continue;
                    }

                    var imgsToDelete = new List<string>();
                    var imgsToImport = new List<string>();

                    IEnumerable<string> filePathsFromDisk = GetFilePathsForCollectionOnDisk(subFolderCollection, argIncludeSubfolders, argIncludePreviouslyAddedSubfolders, argUserLog);
                    if (filePathsFromDisk == null)
                    {
                        // One unreadable directory aborts the whole presync. The reason has
                        // already been logged and shown to the user.
                        return null;
                    }

                    IEnumerable<string> filesFromDb;
                    IEnumerable<string> filePathsCorrespondingToImages;
                    if (argIncludeSubfolders && !argIncludePreviouslyAddedSubfolders)
                    {
                        // Matching uses names from every collection in the tree. A file found
                        // anywhere under the root counts as present if any collection has that
                        // name.
                        filesFromDb = filesInDbByCollection.Values.SelectMany(v => v);
                        (imgsToImport, filePathsCorrespondingToImages) = GetImagesToBeImported(filePathsFromDisk, filesFromDb, overallProgress, argWorker);

                        // Deletions are worked out per collection, so each missing name is
                        // combined with the folder path of the collection that recorded it.
                        foreach (KeyValuePair<ICatalogFolderCollection, IEnumerable<string>> kvp in filesInDbByCollection)
                        {
                            imgsToDelete.AddRange(GetImagesToBeDeleted(filePathsCorrespondingToImages, kvp.Value, kvp.Key, overallProgress, argWorker));
                        }
                    }
                    else
                    {
                        filesFromDb = GetFileNamesForCollectionFromDb(subFolderCollection);
                        (imgsToImport, filePathsCorrespondingToImages) = GetImagesToBeImported(filePathsFromDisk, filesFromDb, overallProgress, argWorker);

                        // Example: the folder holds a.jpg and c.jpg, and the database has a.jpg
                        // and b.jpg. c.jpg goes into the import list as a full path, and b.jpg
                        // goes into the delete list joined to the folder path.
                        imgsToDelete = GetImagesToBeDeleted(filePathsCorrespondingToImages, filesFromDb, subFolderCollection, overallProgress, argWorker);
                    }

                    // The helpers return empty lists on cancellation. This check turns that into a
                    // null result instead of an entry built from those empty lists.
                    if (argWorker != null && argWorker.CancellationPending)
                    {
                        return null;
                    }

                    // The constructor takes the delete list before the import list.
                    returnValue.Add(new SynchronizeFolderOperationData(subFolderCollection, imgsToDelete, imgsToImport));
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Returns the full paths of database entries whose file names are not in the disk-derived
        /// name set. Progress is reported every 50 entries and once at the end.
        /// </summary>
        private static List<string> GetImagesToBeDeleted([NotNull] IEnumerable<string> argImageFilesAccordingToFileSystem, [NotNull] IEnumerable<string> argImageFilesAccordingToDb,
            [NotNull] ICatalogFolderCollection argCollection, [NotNull] PresyncOperationProgressToken argPresyncOperationProgress, BackgroundWorker argWorker)
        {
            var imgsToDelete = new List<string>();

            int i = 0;
            // Now we have all images in the db and the images on disk. The ones in the db that are not on disk should be removed
            foreach (string dbImage in argImageFilesAccordingToDb)
            {
                // The disk-side argument is the name-only set from GetImagesToBeImported, so this
                // compares bare file names.
                if (!argImageFilesAccordingToFileSystem.Contains(dbImage))
                {
                    // Joined with a separator whether or not the folder's path ends in one.
                    string path = Path.Combine(argCollection.AbsoluteFileSystemPath, dbImage);

                    imgsToDelete.Add(path);
                    argPresyncOperationProgress.ImagesToDeleteSoFar++;
                }

                // Reports at i = 0, 50, 100 and so on. Each report calls Count() on the database
                // sequence again.
                if (i % 50 == 0)
                {
                    argPresyncOperationProgress.SetProgressInformation(i, argImageFilesAccordingToDb.Count());
                }

                i++;

                if (argWorker != null && argWorker.CancellationPending)
                {
                    // Both counters are reset on cancellation so the sink is not left showing
                    // partial totals.
                    argPresyncOperationProgress.ImagesToImportSoFar = 0;
                    argPresyncOperationProgress.ImagesToDeleteSoFar = 0;

                    return new List<string>();
                }
            }

            // Final report with i equal to the number of entries, so the last partial block of
            // fewer than 50 is counted.
            argPresyncOperationProgress.SetProgressInformation(i, argImageFilesAccordingToDb.Count());

            return imgsToDelete;
        }

        /// <summary>
        /// Returns the full paths of handled image files whose names are missing from the database,
        /// together with the set of names of every handled image file found on disk. Unhandled
        /// files appear in neither result.
        /// </summary>
        private static (List<string>, IEnumerable<string>) GetImagesToBeImported(
            [NotNull] IEnumerable<string> argFilePathsAccordingToFileSystem,
            [NotNull] IEnumerable<string> argImageFilesAccordingToDb,
            [NotNull] PresyncOperationProgressToken argPresyncOperationProgress,
            BackgroundWorker argWorker)
        {
            var imgsToImport = new List<string>();

            int i = 0;
            // A HashSet keeps the name set free of duplicates and gives quick lookups when it is
            // later checked in GetImagesToBeDeleted.
            var filePathsCorrespondingToImages = new HashSet<string>();
            (List<string>, IEnumerable<string>) EmptyTuple () => (new List<string>(), Enumerable.Empty<string>());

            foreach (string filePath in argFilePathsAccordingToFileSystem)
            {
                // Files that ImageCoreImage cannot handle are left out of the name set. A database
                // entry with such a name is therefore treated as missing.
                if (ImageCoreImage.CanHandle(filePath))
                {
                    // In the DB, we only save the file name on its own as opposed to the entire path.
                    // When syncing folders, it can be done with subfolders too, so we just save the file name
                    string dbKey = Path.GetFileName(filePath);

                    // Each name is recorded before the database check, so the set holds images
                    // already in the database as well as new ones.
                    filePathsCorrespondingToImages.Add(dbKey);
                    if (!argImageFilesAccordingToDb.Contains(dbKey))
                    {
                        // Unlike the name-only key, the import list holds the full path.
                        imgsToImport.Add(Path.GetFullPath(filePath));
                        argPresyncOperationProgress.ImagesToImportSoFar++;
                    }
                }

                // Same reporting rule as in GetImagesToBeDeleted: every 50 files, with Count()
                // recomputed each time.
                if (i % 50 == 0)
                {
                    argPresyncOperationProgress.SetProgressInformation(i, argFilePathsAccordingToFileSystem.Count());
                }

                i++;

                if (argWorker != null && argWorker.CancellationPending)
                {
                    argPresyncOperationProgress.ImagesToImportSoFar = 0;
                    argPresyncOperationProgress.ImagesToDeleteSoFar = 0;

                    // Cancellation yields an empty list and an empty name set, with the counters
                    // reset above.
                    return EmptyTuple();
                }
            }

            argPresyncOperationProgress.SetProgressInformation(i, argFilePathsAccordingToFileSystem.Count());

            return (imgsToImport, filePathsCorrespondingToImages);
        }

        /// <summary>
        /// Lists the files in the collection's folder into a HashSet, or returns null after logging
        /// and telling the user if the listing throws.
        /// </summary>
        private static IEnumerable<string> GetFilePathsForCollectionOnDisk(
            ICatalogFolderCollection argCatalogFolderCollection,
            bool argIncludeSubfolders,
            bool argIncludePreviouslyAddedSubfolders,
            IUserLog argUserLog)
        {
            try
            {
                var directoryServices = new DirectoryServices();

                // Recursive listing is used only in the mode where the root stands for the whole
                // tree. Otherwise only the folder's own files are listed.
                if (argIncludeSubfolders && !argIncludePreviouslyAddedSubfolders)
                {
                    return new HashSet<string>(directoryServices.EnumerateFiles(argCatalogFolderCollection.AbsoluteFileSystemPath, "*.*", SearchOption.AllDirectories).Select(x => x));
                }

                return new HashSet<string>(directoryServices.EnumerateFiles(argCatalogFolderCollection.AbsoluteFileSystemPath, "*", SearchOption.TopDirectoryOnly).Select(x => x));
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.General, $"One of the directories has failed to load: Message: {ex.Message}");
                argUserLog.LogWarning(Localization.Localize.SYNC_DIRECTORY_FAILED_TO_LOAD, ex.Message);

                return null;
            }
        }

        /// <summary>
        /// Depth-first and parent before children. Children that are not catalog folder collections
        /// are skipped together with everything under them. The list is passed down through the
        /// recursion and returned from the outermost call.
        /// </summary>
        private static IEnumerable<ICatalogFolderCollection> GetCollectionAndAllChildCollections(ICatalogFolderCollection argCatalogFolderCollection, List<ICatalogFolderCollection> argCollections = null)
        {
            if (argCatalogFolderCollection == null)
            {
                // Only reached when the root argument is null. Recursive calls always pass
                // non-null children.
                return null;
            }

            if (argCollections == null)
            {
                argCollections = new List<ICatalogFolderCollection>();
            }

            argCollections.Add(argCatalogFolderCollection);

            if (argCatalogFolderCollection.Collections != null)
            {
                foreach (ICollection childCollection in argCatalogFolderCollection.Collections)
                {
                    if (childCollection is ICatalogFolderCollection)
                    {
                        GetCollectionAndAllChildCollections(childCollection as ICatalogFolderCollection, argCollections);
                    }
                }
            }

            return argCollections;
        }

        private static IEnumerable<string> GetFileNamesForCollectionFromDb(ICatalogFolderCollection argCatalogFolderCollection)
        {
            // These are bare file names, matching the dbKey built from disk paths.
            return argCatalogFolderCollection.GetImageFileNamesFromDatabase();
        }

        /// <summary>
        /// Carries running totals of images to import and to delete. Each progress change passes
        /// those totals on to the optional sink.
        /// </summary>
        public class PresyncOperationProgressToken : OperationProgressToken
        {
            private readonly IPresyncProgressSink m_owner;
            public long ImagesToImportSoFar { get; set; }
            public long ImagesToDeleteSoFar { get; set; }

            public PresyncOperationProgressToken(IPresyncProgressSink argSink)
                : base(true)
            {
                m_owner = argSink;
            }

            /// <summary>
            /// The base handling runs first, then the sink gets the current counters. A null sink
            /// gets nothing.
            /// </summary>
            protected override void OnProgressChanged()
            {
                base.OnProgressChanged();

                if (m_owner != null)
                {
                    m_owner.OnPresyncProgressChanged(ImagesToImportSoFar, ImagesToDeleteSoFar);
                }
            }
        }

        public interface IPresyncProgressSink
        {
            /// <summary>
            /// Receives the running totals gathered so far, not the per-collection figures.
            /// </summary>
            void OnPresyncProgressChanged(long argImagesToImport, long argImagesToDelete);
        }
    }

    public class SynchronizeFolderOperationData : ISynchronizeFolderOperationData
    {
        public SynchronizeFolderOperationData(ICatalogFolderCollection argCollection, IEnumerable<string> argImagesToBeDeleted, IEnumerable<string> argImagesToBeImported)
        {
            Collection = argCollection;
            ImagesToBeImported = argImagesToBeImported;
            ImagesToBeDeleted = argImagesToBeDeleted;
        }

        /// <summary>
        /// Counts are recomputed on each access and fall back to 0 when a list is null.
        /// </summary>
        public long ImagesToBeDeletedCount => ImagesToBeDeleted?.Count() ?? 0;
        public long ImagesToBeImportedCount => ImagesToBeImported?.Count() ?? 0;
        public ICatalogFolderCollection Collection { get; private set; }
        public IEnumerable<string> ImagesToBeDeleted { get; private set; }
        public IEnumerable<string> ImagesToBeImported { get; private set; }
    }
}
