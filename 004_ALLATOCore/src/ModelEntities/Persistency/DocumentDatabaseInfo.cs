namespace ALLATO.Core.ModelEntities.Persistency
{
	using ALLATO.Core.Interfaces;

	/// <summary>
	/// Information about a document
	/// </summary>
	public class DocumentDatabaseInfo : IDocumentFileMetadata
	{
		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentDatabaseInfo"/> class.
		/// </summary>
		/// <param name="databasePath">The database path.</param>
		/// <param name="documentVersion">The document version.</param>
		/// <param name="documentAuthor">The document author.</param>
		/// <param name="documentType">Type of the document.</param>
		/// <param name="valid">if set to <c>true</c> [valid].</param>
		/// <param name="needsUpdate">if set to <c>true</c> [needs update].</param>
		/// <param name="needsMigration">if set to <c>true</c> [needs migration].</param>
		/// <param name="documentVersionNotSupported">The document's version is newer than this version supports</param>
		public DocumentDatabaseInfo(string databasePath, long documentVersion, string documentAuthor, BriviVelDocumentType documentType, bool valid, bool needsUpdate = false, bool needsMigration = false, bool documentVersionNotSupported = false)
		{
			DocumentPath = databasePath;
			IsValid = valid;
			// Anything other than a session or a catalog is marked invalid, whatever the caller
			// passed as valid.
			if (documentType != BriviVelDocumentType.Session && documentType != BriviVelDocumentType.Catalog)
			{
				IsValid = false;
			}
			// The name is the file name without its extension, so "Shoot.db" gives "Shoot".
			DocumentName = System.IO.Path.GetFileNameWithoutExtension(databasePath);
			DocumentVersionNumber = documentVersion;
			DocumentAuthor = documentAuthor;
			DocumentType = documentType;
			NeedsMigration = needsMigration;
			NeedsUpdate = needsUpdate;
			DocumentVersionNotSupported = documentVersionNotSupported;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the document's path.
		/// </summary>
		public string DocumentPath { get; }

		/// <summary>
		/// Gets the name of the document.
		/// </summary>
		public string DocumentName { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the document is valid.
		/// </summary>
		public bool IsValid { get; }

		/// <summary>
		/// Gets the type of the document.
		/// </summary>
		public BriviVelDocumentType DocumentType { get; }

		/// <summary>
		/// Gets the version of the document.
		/// </summary>
		public long DocumentVersionNumber { get; }

		/// <summary>
		/// Gets the name of the creator of the document.
		/// </summary>
		public string DocumentAuthor { get; }

		/// <summary>
		/// Gets a value indicating whether the DB needs a migration.
		/// </summary>
		public bool NeedsMigration { get; }

		/// <summary>
		/// Gets a value indicating whether the DB is in a version supported
		/// </summary>
		public bool NeedsUpdate { get; }

		/// <summary>
		/// Gets a value indicating whether the DB is in a version supported
		/// </summary>
		public bool DocumentVersionNotSupported { get; }

		#endregion
	}
}
