namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using ALLATO.Core.Interfaces;
    using ALLATO.Core.ModelEntities.Internals;
    using ALLATO.Core.ModelEntities.Internals.Document;
    using ALLATO.ModelEntities.FeatureSpecific;
    using GARTARO.ResharperAnnotations;
    using ALLATO.Core.Keyword;
    using ALLATO.Core.Filters;
    using ALLATO.ModelEntities;
    using static ALLATO.Core.ModelEntities.ModelEntitiesErrors;
using ALLATO.Core.Import;

    /// <summary>
    /// Main database contract for a document; it also stores locations, sidecars and process
    /// history through the inherited interfaces.
    /// </summary>
    public interface IPersistenceService : ILocationStoreUpdaterNeededForDatabasePathLocationDataStore, ISideCarStore, IProcessHistoryProvider
    {


        #region Public Properties

        /// <summary>
        /// Settable so the loader can mark that the database schema was upgraded on open.
        /// </summary>
        bool Upgraded { get; set; }

        string DatabasePath { get; set; }

        /// <summary>
        /// Callers lock on this object so that commands and transactions on the single connection
        /// do not interleave.
        /// </summary>
        object SyncObject { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Prepares the reusable commands; call it after the connection is open.
        /// </summary>
        void BuildCommands();

        bool IsConnectionOpen();

        void CloseConnection();

        /// <summary>
        /// Opens the connection with the given string; DatabasePath is kept apart from this string.
        /// </summary>
        void SetConnectionStringAndOpenConnection(string connectionString);

        void UpdateImageTrashFlag(IPersistencyImage argImage);

        IList<long> GetProjectImagesId(long argProjectId);

        void Dispose();

        /// <summary>
        /// Drops the cached commands; they must be rebuilt before further use.
        /// </summary>
        void ClearSQLiteCommandsCache();

        void SelectEntities();

        /// <summary>
        /// The old and new path keys are nullable, so an image may move from or to no path
        /// location.
        /// </summary>
        void UpdateImagePath(long ImagedatabaseID, long? oldPathPK, long? newPathPK);

        /// <summary>
        /// Same keys as UpdateImagePath, but used when the file itself was moved on disk.
        /// </summary>
        void UpdateImagePathWhenMoved(long imageDatabaseID, long? oldPathPK, long? newPathPK);

        void RenameImage(long databaseID, string fileName);

        /// <summary>
        /// Insert or update document
        /// </summary>
        /// <param name="documentData">The data to be saved</param>
        DbResult UpdateDocument([NotNull] IPersistencyDocumentData documentData);

        void UpdateCapturePilot(ICapturePilotServerSettingsProvider serverSettingsProvider);

        /// <summary>
        /// Returns a DbResult instead of throwing, so callers must check it.
        /// </summary>
        DbResult DeleteVariant(long variantId);

        /// <summary>
        /// Gets the selected recipe. PK = the Entity attribute of ENT_COLLECTION
        /// </summary>
        /// <param name="collectionPk">The collection pk.</param>
        RecipeIdentifier GetSelectedRecipe(long collectionPk);

        void PersistKeywordLibrary(IKeywordLibrary argKeywordLibrary);

        /// <summary>
        /// Persists the stack into the database.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="stack">The stack.</param>
        /// <param name="persistedImages">Images that have been persisted in this call.
        /// It may be that not all images were persisted
        /// if the user abruptly closed the app.
        /// </param>
        void InsertOrUpdateStack(
            IPersistentDocument document,
            AuthorInfo authorInfo,
            IPersistencyStack stack,
            out IEnumerable<IPersistencyImage> persistedImages);

        /// <summary>
        /// Returns the image row id; imageInserted tells a new row from an update of an existing
        /// one.
        /// </summary>
        long InsertOrUpdateImage(
            IPersistentDocument document,
            AuthorInfo authorInfo,
            IPersistencyImage image,
            long imageIndex,
            out bool imageInserted);

        /// <summary>
        /// Obtains a list of duplicate images from the database, using
        /// the fingerprint component
        /// </summary>
        List<long> GetListOfDuplicateImagesFromDB(long argFileSize);

        /// <summary>
        /// Update hashes for images that currently belong to a document
        /// A transaction can cover a huge number of images
        /// </summary>
        /// <param name="argImage">The image data.</param>
        /// <returns>True if image got updated in DB, False otherwise.</returns>
        bool UpdateRawFileHashes([NotNull] IDuplicatesCheckerDBModel argImage);

        /// <summary>
        /// Returns a DbResult, so failures come back to the caller.
        /// </summary>
        DbResult DeleteImage(IPersistencyImage argImage);

        /// <summary>
        /// collectionEntity is the entity type value stored for the collection, as from
        /// GetCollectionEntity.
        /// </summary>
        DbResult InsertCollection(
            ICollection c,
            long collectionEntity,
            IPersistentDocument argDocument);

        /// <summary>
        /// databasePath is given apart from the document so that the right database file is used.
        /// </summary>
        DbResult UpdateCollection(IPersistentDocument document, ICollection c, string databasePath);

        IEnumerable<long> GetImagesInCollection(CrossPlatformPath argPath);

        DbResult DeleteStack(IPersistencyStack argStack);

        ICapturePilotServerSettingsProvider GetCapturePilotData();

        /// <summary>
        /// Updates the document recipe.
        /// </summary>
        /// <param name="documentProvider">The document provider.</param>
        void UpdateDocumentRecipe(IDocumentContentProvider documentProvider, IPersistentDocument document);

        /// <summary>
        /// Updates the document naming and counters.
        /// </summary>
        /// <param name="document">The document provider.</param>
        void UpdateDocumentNamingAndCounters(IPersistentDocument document);

        /// <summary>
        /// Renames the collection folder path.
        /// </summary>
        /// <param name="argCollection">The collection.</param>
        /// <param name="argOldFileSystemPath">The old file system path.</param>
        /// <param name="argOldLocationPK">The old location pk.</param>
        /// <param name="argNewFileSystemPath">New file system path.</param>
        /// <param name="argNewLocationPK">The new location pk.</param>
        void RenameCollectionFolderPath(IFolderCollection argCollection, string argOldFileSystemPath, out long? argOldLocationPK, string argNewFileSystemPath, out long? argNewLocationPK);

        /// <summary>
        /// Gets the cache collections.
        /// </summary>
        List<long> GetCacheCollections();

        /// <summary>
        /// Deletes by row id alone; the caller must already know the id.
        /// </summary>
        DbResult DeleteCollection(long argCollectionId);

        /// <summary>
        /// Rollbacks a transaction.
        /// </summary>
        void Rollback();

        /// <summary>
        /// Gets the image variant DatabaseIDs in collection with filtering in mind.
        /// </summary>
        /// <param name="argCollection">The collection.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        DbResult GetVariantIdsWithFilteringInMind(ICollection argCollection, CancellationToken cancellationToken);

        /// <summary>
        /// Starts a database transaction.
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// Commits a transaction.
        /// </summary>
        void Commit();

        /// <summary>
        /// Retrieves all the output recipes with or without custom names.
        /// </summary>
        /// <returns></returns>
        List<RecipeIdentifier> GetOutputRecipesCollection();

        /// <summary>
        /// Takes the location key of the image, not the image id.
        /// </summary>
        bool IsImageTemporary([NotNull] long argImageLocationPk);

        /// <summary>
        /// Writes only the index and selected-in fields of the collection, not the whole row.
        /// </summary>
        void UpdateCollectionIndexAndSelectedIn(IPersistencyCollection collection);

        /// <summary>
        /// Gets the image for variant id.
        /// </summary>
        /// <param name="contentProvider">The content provider.</param>
        /// <param name="variantPK">The variant id.</param>
        /// <param name="document">The document.</param>
        ILoadImageSettings GetImageForVariantId(
            IDocumentContentProvider contentProvider,
            long variantPK,
            IPersistentDocument document);

        DatabaseSideCarsDataStore GetSideCars();

        /// <summary>
        /// Returns the folder location key for the collection row.
        /// </summary>
        long GetFolderLocationFromCollectionPk(long argCollectionId);

        /// <summary>
        /// Finds an image by name, size and capture time; a missing capture time still takes part
        /// in the match.
        /// </summary>
        long GetImageRowIDFromFileNameAndDateTaken(string argFileName, long argFileSize, DateTime? argDateTaken);

        /// <summary>
        /// Finds an image by its location key and file name.
        /// </summary>
        long GetImageRowIDFromLocationAndFileName(long locationId, string fileName);

        DatabasePathLocationDataStore GetPathLocationsStore();

        /// <summary>
        /// This overload scopes the store to one document folder path.
        /// </summary>
        DatabasePathLocationDataStore GetPathLocationsStore(string documentFolderPath);

        /// <summary>
        /// The cancellation token lets a long read stop early; the DbResult carries the outcome.
        /// </summary>
        DbResult GetCollectionVariantIds(
            IPersistencyCollection argCollection,
            CancellationToken argCancellationToken);

        ImageCollectionPropertiesData GetImageCollectionProperties(long argCollectionId, long argImageId);

        void InsertOrUpdateImageCollectionProperties(ImageCollectionPropertiesData argProperties);

        /// <summary>
        /// Updates the backup date time and folder paths.
        /// Used only when performing hot folder backup.
        /// </summary>
        /// <param name="backupDateTime">The backup date time.</param>
        /// <param name="backupRootPath">The backup root path.</param>
        /// <param name="backupDocumentFolderPath">The document folder to documentPK and use.</param>
        void UpdateBackupInfo(DateTime backupDateTime, string backupRootPath, string backupDocumentFolderPath);

        /// <summary>
        /// Checked before the fast stats calls so that unsupported categories are not queried.
        /// </summary>
        bool CanGetFastSearchStatsForCategoryForCollection(IPersistencyCollection argCollection, FilterCategoryType argCategory);

        /// <summary>
        /// argVariantIds limits the statistics to those variants.
        /// </summary>
        IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> GetFastStatsForCategoriesForCollection(
            IPersistencyCollection argCollection,
            IEnumerable<FilterCategoryType> argCategories, CancellationToken argCancellationToken,
            IEnumerable<long> argVariantIds);

        /// <summary>
        /// A null argLocationIds means no location limit.
        /// </summary>
        IEnumerable<BaseFilterCategoryMetadataSlim> GetFastStatsForCategoryForCollection(
            IPersistencyCollection argCollection, FilterCategoryType argCategory, CancellationToken argCancellationToken,
            IEnumerable<long> argLocationIds = null);

        ILoadImageSettings GetImageAndVariants(long argImgDatabaseId);

        /// <summary>
        /// argRetrieveStacks also loads stack data for each image.
        /// </summary>
        IEnumerable<ImageRelatedData> LoadImagesForAllImagesCollectionInCatalog(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId);

        IEnumerable<ImageRelatedData> LoadImagesFromTrashCollectionInCatalog(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId);

        /// <summary>
        /// This overload also takes the collection id inside the project.
        /// </summary>
        IEnumerable<ImageRelatedData> LoadGivenImagesFromProject(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId, long argProjectId);

        IEnumerable<ImageRelatedData> LoadGivenImagesFromProject(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argProjectId);

        IEnumerable<ImageRelatedData> LoadImagesForLinkBasedCollections(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId);

        /// <summary>
        /// Loads only the listed variants; argAbort stops the loading.
        /// </summary>
        IEnumerable<ImageRelatedData> LoadPartialContentForCollection(IPersistencyCollection argCollection,
            IEnumerable<long> argVariantIdList,
            CancellationToken argAbort);

        /// <summary>
        /// Prioritized variants come first, and images in argImageIdsToSkip are left out because
        /// they are already loaded.
        /// </summary>
        IEnumerable<ImageRelatedData> LoadContentForAllImagesCollectionInCatalog(long argCollectionDatabaseId,
            IEnumerable<long> argPrioritizedVariantIds,
            HashSet<long> argImageIdsToSkip);

        IEnumerable<ImageRelatedData> LoadContentForProjectCollectionInCatalog(IPersistencyCollection argCollection,
            HashSet<long> argImageIdsToSkip);

        IEnumerable<ImageRelatedData> LoadContentForReferencedCollectionInCatalog(IPersistencyCollection argCollection,
            HashSet<long> argImageIdsToSkip);

        /// <summary>
        /// argCollectionIdsToLoad names the subfolder collections to load with the referenced
        /// collection.
        /// </summary>
        IEnumerable<ImageRelatedData> LoadContentAndSubfoldersForReferencedCollectionInCatalog(
            IPersistencyCollection argCollection,
            HashSet<long> argCollectionIdsToLoad,
            HashSet<long> argImageIdsToSkip);

        IEnumerable<ImageRelatedData> LoadContentForInternalCollectionInCatalog(ICatalogInternalsFolderCollection argCollection,
            HashSet<long> argImageIdsToSkip);

        IEnumerable<ImageRelatedData> LoadContentForTrashCatalog(ITrashCollection argCollection,
            HashSet<long> argImageIdsToSkip);

        IEnumerable<ImageRelatedData> LoadContentForSmartAlbum(IPersistencyCollection argCollection,
            IEnumerable<long> argPrioritizedVariantIds,
            HashSet<long> argImageIdsToSkip);

        /// <summary>
        /// Images in the trash are left out of this load.
        /// </summary>
        IEnumerable<ImageRelatedData> LoadUntrashedAlbumImagesWithPrioritizedVariants(IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip,
            IEnumerable<long> argPrioritizedVariantIds);

        IEnumerable<ImageRelatedData> LoadUntrashedImagesForAlbumCollection(IPersistencyCollection argCollection,
            HashSet<long> argImageIdsToSkip);

        /// <summary>
        /// Stacks are keyed by both image and collection, because one image can stack differently
        /// in each collection.
        /// </summary>
        IStackDatabaseData GetStack(long argImageId, long argCollectionId);

        HashSet<string> GetImageFileNamesForFolderLocation(ILocationIdentificationData argFolderLocation);

        /// <summary>
        /// The size is given in megabytes.
        /// </summary>
        void SetupMaxCacheSize(int argDesiredMaxCacheSizeInMb);

        /// <summary>
        /// Returns false when no document row can be read.
        /// </summary>
        bool TryGetDocumentData(out IPersistencyDocumentData documentDataReader);

        /// <summary>
        /// Refreshes index statistics so that queries keep fast plans.
        /// </summary>
        void AnalyzeIndexes();

        long GetCollectionEntity(ICollection c);

        string GetEntityName(long collectionENT);

        /// <summary>
        /// The out list holds the loaded collection rows; the DbResult gives the outcome.
        /// </summary>
        DbResult TryGetCollections(IPersistencyDocumentData argDocumentData, CancellationToken argAbort, out List<DatabaseCollectionData> datas);

        /// <summary>
        /// Returns the new link row id.
        /// </summary>
        long InsertVariantCollectionLink(long argCollectionId, long argVariantId);

        void DeleteVariantCollectionLink(long argCollectionId, long argVariantId);

        IEnumerable<IVariantInCollectionLinkDatabaseData> GetVariantInCollectionLinks(long argCollectionId);
        #endregion

        /// <summary>
        /// Gets the ids for variants that have correspond to the keywords passed.
        /// </summary>
        /// <param name="argKeywords">Keywords to search in.</param>
        /// <returns>List of variant ids with any of the keywords.</returns>
        List<long> GetIdsForVariantsWithKeywords(IEnumerable<string> argKeywords);
    }
}
