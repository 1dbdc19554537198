/*
 * Keeps the prepared SQLite commands for one connection and uses them to write and read the
 * document, collection, stack, image, variant, layer, selection, recipe and capture pilot rows.
 * BuildCommands must run before anything else, because it binds every command to the connection
 * and drops the cached path-location and keyword stores. The constructor fills the metadata and
 * layer field lists that the image, metadata and layer UPDATE statements are built from. Saving a
 * stack works down through its image, that image's variants, and each variant's three layer rows,
 * metadata row and keyword rows. Each insert takes its key from last_insert_rowid() and stores it
 * on the model object, so later saves update the same row. Nested BeginTransaction and Commit
 * calls share one SQLite transaction through a depth counter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using ALLATO.Core.Filters;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.StylesSupport;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.ModelCoreWrapper;
using static ALLATO.Core.ModelEntities.ModelEntitiesErrors;
using static ALLATO.Framework.Log;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// The read-write command set on one connection: the prepared commands and the document,
	/// collection, stack, image, variant, selection, recipe and capture pilot rows they write and read.
	/// </summary>
	internal partial class PersistencyLayerCommands : PersistencyLayerCommandsBase, ISideCarStore,
		ILocationStoreUpdaterNeededForDatabasePathLocationDataStore, IProcessHistoryProvider
	{
		/// <summary>
		/// Set only by the constructor. It is null when the caller passes no loader, because the
		/// parameter defaults to null.
		/// </summary>
		private readonly IStyleFileLoader mStylesProvider;
		/// <summary>
		/// ThreadLocal gives each thread its own command list, so threads never share these command
		/// objects. Each slot stays null on a thread until that thread assigns it. The field on the
		/// next line works the same way.
		/// </summary>
		private readonly ThreadLocal<ReusableObjectList<SQLiteCommand>> m_getAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerSqlCommandReusablesList = new ThreadLocal<ReusableObjectList<SQLiteCommand>>();
		private readonly ThreadLocal<ReusableObjectList<SQLiteCommand>> m_getVariantLayerDataForCombinedClonedAndLocalAdjLayerSqlCommandReusablesList = new ThreadLocal<ReusableObjectList<SQLiteCommand>>();
		/// <summary>
		/// Static, so one value is shared by every instance of this class rather than by each
		/// connection.
		/// </summary>
		private static OrdinalsProvider s_ordinalsForGetImageDataQuery;
		/// <summary>
		/// Built lazily by GetPathLocationsStore and reset to null by BuildCommands. It is volatile
		/// so that the lock-free first read in GetPathLocationsStore sees a store another thread
		/// has finished publishing.
		/// </summary>
		private volatile DatabasePathLocationDataStore m_pathLocations;
		/// <summary>
		/// Created on first use in UpdateVariantMetadata and reset to null by BuildCommands, so a
		/// new connection never reuses keyword data read through the old one.
		/// </summary>
		private DatabaseKeywordsDataStore m_keywords;
		private readonly object m_pathLocationsLock = new object();
		/// <summary>
		/// Open only while m_transactionDepth is above zero. It is created by the outermost
		/// BeginTransaction and disposed by the Commit or Rollback that brings the depth back to
		/// zero.
		/// </summary>
		private SQLiteTransaction m_transaction;
		/// <summary>
		/// The number of BeginTransaction calls not yet matched by a Commit. Only the change from 0
		/// to 1 opens a real transaction.
		/// </summary>
		private int m_transactionDepth;

		/// <summary>
		/// These commands are null until BuildCommands creates them against the current connection.
		/// Calling a method that uses one before then fails.
		/// </summary>
		private SQLiteCommand m_selectPathLocations;
		private SQLiteCommand m_insertPathLocation;
		private SQLiteCommand m_insertSidecar;
		private SQLiteCommand m_countSidecarReference;
		private SQLiteCommand m_deleteSidecar;
		private SQLiteCommand m_selectSidecars;
		private SQLiteCommand m_deleteVariantLayer;
		private SQLiteCommand m_deleteVariantMetadata;
		private SQLiteCommand m_updateImagePath;
		private SQLiteCommand m_selectImagesForCatalogProjectCollection;
		private SQLiteCommand m_updateImage;
		/// <summary>
		/// One metadata select command per thread. ThreadLocal keeps each thread's instance and its
		/// parameter values separate.
		/// </summary>
		private readonly ThreadLocal<SQLiteCommand> m_selectMetadataCommand = new ThreadLocal<SQLiteCommand>();

		/// <summary>
		/// The order of these calls matters. SetMetadataUpdateFields copies the image and variant
		/// metadata lists, and SetVariantLayerUpdateFields copies m_variantLayerFields, which
		/// SetVariantLayerFields fills just before it. BuildCommands later reads the update lists
		/// to build the image UPDATE, so the constructor must finish before it runs.
		/// </summary>
		public PersistencyLayerCommands(IStyleFileLoader argStylesProvider = null)
		{
			mStylesProvider = argStylesProvider;
			SetMetadataFields();
			SetMetadataUpdateFields();
			SetVariantLayerFields();
			SetVariantLayerUpdateFields();
		}

		internal IReadOnlyList<MetadataFieldInfo> ImageMetadataFields => m_imageMetadataFields;

		internal IReadOnlyList<MetadataFieldInfo> VariantMetadataFields => m_variantMetadataFields;

		internal IReadOnlyList<VariantFieldInfo> VariantFields => m_variantLayerFields;

		#region Connection and commands

		/// <summary>
		/// Must be called for each new connection before any other method. Every command is
		/// recreated here, and the location and keyword stores are cleared so they reload through
		/// the new connection.
		/// </summary>
		public override void BuildCommands(SQLiteConnection argConnection)
		{
			mConn = argConnection;
			m_pathLocations = null;
			m_keywords = null;

			mBeginTransaction = Command("BEGIN");
			mCommit = Command("COMMIT");
			mRollback = Command("ROLLBACK");
			// Z_PRIMARYKEY pairs each entity name with the number that the Z_ENT columns of the
			// other tables store.
			mSelectEntities = Command("SELECT Z_ENT, Z_NAME AS ZNAME FROM Z_PRIMARYKEY");
			// Reads only the first document row by key, because a document database holds one
			// document.
			mSelectDocument = Command("SELECT * FROM ZDOCUMENTCONTENT ORDER BY Z_PK LIMIT 1");
			// A document database holds one document, so all its collections are the document's.
			mSelectCollections = Command("SELECT * FROM ZCOLLECTION ORDER BY ZPARENT, ZCOLLECTIONINDEX");
			// The INSERT and the SELECT run as one command, so ExecuteScalar returns the new row's
			// key. Every row written here starts with Z_OPT set to 1.
			mInsertCollection = Command("INSERT INTO ZCOLLECTION (Z_ENT, Z_OPT, ZDOCUMENT) VALUES (@Z_ENT, 1, @ZDOCUMENT); SELECT last_insert_rowid();", "Z_ENT", "ZDOCUMENT");
			// The names after the SQL string must match its @placeholders one for one. Command
			// adds each one with no value, and UpdateCollection sets the values by name on a clone
			// of this command.
			mUpdateCollection = Command("UPDATE ZCOLLECTION SET ZNAME = @ZNAME, ZLOCATION = @ZLOCATION, ZPARENT = @ZPARENT, ZINDEX = @ZINDEX, ZCOLLECTIONINDEX = @ZCOLLECTIONINDEX, " +
			                            "ZCOLLAPSED = @ZCOLLAPSED, ZSORTORDER = @ZSORTORDER, ZSORTASCENDING = @ZSORTASCENDING, ZPROJECT = @ZPROJECT, ZSELECTEDINDOCUMENT = @ZSELECTEDINDOCUMENT, " +
			                            "ZISSERVEDCOLLECTION = @ZISSERVEDCOLLECTION, ZSEARCHCRITERIA = @ZSEARCHCRITERIA, ZFILTERCRITERIA = @ZFILTERCRITERIA, ZSMARTCRITERIA = @ZSMARTCRITERIA, " +
			                            "ZSEARCHSTATS = @ZSEARCHSTATS, ZPRIMARYVARIANT = @ZPRIMARYVARIANT, ZSELECTEDVARIANTS = @ZSELECTEDVARIANTS, ZCOMPAREVARIANTS = @ZCOMPAREVARIANTS, " +
			                            "ZSELECTIONATTRIBUTES = @ZSELECTIONATTRIBUTES, ZCAPTURECOLLECTION = @ZCAPTURECOLLECTION, ZSELECTSCOLLECTION = @ZSELECTSCOLLECTION, " +
			                            "ZPROCESSCOLLECTION = @ZPROCESSCOLLECTION, ZTRASHCOLLECTION = @ZTRASHCOLLECTION, ZRECENTCAPTURESCOLLECTION = @ZRECENTCAPTURESCOLLECTION, " +
			                            "ZRECENTIMPORTSCOLLECTION = @ZRECENTIMPORTSCOLLECTION, ZALLIMAGESCOLLECTION = @ZALLIMAGESCOLLECTION, ZCAPTURECOUNTER = @ZCAPTURECOUNTER, " +
			                            "ZCAPTURECOUNTERINCREMENT = @ZCAPTURECOUNTERINCREMENT, ZPROCESSCOUNTER = @ZPROCESSCOUNTER, ZPROCESSCOUNTERINCREMENT = @ZPROCESSCOUNTERINCREMENT, " +
			                            "ZIMPORTCOUNTER = @ZIMPORTCOUNTER, ZIMPORTCOUNTERINCREMENT = @ZIMPORTCOUNTERINCREMENT, ZCAPTURENAMINGNAME = @ZCAPTURENAMINGNAME, " +
			                            "ZCAPTURENAMINGTOKENBASEDFORMAT = @ZCAPTURENAMINGTOKENBASEDFORMAT, ZSELECTEDRECIPENAME = @ZSELECTEDRECIPENAME, ZUUID = @ZUUID WHERE Z_PK = @Z_PK",
				"ZNAME", "ZLOCATION", "ZPARENT", "ZINDEX", "ZCOLLECTIONINDEX", "ZCOLLAPSED", "ZSORTORDER", "ZSORTASCENDING", "ZPROJECT", "ZSELECTEDINDOCUMENT",
				"ZISSERVEDCOLLECTION", "ZSEARCHCRITERIA", "ZFILTERCRITERIA", "ZSMARTCRITERIA", "ZSEARCHSTATS", "ZPRIMARYVARIANT", "ZSELECTEDVARIANTS", "ZCOMPAREVARIANTS",
				"ZSELECTIONATTRIBUTES", "ZCAPTURECOLLECTION", "ZSELECTSCOLLECTION", "ZPROCESSCOLLECTION", "ZTRASHCOLLECTION", "ZRECENTCAPTURESCOLLECTION",
				"ZRECENTIMPORTSCOLLECTION", "ZALLIMAGESCOLLECTION", "ZCAPTURECOUNTER", "ZCAPTURECOUNTERINCREMENT", "ZPROCESSCOUNTER", "ZPROCESSCOUNTERINCREMENT",
				"ZIMPORTCOUNTER", "ZIMPORTCOUNTERINCREMENT", "ZCAPTURENAMINGNAME", "ZCAPTURENAMINGTOKENBASEDFORMAT", "ZSELECTEDRECIPENAME", "ZUUID", "Z_PK");
			// Updates only a collection's position and its selected-in-document key, leaving every
			// other column as it is.
			mUpdateCollectionIndexAndSelected = Command("UPDATE ZCOLLECTION SET ZCOLLECTIONINDEX = @ZCOLLECTIONINDEX, ZSELECTEDINDOCUMENT = @ZSELECTEDINDOCUMENT WHERE Z_PK = @Z_PK", "ZCOLLECTIONINDEX", "ZSELECTEDINDOCUMENT", "Z_PK");
			mDeleteCollection = Command("DELETE FROM ZCOLLECTION WHERE Z_PK = @Z_PK", "Z_PK");
			// Finds every collection of one entity kind. SelectCacheCollections passes the entity
			// number of ctTempFolder.
			mSelectCachelCollections = Command("SELECT Z_PK FROM ZCOLLECTION WHERE Z_ENT = @Z_ENT", "Z_ENT");
			mSelectStacks = Command("SELECT * FROM ZSTACK WHERE ZCOLLECTION = @ZCOLLECTION", "ZCOLLECTION");
			// A stack row always starts with Z_OPT 1. SetStackParameters fills the other columns
			// for both this insert and mUpdateStack.
			mInsertStack = Command("INSERT INTO ZSTACK (Z_ENT, Z_OPT, ZCOLLECTION, ZOUTLINE, ZSORTORDER, ZPICKEDIMAGE) VALUES (@Z_ENT, 1, @ZCOLLECTION, @ZOUTLINE, @ZSORTORDER, @ZPICKEDIMAGE); SELECT last_insert_rowid();",
				"Z_ENT", "ZCOLLECTION", "ZOUTLINE", "ZSORTORDER", "ZPICKEDIMAGE");
			mUpdateStack = Command("UPDATE ZSTACK SET ZCOLLECTION = @ZCOLLECTION, ZOUTLINE = @ZOUTLINE, ZSORTORDER = @ZSORTORDER, ZPICKEDIMAGE = @ZPICKEDIMAGE WHERE Z_PK = @Z_PK",
				"ZCOLLECTION", "ZOUTLINE", "ZSORTORDER", "ZPICKEDIMAGE", "Z_PK");
			mDeleteStack = Command("DELETE FROM ZSTACK WHERE Z_PK = @Z_PK", "Z_PK");
			// Each link row ties one stack to one image. The delete on the next line removes all
			// of a stack's links at once, so InsertOrUpdateStack can rewrite them from scratch.
			mInsertImageIndex = Command("INSERT INTO ZSTACKIMAGELINK (Z_ENT, Z_OPT, ZSTACK, ZIMAGE) VALUES (@Z_ENT, 1, @ZSTACK, @ZIMAGE)", "Z_ENT", "ZSTACK", "ZIMAGE");
			mDeleteImageIndex = Command("DELETE FROM ZSTACKIMAGELINK WHERE ZSTACK = @ZSTACK", "ZSTACK");
			// Ordering by Z_PK returns the selected variants in the order InsertSelection wrote
			// them.
			mSelectSelection = Command("SELECT ZVARIANT FROM ZSELECTION WHERE ZCOLLECTION = @ZCOLLECTION ORDER BY Z_PK", "ZCOLLECTION");
			mInsertSelection = Command("INSERT INTO ZSELECTION (Z_OPT, ZCOLLECTION, ZVARIANT) VALUES (1, @ZCOLLECTION, @ZVARIANT)", "ZCOLLECTION", "ZVARIANT");
			mDeleteSelection = Command("DELETE FROM ZSELECTION WHERE ZCOLLECTION = @ZCOLLECTION", "ZCOLLECTION");
			// Only the file name goes in at insert time. InsertImage then calls UpdateImageRow to
			// fill every other column of the new row.
			mInsertImage = Command("INSERT INTO ZIMAGE (Z_ENT, Z_OPT, ZIMAGEFILENAME) VALUES (@Z_ENT, 1, @ZIMAGEFILENAME); SELECT last_insert_rowid();", "Z_ENT", "ZIMAGEFILENAME");
			// The image's metadata columns first, so that the row's own values after them (the file size) win.
			m_updateImage = Command("UPDATE ZIMAGE SET " + BuildImageMetadataUpdateList() + ", ZIMAGEFILENAME = @ZIMAGEFILENAME, ZIMAGELOCATION = @ZIMAGELOCATION, ZDISPLAYNAME = @ZDISPLAYNAME, ZISTRASHED = @ZISTRASHED, " +
			                        "ZISINSIDECATALOG = @ZISINSIDECATALOG, ZIMAGECLASSIFICATION = @ZIMAGECLASSIFICATION, ZIMAGEUUID = @ZIMAGEUUID, ZIMPORTDATE = @ZIMPORTDATE, " +
			                        "ZSIDECARPATH = @ZSIDECARPATH, ZAUTHOR = @ZAUTHOR, ZINDEX = @ZINDEX, ZFILE_SIZE = @ZFILE_SIZE WHERE Z_PK = @Z_PK",
				"ZIMAGEFILENAME", "ZIMAGELOCATION", "ZDISPLAYNAME", "ZISTRASHED", "ZISINSIDECATALOG", "ZIMAGECLASSIFICATION", "ZIMAGEUUID", "ZIMPORTDATE",
				"ZSIDECARPATH", "ZAUTHOR", "ZINDEX", "ZFILE_SIZE", "Z_PK");
			// Metadata keys already present among the fixed parameters are skipped, so each name
			// has exactly one parameter. For such a key, the fixed value that UpdateImageRow sets
			// after its metadata loop is the one written.
			AddMetadataParameters(m_updateImage, m_imageMetadataUpdateFields.Where(field => !m_updateImage.Parameters.Contains(field.DatabaseKey)).ToList());
			mDeleteImage = Command("DELETE FROM ZIMAGE WHERE Z_PK = @Z_PK", "Z_PK");
			mRenameImage = Command("UPDATE ZIMAGE SET ZIMAGEFILENAME = @ZIMAGEFILENAME WHERE Z_PK = @Z_PK", "ZIMAGEFILENAME", "Z_PK");
			// The location changes only when the row still has the old location, when no old
			// location is given, or when the row has none. Example with old 5 and new 9: a row at
			// 5 moves to 9, a row at NULL moves to 9, and a row at 7 stays at 7.
			m_updateImagePath = Command("UPDATE ZIMAGE SET ZIMAGELOCATION = @NEWPATH_PK WHERE Z_PK = @Z_PK AND (ZIMAGELOCATION = @OLDPATH_PK OR @OLDPATH_PK IS NULL OR ZIMAGELOCATION IS NULL)",
				"NEWPATH_PK", "Z_PK", "OLDPATH_PK");
			// The three layer-key columns are not part of the insert. UpdateVariant fills them
			// after InsertOrUpdateVariantLayers has created the layer rows.
			mInsertVariant = Command("INSERT INTO ZVARIANT (Z_ENT, Z_OPT, ZINDEX, ZVARIANTUUID, ZIMAGE, ZLASTMETADATAMODIFICATIONDATE, ZRAWMETADATAMODIFICATIONDATE, ZXMPMETADATAMODIFICATIONDATE, " +
			                         "ZISMODIFIED, ZCANVASSIZE, ZANNOTATION, ZPROCESSINGENGINE, ZOFFLINEPROPERTIES) VALUES (@Z_ENT, 1, @ZINDEX, @ZVARIANTUUID, @ZIMAGE, " +
			                         "@ZLASTMETADATAMODIFICATIONDATE, @ZRAWMETADATAMODIFICATIONDATE, @ZXMPMETADATAMODIFICATIONDATE, @ZISMODIFIED, @ZCANVASSIZE, @ZANNOTATION, " +
			                         "@ZPROCESSINGENGINE, @ZOFFLINEPROPERTIES); SELECT last_insert_rowid();",
				"Z_ENT", "ZINDEX", "ZVARIANTUUID", "ZIMAGE", "ZLASTMETADATAMODIFICATIONDATE", "ZRAWMETADATAMODIFICATIONDATE", "ZXMPMETADATAMODIFICATIONDATE",
				"ZISMODIFIED", "ZCANVASSIZE", "ZANNOTATION", "ZPROCESSINGENGINE", "ZOFFLINEPROPERTIES");
			// Unlike mInsertVariant, this statement also writes the adjustment, combined and
			// default layer keys. UpdateVariant sets them from the variant after its layers are
			// saved.
			mUpdateVariant = Command("UPDATE ZVARIANT SET ZINDEX = @ZINDEX, ZLASTMETADATAMODIFICATIONDATE = @ZLASTMETADATAMODIFICATIONDATE, ZRAWMETADATAMODIFICATIONDATE = @ZRAWMETADATAMODIFICATIONDATE, " +
			                         "ZXMPMETADATAMODIFICATIONDATE = @ZXMPMETADATAMODIFICATIONDATE, ZADJUSTMENTLAYER = @ZADJUSTMENTLAYER, ZCOMBINEDSETTINGS = @ZCOMBINEDSETTINGS, " +
			                         "ZDEFAULTLAYER = @ZDEFAULTLAYER, ZISMODIFIED = @ZISMODIFIED, ZCANVASSIZE = @ZCANVASSIZE, ZANNOTATION = @ZANNOTATION, " +
			                         "ZPROCESSINGENGINE = @ZPROCESSINGENGINE, ZOFFLINEPROPERTIES = @ZOFFLINEPROPERTIES WHERE Z_PK = @Z_PK",
				"ZINDEX", "ZLASTMETADATAMODIFICATIONDATE", "ZRAWMETADATAMODIFICATIONDATE", "ZXMPMETADATAMODIFICATIONDATE", "ZADJUSTMENTLAYER", "ZCOMBINEDSETTINGS",
				"ZDEFAULTLAYER", "ZISMODIFIED", "ZCANVASSIZE", "ZANNOTATION", "ZPROCESSINGENGINE", "ZOFFLINEPROPERTIES", "Z_PK");
			mDeleteVariant = Command("DELETE FROM ZVARIANT WHERE Z_PK = @Z_PK", "Z_PK");
			m_deleteVariantLayer = Command("DELETE FROM ZVARIANTLAYER WHERE Z_PK = @Z_PK", "Z_PK");
			m_deleteVariantMetadata = Command("DELETE FROM ZVARIANTMETADATA WHERE Z_PK = @Z_PK", "Z_PK");
			// DISTINCT returns an image once even when several stacks of the collection link to
			// it.
			mSelectCollectionImages = Command("SELECT DISTINCT L.ZIMAGE FROM ZSTACK S JOIN ZSTACKIMAGELINK L ON L.ZSTACK = S.Z_PK WHERE S.ZCOLLECTION = @ZCOLLECTION", "ZCOLLECTION");
			mSelectEnabledRecipes = Command("SELECT ZNAME FROM ZENABLEDOUTPUTRECIPE ORDER BY Z_PK");
			mInsertEnabledRecipe = Command("INSERT INTO ZENABLEDOUTPUTRECIPE (Z_ENT, Z_OPT, ZNAME) VALUES (@Z_ENT, 1, @ZNAME)", "Z_ENT", "ZNAME");
			mDeleteEnabledRecipe = Command("DELETE FROM ZENABLEDOUTPUTRECIPE WHERE ZNAME = @ZNAME", "ZNAME");
			mSelectSelectedRecipe = Command("SELECT ZSELECTEDRECIPENAME FROM ZCOLLECTION WHERE Z_PK = @Z_PK", "Z_PK");
			mSelectCapturePilot = Command("SELECT * FROM ZCAPTUREPILOT ORDER BY Z_PK LIMIT 1");
			mSelectDocumentSetting = Command("SELECT ZVALUE FROM ZDOCUMENTSETTING WHERE ZKEY = @ZKEY", "ZKEY");
			// The delete and the insert share one command, so each key is left with exactly one
			// row holding the new value.
			mReplaceDocumentSetting = Command("DELETE FROM ZDOCUMENTSETTING WHERE ZKEY = @ZKEY; INSERT INTO ZDOCUMENTSETTING (Z_ENT, Z_OPT, ZKEY, ZVALUE) VALUES (3, 1, @ZKEY, @ZVALUE)", "ZKEY", "ZVALUE");

			m_selectPathLocations = Command("SELECT * FROM ZPATHLOCATION");
			m_insertPathLocation = Command("INSERT INTO ZPATHLOCATION (Z_ENT, Z_OPT, ZWINROOT, ZMACROOT, ZRELATIVEPATH, ZISRELATIVE, ZVOLUME, ZWINATTRIBUTE) " +
			                               "VALUES (@Z_ENT, 1, @ZWINROOT, @ZMACROOT, @ZRELATIVEPATH, @ZISRELATIVE, @ZVOLUME, @ZWINATTRIBUTE); SELECT last_insert_rowid();",
				"Z_ENT", "ZWINROOT", "ZMACROOT", "ZRELATIVEPATH", "ZISRELATIVE", "ZVOLUME", "ZWINATTRIBUTE");
			m_insertSidecar = Command("INSERT INTO ZSIDECAR (Z_ENT, Z_OPT, ZNAME, ZDISPLAYNAME, ZTYPE, ZFILEHASH) VALUES (@Z_ENT, 1, @ZNAME, @ZDISPLAYNAME, @ZTYPE, @ZFILEHASH); SELECT last_insert_rowid();",
				"Z_ENT", "ZNAME", "ZDISPLAYNAME", "ZTYPE", "ZFILEHASH");
			// Counts the layers that name the side car, whether through the ICC profile column or
			// the LCC column. Both compare against the side car's ZNAME, not its key.
			m_countSidecarReference = Command("SELECT COUNT(*) FROM ZVARIANTLAYER WHERE ZICCPROFILE = (SELECT ZNAME FROM ZSIDECAR WHERE Z_PK = @Z_PK) OR ZLENSLCC = (SELECT ZNAME FROM ZSIDECAR WHERE Z_PK = @Z_PK)", "Z_PK");
			m_deleteSidecar = Command("DELETE FROM ZSIDECAR WHERE Z_PK = @Z_PK", "Z_PK");
			m_selectSidecars = Command("SELECT * FROM ZSIDECAR");
			// Selects every untrashed image linked through a stack in the project itself or in any
			// collection whose ZPROJECT is the project. The LEFT JOIN adds the image's collapsed
			// flag and manual sort index for the project, or NULLs when there is no properties
			// row. A NULL ZISTRASHED counts as not trashed.
			m_selectImagesForCatalogProjectCollection = Command("SELECT DISTINCT IMG.*, COLLPROP.ZCOLLAPSED, COLLPROP.ZMANUALSORTINDEX FROM ZIMAGE IMG " +
			                                                    "JOIN ZSTACKIMAGELINK L ON L.ZIMAGE = IMG.Z_PK JOIN ZSTACK S ON S.Z_PK = L.ZSTACK " +
			                                                    "LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES COLLPROP ON COLLPROP.ZIMAGE = IMG.Z_PK AND COLLPROP.ZCOLLECTION = @ZPROJECT " +
			                                                    "WHERE S.ZCOLLECTION IN (SELECT Z_PK FROM ZCOLLECTION WHERE ZPROJECT = @ZPROJECT OR Z_PK = @ZPROJECT) " +
			                                                    "AND (IMG.ZISTRASHED != 1 OR IMG.ZISTRASHED IS NULL)", "ZPROJECT");
		}

		/// <summary>
		/// Builds a command on the current connection with the named parameters already added but
		/// with no values. Callers look parameters up by these names and set their values before
		/// each run.
		/// </summary>
		private SQLiteCommand Command(string argSql, params string[] argParameters)
		{
			var cmd = SQLiteCommandFactory.create(argSql, mConn);
			foreach (var name in argParameters)
			{
				cmd.Parameters.Add(new SQLiteParameter(name));
			}
			return cmd;
		}

		/// <summary>
		/// Setting every value back to null means a run that skips a parameter writes NULL instead
		/// of the value left over from the previous call.
		/// </summary>
		private static void ClearAllParameterValues(SQLiteCommand argCommand)
		{
			foreach (SQLiteParameter parameter in argCommand.Parameters)
			{
				parameter.Value = null;
			}
		}

		/// <summary>
		/// Writes the line only when the condition is false, the way an assertion reports a failed
		/// check.
		/// </summary>
		private static void DebugLine(bool argCondition, TraceLevel argLevel, TraceTag argTag, string argText)
		{
			if (!argCondition)
			{
				LogLine(argLevel, argTag, argText);
			}
		}

		/// <summary>
		/// The postfix increment compares the depth before it is raised, so only the first call
		/// opens a transaction. Example: two nested calls leave the depth at 2 with one SQLite
		/// transaction open.
		/// </summary>
		internal override void BeginTransaction()
		{
			if (m_transactionDepth++ == 0)
			{
				m_transaction = mConn.BeginTransaction();
				IsTransactionRunning = true;
			}
		}

		/// <summary>
		/// A Commit at depth 0 does nothing. Example: at depth 2, the first Commit lowers it to 1
		/// and commits nothing, and the second reaches 0 and commits the whole transaction.
		/// </summary>
		internal override void Commit()
		{
			if (m_transactionDepth > 0 && --m_transactionDepth == 0)
			{
				// The transaction ends even when the commit fails: disposing an uncommitted
				// transaction rolls it back, as the depth is already spent.
				try
				{
					m_transaction.Commit();
				}
				finally
				{
					m_transaction.Dispose();
					m_transaction = null;
					IsTransactionRunning = false;
				}
			}
		}

		/// <summary>
		/// A rollback at any depth abandons the whole transaction and sets the depth to 0. The
		/// outer levels' later Commit calls then find depth 0 and do nothing.
		/// </summary>
		internal override void Rollback()
		{
			if (m_transactionDepth > 0)
			{
				m_transactionDepth = 0;
				m_transaction.Rollback();
				m_transaction.Dispose();
				m_transaction = null;
				IsTransactionRunning = false;
			}
		}

		#endregion

		#region Field lists

		/// <summary>
		/// Every image and variant metadata field is also an update field, so the image and
		/// metadata UPDATE statements write all of them.
		/// </summary>
		protected override void SetMetadataUpdateFields()
		{
			m_imageMetadataUpdateFields.Clear();
			m_imageMetadataUpdateFields.AddRange(m_imageMetadataFields);
			m_variantMetadataUpdateFields.Clear();
			m_variantMetadataUpdateFields.AddRange(m_variantMetadataFields);
		}

		/// <summary>
		/// The layer columns come from the fixed VariantFieldInfo.LayerFields set. Clearing first
		/// keeps a repeated call from adding duplicates.
		/// </summary>
		protected override void SetVariantLayerFields()
		{
			m_variantLayerFields.Clear();
			m_variantLayerFields.AddRange(VariantFieldInfo.LayerFields);
		}

		/// <summary>
		/// Copies the layer list, so this must run after SetVariantLayerFields. Otherwise
		/// UpdateVariantLayer would find no fields and skip the layer UPDATE.
		/// </summary>
		protected override void SetVariantLayerUpdateFields()
		{
			m_variantLayerUpdateFields.Clear();
			m_variantLayerUpdateFields.AddRange(m_variantLayerFields);
		}

		#endregion

		#region Document

		/// <summary>
		/// The caller owns the returned reader and must dispose it before running another command
		/// that needs the connection.
		/// </summary>
		internal override SQLiteDataReader SelectDocument()
		{
			return mSelectDocument.CO_ExecuteReader();
		}

		/// <summary>
		/// Writes the document's collection keys, backup and hot folder locations, counters,
		/// barcode, next-capture settings and guides in one statement. A positive DocumentPK
		/// selects that row; otherwise the row with the smallest key is updated. The creation date
		/// falls back to the current UTC time when missing, and the modification date is always
		/// now. The result is Ok only when exactly one row changed.
		/// </summary>
		internal override DbResult UpdateDocument(IPersistencyDocumentData documentData, string databasePath, AuthorInfo versionInfo)
		{
			using (var cmd = SQLiteCommandFactory.create(
				       "UPDATE ZDOCUMENTCONTENT SET ZIMPORTCONFLICTCOUNTER = @conflicts, ZSELECTEDCOLLECTION = @selected, ZMOVETOCOLLECTION = @moveTo, " +
				       "ZCAPTURECOLLECTION = @capture, ZTRASHCOLLECTION = @trash, ZPROCESSCOLLECTION = @process, ZALLIMAGESCOLLECTION = @allImages, " +
				       "ZRECENTIMPORTSCOLLECTION = @recentImports, ZRECENTCAPTURESCOLLECTION = @recentCaptures, ZDATECREATED = @created, ZDATEMODIFIED = @modified, " +
				       "ZUUID = @uuid, ZROOTCOLLECTION = @root, ZBACKUPDATE = @backupDate, ZLASTBACKUPROOTLOCATION = @backupRoot, ZLASTBACKUPFOLDERLOCATION = @backupFolder, " +
				       "ZHOTFOLDERLOCATION = @hotFolder, ZOUTPUTCOUNTER = @outputCounter, ZOUTPUTCOUNTERINCREMENT = @outputIncrement, ZBARCODEVALUE = @barcode, " +
				       "ZNEXTCAPTUREKEYWORDS = @nextKeywords, ZNEXTCAPTUREMETADATA = @nextMetadata, ZNEXTCAPTUREBACKUPENABLED = @nextBackup, " +
				       "ZNEXTCAPTUREBACKUPDESTINATION = @nextBackupDestination, ZGUIDESSETTINGS = @guides WHERE Z_PK = (CASE WHEN @pk > 0 THEN @pk ELSE (SELECT MIN(Z_PK) FROM ZDOCUMENTCONTENT) END)", mConn))
			{
				cmd.Parameters.AddWithValue("@conflicts", documentData.DocumentImportConflictCounter);
				cmd.Parameters.AddWithValue("@selected", documentData.SelectedCollectionPK);
				cmd.Parameters.AddWithValue("@moveTo", documentData.MoveToCollectionPK);
				cmd.Parameters.AddWithValue("@capture", documentData.CaptureCollectionPK);
				cmd.Parameters.AddWithValue("@trash", documentData.TrashCollectionPK);
				cmd.Parameters.AddWithValue("@process", documentData.ProcessCollectionPK);
				cmd.Parameters.AddWithValue("@allImages", documentData.CatalogAllImagesCollectionPK);
				cmd.Parameters.AddWithValue("@recentImports", documentData.CatalogRecentImportsCollectionPK);
				cmd.Parameters.AddWithValue("@recentCaptures", documentData.CatalogRecentCapturesCollectionPK);
				cmd.Parameters.AddWithValue("@created", Date2Single(documentData.DocumentDateCreated ?? DateTime.UtcNow));
				cmd.Parameters.AddWithValue("@modified", Date2Single(DateTime.UtcNow));
				// "D" gives the hyphenated form, which is then upper-cased, matching the other
				// UUID columns written in this class.
				cmd.Parameters.AddWithValue("@uuid", documentData.DocumentUUID.ToString("D").ToUpperInvariant());
				cmd.Parameters.AddWithValue("@root", documentData.DocumentRootCollectionPK);
				cmd.Parameters.AddWithValue("@backupDate", Date2Single(documentData.LastDocumentBackupDate));
				cmd.Parameters.AddWithValue("@backupRoot", documentData.LastBackupRootLocation);
				cmd.Parameters.AddWithValue("@backupFolder", documentData.LastBackupFolderLocation);
				cmd.Parameters.AddWithValue("@hotFolder", documentData.HotFolderPathLocation);
				cmd.Parameters.AddWithValue("@outputCounter", documentData.OutputCounter);
				cmd.Parameters.AddWithValue("@outputIncrement", documentData.OutputCounterIncrement);
				cmd.Parameters.AddWithValue("@barcode", documentData.BarcodeValue);
				cmd.Parameters.AddWithValue("@nextKeywords", documentData.NextCaptureKeywords);
				cmd.Parameters.AddWithValue("@nextMetadata", documentData.NextCaptureMetadata);
				cmd.Parameters.AddWithValue("@nextBackup", documentData.NextCaptureBackupEnabled);
				cmd.Parameters.AddWithValue("@nextBackupDestination", documentData.NextCaptureBackupDestination);
				cmd.Parameters.AddWithValue("@guides", documentData.GuidesSettings);
				cmd.Parameters.AddWithValue("@pk", documentData.DocumentPK);
				return cmd.CO_ExecuteNonQuery(this) == 1 ? DbResult.Ok : DbResult.Error;
			}
		}

		/// <summary>
		/// Makes the enabled-recipe rows match the document's recipe list by deleting names no
		/// longer wanted and inserting new ones. Example: rows {A, B} with wanted [B, C] delete A,
		/// insert C, and leave B as it is.
		/// </summary>
		internal override void UpdateDocumentRecipe(IDocumentContentProvider documentProvider, IPersistentDocument document)
		{
			var enabled = new HashSet<string>(SelectOutputRecipesCollection());
			var wanted = document.OutputRecipes.Select(r => r.ToString()).ToList();
			foreach (var name in enabled.Where(n => !wanted.Contains(n)).ToList())
			{
				DeleteOutputRecipe(name);
			}
			foreach (var name in wanted.Where(n => !enabled.Contains(n)))
			{
				InsertOutputName(name);
			}
		}

		/// <summary>
		/// Writes the capture and import naming counters to the root collection row. Nothing is
		/// written when the root is not a persisted collection or has no key yet.
		/// </summary>
		internal override void UpdateDocumentNamingAndCounters(IDocumentContentProvider documentProvider, IPersistentDocument document)
		{
			if (!(document.RootCollection is IPersistencyCollection root) || root.DatabaseID <= 0)
			{
				return;
			}

			using (var cmd = SQLiteCommandFactory.create(
				       "UPDATE ZCOLLECTION SET ZCAPTURECOUNTER = @captureCounter, ZCAPTURECOUNTERINCREMENT = @captureIncrement, ZCAPTURENAMINGNAME = @namingName, " +
				       "ZCAPTURENAMINGTOKENBASEDFORMAT = @namingFormat, ZIMPORTCOUNTER = @importCounter, ZIMPORTCOUNTERINCREMENT = @importIncrement WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@captureCounter", document.CaptureNamingCounter);
				cmd.Parameters.AddWithValue("@captureIncrement", document.CaptureNamingCounterIncrement);
				cmd.Parameters.AddWithValue("@namingName", document.CaptureNamingName);
				cmd.Parameters.AddWithValue("@namingFormat", document.CaptureNamingTokenBasedFormat);
				cmd.Parameters.AddWithValue("@importCounter", document.ImportNamingCounter);
				cmd.Parameters.AddWithValue("@importIncrement", document.ImportNamingCounterIncrement);
				cmd.Parameters.AddWithValue("@pk", root.DatabaseID);
				cmd.CO_ExecuteNonQuery(this);
			}
		}

		/// <summary>
		/// Replaces every capture pilot row with a single row built from the current server
		/// settings, so the table holds the latest settings only.
		/// </summary>
		internal override void UpdateCapturePilot(ICapturePilotServerSettingsProvider serverSettingsProvider)
		{
			using (var cmd = SQLiteCommandFactory.create(
				       "DELETE FROM ZCAPTUREPILOT; INSERT INTO ZCAPTUREPILOT (Z_ENT, Z_OPT, ZSERVERNAME, ZSERVERPORT, ZPORTSETBYUSER, ZPASSWORD, ZALLOWIMAGEADJUSTMENTS, " +
				       "ZALLOWCAPTURING, ZALLOWRATING, ZALLOWCOLORTAGGING) VALUES (37, 1, @name, @port, @portSetByUser, @password, @adjust, @capture, @rating, @colorTagging)", mConn))
			{
				cmd.Parameters.AddWithValue("@name", serverSettingsProvider.CapturePilotName);
				// The port is converted to int before it is stored.
				cmd.Parameters.AddWithValue("@port", (int)serverSettingsProvider.CapturePilotPort);
				cmd.Parameters.AddWithValue("@portSetByUser", serverSettingsProvider.CapturePilotPortSetByUser);
				cmd.Parameters.AddWithValue("@password", serverSettingsProvider.CapturePilotPassword);
				cmd.Parameters.AddWithValue("@adjust", serverSettingsProvider.CapturePilotCanAdjustImages);
				cmd.Parameters.AddWithValue("@capture", serverSettingsProvider.CapturePilotCanCapture);
				cmd.Parameters.AddWithValue("@rating", serverSettingsProvider.CapturePilotCanSetRating);
				cmd.Parameters.AddWithValue("@colorTagging", serverSettingsProvider.CapturePilotCanSetColorTagging);
				cmd.CO_ExecuteNonQuery(this);
			}
		}

		internal override SQLiteDataReader SelectCapturePilot()
		{
			return mSelectCapturePilot.CO_ExecuteReader();
		}

		#endregion

		#region Recipes

		internal override SQLiteDataReader SelectOutputRecipes()
		{
			return mSelectEnabledRecipes.CO_ExecuteReader();
		}

		/// <summary>
		/// Reads every enabled recipe name into a list, in Z_PK order, and disposes the reader
		/// before returning. The list is empty when no rows exist.
		/// </summary>
		public override List<string> SelectOutputRecipesCollection()
		{
			var result = new List<string>();
			using (var reader = mSelectEnabledRecipes.CO_ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add(GetString(reader["ZNAME"]));
				}
			}
			return result;
		}

		/// <summary>
		/// The entity number is looked up each time from the ctEnabledOutputRecipe name.
		/// </summary>
		internal override void InsertOutputName(string recipeName)
		{
			mInsertEnabledRecipe.Parameters["Z_ENT"].Value = GetEntityID(ctEnabledOutputRecipe);
			mInsertEnabledRecipe.Parameters["ZNAME"].Value = recipeName;
			mInsertEnabledRecipe.CO_ExecuteNonQuery(this);
		}

		/// <summary>
		/// Deletes every row with this name, so duplicate names all go at once.
		/// </summary>
		internal override void DeleteOutputRecipe(string recipeName)
		{
			mDeleteEnabledRecipe.Parameters["ZNAME"].Value = recipeName;
			mDeleteEnabledRecipe.CO_ExecuteNonQuery(this);
		}

		/// <summary>
		/// Returns null both when the column is NULL and when no collection has this key, because
		/// ExecuteScalar gives null for a missing row.
		/// </summary>
		internal override string SelectSelectedRecipes(long collectionPk)
		{
			mSelectSelectedRecipe.Parameters["Z_PK"].Value = collectionPk;
			var value = mSelectSelectedRecipe.CO_ExecuteScalar(this);
			return value == null || value is DBNull ? null : value.ToString();
		}

		#endregion

		#region Collections

		internal override SQLiteDataReader SelectCollections(long documentPK)
		{
			return mSelectCollections.CO_ExecuteReader();
		}

		/// <summary>
		/// Returns only the collections whose entity number is that of ctTempFolder.
		/// </summary>
		internal override SQLiteDataReader SelectCacheCollections()
		{
			mSelectCachelCollections.Parameters["Z_ENT"].Value = GetEntityID(ctTempFolder);
			return mSelectCachelCollections.CO_ExecuteReader();
		}

		/// <summary>
		/// The collection key is set on the shared command and the reader is returned open, so the
		/// caller must dispose it before reusing the command.
		/// </summary>
		internal override SQLiteDataReader SelectCollectionImages(long collectionPK)
		{
			mSelectCollectionImages.Parameters["ZCOLLECTION"].Value = collectionPK;
			return mSelectCollectionImages.CO_ExecuteReader();
		}

		/// <summary>
		/// Inserts only the entity number and document key. UpdateCollection must follow to write
		/// every other column. The new key is stored on the collection, so a later save updates
		/// this row instead of inserting another one.
		/// </summary>
		internal override DbResult InsertCollection(ICollection c, long collectionEntity, DocumentPersistencyBase.CollectionType collectionType = DocumentPersistencyBase.CollectionType.Regular)
		{
			if (!(c is IPersistencyCollection persistencyCollection))
			{
				return DbResult.Error;
			}

			var documentPk = persistencyCollection.GetCollectionPersistencyData()?.CollectionDocumentPK;
			mInsertCollection.Parameters["Z_ENT"].Value = collectionEntity;
			mInsertCollection.Parameters["ZDOCUMENT"].Value = documentPk;
			object newPk;
			// last_insert_rowid() is per connection, so locking the connection stops another
			// thread's insert from changing which key comes back.
			lock (mInsertCollection.Connection)
			{
				newPk = mInsertCollection.CO_ExecuteScalar(this);
			}

			if (newPk == null)
			{
				return DbResult.Error;
			}

			// SQLite returns integer keys as Int64, which makes the unboxing cast to long valid.
			persistencyCollection.DatabaseID = (long)newPk;
			return DbResult.Ok;
		}

		/// <summary>
		/// Works on a clone of the prepared command, so callers on different threads never
		/// overwrite each other's parameter values; the clone is disposed at the end. The result is
		/// Ok only when exactly one row with the collection's key was changed.
		/// </summary>
		internal override DbResult UpdateCollection(IPersistentDocument document, ICollection c, DocumentPersistencyBase.CollectionType collectionType, string databasePath)
		{
			if (!(c is IPersistencyCollection persistencyCollection))
			{
				return DbResult.Error;
			}

			var d = persistencyCollection.GetCollectionPersistencyData();
			using (var cmd = (SQLiteCommand)mUpdateCollection.Clone())
			{
				cmd.Parameters["ZNAME"].Value = d.CollectionName;
				// LocationPk can insert a new path location row when the folder has none yet, and
				// then returns its key.
				cmd.Parameters["ZLOCATION"].Value = LocationPk(d.FolderLocationData, databasePath);
				cmd.Parameters["ZPARENT"].Value = d.ParentCollectionPK;
				cmd.Parameters["ZINDEX"].Value = d.Index;
				// ZINDEX and ZCOLLECTIONINDEX both take the collection's single Index value.
				cmd.Parameters["ZCOLLECTIONINDEX"].Value = d.Index;
				cmd.Parameters["ZCOLLAPSED"].Value = d.Collapsed;
				cmd.Parameters["ZSORTORDER"].Value = (long)d.SortOrder;
				cmd.Parameters["ZSORTASCENDING"].Value = d.SortAscending;
				cmd.Parameters["ZPROJECT"].Value = d.ProjectPK;
				cmd.Parameters["ZSELECTEDINDOCUMENT"].Value = d.SelectedInDocumentPK;
				cmd.Parameters["ZISSERVEDCOLLECTION"].Value = d.IsServedCollection;
				cmd.Parameters["ZSEARCHCRITERIA"].Value = d.SearchString;
				cmd.Parameters["ZFILTERCRITERIA"].Value = d.FilterCriteria;
				cmd.Parameters["ZSMARTCRITERIA"].Value = d.SmartCriteria;
				cmd.Parameters["ZSEARCHSTATS"].Value = d.SearchStats;
				cmd.Parameters["ZPRIMARYVARIANT"].Value = d.PrimaryVariant;
				// Variant key lists are stored as comma-separated text, and a null list becomes an
				// empty string. Example: keys 3 and 8 are stored as "3,8".
				cmd.Parameters["ZSELECTEDVARIANTS"].Value = string.Join(",", d.SelectedVariantsIds ?? Enumerable.Empty<long>());
				cmd.Parameters["ZCOMPAREVARIANTS"].Value = string.Join(",", d.CompareVariantsIds ?? Enumerable.Empty<long>());
				cmd.Parameters["ZSELECTIONATTRIBUTES"].Value = d.SelectionAttributes;
				cmd.Parameters["ZCAPTURECOLLECTION"].Value = d.CaptureCollectionPK;
				cmd.Parameters["ZSELECTSCOLLECTION"].Value = d.SelectsCollectionPK;
				cmd.Parameters["ZPROCESSCOLLECTION"].Value = d.ProcessCollectionPK;
				cmd.Parameters["ZTRASHCOLLECTION"].Value = d.TrashCollectionPK;
				cmd.Parameters["ZRECENTCAPTURESCOLLECTION"].Value = d.RecentCapturesCollectionPK;
				cmd.Parameters["ZRECENTIMPORTSCOLLECTION"].Value = d.RecentImportsCollectionPK;
				cmd.Parameters["ZALLIMAGESCOLLECTION"].Value = d.AllImagesCollectionPK;
				cmd.Parameters["ZCAPTURECOUNTER"].Value = d.CaptureCounter;
				cmd.Parameters["ZCAPTURECOUNTERINCREMENT"].Value = d.CaptureCounterIncrement;
				cmd.Parameters["ZPROCESSCOUNTER"].Value = d.OutputCounter;
				cmd.Parameters["ZPROCESSCOUNTERINCREMENT"].Value = d.OutputCounterIncrement;
				cmd.Parameters["ZIMPORTCOUNTER"].Value = d.ImportCounter;
				cmd.Parameters["ZIMPORTCOUNTERINCREMENT"].Value = d.ImportCounterIncrement;
				cmd.Parameters["ZCAPTURENAMINGNAME"].Value = d.CaptureNamingName;
				cmd.Parameters["ZCAPTURENAMINGTOKENBASEDFORMAT"].Value = d.CaptureNamingTokenBasedFormat;
				cmd.Parameters["ZSELECTEDRECIPENAME"].Value = d.SelectedRecipeName;
				// An empty GUID is stored as NULL, not as a string of zeros.
				cmd.Parameters["ZUUID"].Value = d.UUID == Guid.Empty ? null : d.UUID.ToString("D").ToUpperInvariant();
				cmd.Parameters["Z_PK"].Value = persistencyCollection.DatabaseID;
				lock (cmd.Connection)
				{
					return cmd.CO_ExecuteNonQuery(this) == 1 ? DbResult.Ok : DbResult.Error;
				}
			}
		}

		/// <summary>
		/// Link rows go first because their subquery needs the stack rows, which are deleted next.
		/// Selections, per-collection image and variant properties, and finally the collection row
		/// follow. The result is always Ok, even when no rows matched.
		/// </summary>
		internal DbResult DeleteCollection(long argCollectionId)
		{
			using (var cmd = SQLiteCommandFactory.create(
				       "DELETE FROM ZSTACKIMAGELINK WHERE ZSTACK IN (SELECT Z_PK FROM ZSTACK WHERE ZCOLLECTION = @pk); DELETE FROM ZSTACK WHERE ZCOLLECTION = @pk; " +
				       "DELETE FROM ZSELECTION WHERE ZCOLLECTION = @pk; DELETE FROM ZIMAGEINCOLLECTIONPROPERTIES WHERE ZCOLLECTION = @pk; " +
				       "DELETE FROM ZVARIANTINCOLLECTION WHERE ZCOLLECTION = @pk; DELETE FROM ZCOLLECTION WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@pk", argCollectionId);
				cmd.CO_ExecuteNonQuery(this);
				return DbResult.Ok;
			}
		}

		/// <summary>
		/// The old location key comes from the store and is null when the old path is unknown. The
		/// new path goes through AddNewPathLocation. The collection row is pointed at the new key,
		/// and then every image that was at the old key is moved to the new one.
		/// </summary>
		internal override void RenameCollectionFolderPath(IFolderCollection argCollection, string argOldFileSystemPath, out long? argOldLocationPK, string argNewFileSystemPath, out long? argNewLocationPK)
		{
			var store = GetPathLocationsStore();
			argOldLocationPK = store.FromCrossPlatformPath(new CrossPlatformPath(argOldFileSystemPath, false))?.PK;
			argNewLocationPK = AddNewPathLocation(new CrossPlatformPath(argNewFileSystemPath, false), store, null);
			if (argCollection is IPersistencyCollection collection && collection.DatabaseID > 0)
			{
				using (var cmd = SQLiteCommandFactory.create("UPDATE ZCOLLECTION SET ZLOCATION = @location WHERE Z_PK = @pk", mConn))
				{
					cmd.Parameters.AddWithValue("@location", argNewLocationPK);
					cmd.Parameters.AddWithValue("@pk", collection.DatabaseID);
					cmd.CO_ExecuteNonQuery(this);
				}
			}

			// Without a known old key there are no image rows to move, so the image update is
			// skipped.
			if (argOldLocationPK != null)
			{
				using (var cmd = SQLiteCommandFactory.create("UPDATE ZIMAGE SET ZIMAGELOCATION = @new WHERE ZIMAGELOCATION = @old", mConn))
				{
					cmd.Parameters.AddWithValue("@new", argNewLocationPK);
					cmd.Parameters.AddWithValue("@old", argOldLocationPK);
					cmd.CO_ExecuteNonQuery(this);
				}
			}
		}

		/// <summary>
		/// Collects a trashed-image entry for every image at the folder's location and returns
		/// them. The image rows are deleted only after the reader has been disposed, and then the
		/// folder collection itself is deleted.
		/// </summary>
		internal override IEnumerable<ITrashedImageData> RemoveLocationAndAllContent(CatalogFolderCollection location)
		{
			var result = new List<ITrashedImageData>();
			var locationPk = GetFolderLocationFromCollectionPk(location.DatabaseID);
			using (var cmd = SQLiteCommandFactory.create("SELECT Z_PK, ZIMAGEFILENAME, ZSIDECARPATH FROM ZIMAGE WHERE ZIMAGELOCATION = @location", mConn))
			{
				cmd.Parameters.AddWithValue("@location", locationPk);
				using (var reader = cmd.CO_ExecuteReader())
				{
					while (reader.Read())
					{
						var pk = GetInt(reader["Z_PK"]);
						// When the collection has no absolute path, the combined path is just the
						// file name.
						var path = System.IO.Path.Combine(location.AbsoluteFileSystemPath ?? string.Empty, GetString(reader["ZIMAGEFILENAME"]));
						result.Add(new TrashedImageDataData(locationPk, path, GetString(reader["ZSIDECARPATH"]), null, pk));
					}
				}
			}

			foreach (var image in result)
			{
				DeleteImageRows(image.ImageDatabaseID);
			}

			DeleteCollection(location.DatabaseID);
			return result;
		}

		/// <summary>
		/// Returns the collection's ZLOCATION. A missing row or NULL column reaches GetInt as
		/// DBNull.Value.
		/// </summary>
		internal long GetFolderLocationFromCollectionPk(long argCollectionId)
		{
			using (var cmd = SQLiteCommandFactory.create("SELECT ZLOCATION FROM ZCOLLECTION WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@pk", argCollectionId);
				return GetInt(cmd.CO_ExecuteScalar(this) ?? DBNull.Value);
			}
		}

		#endregion

		#region Selection

		/// <summary>
		/// The caller must dispose the returned reader. Rows come back in the order they were
		/// inserted.
		/// </summary>
		internal override SQLiteDataReader SelectSelection(long dbID)
		{
			mSelectSelection.Parameters["ZCOLLECTION"].Value = dbID;
			return mSelectSelection.CO_ExecuteReader();
		}

		/// <summary>
		/// The cast assumes the collection implements IPersistencyCollection. Any other type throws
		/// InvalidCastException here. The result is Ok only when one row was inserted.
		/// </summary>
		internal override DbResult InsertSelection(ICollection c, long variantId)
		{
			mInsertSelection.Parameters["ZCOLLECTION"].Value = ((IPersistencyCollection)c).DatabaseID;
			mInsertSelection.Parameters["ZVARIANT"].Value = variantId;
			return mInsertSelection.CO_ExecuteNonQuery(this) == 1 ? DbResult.Ok : DbResult.Error;
		}

		/// <summary>
		/// Removes all selection rows of the collection. The result is Ok even when there were
		/// none.
		/// </summary>
		internal override DbResult DeleteSelection(ICollection c)
		{
			mDeleteSelection.Parameters["ZCOLLECTION"].Value = ((IPersistencyCollection)c).DatabaseID;
			mDeleteSelection.CO_ExecuteNonQuery(this);
			return DbResult.Ok;
		}

		#endregion

		#region Stacks

		/// <summary>
		/// Locking the command keeps one caller's parameter values in place until its own insert
		/// has run. The connection lock then keeps the returned last_insert_rowid() tied to this
		/// insert. On success the key is stored on the stack.
		/// </summary>
		internal override DbResult InsertStack(IPersistentDocument document, IPersistencyStack persistencyStack)
		{
			lock (mInsertStack)
			{
				SetStackParameters(mInsertStack, persistencyStack);
				mInsertStack.Parameters["Z_ENT"].Value = GetEntityID(ctStack);
				object newPk;
				lock (mInsertStack.Connection)
				{
					newPk = mInsertStack.CO_ExecuteScalar(this);
				}
				if (newPk == null)
				{
					return DbResult.Error;
				}
				persistencyStack.UpdateDatabaseId((long)newPk);
			}
			return DbResult.Ok;
		}

		/// <summary>
		/// The lock keeps the parameters from being changed by another caller between setting them
		/// and running the update. The result is Ok only when exactly one row changed.
		/// </summary>
		internal override DbResult UpdateStack(IPersistentDocument document, IPersistencyStack s)
		{
			lock (mUpdateStack)
			{
				SetStackParameters(mUpdateStack, s);
				mUpdateStack.Parameters["Z_PK"].Value = s.DatabaseData.DatabaseId;
				return mUpdateStack.CO_ExecuteNonQuery(this) == 1 ? DbResult.Ok : DbResult.Error;
			}
		}

		/// <summary>
		/// Shared by insert and update. The sort order is always written as NULL. The picked image
		/// is null when the stack has no image, so ZPICKEDIMAGE becomes NULL.
		/// </summary>
		private static void SetStackParameters(SQLiteCommand argCommand, IPersistencyStack argStack)
		{
			argCommand.Parameters["ZCOLLECTION"].Value = ((IPersistencyCollection)argStack.Collection).DatabaseID;
			argCommand.Parameters["ZOUTLINE"].Value = argStack.Expanded ? stackExpanded : stackCollapsed;
			argCommand.Parameters["ZSORTORDER"].Value = null;
			argCommand.Parameters["ZPICKEDIMAGE"].Value = argStack.Image?.DataBaseId;
		}

		internal override DbResult DeleteStack(IPersistentDocument document, IPersistencyStack s)
		{
			// A stack that never had its row has nothing to delete.
			if (s?.DatabaseData == null || s.DatabaseData.DatabaseId <= 0)
			{
				return DbResult.Ok;
			}
			// Link rows are removed before the stack row, so no link is left pointing at a deleted
			// stack.
			DeleteImageIndex(document, s);
			mDeleteStack.Parameters["Z_PK"].Value = s.DatabaseData.DatabaseId;
			mDeleteStack.CO_ExecuteNonQuery(this);
			return DbResult.Ok;
		}

		/// <summary>
		/// Writes one link from the stack's key to the image's key. Both rows must already have
		/// keys. The result is Ok only when one row was inserted.
		/// </summary>
		internal override DbResult InsertImageIndex(IPersistentDocument document, IPersistencyStack s, IPersistencyImage i, long index)
		{
			mInsertImageIndex.Parameters["Z_ENT"].Value = GetEntityID(ctStackImageLink);
			mInsertImageIndex.Parameters["ZSTACK"].Value = s.DatabaseData.DatabaseId;
			mInsertImageIndex.Parameters["ZIMAGE"].Value = i.DataBaseId;
			return mInsertImageIndex.CO_ExecuteNonQuery(this) == 1 ? DbResult.Ok : DbResult.Error;
		}

		/// <summary>
		/// Deletes all links of the stack. A stack with no key returns Ok without running a query.
		/// </summary>
		internal override DbResult DeleteImageIndex(IPersistentDocument document, IPersistencyStack s)
		{
			if (s?.DatabaseData == null || s.DatabaseData.DatabaseId <= 0)
			{
				return DbResult.Ok;
			}
			mDeleteImageIndex.Parameters["ZSTACK"].Value = s.DatabaseData.DatabaseId;
			mDeleteImageIndex.CO_ExecuteNonQuery(this);
			return DbResult.Ok;
		}

		/// <summary>
		/// Writes the stack row, its image and the link between them; the image (with its variants)
		/// is persisted first so the link can name it.
		/// </summary>
		internal override void InsertOrUpdateStack(IPersistentDocument document, IDocumentContentProvider documentContent, IPersistencyStack stack, out IEnumerable<IPersistencyImage> persistedImages)
		{
			var persisted = new List<IPersistencyImage>();
			persistedImages = persisted;
			var image = stack.Image;
			// A stack written without its image is one whose image was taken out, which marks it
			// dirty; a clean one without it was disposed with its collection and keeps its row.
			if (image == null && !stack.IsDirty)
			{
				return;
			}
			if (image != null)
			{
				InsertOrUpdateImage(document, documentContent, stack, image, 0, out _);
				persisted.Add(image);
			}

			// A stack with no key yet is inserted. If the insert fails, the method returns early
			// and the links and dirty flag are left unchanged.
			if (stack.DatabaseData.DatabaseId <= 0)
			{
				if (InsertStack(document, stack) != DbResult.Ok)
				{
					return;
				}
			}
			else
			{
				UpdateStack(document, stack);
			}

			// The links are rebuilt from nothing on every save, so the stack ends with exactly one
			// link to its image, or none when the image is gone.
			DeleteImageIndex(document, stack);
			if (image != null)
			{
				InsertImageIndex(document, stack, image, 0);
			}

			// Reached only after the stack row and its links have been written.
			stack.IsDirty = false;
		}

		#endregion

		#region Images

		/// <summary>
		/// Inserts a row holding only the file name, stores the new key on the image, and then
		/// fills the rest through UpdateImageRow. Returns -1 with imageInserted false when no key
		/// came back.
		/// </summary>
		internal override long InsertImage(IPersistentDocument document, IDocumentContentProvider documentContent, IPersistencyImage i, long index, out bool imageInserted)
		{
			imageInserted = false;
			object newPk;
			lock (mInsertImage)
			{
				mInsertImage.Parameters["Z_ENT"].Value = GetEntityID(ctImage);
				mInsertImage.Parameters["ZIMAGEFILENAME"].Value = i.FileName;
				lock (mInsertImage.Connection)
				{
					newPk = mInsertImage.CO_ExecuteScalar(this);
				}
			}

			if (newPk == null)
			{
				return -1;
			}

			i.DataBaseId = (long)newPk;
			imageInserted = true;
			UpdateImageRow(document, i, index);
			return i.DataBaseId;
		}

		/// <summary>
		/// An image with no key is inserted, and one with a key is updated. After that its variants
		/// are saved with indexes 0, 1, 2 and so on, in their current order.
		/// </summary>
		protected internal override long InsertOrUpdateImage(IPersistentDocument document, IDocumentContentProvider documentContent, IPersistencyStack stack, IPersistencyImage image, long imageIndex, out bool imageInserted)
		{
			imageInserted = false;
			if (image.DataBaseId <= 0)
			{
				InsertImage(document, documentContent, image, imageIndex, out imageInserted);
			}
			else
			{
				UpdateImageRow(document, image, imageIndex);
			}

			long variantIndex = 0;
			// OfType drops variants that are not IPersistencyVariant before the counter moves, so
			// the saved ones still get consecutive indexes. Example: variants [P, X, P] where X is
			// skipped are saved with indexes 0 and 1.
			foreach (var variant in image.Variants.OfType<IPersistencyVariant>())
			{
				InsertOrUpdateVariant(document, variant, variantIndex++);
			}

			image.SetImageIsPersistedToDb();
			return image.DataBaseId;
		}

		/// <summary>
		/// Fills a clone of the image update so concurrent saves do not share parameter values.
		/// Metadata comes from the image only when it is an IImage; otherwise, or when a field
		/// gives null, the column is written as DBNull.
		/// </summary>
		private void UpdateImageRow(IPersistentDocument document, IPersistencyImage i, long index)
		{
			using (var cmd = (SQLiteCommand)m_updateImage.Clone())
			{
				foreach (var field in m_imageMetadataUpdateFields)
				{
					cmd.Parameters[field.DatabaseKey].Value = (i is IImage image ? field.GetMetadataToPersistFromImage(image) : null) ?? DBNull.Value;
				}
				cmd.Parameters["ZIMAGEFILENAME"].Value = i.FileName;
				cmd.Parameters["ZIMAGELOCATION"].Value = LocationPk(i.LocationData, document.FolderPath);
				cmd.Parameters["ZDISPLAYNAME"].Value = i.DisplayName;
				// The trashed flag is decided by the document, not by the image.
				cmd.Parameters["ZISTRASHED"].Value = document.IsImageTrashed(i);
				cmd.Parameters["ZISINSIDECATALOG"].Value = i.IsDocumentManaged;
				cmd.Parameters["ZIMAGECLASSIFICATION"].Value = (long)i.ImageClassificationMask;
				cmd.Parameters["ZIMAGEUUID"].Value = i.UUID.ToString("D").ToUpperInvariant();
				cmd.Parameters["ZIMPORTDATE"].Value = Date2Single(i.ImportDate);
				cmd.Parameters["ZSIDECARPATH"].Value = i.SideCarPath;
				cmd.Parameters["ZAUTHOR"].Value = AuthorInfo?.EngineeringName;
				cmd.Parameters["ZINDEX"].Value = index;
				long? fileSize = null;
				// Any exception from reading the file size leaves it null, so an unreadable file
				// is saved with a NULL ZFILE_SIZE instead of stopping the save.
				try { fileSize = (i as ICoreImage)?.FileSize; } catch (System.Exception) { }
				cmd.Parameters["ZFILE_SIZE"].Value = fileSize;
				cmd.Parameters["Z_PK"].Value = i.DataBaseId;
				cmd.CO_ExecuteNonQuery(this);
			}
		}

		/// <summary>
		/// Returns null when there is no location and returns the location's own key when it has
		/// one. Otherwise it adds a path location row and returns that key, storing it on the
		/// location when the location accepts a key.
		/// </summary>
		private long? LocationPk(ALLATO.Core.ModelEntities.Internals.Document.ILocationIdentificationData argLocation, string argDocumentFolderPath)
		{
			if (argLocation == null)
			{
				return null;
			}

			if (argLocation.DatabaseId > 0)
			{
				return argLocation.DatabaseId;
			}

			var pk = AddNewPathLocation(argLocation.PathDetails, GetPathLocationsStore(), argDocumentFolderPath);
			if (argLocation.SupportsDatabaseIdSet)
			{
				argLocation.DatabaseId = pk;
			}
			return pk;
		}

		/// <summary>
		/// Always returns Ok. DeleteImageRows removes the image's rows whether or not they exist.
		/// </summary>
		internal override DbResult DeleteImage(IPersistentDocument argDocument, IPersistencyImage argImage)
		{
			DeleteImageRows(argImage.DataBaseId);
			return DbResult.Ok;
		}

		/// <summary>
		/// Removes everything that hangs off an image before the image row itself. Variant
		/// metadata, layers, keywords and collection properties go first, while their subqueries
		/// can still find the variant rows; then the variants, stack links and image properties;
		/// and the image row last.
		/// </summary>
		private void DeleteImageRows(long argImageId)
		{
			using (var cmd = SQLiteCommandFactory.create(
				       "DELETE FROM ZVARIANTMETADATA WHERE ZVARIANT IN (SELECT Z_PK FROM ZVARIANT WHERE ZIMAGE = @pk); " +
				       "DELETE FROM ZVARIANTLAYER WHERE ZVARIANT IN (SELECT Z_PK FROM ZVARIANT WHERE ZIMAGE = @pk); " +
				       "DELETE FROM ZVARIANTKEYWORDS WHERE ZVARIANT IN (SELECT Z_PK FROM ZVARIANT WHERE ZIMAGE = @pk); " +
				       "DELETE FROM ZVARIANTINCOLLECTION WHERE ZVARIANT IN (SELECT Z_PK FROM ZVARIANT WHERE ZIMAGE = @pk); " +
				       "DELETE FROM ZVARIANT WHERE ZIMAGE = @pk; DELETE FROM ZSTACKIMAGELINK WHERE ZIMAGE = @pk; " +
				       "DELETE FROM ZIMAGEINCOLLECTIONPROPERTIES WHERE ZIMAGE = @pk; DELETE FROM ZIMAGE WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@pk", argImageId);
				cmd.CO_ExecuteNonQuery(this);
			}
		}

		/// <summary>
		/// Stores the raw file's full and quick hashes with their date. Returns true only when
		/// exactly one image row with that key was updated.
		/// </summary>
		internal override bool UpdateRawFileHashes(IDuplicatesCheckerDBModel argImage)
		{
			using (var cmd = SQLiteCommandFactory.create("UPDATE ZIMAGE SET ZRAWFILEFULLHASH = @full, ZRAWFILEQUICKHASH = @quick, ZRAWFILEHASHDATE = @date WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@full", argImage.FullHash);
				cmd.Parameters.AddWithValue("@quick", argImage.QuickHash);
				cmd.Parameters.AddWithValue("@date", Date2Single(argImage.HashDate));
				cmd.Parameters.AddWithValue("@pk", argImage.DataBaseID);
				return cmd.CO_ExecuteNonQuery(this) == 1;
			}
		}

		/// <summary>
		/// Returns the keys of every image stored with exactly this file size, as candidates for a
		/// duplicate check. The list is empty when none match.
		/// </summary>
		internal override List<long> CheckAndFetchListDuplicatesFromDB(long argFileSize)
		{
			var result = new List<long>();
			using (var cmd = SQLiteCommandFactory.create("SELECT Z_PK FROM ZIMAGE WHERE ZFILE_SIZE = @size", mConn))
			{
				cmd.Parameters.AddWithValue("@size", argFileSize);
				using (var reader = cmd.CO_ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(GetInt(reader["Z_PK"]));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The images the command selects (image rows with their properties in the collection),
		/// each with its stack in the collection when the collection keeps stacks.
		/// </summary>
		private IEnumerable<ImageRelatedData> ReadImageRelatedSQLDataWithStacks(IPersistencyCollection argCollection, SQLiteCommand argCommand, HashSet<long> argImageIdsToSkip)
		{
			// The method is a lazy iterator, so the query runs only when enumeration starts, and
			// the reader stays open until enumeration ends or the enumerator is disposed.
			using (var reader = argCommand.CO_ExecuteReader())
			{
				var ordinals = new OrdinalsProvider(reader);
				// Reading stops as soon as the connection is gone or closed, so a connection
				// closed during enumeration ends the sequence instead of reading further.
				while (mConn != null && mConn.State == ConnectionState.Open && reader.Read())
				{
					// A NULL key reads as -1.
					var imageId = GetInt(reader["Z_PK"], -1);
					if (argImageIdsToSkip != null && argImageIdsToSkip.Contains(imageId))
					{
						continue;
					}

					var (image, link) = FetchImageAndVariantsAndImageLinkData(reader, ordinals, imageId);
					StackDatabaseData stack = null;
					// One extra query runs for each image. Only the first stack in this collection
					// that links to the image is used; when there is none, the stack stays null.
					if (argCollection.ShouldPersistStacks)
					{
						using (var stackCommand = SQLiteCommandFactory.create("SELECT S.Z_PK, S.ZPICKEDIMAGE, S.ZOUTLINE, S.ZSORTORDER, S.ZCOLLECTION FROM ZSTACK S " +
						                                                      "JOIN ZSTACKIMAGELINK L ON L.ZSTACK = S.Z_PK WHERE L.ZIMAGE = @image AND S.ZCOLLECTION = @collection", mConn))
						{
							stackCommand.Parameters.AddWithValue("@image", imageId);
							stackCommand.Parameters.AddWithValue("@collection", argCollection.DatabaseID);
							using (var stackReader = stackCommand.CO_ExecuteReader())
							{
								if (stackReader.Read())
								{
									stack = new StackDatabaseData(GetInt(stackReader["Z_PK"]), GetInt(stackReader["ZPICKEDIMAGE"]), argCollection.DatabaseID,
										GetString(stackReader["ZOUTLINE"]) == stackExpanded, GetString(stackReader["ZSORTORDER"]));
								}
							}
						}
					}

					yield return new ImageRelatedData(image, link, stack);
				}
			}
		}

		#endregion

		#region Variants

		/// <summary>
		/// A variant with no key is inserted, and one with a key is updated. The index becomes the
		/// variant's ZINDEX.
		/// </summary>
		internal override DbResult InsertOrUpdateVariant(IPersistentDocument document, IPersistencyVariant v, long index)
		{
			return v.DatabaseId <= 0 ? InsertVariant(document, v, index) : UpdateVariant(document, v, index);
		}

		/// <summary>
		/// Layers are saved first so that their keys on the variant are current when the variant
		/// row writes them. Styles are saved after the row, and then the variant is marked as
		/// persisted. The result is always Ok.
		/// </summary>
		internal override DbResult UpdateVariant(IPersistentDocument document, IPersistencyVariant persistedVariant, long index)
		{
			// The canvas size is worked out before any write, from the variant's geometry.
			var canvasSize = VariantGeometryTransformer.FromVariant(persistedVariant).CanvasSize;
			InsertOrUpdateVariantLayers(document, persistedVariant, persistedVariant.DatabaseId, true);
			lock (mUpdateVariant)
			{
				// Every value is cleared first, so no value from the previous variant can survive
				// into this update.
				ClearAllParameterValues(mUpdateVariant);
				mUpdateVariant.Parameters["ZINDEX"].Value = index;
				mUpdateVariant.Parameters["Z_PK"].Value = persistedVariant.DatabaseId;
				mUpdateVariant.Parameters["ZLASTMETADATAMODIFICATIONDATE"].Value = Date2Single(persistedVariant.LastMetadataModificationDate);
				mUpdateVariant.Parameters["ZRAWMETADATAMODIFICATIONDATE"].Value = Date2Single(persistedVariant.RAWMetadataModificationDate);
				mUpdateVariant.Parameters["ZXMPMETADATAMODIFICATIONDATE"].Value = Date2Single(persistedVariant.XMPMetadataModificationDate);
				mUpdateVariant.Parameters["ZADJUSTMENTLAYER"].Value = persistedVariant.AdjustmentsLayerDataBaseID;
				mUpdateVariant.Parameters["ZCOMBINEDSETTINGS"].Value = persistedVariant.CombinedLayerDataBaseID;
				mUpdateVariant.Parameters["ZDEFAULTLAYER"].Value = persistedVariant.DefaultLayerDatabaseID;
				mUpdateVariant.Parameters["ZISMODIFIED"].Value = persistedVariant.IsModified;
				mUpdateVariant.Parameters["ZCANVASSIZE"].Value = ImagePersistency.StrFloatPair_3(canvasSize.Width, canvasSize.Height);
				mUpdateVariant.Parameters["ZANNOTATION"].Value = persistedVariant.Annotations.SerializeToString();
				mUpdateVariant.Parameters["ZPROCESSINGENGINE"].Value = (int)persistedVariant.ProcessingEngine;
				mUpdateVariant.Parameters["ZOFFLINEPROPERTIES"].Value = persistedVariant.Settings.OfflineProperties;
				mUpdateVariant.CO_ExecuteNonQuery(this);
			}

			InsertOrUpdateVariantStyles(document, persistedVariant, persistedVariant.DatabaseId, 0);
			persistedVariant.SetVariantIsPersistedToDb();
			return DbResult.Ok;
		}

		/// <summary>
		/// Deletes the variant's metadata, layers, keywords and collection memberships before the
		/// variant row. The result is always Ok.
		/// </summary>
		internal override DbResult DeleteVariant(IPersistentDocument argDocument, long argVariantId)
		{
			using (var cmd = SQLiteCommandFactory.create(
				       "DELETE FROM ZVARIANTMETADATA WHERE ZVARIANT = @pk; DELETE FROM ZVARIANTLAYER WHERE ZVARIANT = @pk; DELETE FROM ZVARIANTKEYWORDS WHERE ZVARIANT = @pk; " +
				       "DELETE FROM ZVARIANTINCOLLECTION WHERE ZVARIANT = @pk; DELETE FROM ZVARIANT WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@pk", argVariantId);
				cmd.CO_ExecuteNonQuery(this);
				return DbResult.Ok;
			}
		}

		/// <summary>
		/// Writes the variant's default, adjustment and combined layers (with one metadata row for
		/// the combined layer) and leaves their keys on the variant.
		/// </summary>
		private void InsertOrUpdateVariantLayers(IPersistentDocument document, IPersistencyVariant argVariant, long argVariantPk, bool argUpdate)
		{
			// The layers are written with indexes 0 for default, 1 for adjustments and 2 for
			// combined. When argUpdate is false, -1 is passed in place of every stored key, so all
			// three rows are inserted.
			argVariant.DefaultLayerDatabaseID = UpdateVariantLayer(document, argVariant, argVariant.Settings.GetDefaults(false), argVariantPk, ctVariantDefaultLayer, 0,
				argUpdate ? argVariant.DefaultLayerDatabaseID : -1);
			argVariant.AdjustmentsLayerDataBaseID = UpdateVariantLayer(document, argVariant, argVariant.Settings.GetAdjustments(false), argVariantPk, ctVariantAdjustmentLayer, 1,
				argUpdate ? argVariant.AdjustmentsLayerDataBaseID : -1);
			argVariant.CombinedLayerDataBaseID = UpdateVariantLayer(document, argVariant, argVariant.Settings.GetCombined(false), argVariantPk, ctVariantCombinedLayer, 2,
				argUpdate ? argVariant.CombinedLayerDataBaseID : -1);
			// The metadata row is found through the combined layer's ZMETADATA, so it must run
			// after the combined layer has its key.
			UpdateVariantMetadata(argVariant, argVariantPk, argVariant.CombinedLayerDataBaseID, argVariant.Settings.GetCombined(false));
		}

		/// <summary>
		/// Writes the variant's metadata row (the one its combined layer's ZMETADATA names, inserted
		/// when there is none) and replaces its keyword rows: one per level of each keyword path.
		/// </summary>
		private void UpdateVariantMetadata(IPersistencyVariant argVariant, long argVariantPk, long argLayerPk, IReadOnlyPropertySet argValues)
		{
			long metadataPk;
			using (var select = SQLiteCommandFactory.create("SELECT ZMETADATA FROM ZVARIANTLAYER WHERE Z_PK = @pk", mConn))
			{
				select.Parameters.AddWithValue("@pk", argLayerPk);
				// When the layer has no metadata row, the value read here is 0 or below, and the
				// branch after it creates one.
				metadataPk = GetInt(select.CO_ExecuteScalar(this));
			}
			if (metadataPk <= 0)
			{
				// The new metadata row is inserted and then linked from the layer. The next save
				// reads its key back through ZMETADATA and does not insert it again.
				using (var insert = SQLiteCommandFactory.create("INSERT INTO ZVARIANTMETADATA (Z_ENT, Z_OPT, ZVARIANT) VALUES (@ent, 1, @variant); SELECT last_insert_rowid();", mConn))
				{
					insert.Parameters.AddWithValue("@ent", GetEntityID(ctVariantMetadata));
					insert.Parameters.AddWithValue("@variant", argVariantPk);
					metadataPk = (long)insert.CO_ExecuteScalar(this);
				}
				using (var link = SQLiteCommandFactory.create("UPDATE ZVARIANTLAYER SET ZMETADATA = @metadata WHERE Z_PK = @pk", mConn))
				{
					link.Parameters.AddWithValue("@metadata", metadataPk);
					link.Parameters.AddWithValue("@pk", argLayerPk);
					link.CO_ExecuteNonQuery(this);
				}
			}

			// The SET list and parameters both come from m_variantMetadataUpdateFields, so every
			// column in the list gets a value. A null value is written as DBNull.
			using (var cmd = SQLiteCommandFactory.create("UPDATE ZVARIANTMETADATA SET " + BuildVariantMetadataUpdateList() + " WHERE Z_PK = @Z_PK", mConn))
			{
				cmd.Parameters.AddWithValue("@Z_PK", metadataPk);
				AddMetadataParameters(cmd, m_variantMetadataUpdateFields);
				foreach (var field in m_variantMetadataUpdateFields)
				{
					cmd.Parameters[field.DatabaseKey].Value = field.GetVariantMetadataValue(argVariant, argValues) ?? DBNull.Value;
				}
				cmd.CO_ExecuteNonQuery(this);
			}

			if (m_keywords == null)
			{
				m_keywords = DatabaseKeywordsDataStore.Create(this);
			}
			// The variant's old keyword rows are deleted first, so the rows that follow are a full
			// replacement and never repeat earlier ones.
			using (var cmd = SQLiteCommandFactory.create("DELETE FROM ZVARIANTKEYWORDS WHERE ZVARIANT = @variant", mConn))
			{
				cmd.Parameters.AddWithValue("@variant", argVariantPk);
				cmd.CO_ExecuteNonQuery(this);
			}
			// Each keyword is a path split on '|'. Every level is added under the key of the level
			// before it, and gets its own row. Example: "Places|Europe|Paris" writes three rows:
			// Places under 0, Europe under Places, and Paris under Europe.
			foreach (var keyword in argVariant.Keywords)
			{
				long parent = 0;
				foreach (var name in keyword.Split('|'))
				{
					// When AddNewKeyword returns null, -1 is stored for that level and becomes the
					// parent of the next level.
					parent = m_keywords.AddNewKeyword(name, parent)?.KeywordID ?? -1;
					using (var cmd = SQLiteCommandFactory.create("INSERT INTO ZVARIANTKEYWORDS (Z_ENT, Z_OPT, ZVARIANT, ZKEYWORD) VALUES (@ent, 1, @variant, @keyword)", mConn))
					{
						cmd.Parameters.AddWithValue("@ent", GetEntityID("VariantKeyword"));
						cmd.Parameters.AddWithValue("@variant", argVariantPk);
						cmd.Parameters.AddWithValue("@keyword", parent);
						cmd.CO_ExecuteNonQuery(this);
					}
				}
			}
		}

		/// <summary>
		/// Writes one layer row of the variant from the property set (inserting it when it has no
		/// key yet) and returns the row's key.
		/// </summary>
		private long UpdateVariantLayer(IPersistentDocument document, IPersistencyVariant argVariant, IReadOnlyPropertySet argValues, long argVariantPk, string argEntityName, long argIndex, long argLayerPk)
		{
			// A layer with no key yet gets a new row holding only the variant and the index. The
			// update below then fills its columns.
			if (argLayerPk <= 0)
			{
				using (var insert = SQLiteCommandFactory.create("INSERT INTO ZVARIANTLAYER (Z_ENT, Z_OPT, ZVARIANT, ZINDEX) VALUES (@ent, 1, @variant, @index); SELECT last_insert_rowid();", mConn))
				{
					insert.Parameters.AddWithValue("@ent", GetEntityID(argEntityName));
					insert.Parameters.AddWithValue("@variant", argVariantPk);
					insert.Parameters.AddWithValue("@index", argIndex);
					argLayerPk = (long)insert.CO_ExecuteScalar(this);
				}
			}

			// Without values or layer fields, the row keeps only its key, variant and index, and
			// the key is returned unchanged.
			if (argValues == null || m_variantLayerUpdateFields.Count == 0)
			{
				return argLayerPk;
			}

			// The SET list and parameters come from m_variantLayerUpdateFields, and
			// SetVariantLayerValue writes each field's value from the property set.
			using (var cmd = SQLiteCommandFactory.create("UPDATE ZVARIANTLAYER SET ZINDEX = @ZINDEX, " + BuildVariantLayerUpdateList() + " WHERE Z_PK = @Z_PK", mConn))
			{
				cmd.Parameters.AddWithValue("@ZINDEX", argIndex);
				cmd.Parameters.AddWithValue("@Z_PK", argLayerPk);
				AddVariantLayerParameters(cmd, m_variantLayerUpdateFields);
				foreach (var field in m_variantLayerUpdateFields)
				{
					SetVariantLayerValue(cmd, argValues, field, false);
				}
				cmd.CO_ExecuteNonQuery(this);
			}

			return argLayerPk;
		}

		/// <summary>
		/// Writes a style's layer row of the variant and returns the row's key.
		/// </summary>
		private long UpdateVariantLayer(IPersistentDocument document, IPersistencyVariant argVariant, Style argStyle, long argVariantPk, string argEntityName, long argIndex, long argLayerPk)
		{
			argLayerPk = UpdateVariantLayer(document, argVariant, (IReadOnlyPropertySet)argStyle, argVariantPk, argEntityName, argIndex, argLayerPk);
			using (var cmd = SQLiteCommandFactory.create("UPDATE ZVARIANTLAYER SET ZSTYLEUUID = @uuid, ZNAME = @name WHERE Z_PK = @pk", mConn))
			{
				cmd.Parameters.AddWithValue("@uuid", argStyle.UUID.ToString("D").ToUpperInvariant());
				cmd.Parameters.AddWithValue("@name", argStyle.StyleName);
				cmd.Parameters.AddWithValue("@pk", argLayerPk);
				cmd.CO_ExecuteNonQuery(this);
			}
			return argLayerPk;
		}

		public List<ProcessHistory> GetVariantProcessHistory(long argVariantId)
		{
			return new List<ProcessHistory>();
		}

		#endregion

		#region Collection contents and search statistics

		/// <summary>
		/// The statistics of a category over the given variants: {0} is the value's expression,
		/// {1} the variant ids; the variant, its image, its metadata and its combined layer are at hand.
		/// </summary>
		internal const string c_getCategoryStatsCommandSql =
			"SELECT {0} AS VALUE, COUNT(DISTINCT ZV.Z_PK) FROM ZVARIANT ZV JOIN ZIMAGE ZI ON ZI.Z_PK = ZV.ZIMAGE " +
			"LEFT JOIN ZVARIANTMETADATA ZM ON ZM.ZVARIANT = ZV.Z_PK LEFT JOIN ZVARIANTLAYER ZL ON ZL.Z_PK = ZV.ZCOMBINEDSETTINGS " +
			"WHERE ZV.Z_PK IN ({1}) GROUP BY VALUE";

		/// <summary>
		/// True only for a persisted collection, meaning one with a positive key, and a category
		/// that FastStatsHelpers supports.
		/// </summary>
		internal bool CanGetFastSearchStatsForCategoryForCollection(ICollection argCollection, FilterCategoryType argCategory)
		{
			return argCollection is IPersistencyCollection collection && collection.DatabaseID > 0
			       && FastStatsHelpers.IsCategorySupportedForFastStats(argCategory);
		}

		/// <summary>
		/// A metadata column serves a category when the category's metadata name is its info block
		/// key or names its column.
		/// </summary>
		private static bool CompareCategoryToColumnName(string argCategoryName, MetadataFieldInfo argColumn)
		{
			// The name comparison ignores case. Example: the category name "Rating" matches a
			// column whose key is "ZRATING".
			return argCategoryName != null
			       && (argColumn.IsMatchForInfoBlockKey(argCategoryName)
			           || string.Equals(argColumn.DatabaseKey, "Z" + argCategoryName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The variants of the images the collection holds, in the collection's image order; a smart
		/// collection's are those that meet its criteria.
		/// </summary>
		internal IEnumerable<long> GetVariantIdsForCollectionCore(ICollection argCollection, CancellationToken argCancellationToken)
		{
			if (!(argCollection is IPersistencyCollection collection))
			{
				return null;
			}

			// Non-smart collections give a null condition here, and VariantIdsOf then returns
			// every variant of each image.
			var condition = (argCollection as ISmartCollection)?.ToDatabaseQueryConditionForSmartCollection(MetadataFields);
			var result = new List<long>();
			foreach (var imageId in ImageIdsOf(collection))
			{
				if (argCancellationToken.IsCancellationRequested)
				{
					return null;
				}

				result.AddRange(VariantIdsOf(imageId, condition));
			}
			return result;
		}

		/// <summary>
		/// The images of the project's collections (and of the project itself); the root project, in
		/// no other, holds the whole document's untrashed images.
		/// </summary>
		internal IList<long> ProjectImageIds(long argProjectId)
		{
			// The project counts as the root when its ZPROJECT is NULL or negative, since IFNULL
			// turns NULL into -1. Example: ZPROJECT NULL gives -1, which is below 0, so the root
			// branch is taken.
			if (QueryIds("SELECT Z_PK FROM ZCOLLECTION WHERE Z_PK = @id AND IFNULL(ZPROJECT, -1) < 0", ("@id", argProjectId)).Count > 0)
			{
				return QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZISTRASHED IS NULL OR ZISTRASHED != 1 ORDER BY Z_PK");
			}
			return QueryIds("SELECT DISTINCT L.ZIMAGE FROM ZSTACKIMAGELINK L JOIN ZSTACK S ON S.Z_PK = L.ZSTACK " +
			                "WHERE S.ZCOLLECTION IN (SELECT Z_PK FROM ZCOLLECTION WHERE ZPROJECT = @id OR Z_PK = @id)", ("@id", argProjectId));
		}

		/// <summary>The variant and image metadata columns, in the order the statistics match them.</summary>
		internal IReadOnlyList<MetadataFieldInfo> MetadataFields => VariantMetadataFields.Concat(ImageMetadataFields).ToList();

		/// <summary>
		/// The variants of an image in their order that meet the condition (SQL over the variant, its
		/// image, its metadata and its combined layer, as the search criteria write it); all without one.
		/// </summary>
		internal IList<long> VariantIdsOf(long argImageId, string argCondition) =>
			QueryIds("SELECT ZV.Z_PK FROM ZVARIANT ZV JOIN ZIMAGE ZI ON ZI.Z_PK = ZV.ZIMAGE LEFT JOIN ZVARIANTMETADATA ZM ON ZM.ZVARIANT = ZV.Z_PK " +
			         "LEFT JOIN ZVARIANTLAYER ZL ON ZL.Z_PK = ZV.ZCOMBINEDSETTINGS WHERE ZV.ZIMAGE = @image" +
			         (string.IsNullOrWhiteSpace(argCondition) ? "" : " AND (" + argCondition + ")") + " ORDER BY ZV.ZINDEX", ("@image", argImageId));

		/// <summary>
		/// The images a collection holds: the whole document for all images, the trashed ones for
		/// the trash, the catalog's own for its originals folder, the folder's images for folder
		/// collections, the project's albums' for a project, its project's (the whole document's
		/// without one) for a smart collection, and the stacked images otherwise.
		/// </summary>
		internal IList<long> ImageIdsOf(IPersistencyCollection argCollection)
		{
			if (argCollection is ISmartCollection && argCollection.Project is IPersistencyCollection project)
			{
				return ImageIdsOf(project);
			}
			if (argCollection is ICatalogAllImagesCollection || argCollection is ISmartCollection)
			{
				return QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZISTRASHED IS NULL OR ZISTRASHED != 1 ORDER BY Z_PK");
			}
			if (argCollection is ITrashCollection)
			{
				return QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZISTRASHED = 1 ORDER BY Z_PK");
			}
			if (argCollection is ICatalogInternalsFolderCollection)
			{
				return QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZISINSIDECATALOG = 1 AND (ZISTRASHED IS NULL OR ZISTRASHED != 1) ORDER BY Z_PK");
			}
			if (argCollection is IProjectCollection)
			{
				return ProjectImageIds(argCollection.DatabaseID);
			}
			if (argCollection is ILocationBasedCollection || argCollection is IFolderCollection)
			{
				return QueryIds("SELECT Z_PK FROM ZIMAGE WHERE ZIMAGELOCATION = (SELECT ZLOCATION FROM ZCOLLECTION WHERE Z_PK = @pk) " +
				                "AND (ZISTRASHED IS NULL OR ZISTRASHED != 1) ORDER BY Z_PK", ("@pk", argCollection.DatabaseID));
			}
			return QueryIds("SELECT DISTINCT L.ZIMAGE FROM ZSTACKIMAGELINK L JOIN ZSTACK S ON S.Z_PK = L.ZSTACK JOIN ZIMAGE I ON I.Z_PK = L.ZIMAGE " +
			                "WHERE S.ZCOLLECTION = @pk AND (I.ZISTRASHED IS NULL OR I.ZISTRASHED != 1) ORDER BY S.Z_PK", ("@pk", argCollection.DatabaseID));
		}

		/// <summary>
		/// Each parameter name is passed with its '@' and bound by AddWithValue. The first column
		/// of every row is read as a key, and the list is empty when nothing matches.
		/// </summary>
		internal List<long> QueryIds(string argSql, params (string Name, object Value)[] argParameters)
		{
			var result = new List<long>();
			using (var cmd = SQLiteCommandFactory.create(argSql, mConn))
			{
				foreach (var parameter in argParameters)
				{
					cmd.Parameters.AddWithValue(parameter.Name, parameter.Value);
				}
				using (var reader = cmd.CO_ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(GetInt(reader[0]));
					}
				}
			}
			return result;
		}

		#endregion

		#region Locations and side cars

		/// <summary>
		/// A null DatabasePath gives no base folder. BuildCommands clears the cached store, so the
		/// next call builds a new one through the new connection.
		/// </summary>
		internal DatabasePathLocationDataStore GetPathLocationsStore()
		{
			// The stored relative locations resolve against the document's folder (the database's).
			// Made once, also when several workers ask at the same time.
			var store = m_pathLocations;
			// The common case reads the volatile field once and takes no lock. The lock is taken
			// only while the store is still missing.
			if (store != null)
			{
				return store;
			}
			lock (m_pathLocationsLock)
			{
				return m_pathLocations ?? (m_pathLocations = DatabasePathLocationDataStore.Create(this,
					string.IsNullOrEmpty(DatabasePath) ? null : System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DatabasePath))));
			}
		}

		/// <summary>
		/// These public members let the location store, and the side-car and location interfaces,
		/// reach the shared row helpers with the same arguments.
		/// </summary>
		public long InsertNewPathLocation(CrossPlatformPath argCpp, DatabasePathLocationDataStore argDatabasePathLocationDataStore, string argDocumentFolderPath)
		{
			return AddNewPathLocation(argCpp, argDatabasePathLocationDataStore, argDocumentFolderPath);
		}

		public IEnumerable<PathLocationEntry> GetPathLocations(string argDocumentFolderPath)
		{
			return SelectPathLocations(argDocumentFolderPath);
		}

		public SideCarEntry InsertSideCar(string argHash, string argRelativePath, string argDisplayName, SideCarEntry.SideCarType argType)
		{
			return AddSideCarEntry(argHash, argRelativePath, argDisplayName, argType);
		}

		/// <summary>
		/// Returns the value from CountSidecarReferences as it comes, boxed as object.
		/// </summary>
		public object GetSidecarReferencesCount(long argSidecarId)
		{
			return CountSidecarReferences(argSidecarId);
		}

		public void DeleteSidecars(long sideCarID)
		{
			RemoveSideCars(sideCarID);
		}

		public IEnumerable<SideCarEntry> GetSidecars()
		{
			return SelectSidecars();
		}

		#endregion
	}
}
