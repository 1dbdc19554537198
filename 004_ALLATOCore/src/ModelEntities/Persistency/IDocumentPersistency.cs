using System;
using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.Filters;
using ALLATO.ModelEntities.Filters;
using System.Threading;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Internal document persistency interface.
    /// </summary>
    internal interface IDocumentPersistency:
        IDisposable
    {

        /// <summary>
        /// Gets the database path.
        /// </summary>
        /// <value>The database path.</value>
        string DataBasePath { get; }

        /// <summary>
        /// Gets a value indicating whether this instance was upgraded.
        /// </summary>
        /// <value><c>true</c> if upgraded; otherwise, <c>false</c>.</value>
        bool Upgraded { get; }

        /// <summary>
        /// Gets a value indicating whether this database is read only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        bool IsReadOnly { get; }

        /// <summary>
        /// Event fired when there is a commit error during database persistency operation.
        /// </summary>
        event DocumentPersistencyBase.CommitErrorHandler OnCommitError;


        /// <summary>
        /// Loads the content for collection.
        /// </summary>
        /// <param name="argCollection">The collection.</param>
        /// <param name="argPrioritizedVariantIds">The prioritized variant ids.</param>
        /// <param name="abort">The abort.</param>
        /// <returns>Model entities errors</returns>
        ModelEntitiesErrors.DbResult LoadFullContentForCollection(ICollection argCollection, IEnumerable<long> argPrioritizedVariantIds, CancellationToken abort);

        /// <summary>
        /// Persists the content of all the document.
        /// </summary>
        /// <param name="argCommitAsync">if true, commit asynchronously, with the Persisting event being fired when done</param>
        /// <returns>Model entities errors</returns>
        ModelEntitiesErrors.DbResult Persist(bool argCommitAsync);

        /// <summary>
        /// Loads the Document content.
        /// </summary>
        /// <returns>Model entities error</returns>
        ModelEntitiesErrors.DbResult Load();

        /// <summary>
        /// Opens the database.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        /// <param name="createIfNotExisting">True if should create if not existing.</param>
        /// <param name="argDocumentMigrationExtraData">Additional data that can be passed to the database logic.</param>
        /// <param name="argSkipValidation">if set to <c>true</c> [argument skip validation].</param>
        /// <returns>Model entities error</returns>
        ModelEntitiesErrors.DbResult OpenDatabase(string databasePath, bool createIfNotExisting, DocumentMigrationExtraData argDocumentMigrationExtraData, bool argSkipValidation = false);

        /// <summary>
        /// Closes the database.
        /// </summary>
        /// <returns>Model entities error</returns>
        ModelEntitiesErrors.DbResult CloseDatabase();

        /// <summary>
        /// Saves the database as template at given path.
        /// </summary>
        /// <param name="argTemplatePath">Path at where template document is to be saved</param>
        /// <returns>True if succeeded.</returns>
        bool SaveTemplate(string argTemplatePath);

        /// <summary>
        /// Gets the last error string.
        /// </summary>
        /// <returns>Error string</returns>
        string GetLastErrorString();



        /// <summary>
        /// Fetches the side cars stored in database associated with all images.
        /// </summary>
        /// <returns>Side car data set</returns>
        DatabaseSideCarsDataStore FetchSideCars();

        /// <summary>
        /// Fetches the path locations that has been stored in database locally.
        /// </summary>
        /// <returns>Path locations set</returns>
        DatabasePathLocationDataStore FetchPathLocations();

        /// <summary>
        /// Changes the read only state of the document. Needs to open a new connection with a different config.
        /// </summary>
        /// <param name="readOnly"><c>true</c>, if the connection should be read-only</param>
        /// <returns><c>true</c>, if was able to change the state, <c>false</c> otherwise</returns>
        bool ChangeReadOnlyState(bool readOnly);
        
        /// <summary>
        /// Fetches image data for image identifier and image location from database.
        /// </summary>
        /// <param name="absoluteDirectoryPath">The absolute directory path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Image data or null.</returns>
        ILoadImageSettings GetImageDataIfExists(string absoluteDirectoryPath, string fileName);

        /// <summary>
        /// Gets the id of the image having the same imagebitmap and the same variant.
        /// </summary>
        /// <param name="img">The image.</param>
        /// <returns>image binary data or null</returns>
        long GetImageDataIfSimilarImageExists(IImage img);

        /// <summary>
        /// Gets the image data if exists
        /// </summary>
        /// <param name="imageDatabaseId">Image id in database.</param>
        /// <returns>Image data or null.</returns>
        ILoadImageSettings GetImageDataIfExists(long imageDatabaseId);


        /// <summary>
        /// Gets the image data for a given variant identifier.
        /// </summary>
        /// <param name="variantDatabaseId">The database identifier.</param>
        /// <returns>If variant was found, its image. Otherwise null.</returns>
        ILoadImageSettings GetImageDataForVariantIdIfExists(long variantDatabaseId);

        /// <summary>
        /// Trashes the images in the database.
        /// </summary>
        /// <param name="images">Images really having being physically moved to the trash</param>
        void TrashImages(IEnumerable<IPersistencyImage> images);


        /// <summary>
        /// Deletes the images.
        /// </summary>
        /// <param name="images">The image.</param>
        void DeleteImagesAsync(IEnumerable<IPersistencyImage> images);

        /// <summary>
        /// Deletes the variants from the database.
        /// </summary>
        /// <param name="argVariants">The variants.</param>
        void DeleteVariantsAsync(IEnumerable<IPersistencyVariant> argVariants);


        /// <summary>
        /// Deletes the stacks.
        /// </summary>
        /// <param name="stacks">The stacks.</param>
        void DeleteStacksAsync(IEnumerable<IPersistencyStack> stacks);

        /// <summary>
        /// Persists the stacks
        /// </summary>
        /// <param name="argStacks">Stacks</param>
        void PersistStacksAsync(IEnumerable<IPersistencyStack> argStacks);


        /// <summary>
        /// Deletes the collections.
        /// </summary>
        /// <param name="argCollections">The collections.</param>
        void DeleteCollections(IEnumerable<IPersistencyCollection> argCollections);

        /// <summary>
        /// Persists the collections
        /// </summary>
        /// <param name="argCollections">Collections</param>
        void PersistCollections(IEnumerable<IPersistencyCollection> argCollections);


        /// <summary>
        /// Fetches the stack for the image given as argument.
        /// </summary>
        /// <param name="argImage">Image in stack</param>
        /// <param name="argCollection">Collection which we are in, from which we would like to get the stack for the image</param>
        /// <returns>Database data or null if image not in stack</returns>
        IStackDatabaseData FetchStackForImage(IPersistencyImage argImage, ICollection argCollection);


        /// <summary>
        /// Fetchs the image collection properties, which carry collection specific image rating etc data.
        /// </summary>
        /// <param name="argCollectionId">The argument collection identifier.</param>
        /// <param name="argImageId">The arg image identifier.</param>
        /// <returns></returns>
        ImageCollectionPropertiesData FetchImageCollectionProperties(long argCollectionId, long argImageId);

        /// <summary>
        /// Persists the given image.
        /// </summary>
        /// <param name="image">Image to persist</param>
        void PersistImage(IPersistencyImage image);


        /// <summary>
        /// Persists the database IMAGE data asynchronously; This includes checker additional fields (e.g. beside UUID, parentUUID, isEdited...).
        /// </summary>
        /// <param name="argImages">Images to be persisted.</param>
        void PersistImagesAsync(IEnumerable<IPersistencyImage> argImages);


        /// <summary>
        /// Starts the database backup.
        /// </summary>
        /// <param name="backupFolder">Folder where the database backup will be stored</param>
        /// <param name="checkIntegrityBeforeBackup">Perform the integrity check before performing the database backup</param>
        /// <param name="optimizeBeforeBackup">Perform the database optimization before performing the backup, implies integrity check</param>
        /// <param name="progressSink">Progress sink to handle the progress</param>
        /// <returns>
        ///   <c>true</c> if the backup could successfully be performed
        /// </returns>
        bool BackupDatabase(string backupFolder, bool checkIntegrityBeforeBackup, bool optimizeBeforeBackup, ICatalogBackupProgressSink progressSink);

        /// <summary>
        /// Persists data about the database backup.
        /// </summary>
        /// <param name="backupDateTime">Date and time when the backup was done</param>
        /// <param name="backupRootPath">Root path of the backup</param>
        /// <param name="backupDocumentFolderPath">Folder in which the document database is stored</param>
        void PersistBackupInfo(DateTime backupDateTime, string backupRootPath, string backupDocumentFolderPath);


        /// <summary>
        /// Determines whether this document can be used to query search engine without cache for the given collection and category type.
        /// </summary>
        /// <param name="argCollection">Collection.</param>
        /// <param name="argCategory">Category.</param>
        /// <returns></returns>
        bool CanGetFastSearchStatsForCategoryForCollection(Collection argCollection, FilterCategoryType argCategory);


        /// <summary>
        /// Gets fast stats for category for collection.
        /// </summary>
        /// <param name="argCollection"></param>
        /// <param name="argCategory"></param>
        /// <param name="argCancellationToken"></param>
        /// <returns></returns>
        IEnumerable<BaseFilterCategoryMetadataSlim> GetFastStatsForCategoryForCollection(Collection argCollection, FilterCategoryType argCategory, CancellationToken argCancellationToken);


        /// <summary>
        /// Gets fast stats for categories for collection.
        /// </summary>
        /// <param name="argCollection"></param>
        /// <param name="argCategories"></param>
        /// <param name="argCancellationToken"></param>
        /// <param name="argVariantIds">The argument variant ids</param>
        /// <returns></returns>
        IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> GetFastStatsForCategoriesForCollection(Collection argCollection, IEnumerable<FilterCategoryType> argCategories, CancellationToken argCancellationToken, IEnumerable<long> argVariantIds);


        /// <summary>
        /// Gets the image file names for folder location, looking into database folder location table.
        /// </summary>
        /// <param name="argFolderLocation">Folder location to get the images from</param>
        /// <returns>File names of all the images</returns>
        IEnumerable<string> GetImageFileNamesForFolderLocation(FolderLocation argFolderLocation);


        /// <summary>
        /// Gets all image ids for path.
        /// </summary>
        /// <param name="argPath">The argument path.</param>
        /// <returns>A collection of image ids associated with the given path. An empty enumerable if path not associated with images or none.</returns>
        IEnumerable<long> GetAllImageIdsForPath(CrossPlatformPath argPath);
    }
}
