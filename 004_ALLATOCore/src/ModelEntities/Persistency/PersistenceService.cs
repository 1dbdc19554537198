/*
 * Wraps one SQLite connection and a PersistencyLayerCommands set, and answers the document layer's
 * reads and writes against that database. Many members forward to the command set. The others run
 * short parameterized SQL through the Command, Execute, Scalar and QueryIds helpers at the end of
 * the class, and map reader rows to data objects by column name.
 * SetConnectionStringAndOpenConnection must run before any query, since it opens the connection
 * and builds the commands on it; CloseConnection disposes the commands and drops the connection.
 * The image loading done here is lazy, reading each image only as its sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using ALLATO.Core.Filters;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.ModelCoreWrapper;
using static ALLATO.Core.ModelEntities.ModelEntitiesErrors;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// The document database service that <see cref="DocumentFactory"/> is handed: one SQLite
	/// connection to a catalog or session database and the command set on it.
	/// </summary>
	public sealed class PersistenceService : IPersistenceService
	{
		/// <summary>
		/// Created once and kept across reconnects: CloseConnection and ClearSQLiteCommandsCache
		/// dispose its commands, and BuildCommands or a new open builds them again on the same
		/// object.
		/// </summary>
		private readonly PersistencyLayerCommands m_commands;
		/// <summary>
		/// Null before the first open and after CloseConnection; the helpers below create their
		/// commands on whatever connection this field holds.
		/// </summary>
		private SQLiteConnection m_connection;

		public PersistenceService(AuthorInfo argAuthorInfo)
		{
			// The author info stays on the command set, and UpdateDocument passes it back in.
			m_commands = new PersistencyLayerCommands { AuthorInfo = argAuthorInfo };
		}

		public bool Upgraded
		{
			get => m_commands.Upgraded;
			set => m_commands.Upgraded = value;
		}

		public string DatabasePath
		{
			get => m_commands.DatabasePath;
			set => m_commands.DatabasePath = value;
		}

		public object SyncObject => m_commands.SyncObject;

		#region Connection

		/// <summary>
		/// The commands are prepared on the open connection; before it opens there is nothing to prepare.
		/// </summary>
		public void BuildCommands()
		{
			// Checking first keeps commands from being built on a null or closed connection.
			if (IsConnectionOpen())
			{
				m_commands.BuildCommands(m_connection);
			}
		}

		/// <summary>
		/// Both tests are needed: the field is null before opening and after closing, and a
		/// connection whose Open threw stays assigned but is not open.
		/// </summary>
		public bool IsConnectionOpen() => m_connection != null && m_connection.State == ConnectionState.Open;

		public void CloseConnection()
		{
			// Commands are disposed before the connection they were built on is closed. The
			// null-conditional calls let a service that was never opened be closed or disposed,
			// and nulling the field makes IsConnectionOpen false afterwards.
			m_commands.Dispose();
			m_connection?.Close();
			m_connection?.Dispose();
			m_connection = null;
		}

		public void SetConnectionStringAndOpenConnection(string connectionString)
		{
			// The connection is assigned before Open, so if Open throws, the field holds an
			// unopened connection and no commands are built.
			m_connection = new SQLiteConnection(connectionString);
			m_connection.Open();
			// Commands can only be built once the connection is open, and SelectEntities then runs
			// on the commands just built.
			m_commands.BuildCommands(m_connection);
			m_commands.SelectEntities();
		}

		public void ClearSQLiteCommandsCache()
		{
			m_commands.Dispose();
			// BuildCommands does nothing on a closed connection, so after this call on a closed
			// connection the commands stay disposed until the next open.
			BuildCommands();
		}

		public void Dispose()
		{
			// Disposing is the same as closing.
			CloseConnection();
		}

		public void SelectEntities() => m_commands.SelectEntities();

		public void SetupMaxCacheSize(int argDesiredMaxCacheSizeInMb) => m_commands.SetupMaxCacheSize(argDesiredMaxCacheSizeInMb);

		public void AnalyzeIndexes() => m_commands.AnalyzeIndexes();

		public long GetCollectionEntity(ICollection c) => m_commands.GetCollectionEntity(c);

		public string GetEntityName(long collectionENT) => m_commands.GetEntityName(collectionENT);

		public void BeginTransaction() => m_commands.BeginTransaction();

		public void Commit() => m_commands.Commit();

		public void Rollback() => m_commands.Rollback();

		#endregion

		#region Document

		/// <summary>
		/// Reads the document row; false when there is none.
		/// </summary>
		public bool TryGetDocumentData(out IPersistencyDocumentData documentDataReader)
		{
			// Cleared first so the out value is null on the false path.
			documentDataReader = null;
			using (var reader = m_commands.SelectDocument())
			{
				// Only the first row is read; if the command returns several document rows, the
				// first one is used.
				if (!reader.Read())
				{
					return false;
				}

				object Value(string argColumn) => reader[argColumn];
				// Columns are read by name. NULL counters become 0 and a NULL
				// ZOUTPUTCOUNTERINCREMENT becomes 1, while a NULL ZSELECTEDCOLLECTION stays null;
				// the cast cuts the import conflict counter from long to int.
				documentDataReader = new DatabaseDocumentData
				{
					DocumentPK = PersistencyLayerCommandsBase.GetInt(Value("Z_PK")),
					DocumentType = PersistencyLayerCommandsBase.GetInt(Value("ZDOCUMENTTYPE"), 0),
					DocumentUUID = PersistencyLayerCommandsBase.GetGuid(Value("ZUUID")),
					DocumentImportConflictCounter = (int)PersistencyLayerCommandsBase.GetInt(Value("ZIMPORTCONFLICTCOUNTER"), 0),
					SelectedCollectionPK = PersistencyLayerCommandsBase.GetNullableInt(Value("ZSELECTEDCOLLECTION")),
					MoveToCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZMOVETOCOLLECTION")),
					CaptureCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZCAPTURECOLLECTION")),
					TrashCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZTRASHCOLLECTION")),
					ProcessCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZPROCESSCOLLECTION")),
					CatalogAllImagesCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZALLIMAGESCOLLECTION")),
					CatalogRecentImportsCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZRECENTIMPORTSCOLLECTION")),
					CatalogRecentCapturesCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZRECENTCAPTURESCOLLECTION")),
					DocumentDateCreated = PersistencyLayerCommandsBase.GetNullableDate(Value("ZDATECREATED")),
					DocumentDateModified = PersistencyLayerCommandsBase.GetNullableDate(Value("ZDATEMODIFIED")),
					DocumentRootCollectionPK = PersistencyLayerCommandsBase.GetInt(Value("ZROOTCOLLECTION")),
					LastDocumentBackupDate = PersistencyLayerCommandsBase.GetNullableDate(Value("ZBACKUPDATE")),
					LastBackupRootLocation = PersistencyLayerCommandsBase.GetInt(Value("ZLASTBACKUPROOTLOCATION")),
					LastBackupFolderLocation = PersistencyLayerCommandsBase.GetInt(Value("ZLASTBACKUPFOLDERLOCATION")),
					HotFolderPathLocation = PersistencyLayerCommandsBase.GetInt(Value("ZHOTFOLDERLOCATION")),
					OutputCounter = PersistencyLayerCommandsBase.GetInt(Value("ZOUTPUTCOUNTER"), 0),
					OutputCounterIncrement = PersistencyLayerCommandsBase.GetInt(Value("ZOUTPUTCOUNTERINCREMENT"), 1),
					BarcodeValue = PersistencyLayerCommandsBase.GetString(Value("ZBARCODEVALUE")),
					NextCaptureKeywords = PersistencyLayerCommandsBase.GetString(Value("ZNEXTCAPTUREKEYWORDS")),
					NextCaptureMetadata = PersistencyLayerCommandsBase.GetString(Value("ZNEXTCAPTUREMETADATA")),
					NextCaptureBackupEnabled = PersistencyLayerCommandsBase.GetBool(Value("ZNEXTCAPTUREBACKUPENABLED")),
					NextCaptureBackupDestination = PersistencyLayerCommandsBase.GetString(Value("ZNEXTCAPTUREBACKUPDESTINATION")),
					GuidesSettings = PersistencyLayerCommandsBase.GetString(Value("ZGUIDESSETTINGS")),
				};
				// Returning inside the using block still disposes the reader.
				return true;
			}
		}

		/// <summary>
		/// Passes the database path and the author info the service was made with.
		/// </summary>
		public DbResult UpdateDocument(IPersistencyDocumentData documentData) => m_commands.UpdateDocument(documentData, DatabasePath, m_commands.AuthorInfo);

		public void UpdateDocumentRecipe(IDocumentContentProvider documentProvider, IPersistentDocument document) => m_commands.UpdateDocumentRecipe(documentProvider, document);

		public void UpdateDocumentNamingAndCounters(IPersistentDocument document) => m_commands.UpdateDocumentNamingAndCounters(null, document);

		public void UpdateBackupInfo(DateTime backupDateTime, string backupRootPath, string backupDocumentFolderPath)
		{
			// Both backup paths get a location row through the current path-location store first,
			// so the document row can store their keys next to the plain path texts.
			var store = GetPathLocationsStore();
			var root = m_commands.AddNewPathLocation(new CrossPlatformPath(backupRootPath, false), store, null);
			var folder = m_commands.AddNewPathLocation(new CrossPlatformPath(backupDocumentFolderPath, false), store, null);
			// The UPDATE has no WHERE clause, so it writes every ZDOCUMENTCONTENT row; the date is
			// passed through Date2Single rather than as a DateTime.
			Execute("UPDATE ZDOCUMENTCONTENT SET ZBACKUPDATE = @date, ZBACKUPROOTPATH = @rootPath, ZBACKUPDOCUMENTFOLDERPATH = @folderPath, " +
			        "ZLASTBACKUPROOTLOCATION = @root, ZLASTBACKUPFOLDERLOCATION = @folder",
				("@date", PersistencyLayerCommandsBase.Date2Single(backupDateTime)), ("@rootPath", backupRootPath), ("@folderPath", backupDocumentFolderPath), ("@root", root), ("@folder", folder));
		}

		public void UpdateCapturePilot(ICapturePilotServerSettingsProvider serverSettingsProvider) => m_commands.UpdateCapturePilot(serverSettingsProvider);

		public ICapturePilotServerSettingsProvider GetCapturePilotData()
		{
			// When there is no capture pilot row, the result is null rather than default settings.
			using (var reader = m_commands.SelectCapturePilot())
			{
				if (!reader.Read())
				{
					return null;
				}

				// A NULL ZSERVERPORT gives 0, and the cast cuts the port to ushort. The web-port,
				// web-theme and publishing settings are not read, so they keep their defaults of
				// 0, false and null.
				return new CapturePilotServerSettings
				{
					CapturePilotName = PersistencyLayerCommandsBase.GetString(reader["ZSERVERNAME"]),
					CapturePilotPort = (ushort)PersistencyLayerCommandsBase.GetInt(reader["ZSERVERPORT"], 0),
					CapturePilotPortSetByUser = PersistencyLayerCommandsBase.GetBool(reader["ZPORTSETBYUSER"]),
					CapturePilotPassword = PersistencyLayerCommandsBase.GetString(reader["ZPASSWORD"]),
					CapturePilotCanAdjustImages = PersistencyLayerCommandsBase.GetBool(reader["ZALLOWIMAGEADJUSTMENTS"]),
					CapturePilotCanCapture = PersistencyLayerCommandsBase.GetBool(reader["ZALLOWCAPTURING"]),
					CapturePilotCanSetRating = PersistencyLayerCommandsBase.GetBool(reader["ZALLOWRATING"]),
					CapturePilotCanSetColorTagging = PersistencyLayerCommandsBase.GetBool(reader["ZALLOWCOLORTAGGING"]),
				};
			}
		}

		/// <summary>
		/// The document's keyword library is kept in the document's settings table.
		/// </summary>
		public void PersistKeywordLibrary(IKeywordLibrary argKeywordLibrary)
		{
			// A null library writes nothing and leaves any stored library in place.
			if (argKeywordLibrary == null)
			{
				return;
			}

			// Deleting the key's rows before inserting keeps a single row for "KeywordLibrary", so
			// each call replaces the stored library text; the entity and opt values are written as
			// the fixed literals shown.
			Execute("DELETE FROM ZDOCUMENTSETTING WHERE ZKEY = @key; INSERT INTO ZDOCUMENTSETTING (Z_ENT, Z_OPT, ZKEY, ZVALUE) VALUES (3, 1, @key, @value)",
				("@key", "KeywordLibrary"), ("@value", argKeywordLibrary.GetPersistencyString()));
		}

		#endregion

		#region Recipes

		public List<RecipeIdentifier> GetOutputRecipesCollection()
		{
			// Each stored recipe text is parsed into an identifier, in the order the command
			// returns them.
			return m_commands.SelectOutputRecipesCollection().Select(ParseRecipe).ToList();
		}

		public RecipeIdentifier GetSelectedRecipe(long collectionPk)
		{
			var name = m_commands.SelectSelectedRecipes(collectionPk);
			// A null or empty stored name means no recipe is selected.
			return string.IsNullOrEmpty(name) ? null : ParseRecipe(name);
		}

		/// <summary>
		/// The stored form is the identifier's text: "folder/recipe", or the recipe's name alone.
		/// </summary>
		private static RecipeIdentifier ParseRecipe(string argText)
		{
			// Only the first slash splits the text: "Web/Small" gives recipe "Small" in folder
			// "Web", "a/b/c" gives recipe "b/c" in folder "a", and "Small" alone gives a recipe
			// with a null folder. A leading slash, as in "/Small", gives an empty folder name.
			var slash = argText.IndexOf('/');
			return slash < 0 ? new RecipeIdentifier(argText, null) : new RecipeIdentifier(argText.Substring(slash + 1), argText.Substring(0, slash));
		}

		#endregion

		#region Collections

		/// <summary>
		/// The document's collection rows, parents before children.
		/// </summary>
		public DbResult TryGetCollections(IPersistencyDocumentData argDocumentData, CancellationToken argAbort, out List<DatabaseCollectionData> datas)
		{
			// The list is made before reading, so the out value is never null, even when the read
			// is cancelled.
			datas = new List<DatabaseCollectionData>();
			using (var reader = m_commands.SelectCollections(argDocumentData.DocumentPK))
			{
				while (reader.Read())
				{
					// Cancellation is checked once per row; Error is returned with the rows read
					// so far left in the list.
					if (argAbort.IsCancellationRequested)
					{
						return DbResult.Error;
					}

					datas.Add(ReadCollection(reader));
				}
			}

			return DbResult.Ok;
		}

		/// <summary>
		/// A location row read with a collection row: its key and its path (relative ones resolved
		/// against the document folder by the store).
		/// </summary>
		private sealed class StoredLocationIdentificationData : ILocationIdentificationData
		{
			private readonly CrossPlatformPath m_path;

			public StoredLocationIdentificationData(PathLocationEntry argEntry)
			{
				DatabaseId = argEntry.PK;
				m_path = new CrossPlatformPath(argEntry.CrossPlatformPath);
			}

			public long DatabaseId { get; set; }

			/// <summary>
			/// Always true, so callers may assign DatabaseId.
			/// </summary>
			public bool SupportsDatabaseIdSet => true;

			/// <summary>
			/// Builds a new CrossPlatformPath from the stored path on every get.
			/// </summary>
			public CrossPlatformPath PathDetails => new CrossPlatformPath(m_path);
		}

		private DatabaseCollectionData ReadCollection(SQLiteDataReader argReader)
		{
			object Value(string argColumn) => argReader[argColumn];
			long? NullableInt(string argColumn) => PersistencyLayerCommandsBase.GetNullableInt(Value(argColumn));
			// The store is fetched once per collection row and used to resolve its folder
			// location.
			var store = GetPathLocationsStore();
			ILocationIdentificationData Location(long? argPk)
			{
				// A NULL location column and a key the store does not know both give a null
				// location.
				var entry = argPk.HasValue ? store.FromID(argPk.Value) : null;
				return entry == null ? null : new StoredLocationIdentificationData(entry);
			}

			// The number in ZSORTORDER is cast straight to SortedOrder, 0 when NULL. VariantLinks
			// runs a further query for each collection row while this reader is still open on the
			// same connection, and the HashSet drops link objects that compare equal.
			return new DatabaseCollectionData
			{
				DatabaseID = PersistencyLayerCommandsBase.GetInt(Value("Z_PK")),
				CollectionENT = PersistencyLayerCommandsBase.GetInt(Value("Z_ENT")),
				CollectionName = PersistencyLayerCommandsBase.GetString(Value("ZNAME")),
				FolderLocationData = Location(NullableInt("ZLOCATION")),
				ParentCollectionPK = NullableInt("ZPARENT"),
				Index = PersistencyLayerCommandsBase.GetInt(Value("ZCOLLECTIONINDEX"), 0),
				Collapsed = PersistencyLayerCommandsBase.GetBool(Value("ZCOLLAPSED")),
				SortOrder = (SortedOrder)PersistencyLayerCommandsBase.GetInt(Value("ZSORTORDER"), 0),
				SortAscending = PersistencyLayerCommandsBase.GetBool(Value("ZSORTASCENDING")),
				CollectionDocumentPK = NullableInt("ZDOCUMENT"),
				ProjectPK = NullableInt("ZPROJECT"),
				SelectedInDocumentPK = NullableInt("ZSELECTEDINDOCUMENT"),
				IsServedCollection = PersistencyLayerCommandsBase.GetBool(Value("ZISSERVEDCOLLECTION")),
				SearchString = PersistencyLayerCommandsBase.GetString(Value("ZSEARCHCRITERIA")),
				FilterCriteria = PersistencyLayerCommandsBase.GetString(Value("ZFILTERCRITERIA")),
				SmartCriteria = PersistencyLayerCommandsBase.GetString(Value("ZSMARTCRITERIA")),
				SearchStats = PersistencyLayerCommandsBase.GetString(Value("ZSEARCHSTATS")),
				PrimaryVariant = PersistencyLayerCommandsBase.GetInt(Value("ZPRIMARYVARIANT")),
				SelectedVariantsIds = ParseIds(PersistencyLayerCommandsBase.GetString(Value("ZSELECTEDVARIANTS"))),
				CompareVariantsIds = ParseIds(PersistencyLayerCommandsBase.GetString(Value("ZCOMPAREVARIANTS"))),
				SelectionAttributes = PersistencyLayerCommandsBase.GetString(Value("ZSELECTIONATTRIBUTES")),
				CaptureCollectionPK = NullableInt("ZCAPTURECOLLECTION"),
				SelectsCollectionPK = NullableInt("ZSELECTSCOLLECTION"),
				ProcessCollectionPK = NullableInt("ZPROCESSCOLLECTION"),
				TrashCollectionPK = NullableInt("ZTRASHCOLLECTION"),
				RecentCapturesCollectionPK = NullableInt("ZRECENTCAPTURESCOLLECTION"),
				RecentImportsCollectionPK = NullableInt("ZRECENTIMPORTSCOLLECTION"),
				AllImagesCollectionPK = NullableInt("ZALLIMAGESCOLLECTION"),
				CaptureCounter = NullableInt("ZCAPTURECOUNTER"),
				CaptureCounterIncrement = NullableInt("ZCAPTURECOUNTERINCREMENT"),
				OutputCounter = NullableInt("ZPROCESSCOUNTER"),
				OutputCounterIncrement = NullableInt("ZPROCESSCOUNTERINCREMENT"),
				ImportCounter = NullableInt("ZIMPORTCOUNTER"),
				ImportCounterIncrement = NullableInt("ZIMPORTCOUNTERINCREMENT"),
				CaptureNamingName = PersistencyLayerCommandsBase.GetString(Value("ZCAPTURENAMINGNAME")),
				CaptureNamingTokenBasedFormat = PersistencyLayerCommandsBase.GetString(Value("ZCAPTURENAMINGTOKENBASEDFORMAT")),
				SelectedRecipeName = PersistencyLayerCommandsBase.GetString(Value("ZSELECTEDRECIPENAME")),
				UUID = PersistencyLayerCommandsBase.GetGuid(Value("ZUUID")),
				VariantLinks = new HashSet<IVariantInCollectionLinkDatabaseData>(GetVariantInCollectionLinks(PersistencyLayerCommandsBase.GetInt(Value("Z_PK")))),
			};
		}

		private static List<long> ParseIds(string argText)
		{
			// Empty entries are dropped, so "12,,34," gives 12 and 34, and a null or empty text
			// gives an empty list. An entry that is not a number, as in "12,x", makes long.Parse
			// throw a FormatException.
			return string.IsNullOrEmpty(argText)
				? new List<long>()
				: argText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
		}

		public DbResult InsertCollection(ICollection c, long collectionEntity, IPersistentDocument argDocument) => m_commands.InsertCollection(c, collectionEntity);

		/// <summary>
		/// Every collection is written as CollectionType.Regular.
		/// </summary>
		public DbResult UpdateCollection(IPersistentDocument document, ICollection c, string databasePath) =>
			m_commands.UpdateCollection(document, c, DocumentPersistencyBase.CollectionType.Regular, databasePath);

		public DbResult DeleteCollection(long argCollectionId) => m_commands.DeleteCollection(argCollectionId);

		public void UpdateCollectionIndexAndSelectedIn(IPersistencyCollection collection) => m_commands.UpdateCollectionIndexAndSelectedIn(collection);

		public void RenameCollectionFolderPath(IFolderCollection argCollection, string argOldFileSystemPath, out long? argOldLocationPK, string argNewFileSystemPath, out long? argNewLocationPK) =>
			m_commands.RenameCollectionFolderPath(argCollection, argOldFileSystemPath, out argOldLocationPK, argNewFileSystemPath, out argNewLocationPK);

		public List<long> GetCacheCollections()
		{
			var result = new List<long>();
			using (var reader = m_commands.SelectCacheCollections())
			{
				while (reader.Read())
				{
					// Only the key of each cache collection row is returned.
					result.Add(PersistencyLayerCommandsBase.GetInt(reader["Z_PK"]));
				}
			}
			return result;
		}

		public long GetFolderLocationFromCollectionPk(long argCollectionId) => m_commands.GetFolderLocationFromCollectionPk(argCollectionId);

		public IList<long> GetProjectImagesId(long argProjectId) => m_commands.ProjectImageIds(argProjectId);

		public IEnumerable<long> GetImagesInCollection(CrossPlatformPath argPath)
		{
			var entry = GetPathLocationsStore().FromCrossPlatformPath(argPath);
			// A path with no location row gives an empty list without querying ZIMAGE.
			return entry == null ? new List<long>() : QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZIMAGELOCATION = @location", ("@location", entry.PK));
		}

		/// <summary>
		/// Hands the collection the ids of its variants, in the collection's order (a smart collection's
		/// that meet its criteria).
		/// </summary>
		public DbResult GetCollectionVariantIds(IPersistencyCollection argCollection, CancellationToken argCancellationToken) =>
			SetCollectionVariantIds(argCollection, (argCollection as ISmartCollection)?.ToDatabaseQueryConditionForSmartCollection(m_commands.MetadataFields), argCancellationToken);

		private DbResult SetCollectionVariantIds(IPersistencyCollection argCollection, string argCondition, CancellationToken argCancellationToken)
		{
			if (argCollection == null)
			{
				// A null collection returns Error and sets nothing; this includes the case in
				// GetVariantIdsWithFilteringInMind where the collection is not an
				// IPersistencyCollection.
				return DbResult.Error;
			}

			// Images are taken in the order ImageIdsOf returns them, and each image's variant ids
			// in the command's order, filtered by the condition. Image 5 with variants 11 and 12,
			// followed by image 9 with variant 20, gives the pairs (5, 11), (5, 12), (9, 20).
			var imageIds = ImageIdsOf(argCollection);
			var data = new List<IVariantSimplePersistencyData>();
			foreach (var imageId in imageIds)
			{
				// Checked before each image; a cancelled run returns Error before SetVariantIds is
				// called, so the collection keeps its earlier ids.
				if (argCancellationToken.IsCancellationRequested)
				{
					return DbResult.Error;
				}

				foreach (var variantId in m_commands.VariantIdsOf(imageId, argCondition))
				{
					data.Add(new VariantSimplePersistencyData(imageId, variantId));
				}
			}

			// The collection receives the whole list in one call, and only after every image has
			// been read.
			argCollection.SetVariantIds(data);
			return DbResult.Ok;
		}

		public DbResult GetVariantIdsWithFilteringInMind(ICollection argCollection, CancellationToken cancellationToken)
		{
			// The condition is built from the collection's filtering against the command set's
			// metadata fields; a null collection gives a null condition and then Error.
			return SetCollectionVariantIds(argCollection as IPersistencyCollection, argCollection?.ToDatabaseQueryCondition(m_commands.MetadataFields), cancellationToken);
		}

		private IList<long> ImageIdsOf(IPersistencyCollection argCollection) => m_commands.ImageIdsOf(argCollection);

		public bool IsImageTemporary(long argImageLocationPk)
		{
			// True when any collection row of the temporary-folder entity points at this location
			// key.
			return QueryIds("SELECT Z_PK FROM ZCOLLECTION WHERE Z_ENT = @ent AND ZLOCATION = @location",
				("@ent", m_commands.GetEntityID(PersistencyLayerCommandsBase.ctTempFolder)), ("@location", argImageLocationPk)).Count > 0;
		}

		public long InsertVariantCollectionLink(long argCollectionId, long argVariantId)
		{
			// The insert and last_insert_rowid() run as one command, so the scalar is the new link
			// row's key.
			return Convert.ToInt64(Scalar("INSERT INTO ZVARIANTINCOLLECTION (Z_ENT, Z_OPT, ZCOLLECTION, ZVARIANT) VALUES (40, 1, @collection, @variant); SELECT last_insert_rowid();",
				("@collection", argCollectionId), ("@variant", argVariantId)));
		}

		public void DeleteVariantCollectionLink(long argCollectionId, long argVariantId)
		{
			// Removes every link row for the pair, duplicates included.
			Execute("DELETE FROM ZVARIANTINCOLLECTION WHERE ZCOLLECTION = @collection AND ZVARIANT = @variant", ("@collection", argCollectionId), ("@variant", argVariantId));
		}

		public IEnumerable<IVariantInCollectionLinkDatabaseData> GetVariantInCollectionLinks(long argCollectionId)
		{
			// Links are returned in key order and collected at once by ToList, not on each
			// enumeration.
			return QueryIds("SELECT ZVARIANT FROM ZVARIANTINCOLLECTION WHERE ZCOLLECTION = @collection ORDER BY Z_PK", ("@collection", argCollectionId))
				.Select(v => (IVariantInCollectionLinkDatabaseData)new VariantInCollectionLinkDatabaseData(argCollectionId, v)).ToList();
		}

		public ImageCollectionPropertiesData GetImageCollectionProperties(long argCollectionId, long argImageId)
		{
			using (var cmd = Command("SELECT ZCOLLAPSED, ZMANUALSORTINDEX FROM ZIMAGEINCOLLECTIONPROPERTIES WHERE ZCOLLECTION = @collection AND ZIMAGE = @image",
				       ("@collection", argCollectionId), ("@image", argImageId)))
			using (var reader = cmd.ExecuteReader())
			{
				if (!reader.Read())
				{
					// When there is no properties row, the object is built from the two ids alone.
					return new ImageCollectionPropertiesData(argCollectionId, argImageId);
				}

				// The stored collapsed flag is inverted into expanded: a ZCOLLAPSED of 1 gives not
				// expanded, and 0 gives expanded.
				return new ImageCollectionPropertiesData(!PersistencyLayerCommandsBase.GetBool(reader["ZCOLLAPSED"]),
					PersistencyLayerCommandsBase.GetInt(reader["ZMANUALSORTINDEX"]), argCollectionId, argImageId);
			}
		}

		public void InsertOrUpdateImageCollectionProperties(ImageCollectionPropertiesData argProperties)
		{
			// Deleting and then inserting replaces any existing row for the image and collection.
			// IsExpanded is inverted back into ZCOLLAPSED, so the value survives a round trip
			// through GetImageCollectionProperties: expanded true is stored as collapsed false and
			// read back as expanded true.
			Execute("DELETE FROM ZIMAGEINCOLLECTIONPROPERTIES WHERE ZCOLLECTION = @collection AND ZIMAGE = @image; " +
			        "INSERT INTO ZIMAGEINCOLLECTIONPROPERTIES (Z_ENT, Z_OPT, ZIMAGE, ZCOLLECTION, ZCOLLAPSED, ZMANUALSORTINDEX) VALUES (36, 1, @image, @collection, @collapsed, @index)",
				("@collection", argProperties.CollectionId), ("@image", argProperties.ImageId), ("@collapsed", !argProperties.IsExpanded), ("@index", argProperties.ManualSortingIndex));
		}

		#endregion

		#region Stacks and images

		public void InsertOrUpdateStack(IPersistentDocument document, AuthorInfo authorInfo, IPersistencyStack stack, out IEnumerable<IPersistencyImage> persistedImages) =>
			m_commands.InsertOrUpdateStack(document, null, stack, out persistedImages);

		public DbResult DeleteStack(IPersistencyStack argStack) => m_commands.DeleteStack(null, argStack);

		public IStackDatabaseData GetStack(long argImageId, long argCollectionId)
		{
			// The stack is found through the stack-image link and limited to the given collection.
			// LIMIT 1 without ORDER BY means that an image linked to several stacks there yields
			// one of them, not a fixed one.
			using (var cmd = Command("SELECT S.Z_PK, S.ZOUTLINE, S.ZSORTORDER, S.ZPICKEDIMAGE FROM ZSTACK S JOIN ZSTACKIMAGELINK L ON L.ZSTACK = S.Z_PK " +
			                         "WHERE L.ZIMAGE = @image AND S.ZCOLLECTION = @collection LIMIT 1", ("@image", argImageId), ("@collection", argCollectionId)))
			using (var reader = cmd.ExecuteReader())
			{
				// Null when the image has no stack in the collection.
				return reader.Read() ? ReadStack(reader, argCollectionId) : null;
			}
		}

		private static StackDatabaseData ReadStack(SQLiteDataReader argReader, long argCollectionId)
		{
			// A NULL key or picked image falls back to -1. The stack counts as expanded only when
			// ZOUTLINE equals the stackExpanded text exactly, so any other outline text gives
			// false.
			return new StackDatabaseData(
				stackRowId: PersistencyLayerCommandsBase.GetInt(argReader["Z_PK"], -1),
				pickedImageId: PersistencyLayerCommandsBase.GetInt(argReader["ZPICKEDIMAGE"], -1),
				argCollectionDatabaseId: argCollectionId,
				expanded: PersistencyLayerCommandsBase.GetString(argReader["ZOUTLINE"]) == PersistencyLayerCommandsBase.stackExpanded,
				sortOrder: PersistencyLayerCommandsBase.GetString(argReader["ZSORTORDER"]));
		}

		public long InsertOrUpdateImage(IPersistentDocument document, AuthorInfo authorInfo, IPersistencyImage image, long imageIndex, out bool imageInserted) =>
			m_commands.InsertOrUpdateImage(document, null, null, image, imageIndex, out imageInserted);

		public DbResult DeleteImage(IPersistencyImage argImage) => m_commands.DeleteImage(null, argImage);

		public DbResult DeleteVariant(long variantId) => m_commands.DeleteVariant(null, variantId);

		public void UpdateImageTrashFlag(IPersistencyImage argImage)
		{
			// Only the trash flag is written, and the row is picked by the image's database id.
			Execute("UPDATE ZIMAGE SET ZISTRASHED = @trashed WHERE Z_PK = @pk", ("@trashed", argImage.IsImageTrashed), ("@pk", argImage.DataBaseId));
		}

		public void UpdateImagePath(long ImagedatabaseID, long? oldPathPK, long? newPathPK) => m_commands.UpdateImagePath(ImagedatabaseID, oldPathPK, newPathPK);

		public void UpdateImagePathWhenMoved(long imageDatabaseID, long? oldPathPK, long? newPathPK) => m_commands.UpdateImagePathWhenMoved(imageDatabaseID, oldPathPK, newPathPK);

		public void RenameImage(long databaseID, string fileName) => m_commands.RenameImage(databaseID, fileName);

		public List<long> GetListOfDuplicateImagesFromDB(long argFileSize) => m_commands.CheckAndFetchListDuplicatesFromDB(argFileSize);

		public bool UpdateRawFileHashes(IDuplicatesCheckerDBModel argImage) => m_commands.UpdateRawFileHashes(argImage);

		public ILoadImageSettings GetImageAndVariants(long argImgDatabaseId) => m_commands.FetchImageAndVariants(argImgDatabaseId);

		public ILoadImageSettings GetImageForVariantId(IDocumentContentProvider contentProvider, long variantPK, IPersistentDocument document)
		{
			var imageId = Scalar("SELECT ZIMAGE FROM ZVARIANT WHERE Z_PK = @variant", ("@variant", variantPK));
			// A variant key with no row gives null rather than throwing; otherwise the variant's
			// image is fetched with all its variants.
			return imageId == null || imageId is DBNull ? null : GetImageAndVariants(Convert.ToInt64(imageId));
		}

		public long GetImageRowIDFromFileNameAndDateTaken(string argFileName, long argFileSize, DateTime? argDateTaken)
		{
			// A match needs the same file name, size and capture date. The date is sent as text in
			// the "s" sortable pattern, so ZEXP_DATE matches only when it is stored in that same
			// form. When argDateTaken is null, the OR branch lets rows with a NULL ZEXP_DATE
			// match, since ZEXP_DATE = NULL is never true in SQL.
			var id = Scalar("SELECT Z_PK FROM ZIMAGE WHERE ZIMAGEFILENAME = @name AND ZFILE_SIZE = @size AND (ZEXP_DATE = @date OR (@date IS NULL AND ZEXP_DATE IS NULL)) LIMIT 1",
				("@name", argFileName), ("@size", argFileSize), ("@date", argDateTaken?.ToString("s")));
			// -1 stands for no matching image.
			return id == null || id is DBNull ? -1 : Convert.ToInt64(id);
		}

		public long GetImageRowIDFromLocationAndFileName(long locationId, string fileName)
		{
			// Only the first match counts when several rows share the location and the name.
			var id = Scalar("SELECT Z_PK FROM ZIMAGE WHERE ZIMAGELOCATION = @location AND ZIMAGEFILENAME = @name LIMIT 1", ("@location", locationId), ("@name", fileName));
			return id == null || id is DBNull ? -1 : Convert.ToInt64(id);
		}

		public HashSet<string> GetImageFileNamesForFolderLocation(ILocationIdentificationData argFolderLocation)
		{
			var entry = argFolderLocation == null ? null : GetPathLocationsStore().FromCrossPlatformPath(argFolderLocation.PathDetails);
			// Names are compared ignoring case, so two files whose names differ only in case take
			// one entry.
			var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// A null folder, or a path with no location row, gives an empty set without querying
			// ZIMAGE.
			if (entry == null)
			{
				return result;
			}

			using (var cmd = Command("SELECT ZIMAGEFILENAME FROM ZIMAGE WHERE ZIMAGELOCATION = @location", ("@location", entry.PK)))
			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add(PersistencyLayerCommandsBase.GetString(reader[0]));
				}
			}
			return result;
		}

		public List<long> GetIdsForVariantsWithKeywords(IEnumerable<string> argKeywords)
		{
			var result = new List<long>();
			// A null keyword list counts as empty. Each keyword runs its own query, and Distinct
			// removes ids found for more than one keyword: keywords giving 3, 4 and 4, 7 yield 3,
			// 4 and 7, so a variant matching any one keyword is included.
			foreach (var keyword in argKeywords ?? Enumerable.Empty<string>())
			{
				result.AddRange(QueryIds("SELECT DISTINCT VK.ZVARIANT FROM ZVARIANTKEYWORDS VK JOIN ZKEYWORDS K ON K.Z_PK = VK.ZKEYWORD WHERE K.ZNAME = @keyword", ("@keyword", keyword)));
			}
			return result.Distinct().ToList();
		}

		#endregion

		#region Loading

		public IEnumerable<ImageRelatedData> LoadImagesForAllImagesCollectionInCatalog(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId) =>
			LoadImages(argImageIds, argRetrieveStacks, argCollectionId);

		public IEnumerable<ImageRelatedData> LoadImagesFromTrashCollectionInCatalog(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId) =>
			LoadImages(argImageIds, argRetrieveStacks, argCollectionId);

		/// <summary>
		/// This overload takes no account of the project id and uses the collection id for
		/// properties and stacks.
		/// </summary>
		public IEnumerable<ImageRelatedData> LoadGivenImagesFromProject(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId, long argProjectId) =>
			LoadImages(argImageIds, argRetrieveStacks, argCollectionId);

		/// <summary>
		/// Here the project id takes the place of the collection id, so properties and stacks are
		/// looked up under it.
		/// </summary>
		public IEnumerable<ImageRelatedData> LoadGivenImagesFromProject(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argProjectId) =>
			LoadImages(argImageIds, argRetrieveStacks, argProjectId);

		public IEnumerable<ImageRelatedData> LoadImagesForLinkBasedCollections(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId) =>
			LoadImages(argImageIds, argRetrieveStacks, argCollectionId);

		/// <summary>
		/// Each image with its variants, its properties in the collection and, when asked, its stack there.
		/// </summary>
		private IEnumerable<ImageRelatedData> LoadImages(IEnumerable<long> argImageIds, bool argRetrieveStacks, long argCollectionId)
		{
			// Nothing runs until the sequence is enumerated. The ids are then copied once, and
			// each image costs its own fetch plus a properties query, and also a stack query when
			// stacks are asked for.
			foreach (var imageId in argImageIds.ToList())
			{
				var image = m_commands.FetchImageAndVariants(imageId);
				// GetStack either builds a StackDatabaseData or gives null, so after the cast the
				// value is null exactly when there is no stack.
				var stack = argRetrieveStacks ? GetStack(imageId, argCollectionId) as StackDatabaseData : null;
				yield return new ImageRelatedData(image, GetImageCollectionProperties(argCollectionId, imageId), stack);
			}
		}

		private IEnumerable<ImageRelatedData> LoadImages(IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip)
		{
			// ImageIdsOf runs at once, while the skip filter is applied as the ids are enumerated;
			// a null skip set skips nothing.
			var ids = ImageIdsOf(argCollection).Where(id => argImageIdsToSkip == null || !argImageIdsToSkip.Contains(id));
			return LoadImages(ids, argCollection.ShouldPersistStacks, argCollection.DatabaseID);
		}

		/// <summary>
		/// The collection must be a Collection instance or the cast throws InvalidCastException;
		/// the variant ids are copied to a list before the call.
		/// </summary>
		public IEnumerable<ImageRelatedData> LoadPartialContentForCollection(IPersistencyCollection argCollection, IEnumerable<long> argVariantIdList, CancellationToken argAbort) =>
			m_commands.LoadPartialContentForCollection((Collection)argCollection, argVariantIdList.ToList(), argAbort, new HashSet<long>(), true);

		public IEnumerable<ImageRelatedData> LoadContentForAllImagesCollectionInCatalog(long argCollectionDatabaseId, IEnumerable<long> argPrioritizedVariantIds, HashSet<long> argImageIdsToSkip) =>
			m_commands.LoadContentForAllImagesCollectionInCatalog(argCollectionDatabaseId, argPrioritizedVariantIds, argImageIdsToSkip);

		public IEnumerable<ImageRelatedData> LoadContentForProjectCollectionInCatalog(IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip) =>
			m_commands.LoadContentForProjectCollectionInCatalog(argCollection, argImageIdsToSkip);

		public IEnumerable<ImageRelatedData> LoadContentForReferencedCollectionInCatalog(IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip) =>
			m_commands.LoadContentForReferencedCollectionInCatalog(argCollection, argImageIdsToSkip);

		public IEnumerable<ImageRelatedData> LoadContentAndSubfoldersForReferencedCollectionInCatalog(IPersistencyCollection argCollection, HashSet<long> argCollectionIdsToLoad, HashSet<long> argImageIdsToSkip)
		{
			// Images come from the collection's own location and from the locations of the listed
			// collections, with trashed images left out. The listed ids are formatted with the
			// invariant culture. An empty or null set becomes "-1" so the IN list stays valid SQL,
			// and {3, 8} gives "Z_PK = @pk OR Z_PK IN (3,8)".
			var ids = QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZIMAGELOCATION IN (SELECT ZLOCATION FROM ZCOLLECTION WHERE Z_PK = @pk OR Z_PK IN (" +
			                   string.Join(",", (argCollectionIdsToLoad ?? new HashSet<long>()).Select(i => i.ToString(System.Globalization.CultureInfo.InvariantCulture)).DefaultIfEmpty("-1")) +
			                   ")) AND (ZISTRASHED IS NULL OR ZISTRASHED != 1)", ("@pk", argCollection.DatabaseID));
			// Stacks are loaded when the collection persists them; the skip set is applied as the
			// ids are enumerated.
			return LoadImages(ids.Where(i => argImageIdsToSkip == null || !argImageIdsToSkip.Contains(i)), argCollection.ShouldPersistStacks, argCollection.DatabaseID);
		}

		public IEnumerable<ImageRelatedData> LoadContentForInternalCollectionInCatalog(ICatalogInternalsFolderCollection argCollection, HashSet<long> argImageIdsToSkip) =>
			m_commands.LoadContentForInternalCollectionInCatalog((IPersistencyCollection)argCollection, argImageIdsToSkip);

		public IEnumerable<ImageRelatedData> LoadContentForTrashCatalog(ITrashCollection argCollection, HashSet<long> argImageIdsToSkip) =>
			m_commands.LoadContentForTrashCatalog((IPersistencyCollection)argCollection, argImageIdsToSkip);

		/// <summary>
		/// A smart album's candidates are the untrashed images of its project (the whole document
		/// without one); its criteria choose among them.
		/// </summary>
		public IEnumerable<ImageRelatedData> LoadContentForSmartAlbum(IPersistencyCollection argCollection, IEnumerable<long> argPrioritizedVariantIds, HashSet<long> argImageIdsToSkip)
		{
			// With a project, the candidates are that project's image ids; without one, they are
			// all images whose ZISTRASHED is NULL or not 1, in key order.
			var ids = argCollection.Project != null
				? GetProjectImagesId(argCollection.Project.DatabaseID)
				: QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZISTRASHED IS NULL OR ZISTRASHED != 1 ORDER BY Z_PK");
			// Stacks are never loaded for a smart album.
			return LoadImages(ids.Where(i => argImageIdsToSkip == null || !argImageIdsToSkip.Contains(i)), false, argCollection.DatabaseID);
		}

		public IEnumerable<ImageRelatedData> LoadUntrashedAlbumImagesWithPrioritizedVariants(IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip, IEnumerable<long> argPrioritizedVariantIds) =>
			LoadImages(argCollection, argImageIdsToSkip);

		public IEnumerable<ImageRelatedData> LoadUntrashedImagesForAlbumCollection(IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip) =>
			LoadImages(argCollection, argImageIdsToSkip);

		#endregion

		#region Search statistics

		public bool CanGetFastSearchStatsForCategoryForCollection(IPersistencyCollection argCollection, FilterCategoryType argCategory) =>
			m_commands.CanGetFastSearchStatsForCategoryForCollection((ICollection)argCollection, argCategory);

		public IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> GetFastStatsForCategoriesForCollection(IPersistencyCollection argCollection,
			IEnumerable<FilterCategoryType> argCategories, CancellationToken argCancellationToken, IEnumerable<long> argVariantIds)
		{
			// Each category is computed once, and categories whose stats come back null are
			// dropped from the result. A category listed twice makes the first ToDictionary throw
			// an ArgumentException for the duplicate key.
			return argCategories.ToDictionary(c => c, c => GetFastStatsForCategoryForCollection(argCollection, c, argCancellationToken, argVariantIds))
				.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);
		}

		public IEnumerable<BaseFilterCategoryMetadataSlim> GetFastStatsForCategoryForCollection(IPersistencyCollection argCollection, FilterCategoryType argCategory,
			CancellationToken argCancellationToken, IEnumerable<long> argLocationIds = null) =>
			m_commands.GetFastStatsForCategoryForCollection((ICollection)argCollection, argCategory, argCancellationToken, argLocationIds);

		#endregion

		#region Locations, side cars, history

		public DatabasePathLocationDataStore GetPathLocationsStore() => m_commands.GetPathLocationsStore();

		/// <summary>
		/// Unlike the overload above, this builds a new store for the given document folder instead
		/// of taking the command set's store.
		/// </summary>
		public DatabasePathLocationDataStore GetPathLocationsStore(string documentFolderPath) => DatabasePathLocationDataStore.Create(m_commands, documentFolderPath);

		public long InsertNewPathLocation(CrossPlatformPath argCpp, DatabasePathLocationDataStore argDatabasePathLocationDataStore, string argDocumentFolderPath) =>
			m_commands.InsertNewPathLocation(argCpp, argDatabasePathLocationDataStore, argDocumentFolderPath);

		public IEnumerable<PathLocationEntry> GetPathLocations(string argDocumentFolderPath) => m_commands.GetPathLocations(argDocumentFolderPath);

		/// <summary>
		/// A snapshot of the side cars the command set holds at the time of this call.
		/// </summary>
		public DatabaseSideCarsDataStore GetSideCars() => DatabaseSideCarsDataStore.Create(m_commands);

		public SideCarEntry InsertSideCar(string argHash, string argRelativePath, string argDisplayName, SideCarEntry.SideCarType argType) =>
			m_commands.InsertSideCar(argHash, argRelativePath, argDisplayName, argType);

		public object GetSidecarReferencesCount(long argSidecarId) => m_commands.GetSidecarReferencesCount(argSidecarId);

		public void DeleteSidecars(long sideCarID) => m_commands.DeleteSidecars(sideCarID);

		public IEnumerable<SideCarEntry> GetSidecars() => m_commands.GetSidecars();

		public List<ProcessHistory> GetVariantProcessHistory(long argVariantId) => m_commands.GetVariantProcessHistory(argVariantId);

		#endregion

		#region SQL helpers

		private SQLiteCommand Command(string argSql, params (string Name, object Value)[] argParameters)
		{
			// The command is made on the current connection and must be disposed by the caller, as
			// Execute, Scalar and QueryIds do. Values are bound by name through AddWithValue and
			// never written into the SQL text.
			var cmd = SQLiteCommandFactory.create(argSql, m_connection);
			foreach (var parameter in argParameters)
			{
				cmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
			}
			return cmd;
		}

		private void Execute(string argSql, params (string Name, object Value)[] argParameters)
		{
			using (var cmd = Command(argSql, argParameters))
			{
				cmd.CO_ExecuteNonQuery(m_commands);
			}
		}

		private object Scalar(string argSql, params (string Name, object Value)[] argParameters)
		{
			using (var cmd = Command(argSql, argParameters))
			{
				// Callers test the result for both null and DBNull before converting it.
				return cmd.CO_ExecuteScalar(m_commands);
			}
		}

		private List<long> QueryIds(string argSql, params (string Name, object Value)[] argParameters)
		{
			var result = new List<long>();
			using (var cmd = Command(argSql, argParameters))
			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					// Reads the first column of every row, whatever that column is named.
					result.Add(PersistencyLayerCommandsBase.GetInt(reader[0]));
				}
			}
			return result;
		}

		#endregion

		/// <summary>
		/// Pairs an image row key with one of its variant row keys.
		/// </summary>
		private sealed class VariantSimplePersistencyData : IVariantSimplePersistencyData
		{
			public VariantSimplePersistencyData(long argImageRowId, long argVariantRowId)
			{
				ImageRowID = argImageRowId;
				VariantRowID = argVariantRowId;
			}

			public long ImageRowID { get; }

			public long VariantRowID { get; }
		}

		/// <summary>
		/// The capture pilot server settings as stored in the document.
		/// </summary>
		private sealed class CapturePilotServerSettings : ICapturePilotServerSettingsProvider
		{
			public event PropertyChangedEventHandler PropertyChanged;

			public bool CapturePilotPortSetByUser { get; set; }
			public string CapturePilotPassword { get; set; }
			public ushort CapturePilotPort { get; set; }
			public ushort CapturePilotWebPort { get; set; }
			public string CapturePilotName { get; set; }
			public bool CapturePilotCanSetColorTagging { get; set; }
			public bool CapturePilotCanSetRatingWeb { get; set; }
			public bool CapturePilotCanSetColorTaggingWeb { get; set; }
			public bool CapturePilotCanPublishApps { get; set; }
			public bool CapturePilotCanPublishWeb { get; set; }
			public bool CapturePilotWebPortSetByUser { get; set; }
			public bool CapturePilotCanSetRating { get; set; }
			public bool CapturePilotCanCapture { get; set; }
			public bool CapturePilotCanAdjustImages { get; set; }
			public string CapturePilotWebServerTheme { get; set; }
		}
	}
}
