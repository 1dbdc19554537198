namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;
    using System.Collections.Generic;
    using ALLATO.Core.ModelEntities.Internals;
    using ALLATO.Core.ModelEntities.Internals.Document;
    using GARTARO.ResharperAnnotations;

    /// <summary>
    /// Flat record of one collection row, moved between the database and the collection object.
    /// </summary>
    public interface IPersistencyCollectionData : IPersistencyDataProvider
    {
        #region Public Properties

        bool Collapsed { get; set; }

        /// <summary>
        /// Position of the collection among its siblings.
        /// </summary>
        long Index { get; set; }

        SortedOrder SortOrder { get; set; }

        /// <summary>
        /// Entity type value of the collection row, as from GetCollectionEntity.
        /// </summary>
        long CollectionENT { get; set; }

        long? CollectionDocumentPK { get; set; }

        long PrimaryVariant { get; set; }

        /// <summary>
        /// Must never be null; use an empty sequence when nothing is selected.
        /// </summary>
        [NotNull]
        IEnumerable<long> SelectedVariantsIds { get; set; }

        IEnumerable<long> CompareVariantsIds { get; set; }

        bool IsServedCollection { get; set; }

        /// <summary>
        /// Null for a collection with no parent row.
        /// </summary>
        long? ParentCollectionPK { get; set; }

        string CollectionName { get; set; }

        string FilterCriteria { get; set; }

        string SearchString { get; set; }

        string SmartCriteria { get; set; }

        long? CaptureCounter { get; set; }

        string SelectionAttributes { get; set; }

        /// <summary>
        /// The nullable PK fields below link to other collection rows; null means no link.
        /// </summary>
        long? TrashCollectionPK { get; set; }

        long? SelectedInDocumentPK { get; set; }

        long? ProjectPK { get; set; }

        long? ProcessCollectionPK { get; set; }

        long? SelectsCollectionPK { get; set; }

        /// <summary>
        /// Gets or sets the capture collection pk.
        /// </summary>
        /// <value>
        /// The capture collection pk.
        /// </value>
        long? CaptureCollectionPK { get; set; }

        /// <summary>
        /// Gets or sets the selected recipe.
        /// </summary>
        /// <value>
        /// The selected recipe.
        /// </value>
        string SelectedRecipeName { get; set; }

        /// <summary>
        /// Gets or sets the output counter increment.
        /// </summary>
        /// <value>
        /// The output counter increment.
        /// </value>
        long? OutputCounterIncrement { get; set; }

        /// <summary>
        /// Gets or sets the output counter.
        /// </summary>
        /// <value>
        /// The output counter.
        /// </value>
        long? OutputCounter { get; set; }

        /// <summary>
        /// Gets or sets the import counter increment.
        /// </summary>
        /// <value>
        /// The import counter increment.
        /// </value>
        long? ImportCounterIncrement { get; set; }

        /// <summary>
        /// Gets or sets the import counter.
        /// </summary>
        /// <value>
        /// The import counter.
        /// </value>
        long? ImportCounter { get; set; }

        /// <summary>
        /// Gets or sets the capture naming token based format.
        /// </summary>
        /// <value>
        /// The capture naming token based format.
        /// </value>
        string CaptureNamingTokenBasedFormat { get; set; }

        /// <summary>
        /// Gets or sets the capture naming name.
        /// </summary>
        /// <value>
        /// The capture naming name.
        /// </value>
        string CaptureNamingName { get; set; }

        /// <summary>
        /// Gets or sets the capture counter increment.
        /// </summary>
        /// <value>
        /// The capture counter increment.
        /// </value>
        long? CaptureCounterIncrement { get; set; }

        string SearchStats { get; set; }

        bool SortAscending { get; set; }

        long? RecentCapturesCollectionPK { get; set; }

        long? RecentImportsCollectionPK { get; set; }

        long? AllImagesCollectionPK { get; set; }

        /// <summary>
        /// Gets or sets the parent collection.
        /// </summary>
        /// <value>
        /// The parent collection.
        /// </value>
        IPersistencyCollection ParentCollection { get; set; }

        /// <summary>
        /// Gets or sets the process collection options.
        /// </summary>
        /// <value>
        /// The process collection options.
        /// </value>
        long ProcessCollectionOptions { get; set; }

        /// <summary>
        /// Gets or sets the capture collection options.
        /// </summary>
        /// <value>
        /// The capture collection options.
        /// </value>
        long CaptureCollectionOptions { get; set; }

        /// <summary>
        /// Gets or sets the content modified date.
        /// </summary>
        /// <value>
        /// The content modified date.
        /// </value>
        DateTime? ContentModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the last capture image id.
        /// </summary>
        /// <value>
        /// The last capture image id.
        /// </value>
        long? LastCaptureImagePk { get; set; }

        /// <summary>
        /// Gets or sets the folder location data.
        /// </summary>
        /// <value>
        /// The folder location data.
        /// </value>
        ILocationIdentificationData FolderLocationData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is added by user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is added by user; otherwise, <c>false</c>.
        /// </value>
        bool? AddedByUser { get; set; }

        ILocationIdentificationData OutputLocationData { get; set; }

        ILocationIdentificationData CaptureLocationData { get; set; }

        ILocationIdentificationData TrashLocationData { get; set; }

        ILocationIdentificationData SelectsLocationData { get; set; }

        ICollectionCountData CollectionCounts { get; set; }

        /// <summary>
        /// Must never be null; use an empty set when there are no images.
        /// </summary>
        [NotNull]
        HashSet<ImageId> ImageIds { get; set; }

        /// <summary>
        /// Must never be null.
        /// </summary>
        [NotNull]
        HashSet<VariantId> VariantIds { get; set; }

        /// <summary>
        /// Must never be null.
        /// </summary>
        [NotNull]
        HashSet<IVariantInCollectionLinkDatabaseData> VariantLinks { get; set; }

        /// <summary>
        /// Stable id that stays the same when the database id changes; its property name is
        /// UUIDProperty.
        /// </summary>
        Guid UUID { get; set; }
        #endregion Public Properties
    }
}
