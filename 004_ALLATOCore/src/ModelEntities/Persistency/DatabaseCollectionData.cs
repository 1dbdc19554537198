namespace ALLATO.Core.ModelEntities.Persistency
{
	using System;
	using System.Collections.Generic;

	using ALLATO.Core.ModelEntities.Internals.Document;

	using NotNullAttribute = GARTARO.ResharperAnnotations.NotNullAttribute;

	/// <summary>
	///     This class represents the persistency data of a collection.
	///     Use it when you need to read/write data to the database
	/// </summary>
	public class DatabaseCollectionData : IPersistencyCollectionData, IPersistencyDataProvider
	{
		#region Constructor

		/// <summary>
		///     It will be used when we want to instantiate a DatabaseCollectionData without providing the constructor parameters
		/// </summary>
		public DatabaseCollectionData()
		{
			// The id lists start empty rather than null so readers can enumerate them without a
			// null check; the NotNull annotation on both properties relies on this.
			SelectedVariantsIds = new List<long>();
			// Compare ids get their own list instance, so adding to one never changes the other.
			CompareVariantsIds = new List<long>();
			// Hash sets keep image and variant ids unique: adding an id that is already present
			// leaves the set unchanged.
			ImageIds = new HashSet<ImageId>();
			VariantIds = new HashSet<VariantId>();
			// Variant links also start as an empty set, so a freshly built record writes no links
			// until some are added.
			VariantLinks = new HashSet<IVariantInCollectionLinkDatabaseData>();
		}

		#endregion

		/// <summary>
		///     Gets or sets a value indicating whether gets or set if the you should write back and save all the information held
		///     in this class
		/// </summary>
		public bool IsDirty { get; set; }

		/// <summary>
		///     Gets or sets the DatabaseID for this collection representation
		/// </summary>
		public long DatabaseID { get; set; }

		/// <summary>
		///     Gets or sets the collection UUID
		/// </summary>
		public Guid UUID { get; set; }

		/// <summary>
		///     Gets or sets the collection date created.
		/// </summary>
		public DateTime? DateCreated { get; set; }

		/// <summary>
		///     Gets or sets the collection date modified.
		/// </summary>
		public DateTime? DateModified { get; set; }

		/// <summary>
		///     Gets or sets the collection Last backup date.
		/// </summary>
		public DateTime? LastBackupDate { get; set; }

		/// <summary>
		///     Gets or sets Value that indicates whether this is collapsed in the list of collections in it's parent.
		/// </summary>
		public bool Collapsed { get; set; }

		/// <summary>
		///     Gets or sets The index of this Collection in Collection tree and in the database.
		///     Relative to the parent Collection
		/// </summary>
		public long Index { get; set; }

		/// <summary>
		///     Gets or sets the way the collection should be ordered
		/// </summary>
		public SortedOrder SortOrder { get; set; }

		/// <summary>
		///     Gets or sets the collection ent.
		/// </summary>
		public long CollectionENT { get; set; }

		/// <summary>
		///     Gets or sets the collection document pk.
		/// </summary>
		public long? CollectionDocumentPK { get; set; }

		/// <summary>
		///     Gets or sets a value indicating the PK of the used primary variant for this collection
		/// </summary>
		public long PrimaryVariant { get; set; }

		/// <summary>
		///     Gets the selected variants ids.
		/// </summary>
		[NotNull]
		public IEnumerable<long> SelectedVariantsIds { get; set; }

		/// <summary>
		///     Gets the selected variants ids.
		/// </summary>
		[NotNull]
		public IEnumerable<long> CompareVariantsIds { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether if this collection is a system collection or it is a regular one
		/// </summary>
		public bool IsServedCollection { get; set; }

		/// <summary>
		///     Gets or sets the pk for the parent collection (null if this is the root collection).
		/// </summary>
		public long? ParentCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets a value representing the path on disk of the folder represented by the Folder, Variant and Cloud
		///     collections
		/// </summary>
		public CrossPlatformPath FolderPath { get; set; }

		/// <summary>
		///     Gets or sets  the name of the catalog collection (only used)
		/// </summary>
		public string CollectionName { get; set; }

		/// <summary>
		///     Gets or sets the expression to filter the results by for smart albums.
		/// </summary>
		public string FilterCriteria { get; set; }

		/// <summary>
		///     Gets or sets the search string to filter the results by for smart albums and Everything.
		/// </summary>
		public string SearchString { get; set; }

		/// <summary>
		///     Gets or sets the criteria used for smart collections/
		/// </summary>
		public string SmartCriteria { get; set; }

		/// <summary>
		///     Gets or sets IDs
		///     For collections used to represent folders, this represents the id of the last capture name used in the session folder (where the collection is located) for images captured in a tethered session in this collection.
		///     This id should then be incremented on each capture.
		///     The idea is to avoid name conflicts. This is reset once clear ids are executed.
		/// </summary>
		public long? CaptureCounter { get; set; }

		/// <summary>
		///     Gets or sets the selection attributes.
		/// </summary>
		public string SelectionAttributes { get; set; }

		/// <summary>
		///     Gets or sets the pk of the trash collection for the session where this collection is located
		/// </summary>
		public long? TrashCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the document pk.
		/// </summary>
		public long? SelectedInDocumentPK { get; set; }

		/// <summary>
		///     Gets or sets the project PK.
		/// </summary>
		public long? ProjectPK { get; set; }

		/// <summary>
		///     Gets or sets the pk of the processing collection for the session where the information stored holds
		/// </summary>
		public long? ProcessCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the pk of the collection to which this collection selects variant properites
		/// </summary>
		public long? SelectsCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the pk of the tethering collection of the session in which this collection is located
		/// </summary>
		public long? CaptureCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the value for the chosen custom file name for this collection representation
		/// </summary>
		public string SelectedRecipeName { get; set; }

		/// <summary>
		///     Gets or sets the amount of increments in the image counter at a go
		/// </summary>
		public long? OutputCounterIncrement { get; set; }

		/// <summary>
		///     Gets or sets a value indicating what will the next counter value for magic variable
		/// </summary>
		public long? OutputCounter { get; set; }

		/// <summary>
		///     Gets or sets the amount of increments in the image counter at a go
		/// </summary>
		public long? ImportCounterIncrement { get; set; }

		/// <summary>
		///     Gets or sets a value indicating what will the next counter value for magic variable for importing images
		/// </summary>
		public long? ImportCounter { get; set; }

		/// <summary>
		///     Gets or sets a value indicating the string format for token based capture naming
		/// </summary>
		public string CaptureNamingTokenBasedFormat { get; set; }

		/// <summary>
		///     Gets or sets a value indicating the string name for the name of the custom naming rule for capture counter magic variable
		/// </summary>
		public string CaptureNamingName { get; set; }

		/// <summary>
		///     Gets or sets the amount of increments in the image counter at a go
		/// </summary>
		public long? CaptureCounterIncrement { get; set; }

		/// <summary>
		///     Gets or sets the search stats string to hold filter and search statistics data
		/// </summary>
		public string SearchStats { get; set; }

		/// <summary>
		///     Gets OR sets the output location data for this collection
		/// </summary>
		public ILocationIdentificationData OutputLocationData { get; set; }

		/// <summary>
		///     Gets or sets the capture location data for this collection
		/// </summary>
		public ILocationIdentificationData CaptureLocationData { get; set; }

		/// <summary>
		///     Gets OR sets the trash location data for this collection
		/// </summary>
		public ILocationIdentificationData TrashLocationData { get; set; }

		/// <summary>
		///     Gets OR sets the selection location data for this collection
		/// </summary>
		public ILocationIdentificationData SelectsLocationData { get; set; }

		/// <summary>
		///     Gets a value indicating whether sort ascending.
		/// </summary>
		public bool SortAscending { get; set; }

		/// <summary>
		///     Gets or sets the pk to the recent captures collection.
		/// </summary>
		public long? RecentCapturesCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the pk to the recent imports collection.
		/// </summary>
		public long? RecentImportsCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the pk to the all images collection.
		/// </summary>
		public long? AllImagesCollectionPK { get; set; }

		/// <summary>
		///     Gets or sets the parent collection (might be null).
		/// </summary>
		public IPersistencyCollection ParentCollection { get; set; }

		/// <summary>
		///     Gets or sets process collection options.
		/// </summary>
		public long ProcessCollectionOptions { get; set; }

		/// <summary>
		///     Gets or sets capture collection options.
		/// </summary>
		public long CaptureCollectionOptions { get; set; }

		/// <summary>
		///     Gets or sets the modified date.
		/// </summary>
		public DateTime? ContentModifiedDate { get; set; }

		/// <summary>
		///     Gets or sets the last capture pk.
		/// </summary>
		public long? LastCaptureImagePk { get; set; }

		/// <summary>
		///     Gets or sets the value that provides the location data for a folder collection
		/// </summary>
		public ILocationIdentificationData FolderLocationData { get; set; }

		/// <summary>
		///     Gets or sets the value for adding a collection by user or not
		/// </summary>
		public bool? AddedByUser { get; set; }

		/// <summary>
		///     Gets the collection counts.
		/// </summary>
		public ICollectionCountData CollectionCounts { get; set; }

		/// <summary>
		///     Gets a collection of image ids
		/// </summary>
		public HashSet<ImageId> ImageIds { get; set; }

		/// <summary>
		///     Gets a collection of variants ids
		/// </summary>
		public HashSet<VariantId> VariantIds { get; set; }

		/// <summary>
		///     Gets a collection of variants links
		/// </summary>
		public HashSet<IVariantInCollectionLinkDatabaseData> VariantLinks { get; set; }
	}
}
