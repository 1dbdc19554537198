using System;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// This class represents the persistency data of a document.
	/// Use it when you need to read/write data to the database
	/// </summary>
	public class DatabaseDocumentData : IPersistencyDocumentData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseDocumentData" /> class.
		/// </summary>
		public DatabaseDocumentData()
		{
			// The import conflict counter starts at zero, meaning no consecutive conflicts have
			// been seen yet.
			DocumentImportConflictCounter = 0;
			// Minus one marks a PK that has not been assigned yet, since these long fields cannot
			// hold null.
			DocumentPK = -1;
			// The selected collection PK is nullable, so "none selected" is null here rather than
			// minus one.
			SelectedCollectionPK = null;
			MoveToCollectionPK = -1;
			CaptureCollectionPK = -1;
			TrashCollectionPK = -1;
			ProcessCollectionPK = -1;
			DocumentDateCreated = null;
			DocumentDateModified = null;
			// An empty UUID marks a document that has not been given its identity yet.
			DocumentUUID = Guid.Empty;
			DocumentRootCollectionPK = -1;
			LastDocumentBackupDate = null;
			// The backup and hot folder location PKs use minus one to mean that no path location
			// row is referenced.
			LastBackupFolderLocation = -1;
			LastBackupRootLocation = -1;
			HotFolderPathLocation = -1;
		}

		/// <summary>
		/// Gets or sets the count of consecutive times the import has found conflicts
		/// </summary>
		public int DocumentImportConflictCounter { get; set; }

		/// <summary>
		/// Gets or sets the pk.
		/// </summary>
		public long DocumentPK { get; set; }

		/// <summary>
		/// Gets or sets document selected collection pk.
		/// </summary>
		public long? SelectedCollectionPK { get; set; }

		/// <summary>
		/// Gets or sets document move to collection pk.
		/// </summary>
		public long MoveToCollectionPK { get; set; }

		/// <summary>
		/// Gets or sets document capture collection pk.
		/// </summary>
		public long CaptureCollectionPK { get; set; }

		/// <summary>
		/// Gets or sets document TRASH collection pk.
		/// </summary>
		public long TrashCollectionPK { get; set; }

		/// <summary>
		/// Gets or sets document PROCESS collection pk.
		/// </summary>
		public long ProcessCollectionPK { get; set; }

		/// <summary>
		/// PK to the root collection (the "All Images" collection in a catalog).
		/// </summary>
		public long CatalogAllImagesCollectionPK { get; set; }

		/// <summary>
		/// PK to the recent imports collection (if the document type is a catalog).
		/// </summary>
		public long CatalogRecentImportsCollectionPK { get; set; }

		/// <summary>
		/// PK to the recent captures collection (if the document type is a catalog).
		/// </summary>
		public long CatalogRecentCapturesCollectionPK { get; set; }

		/// <summary>
		/// Gets or sets the date created.
		/// </summary>
		public DateTime? DocumentDateCreated { get; set; }

		/// <summary>
		/// Gets or sets the date modified.
		/// </summary>
		public DateTime? DocumentDateModified { get; set; }

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		public long DocumentType { get; set; }

		/// <summary>
		/// Gets or sets the document's UUID. This UUID identifies this document uniquely per installation.
		/// Documents copied from one computer to another will not have the same UUID. The UUID is a random-looking string.
		/// </summary>
		public Guid DocumentUUID { get; set; }

		/// <summary>
		/// Gets or sets pk to the root collection.
		/// </summary>
		public long DocumentRootCollectionPK { get; set; }

		/// <summary>
		/// Gets or sets the date of the last spontaneous backup date.
		/// </summary>
		public DateTime? LastDocumentBackupDate { get; set; }

		/// <summary>
		/// Gets or sets the last root location PK.
		/// </summary>
		public long LastBackupRootLocation { get; set; }

		/// <summary>
		/// Gets or sets the last folder location PK.
		/// </summary>
		public long LastBackupFolderLocation { get; set; }

		/// <summary>
		/// Gets or sets the document counter. It's the counter used in counter magic variables.
		/// </summary>
		public long OutputCounter { get; set; }

		/// <summary>
		/// Gets or sets the counter increment. It's the counter increment used in counter magic variables.
		/// </summary>
		public long OutputCounterIncrement { get; set; }

		/// <summary>
		/// Gets or sets the hot folder path location PK.
		/// </summary>
		public long HotFolderPathLocation { get; set; }

		/// <summary>
		/// Gets or sets the value of the barcode where used for the naming
		/// </summary>
		public string BarcodeValue { get; set; }

		/// <summary>
		/// Gets or sets the list of keywords that will be assigned to the images that will be captures
		/// </summary>
		public string NextCaptureKeywords { get; set; }

		/// <summary>
		/// Gets or sets the value of the metadata preset that will be applied to the images that will be captured
		/// </summary>
		public string NextCaptureMetadata { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the user has enabled the functionality that will perform a backup to a read destination
		/// </summary>
		public bool NextCaptureBackupEnabled { get; set; }

		/// <summary>
		/// Gets or sets the location destination where to backup the images further than to the session or catalog
		/// </summary>
		public string NextCaptureBackupDestination { get; set; }

        /// <summary>
        /// Contains all guides width and position that was added in the session, so that it can be shared between users
        /// </summary>
        public string GuidesSettings { get; set; }
    }
}
