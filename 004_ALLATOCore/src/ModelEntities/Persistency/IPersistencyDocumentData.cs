namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;

    /// <summary>
    /// Flat record of the document row and its well-known collection keys.
    /// </summary>
    public interface IPersistencyDocumentData
    {
        /// <summary>
        /// Counts import conflicts in the document.
        /// </summary>
        int DocumentImportConflictCounter { get; set; }

        long DocumentPK { get; set; }

        long? SelectedCollectionPK { get; set; }

        /// <summary>
        /// The collection keys below refer to rows in the collection table.
        /// </summary>
        long MoveToCollectionPK { get; set; }

        long CaptureCollectionPK { get; set; }

        long TrashCollectionPK { get; set; }

        long ProcessCollectionPK { get; set; }

        /// <summary>
        /// Gets or sets the catalog all images collection pk.
        /// </summary>
        /// <value>
        /// The catalog all images collection pk.
        /// </value>
        long CatalogAllImagesCollectionPK { get; set; }

        /// <summary>
        /// Gets or sets the catalog recent imports collection pk.
        /// </summary>
        /// <value>
        /// The catalog recent imports collection pk.
        /// </value>
        long CatalogRecentImportsCollectionPK { get; set; }

        long CatalogRecentCapturesCollectionPK { get; set; }

        DateTime? DocumentDateCreated { get; set; }

        DateTime? DocumentDateModified { get; set; }

        long DocumentType { get; set; }

        Guid DocumentUUID { get; set; }

        long DocumentRootCollectionPK { get; set; }

        /// <summary>
        /// Null when no backup was ever made.
        /// </summary>
        DateTime? LastDocumentBackupDate { get; set; }

        /// <summary>
        /// Gets or sets the last backup folder.
        /// </summary>
        /// <value>
        /// The last backup folder.
        /// </value>
        long LastBackupRootLocation { get; set; }

        /// <summary>
        /// Gets or sets the last backup folder location.
        /// </summary>
        /// <value>
        /// The last backup folder location.
        /// </value>
        long LastBackupFolderLocation { get; set; }

        /// <summary>
        /// Gets or sets the hot folder path location.
        /// </summary>
        /// <value>
        /// The hot folder path location.
        /// </value>
        long HotFolderPathLocation { get; set; }

        /// <summary>
        /// Gets or sets the output counter.
        /// </summary>
        /// <value>
        /// The output counter.
        /// </value>
        long OutputCounter { get; set; }

        /// <summary>
        /// Gets or sets the output counter increment.
        /// </summary>
        /// <value>
        /// The output counter increment.
        /// </value>
        long OutputCounterIncrement { get; set; }

        /// <summary>
        /// Gets or sets the barcode value.
        /// </summary>
        /// <value>
        /// The barcode value.
        /// </value>
        string BarcodeValue { get; set; }

        /// <summary>
        /// Settings applied to the next capture.
        /// </summary>
        string NextCaptureKeywords { get; set; }

        string NextCaptureMetadata { get; set; }

        bool NextCaptureBackupEnabled { get; set; }

        string NextCaptureBackupDestination { get; set; }

        string GuidesSettings { get; set; }
    }
}
