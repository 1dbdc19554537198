/*
 * Maps a SQLite document database to typed values and holds the command set that read/write and
 * read-only connections share. A subclass builds the prepared SQLiteCommand fields in
 * BuildCommands and implements the abstract operations. The static Get* helpers turn raw column
 * values (DBNull, longs, doubles, strings) into typed results with fixed fallbacks. SelectEntities
 * loads the entity table into an id map and a name map, and GetCollectionEntity, GetEntityID and
 * GetEntityName read those maps, so SelectEntities must run first. The metadata and variant-layer
 * field lists are filled by SetMetadataFields and the abstract setters, then turned into SQL
 * column and parameter fragments by the Build*List helpers. Static members inspect a file without
 * an instance: GetDocumentInfo reads its version table, and ValidateDatabase runs a quick check
 * and an optional migration through a handler from CreateDatabaseHandler.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Globalization;
using System.Text;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Framework;
using ALLATO.Common;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Import;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Commands for reading document persistency, to be shared between a Read/Write connection and a Readonly one
    /// </summary>
    abstract class PersistencyLayerCommandsBase : IDisposable
    {
        #region Consts
        /// <summary>
        /// Collection entity names. GetCollectionEntity looks these exact strings up in the name
        /// map filled by SelectEntities, so each must equal a ZNAME value in the entity table or
        /// the lookup throws KeyNotFoundException.
        /// </summary>
        public const string ctAlbum = "AlbumCollection"; // bug 548532
        public const string ctFolder = "FolderCollection";
        public const string ctTempFolder = "TempFolderCollection";
        public const string ctSmart = "SmartCollection";
        public const string ctProject = "ProjectCollection";
        public const string ctVirtualFolder = "VirtualFolderCollection";
        public const string ctTrash = "TrashCollection";
        
        /// <summary>
        /// Further entity names that callers can resolve with GetEntityID; no code in this class
        /// reads them directly.
        /// </summary>
        public const string ctVariantDefaultLayer = "VariantDefaultLayer"; 
        public const string ctVariantAdjustmentLayer = "VariantAdjustmentLayer"; 
        public const string ctVariantStyleLayer = "VariantStyleLayer"; 
        public const string ctVariantCombinedLayer = "VariantCombinedLayer"; 
        public const string ctLocalAdjustmentsLayer = "LocalAdjustmentsLayer"; 
        public const string ctCloneLayer = "CloneLayer";
        public const string ctLocalAdjustmentsStyleLayer = "LocalAdjustmentsStyleLayer";
        public const string ctStack = "Stack";
        public const string ctImage = "Image";
        public const string ctVariantMetadata = "VariantMetadata";
        public const string ctVariant = "Variant"; // bug 548532
        public const string ctStackImageLink = "StackImageLink";
        public const string ctEnabledOutputRecipe = "EnabledOutputRecipe";

        /// <summary>
        /// ctCatalogFolder and ctCatalogFolderCollection hold the same string, so a lookup through
        /// either one resolves to the same entity.
        /// </summary>
        public const string ctCatalogFolder = "CatalogFolderCollection"; // altered name so that it can be searched for given that it is a folder 
        public const string ctCatalogFolderCollection = "CatalogFolderCollection"; // altered name so that it can be searched for given that it is a folder 
        public const string ctPathLocation = "PathLocation";
        public const string ctCatalogInternalImagesCollection = "CatalogInternalImagesCollection";
        public const string ctCatalogAllImagesCollection = "CatalogAllImagesCollection"; // bug 548532
        public const string ctDocumentSetting = "DocumentSetting"; // bug 548532
        
        /// <summary>
        /// Two stack display-state strings; nothing in this class reads them.
        /// </summary>
        public const string stackExpanded = "Expanded";
        public const string stackCollapsed = "Collapsed";
        #endregion

        #region Fields
        /// <summary>
        /// Metadata column descriptors. SetMetadataFields fills the two insert lists and subclasses
        /// fill the two update lists through SetMetadataUpdateFields; the order of entries decides
        /// the column order in the strings built by BuildInsertList and BuildUpdateList.
        /// </summary>
        protected readonly List<MetadataFieldInfo> m_variantMetadataFields = new List<MetadataFieldInfo>();
        protected readonly List<MetadataFieldInfo> m_variantMetadataUpdateFields = new List<MetadataFieldInfo>();
        protected readonly List<MetadataFieldInfo> m_imageMetadataFields = new List<MetadataFieldInfo>();
        protected readonly List<MetadataFieldInfo> m_imageMetadataUpdateFields = new List<MetadataFieldInfo>();

        /// <summary>
        /// Variant layer column descriptors, filled by the abstract SetVariantLayerFields and
        /// SetVariantLayerUpdateFields and turned into SQL fragments by BuildVariantLayerInsertList
        /// and BuildVariantLayerUpdateList.
        /// </summary>
        [NotNull] // bug 646535
        protected readonly List<VariantFieldInfo> m_variantLayerFields = new List<VariantFieldInfo>();
        protected readonly List<VariantFieldInfo> m_variantLayerUpdateFields = new List<VariantFieldInfo>();

        /// <summary>
        /// Two views of the same entity rows, one keyed by Z_ENT and one by name; SelectEntities
        /// clears and refills both together so they stay in step.
        /// </summary>
        private readonly Dictionary<long, Entity> m_entities = new Dictionary<long, Entity>();
        private readonly Dictionary<string, Entity> m_entitiesByName = new Dictionary<string, Entity>();
        /// <summary>
        /// Base of the seconds-based timestamps decoded by GetNullableDate.
        /// </summary>
        private static readonly DateTime PersistencyBaseDate = new DateTime(1970, 1, 1);
        /// <summary>
        /// One row of the entity table: its numeric id and its name.
        /// </summary>
        private class Entity
        {
            public long Z_ENT;
            public string Name;
        }

        [NotNull]
        public object SyncObject { get; } = new object();

        protected const long FixedSessionID = 1; //bug 476139: sessionId is always 1 since there is no history feature

        /// <summary>
        /// Never assigned in this class, so a subclass sets it; Connection, SetupMaxCacheSize and
        /// AnalyzeIndexes all go through it.
        /// </summary>
        protected SQLiteConnection mConn;

        public bool Upgraded { get; set; } // internal flag

        protected SQLiteCommand mBeginTransaction;
        protected SQLiteCommand mCommit;
        protected SQLiteCommand mRollback;
        protected SQLiteCommand mUpdateCapturePilot;
        protected SQLiteCommand mSelectCapturePilot;
        protected SQLiteCommand mSelectEntities;
        protected SQLiteCommand mSelectDocument;
        protected SQLiteCommand mUpdateDocument;
        protected SQLiteCommand mSelectCollections;
        protected SQLiteCommand mInsertCollection;
        protected SQLiteCommand mUpdateCollection;
        protected SQLiteCommand mUpdateCollectionIndexAndSelected;
        protected SQLiteCommand mDeleteCollection;
        protected SQLiteCommand mDeleteSpecialCollections;
        protected SQLiteCommand mSelectSpecialCollections;
        protected SQLiteCommand mSelectCachelCollections;
        protected SQLiteCommand mSelectStacks;
        protected SQLiteCommand mInsertStack;
        protected SQLiteCommand mUpdateStack;
        protected SQLiteCommand mDeleteStack;
        protected SQLiteCommand mDeleteImagesThatTheStackOwnedExclusively;
        protected SQLiteCommand mSelectStacksInCollection;
        protected SQLiteCommand mInsertImageIndex;
        protected SQLiteCommand mDeleteImageIndex;
        protected SQLiteCommand mDeleteSelection;
        protected SQLiteCommand mInsertSelection;
        protected SQLiteCommand mSelectSelection;
        protected SQLiteCommand mInsertImage;
        protected SQLiteCommand mDeleteImage;
        protected SQLiteCommand mInsertVariantMetadata;
        protected SQLiteCommand mUpdateVariantMetadata;
        protected SQLiteCommand mUpdateVariantMetadataLayerPk;
        protected SQLiteCommand mInsertVariant;
        protected SQLiteCommand mUpdateVariant;
        protected SQLiteCommand mDeleteVariant;
        protected SQLiteCommand mRenameImage;
        protected SQLiteCommand mSelectCollectionImages;
        protected SQLiteCommand mRenameCollectionFolderPath;
        protected SQLiteCommand mCountCollectionItems;
        protected SQLiteCommand mCountSmartCollectionItems;

        protected SQLiteCommand mSelectImage;
        protected SQLiteCommand mSelectImageIDForVariantId;
        protected SQLiteCommand mSelectVariant;
        protected SQLiteCommand mSelectVariantsForImage;
        protected SQLiteCommand mSelectVariantMetadata;
        protected SQLiteCommand mSelectEnabledRecipes;
        protected SQLiteCommand mInsertEnabledRecipe;
        protected SQLiteCommand mDeleteEnabledRecipe;

        protected SQLiteCommand mSelectSelectedRecipe;
        protected SQLiteCommand mInsertSelectedRecipe;
        protected SQLiteCommand mUpdateSelectedRecipe;

        protected SQLiteCommand mSelectCaptureCounter;
        protected SQLiteCommand mInsertCaptureCounter;
        protected SQLiteCommand mUpdateCaptureCounter;

        protected SQLiteCommand mSelectCaptureCounterIncrement;
        protected SQLiteCommand mInsertCaptureCounterIncrement;
        protected SQLiteCommand mUpdateCaptureCounterIncrement;

        protected SQLiteCommand mSelectCaptureNamingName;
        protected SQLiteCommand mInsertCaptureNamingName;
        protected SQLiteCommand mUpdateCaptureNamingName;

        protected SQLiteCommand mSelectCaptureNamingFormat;
        protected SQLiteCommand mInsertCaptureNamingFormat;
        protected SQLiteCommand mUpdateCaptureNamingFormat;

        protected SQLiteCommand mSelectCaptureNamingTokenBasedFormat;
        protected SQLiteCommand mInsertCaptureNamingTokenBasedFormat;
        protected SQLiteCommand mUpdateCaptureNamingTokenBasedFormat;

        protected SQLiteCommand mSelectOutputLocationTokenBasedSubFolder;
        protected SQLiteCommand mInsertOutputLocationTokenBasedSubFolder;
        protected SQLiteCommand mUpdateOutputLocationTokenBasedSubFolder;

        protected SQLiteCommand mSelectDocumentSetting;
        protected SQLiteCommand mReplaceDocumentSetting;


        protected SQLiteCommand mSelectProcessingCounter;
        protected SQLiteCommand mInsertProcessingCounter;
        protected SQLiteCommand mUpdateProcessingCounter;

        protected SQLiteCommand mSelectProcessingCounterIncrement;
        protected SQLiteCommand mInsertProcessingCounterIncrement;
        protected SQLiteCommand mUpdateProcessingCounterIncrement;

		protected SQLiteCommand mSelectImportCounter;
        protected SQLiteCommand mInsertImportCounter;
        protected SQLiteCommand mUpdateImportCounter;

        protected SQLiteCommand mSelectImportCounterIncrement;
        protected SQLiteCommand mInsertImportCounterIncrement;
        protected SQLiteCommand mUpdateImportCounterIncrement;
        #endregion

        #region Connection and commands management
        /// <summary>
        /// Subclasses create the command fields on the given connection here; until then those
        /// fields stay null.
        /// </summary>
        public abstract void BuildCommands(SQLiteConnection argConnection);

        public SQLiteConnection Connection => mConn;

        internal string DatabasePath { get; set; }
        internal AuthorInfo AuthorInfo { get; set; }

        /// <summary>
        /// Releases the prepared commands listed below through DisposeHelper. The connection held
        /// in mConn is not disposed here. The method is virtual so a subclass can release anything
        /// it adds.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeHelper.SafeDispose(ref mBeginTransaction);
            DisposeHelper.SafeDispose(ref mCommit);
            DisposeHelper.SafeDispose(ref mRollback);
            DisposeHelper.SafeDispose(ref mUpdateCapturePilot);
            DisposeHelper.SafeDispose(ref mSelectCapturePilot);
            DisposeHelper.SafeDispose(ref mSelectEntities);
            DisposeHelper.SafeDispose(ref mSelectDocument);
            DisposeHelper.SafeDispose(ref mUpdateDocument);
            DisposeHelper.SafeDispose(ref mSelectCollections);
            DisposeHelper.SafeDispose(ref mInsertCollection);
            DisposeHelper.SafeDispose(ref mUpdateCollection);
            DisposeHelper.SafeDispose(ref mUpdateCollectionIndexAndSelected);
            DisposeHelper.SafeDispose(ref mDeleteCollection);
            DisposeHelper.SafeDispose(ref mDeleteSpecialCollections);
            DisposeHelper.SafeDispose(ref mSelectSpecialCollections);
            DisposeHelper.SafeDispose(ref mSelectCachelCollections);
            DisposeHelper.SafeDispose(ref mSelectStacks);
            DisposeHelper.SafeDispose(ref mCountCollectionItems);
            DisposeHelper.SafeDispose(ref mSelectImage);
            DisposeHelper.SafeDispose(ref mSelectImageIDForVariantId);
            DisposeHelper.SafeDispose(ref mSelectVariant);
            DisposeHelper.SafeDispose(ref mSelectVariantsForImage);
            DisposeHelper.SafeDispose(ref mSelectVariantMetadata);
            DisposeHelper.SafeDispose(ref mInsertStack);
            DisposeHelper.SafeDispose(ref mUpdateStack);
            DisposeHelper.SafeDispose(ref mDeleteStack);
            DisposeHelper.SafeDispose(ref mSelectStacksInCollection);
            DisposeHelper.SafeDispose(ref mInsertImageIndex);
            DisposeHelper.SafeDispose(ref mDeleteImageIndex);
            DisposeHelper.SafeDispose(ref mDeleteSelection);
            DisposeHelper.SafeDispose(ref mInsertSelection);
            DisposeHelper.SafeDispose(ref mSelectSelection);
            DisposeHelper.SafeDispose(ref mInsertImage);
            DisposeHelper.SafeDispose(ref mDeleteImage);
            DisposeHelper.SafeDispose(ref mInsertVariantMetadata);
            DisposeHelper.SafeDispose(ref mUpdateVariantMetadata);
            DisposeHelper.SafeDispose(ref mUpdateVariantMetadataLayerPk);
            DisposeHelper.SafeDispose(ref mInsertVariant);
            DisposeHelper.SafeDispose(ref mUpdateVariant);
            DisposeHelper.SafeDispose(ref mDeleteVariant);
            DisposeHelper.SafeDispose(ref mRenameImage);
            DisposeHelper.SafeDispose(ref mSelectCollectionImages);
            DisposeHelper.SafeDispose(ref mRenameCollectionFolderPath);
            DisposeHelper.SafeDispose(ref mSelectEnabledRecipes);
            DisposeHelper.SafeDispose(ref mInsertEnabledRecipe);
            DisposeHelper.SafeDispose(ref mDeleteEnabledRecipe);

            DisposeHelper.SafeDispose(ref mSelectSelectedRecipe);
            DisposeHelper.SafeDispose(ref mInsertSelectedRecipe);
            DisposeHelper.SafeDispose(ref mUpdateSelectedRecipe);


            DisposeHelper.SafeDispose(ref mSelectDocumentSetting);
            DisposeHelper.SafeDispose(ref mReplaceDocumentSetting);

            DisposeHelper.SafeDispose(ref mSelectCaptureCounter);
            DisposeHelper.SafeDispose(ref mInsertCaptureCounter);
            DisposeHelper.SafeDispose(ref mUpdateCaptureCounter);

            DisposeHelper.SafeDispose(ref mSelectCaptureCounterIncrement);
            DisposeHelper.SafeDispose(ref mInsertCaptureCounterIncrement);
            DisposeHelper.SafeDispose(ref mUpdateCaptureCounterIncrement);

            DisposeHelper.SafeDispose(ref mSelectCaptureNamingName);
            DisposeHelper.SafeDispose(ref mInsertCaptureNamingName);
            DisposeHelper.SafeDispose(ref mUpdateCaptureNamingName);

            DisposeHelper.SafeDispose(ref mSelectCaptureNamingFormat);
            DisposeHelper.SafeDispose(ref mInsertCaptureNamingFormat);
            DisposeHelper.SafeDispose(ref mUpdateCaptureNamingFormat);

            DisposeHelper.SafeDispose(ref mSelectCaptureNamingTokenBasedFormat);
            DisposeHelper.SafeDispose(ref mInsertCaptureNamingTokenBasedFormat);
            DisposeHelper.SafeDispose(ref mUpdateCaptureNamingTokenBasedFormat);
            
            DisposeHelper.SafeDispose(ref mSelectOutputLocationTokenBasedSubFolder);
            DisposeHelper.SafeDispose(ref mInsertOutputLocationTokenBasedSubFolder);
            DisposeHelper.SafeDispose(ref mUpdateOutputLocationTokenBasedSubFolder);
            DisposeHelper.SafeDispose(ref mSelectProcessingCounter);
            DisposeHelper.SafeDispose(ref mInsertProcessingCounter);
            DisposeHelper.SafeDispose(ref mUpdateProcessingCounter);

            DisposeHelper.SafeDispose(ref mSelectProcessingCounterIncrement);
            DisposeHelper.SafeDispose(ref mInsertProcessingCounterIncrement);
            DisposeHelper.SafeDispose(ref mUpdateProcessingCounterIncrement);

            DisposeHelper.SafeDispose(ref mSelectImportCounter);
            DisposeHelper.SafeDispose(ref mInsertImportCounter);
            DisposeHelper.SafeDispose(ref mUpdateImportCounter);

            DisposeHelper.SafeDispose(ref mSelectImportCounterIncrement);
            DisposeHelper.SafeDispose(ref mInsertImportCounterIncrement);
            DisposeHelper.SafeDispose(ref mUpdateImportCounterIncrement);

            // bug 558837
            DisposeHelper.SafeDispose(ref mCountSmartCollectionItems);
        }
        #endregion

        #region Commands implemented by the connection type
        /// <summary>
        /// Operations each connection type supplies on its own; most report their outcome to
        /// callers as a DbResult value.
        /// </summary>
        internal abstract ModelEntitiesErrors.DbResult UpdateVariant(IPersistentDocument document, IPersistencyVariant persistedVariant, long index);
        internal abstract ModelEntitiesErrors.DbResult InsertVariant(IPersistentDocument document, IPersistencyVariant v, long index);
        internal abstract void RenameImage(long databaseID, string compactPath);
        internal abstract ModelEntitiesErrors.DbResult UpdateDocument(IPersistencyDocumentData documentData, string databasePath, AuthorInfo versionInfo);
        internal abstract ModelEntitiesErrors.DbResult UpdateStack(IPersistentDocument document, IPersistencyStack s);
        internal abstract void UpdateCapturePilot(ICapturePilotServerSettingsProvider serverSettingsProvider);
        internal abstract ModelEntitiesErrors.DbResult InsertOrUpdateVariant(IPersistentDocument document, IPersistencyVariant v, long index);
        internal abstract ModelEntitiesErrors.DbResult DeleteVariant(IPersistentDocument argDocument, long argVariantId);
        internal abstract string SelectSelectedRecipes(long collectionPk);
        internal abstract void DeleteOutputRecipe(string recipeName);
        internal abstract ModelEntitiesErrors.DbResult InsertStack(IPersistentDocument document, IPersistencyStack persistencyStack);
        internal abstract void InsertOrUpdateStack(IPersistentDocument document, IDocumentContentProvider documentContent, IPersistencyStack stack, out IEnumerable<IPersistencyImage> persistedImages);
        internal abstract ModelEntitiesErrors.DbResult InsertSelection(ICollection c, long variantId);
        internal abstract ModelEntitiesErrors.DbResult InsertImageIndex(IPersistentDocument document, IPersistencyStack s, IPersistencyImage i, long index);
        internal abstract long InsertImage(IPersistentDocument document, IDocumentContentProvider documentContent, IPersistencyImage i, long index, out bool imageInserted);
        internal abstract ModelEntitiesErrors.DbResult DeleteImage(IPersistentDocument argDocument, IPersistencyImage argImage);
        internal abstract ModelEntitiesErrors.DbResult InsertCollection(ICollection c, long collectionEntity, DocumentPersistencyBase.CollectionType collectionType = DocumentPersistencyBase.CollectionType.Regular);
        internal abstract ModelEntitiesErrors.DbResult UpdateCollection(IPersistentDocument document, ICollection c, DocumentPersistencyBase.CollectionType collectionType, string databasePath);
        internal abstract ModelEntitiesErrors.DbResult DeleteStack(IPersistentDocument document, IPersistencyStack s);
        internal abstract SQLiteDataReader SelectDocument();
        internal abstract SQLiteDataReader SelectSelection(long dbID);
        internal abstract SQLiteDataReader SelectOutputRecipes();
        internal abstract SQLiteDataReader SelectCapturePilot();
        internal abstract void UpdateDocumentRecipe(IDocumentContentProvider documentProvider, IPersistentDocument document);
        internal abstract void UpdateDocumentNamingAndCounters(IDocumentContentProvider documentProvider, IPersistentDocument document);
        internal abstract ModelEntitiesErrors.DbResult DeleteSelection(ICollection c);
        internal abstract ModelEntitiesErrors.DbResult DeleteImageIndex(IPersistentDocument document, IPersistencyStack s);
        internal abstract SQLiteDataReader SelectCollections(long documentPK);
        internal abstract SQLiteDataReader SelectCollectionImages(long collectionPK);
        internal abstract void RenameCollectionFolderPath(IFolderCollection argCollection, string argOldFileSystemPath, out long? argOldLocationPK, string argNewFileSystemPath, out long? argNewLocationPK);
        internal abstract SQLiteDataReader SelectCacheCollections();
        internal abstract void Rollback();
        internal abstract void InsertOutputName(string recipeName);
        internal abstract void Commit();
        internal abstract void BeginTransaction();
        internal abstract bool UpdateRawFileHashes(IDuplicatesCheckerDBModel argImage);
        internal abstract List<long> CheckAndFetchListDuplicatesFromDB(long argFileSize);
        public abstract List<string> SelectOutputRecipesCollection();
        protected internal abstract long InsertOrUpdateImage(IPersistentDocument document, IDocumentContentProvider documentContent, IPersistencyStack stack, IPersistencyImage image, long imageIndex, out bool imageInserted);
        internal abstract IEnumerable<ITrashedImageData> RemoveLocationAndAllContent(CatalogFolderCollection location);
        internal abstract void UpdateImagePath(long ImagedatabaseID, long? oldPathPK, long? newPathPK);
        internal abstract void UpdateImagePathWhenMoved(long ImageDatabaseID, long? oldPathPK, long? newPathPK);
        internal abstract DatabaseVariantData FetchVariant(long argKey, ConcurrentDictionary<long, Tuple<long, DatabaseVariantData>> argVariants, DatabaseImageData argDatabaseImageData);
        internal abstract DatabaseImageData FetchImageAndVariants(long argImgDatabaseId);
        #endregion

        #region General methods

        /// <summary>
        /// Reads a Guid column. DBNull and any value the parser rejects both yield Guid.Empty, so a
        /// caller cannot tell a missing id from an unparsable one.
        /// </summary>
        public static Guid GetGuid(object argDbValue)
        {
            if (argDbValue is DBNull)
            {
                return Guid.Empty;
            }

            try
            {
                return ImagePersistency.ParseStringAsGuid(argDbValue.ToString());
            }
            catch (Exception)
            {
                // happens for databases < 10.2
                return Guid.Empty;
            }
        }

        /// <summary>
        /// DBNull gives an empty string. Any other value is routed through
        /// StringCache.GetReference, and an exception there also falls back to an empty string.
        /// </summary>
        public static string GetString(object dbValue)
        {
            if (dbValue is DBNull)
            {
                return string.Empty;
            }

            try
            {
                return StringCache.GetReference(dbValue.ToString());
            }
            catch (Exception)
            {
                // happens for databases saved from V1 to V2
                return "";
            }
        }

        /// <summary>
        /// Converts a column to long. DBNull gives defaultValue (-1 unless given) and a boxed long
        /// is returned as is. The text "--" gives 0, and anything else goes through
        /// Convert.ToInt64, so a double 2.7 becomes 3 and a non-numeric string throws
        /// FormatException.
        /// </summary>
        public static long GetInt(object dbValue, long defaultValue = -1)
        {
            if (dbValue is DBNull)
            {
                return defaultValue;
            }
            if (dbValue is long)
            {
                return (long)dbValue;
            }

            // The check is on the ToString form, so only a stored value whose text is exactly "--"
            // matches.
            if (dbValue.ToString() == "--")
            {
                // value came from import from FPP, where - is an indeterminate value
                return 0;
            }
            return Convert.ToInt64(dbValue);
        }

        /// <summary>
        /// Works like GetInt, except that DBNull becomes null and there is no "--" case, so that
        /// text throws FormatException from Convert.ToInt64.
        /// </summary>
        public static long? GetNullableInt(object dbValue)
        {
            if (dbValue is DBNull)
            {
                return null;
            }
            if (dbValue is long)
            {
                return (long)dbValue;
            }
            return Convert.ToInt64(dbValue);
        }

        /// <summary>
        /// Converts a column to bool. DBNull gives false and a boxed bool is returned as is.
        /// Otherwise only values whose text is exactly "1" or "0" are accepted, which covers a long
        /// 1 or 0 as well as those strings. Anything else, for example 2 or "true", raises
        /// InvalidCastException.
        /// </summary>
        public static bool GetBool(object dbValue)
        {
            if (dbValue is DBNull)
            {
                return false;
            }
            if (dbValue is bool)
            {
                return (bool)dbValue;
            }

            // in the 32bits, value will be 0 or 1 and not false and true
            if (dbValue.ToString() == "1")
            {
                return true;
            }
            if (dbValue.ToString() == "0")
            {
                return false;
            }
            throw new InvalidCastException("Unexpected type in database");
        }

        /// <summary>
        /// Returns a nullable double despite its name. DBNull gives null and any string gives 0.
        /// Every other value is unboxed as double, so only a boxed double passes and a boxed long
        /// raises InvalidCastException.
        /// </summary>
        public static double? GetNullableSingle(object dbValue)
        {
            if (dbValue is DBNull)
            {
                return null;
            }
            //  It's possible that a 64-bit machine has saved floats as strings...
            if (dbValue is string)
            {
                return 0f;
            }
            return ((double)dbValue);
        }

        /// <summary>
        /// Like GetNullableSingle but never null: DBNull gives 0. A string is parsed with the
        /// invariant culture, so "1.5" reads as 1.5 on any locale and unparsable text gives 0. Any
        /// other value must be a boxed double, which is narrowed to float.
        /// </summary>
        public static float GetFloat(object dbValue)
        {
            if (dbValue is DBNull)
            {
                return 0f;
            }
            if (dbValue is string strValue)
            {
                // It's possible that a 64-bit machine has saved floats as strings...
                if (float.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
                {
                    return value;
                }
                return 0f;
            }

            return (float)((double)dbValue);
        }

        /// <summary>
        /// Decodes a column holding seconds counted from PersistencyBaseDate. DBNull gives null.
        /// Because GetNullableSingle turns a string into 0, a string column yields the base date
        /// itself. A value of 86400 gives exactly one day after the base date.
        /// </summary>
        public static DateTime? GetNullableDate(object dbValue)
        {
            var value = GetNullableSingle(dbValue);
            if (!value.HasValue)
            {
                // bug 501861: if dbValue is a STRING or DBNULL - when you have a bad install on the Win64 machine
                return null;
            }
            try
            {
                // AddSeconds throws ArgumentOutOfRangeException when the result falls outside the
                // DateTime range; the catch below clamps the result instead of failing.
                return PersistencyBaseDate.AddSeconds(value.Value);
            }
            catch (ArgumentOutOfRangeException) // bug 563545
            {
                // Out-of-range values are clamped by sign: a huge positive count maps to
                // DateTime.MaxValue and a huge negative one to DateTime.MinValue.
                return value.Value > 0 ? DateTime.MaxValue : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Converts a DateTime to double value. Imported here to avoid .NET 4 dependency.
        /// </summary>
        public static double? Date2Single(DateTime? argDateTime)
        {
            // The reverse direction of GetNullableDate; the conversion is delegated to the
            // ToUnixTime extension, and a null input is handed to it unchanged.
            return argDateTime.ToUnixTime();
        }

        /// <summary>
        /// Sets up max cache size, for Win/Mac so that the database doesn't require to much memory.
        /// </summary>
        /// <param name="argDesiredMaxCacheSizeInMb">Desired max cache size in Mb</param>
        internal void SetupMaxCacheSize(int argDesiredMaxCacheSizeInMb)
        {
            try
            {
                long pageSize;
                using (var selectPageSizeCmd = SQLiteCommandFactory.create("PRAGMA page_size;", Connection))
                {
                    pageSize = (long)selectPageSizeCmd.CO_ExecuteScalar(this);
                }

                // A non-positive page size skips the change, which also avoids a division by zero.
                if (pageSize > 0)
                {
                    // For example, 256 MB with 4096-byte pages gives 256*1024*1024/4096 = 65536
                    // pages. The megabyte-to-byte product is computed in int before the long
                    // division, so the result only holds for budgets below 2048 MB.
                    var max_page_count = argDesiredMaxCacheSizeInMb * 1024 * 1024 / pageSize;
                    using (var  setMaxConnectionSizeCmd = SQLiteCommandFactory.create($"PRAGMA cache_size = {max_page_count};", Connection))
                    {
                        setMaxConnectionSizeCmd.CO_ExecuteNonQuery(this);
                    }
                }
            } catch (Exception exc)
            {
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.DataModel, exc, "SetupMaxCacheSize failed");
            }
        }

        /// <summary>
        /// set or update the metadata variables : the list of fields (temporary commands needs to be adapted to 10.0.2)
        /// </summary>
        protected virtual void SetMetadataFields()
        {
            // Only the two insert lists are reset here; the update lists belong to
            // SetMetadataUpdateFields. Clearing first lets the method run again without
            // duplicating entries.
            m_variantMetadataFields.Clear();
            m_imageMetadataFields.Clear();
            
            // image metadata
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_WIDTH", null, TypeCode.Int32, null));
            // Each entry names a column and a TypeCode. The list it is added to, image or variant,
            // decides which built column list carries it, and the order of insertion becomes the
            // column order. The rating entry is the only one given 0 as its last argument; all the
            // others pass null.
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_HEIGHT", null, TypeCode.Int32, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_I_BASIC_RATING", null, TypeCode.Int32, 0));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_BASIC_LABEL", null, TypeCode.DBNull, null));

            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_EXP_DRIVEMODE", null, TypeCode.Int32, null));
            
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_F_EXP_FOCALLENGTH", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_EXP_EXPOSUREPROG", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_EXP_FLASHMODE", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_EXP_WHITEBALANCE", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_EXP_METERINGMODE", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_EXP_FORMAT", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_F_EXP_EXPOSURECOMPENSATION", null, TypeCode.Single, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_F_EXP_FLASHCOMPENSATION", null, TypeCode.Single, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_EXP_COLORSPACE", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_F_EXP_APERTURE", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_F_EXP_SHUTTERSPEED", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_EXP_EXPOSUREMODE", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_EXP_DATE", null, TypeCode.DateTime, null));

            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_SOFTWARE", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_SERIAL", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_FIRMWARE", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_MODEL", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_MAKE", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_OWNER", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_CAMERA_LENS", null, TypeCode.DBNull, null));

            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_S_MULTISHOT_SEQUENCEID", null, TypeCode.DBNull, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_MULTISHOT_TYPE", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_MULTISHOT_COUNT", null, TypeCode.Int32, null));
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_MULTISHOT_TOTAL", null, TypeCode.Int32, null));


            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_CREATOR", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_EMAILS", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_PHONES", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_POSTALCODE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_WEBSITES", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_ADDRESS", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_CITY", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_COUNTRY", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_CREATORSTITLE", null, TypeCode.DBNull, null));

            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTENT_SUBJECTCODE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTENT_DESCRIPTIONWRITER", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTENT_HEADLINE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTENT_DESCRIPTION", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTENT_KEYWORDS", null, TypeCode.DBNull, null));

            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_CONTACT_STATE_PROVINCE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_CITY", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_COUNTRY", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_LOCATION", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_INTELLECTUALGENRE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_DATECREATED", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_ISOCOUNTRYCODE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_SCENE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_IMAGE_STATE", null, TypeCode.DBNull, null));


            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_SOURCE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_USAGETERMS", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_JOBIDENTIFIER", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_PROVIDER", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_INSTRUCTIONS", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_COPYRIGHTNOTICE", null, TypeCode.DBNull, null));
            m_variantMetadataFields.Add(new MetadataFieldInfo("IB_S_STATUS_TITLE", null, TypeCode.DBNull, null));

            // Added last, so it is the final column in any list built from m_imageMetadataFields.
            m_imageMetadataFields.Add(new MetadataFieldInfo("IB_I_FILE_SIZE", null, TypeCode.DBNull, null));
        }

        protected abstract void SetMetadataUpdateFields();
        protected abstract void SetVariantLayerFields();
        protected abstract void SetVariantLayerUpdateFields();

        /// <summary>
        /// Adds one parameter per field, named by DatabaseKey and typed by the field's Type. These
        /// names must match the @ placeholders produced by BuildVariantLayerInsertList or
        /// BuildVariantLayerUpdateList for the command's SQL, or the values will not bind.
        /// </summary>
        protected static void AddVariantLayerParameters(SQLiteCommand cmd, IEnumerable<VariantFieldInfo> variantLayerFields)
        {
            foreach (var vfi in variantLayerFields)
            {
                cmd.Parameters.Add(vfi.DatabaseKey, vfi.Type);
            }
        }

        /// <summary>
        /// Unlike the layer version, every metadata parameter is declared DbType.Object, so typing
        /// is left to each value assigned later.
        /// </summary>
        protected static void AddMetadataParameters(SQLiteCommand cmd, IEnumerable<MetadataFieldInfo> metaFields)
        {
            foreach (var mfi in metaFields)
            {
                cmd.Parameters.Add(mfi.DatabaseKey, DbType.Object);
            }
        }

        public string BuildVariantLayerInsertList(bool addAmpersand)
        {
            var sb = new StringBuilder(200);
            var ampersand = addAmpersand ? "@" : "";
            foreach (var vfi in m_variantLayerFields)
            {
                sb.Append(ampersand);
                sb.Append(vfi.DatabaseKey);
                sb.Append(", ");
            }
            // Cutting the last two characters removes the trailing ", ". With no fields the length
            // is 0, the count becomes -2 and ToString throws ArgumentOutOfRangeException, so the
            // field list must be filled first; the same holds for the other Build*List helpers.
            return sb.ToString(0, sb.Length - 2);
        }

        protected string BuildVariantLayerUpdateList()
        {
            var sb = new StringBuilder(200);
            foreach (var mfi in m_variantLayerUpdateFields)
            {
                sb.Append(mfi.DatabaseKey);
                sb.Append(" = @");
                sb.Append(mfi.DatabaseKey);
                sb.Append(", ");
            }
            return sb.ToString(0, sb.Length - 2);
        }

        /// <summary>
        /// Only the variant metadata insert list is built this way; its column order follows
        /// SetMetadataFields.
        /// </summary>
        public string BuildVariantMetadataInsertList(bool addAmpersand)
        {
            return BuildInsertList(m_variantMetadataFields, addAmpersand);
        }

        /// <summary>
        /// Shared by the metadata insert builders; it has the same shape as
        /// BuildVariantLayerInsertList but works over MetadataFieldInfo.
        /// </summary>
        string BuildInsertList(IEnumerable<MetadataFieldInfo> list, bool addAmpersand)
        {
            var sb = new StringBuilder(200);
            var ampersand = addAmpersand ? "@" : "";
            foreach (var mfi in list)
            {
                sb.Append(ampersand);
                sb.Append(mfi.DatabaseKey);
                sb.Append(", ");
            }
            return sb.ToString(0, sb.Length - 2);
        }

        /// <summary>
        /// Both update builders read lists filled by SetMetadataUpdateFields, so that method must
        /// run before either of them.
        /// </summary>
        protected string BuildImageMetadataUpdateList()
        {
            return BuildUpdateList(m_imageMetadataUpdateFields);
        }

        protected string BuildVariantMetadataUpdateList()
        {
            return BuildUpdateList(m_variantMetadataUpdateFields);
        }

        string BuildUpdateList(IEnumerable<MetadataFieldInfo> list)
        {
            var sb = new StringBuilder(200);
            foreach (var mfi in list)
            {
                sb.Append(mfi.DatabaseKey);
                sb.Append(" = @");
                sb.Append(mfi.DatabaseKey);
                sb.Append(", ");
            }
            return sb.ToString(0, sb.Length - 2);
        }

        /// <summary>
        /// Reverse lookup from Z_ENT to name; an id that SelectEntities did not load throws
        /// KeyNotFoundException.
        /// </summary>
        internal string GetEntityName(long collectionENT)
        {
            return m_entities[collectionENT].Name;
        }

        /// <summary>
        /// Writes one value as an upsert: the select command decides whether a row exists (a
        /// non-null scalar), then the update or the insert runs. Parameter slots are positional.
        /// The value always goes in slot 0. When zpk is given, the key goes in slot 0 of the select
        /// and in slot 1 of the update and the insert. Without zpk, the select runs with whatever
        /// its parameters already hold.
        /// </summary>
        protected void UpdateOrInsertValue(object value, SQLiteCommand selectCommand, SQLiteCommand updateCommand, SQLiteCommand insertCommand, long? zpk = null)
        {
            if (zpk != null)
            {
                selectCommand.Parameters[0].Value = zpk.Value;
            }
            if (selectCommand.CO_ExecuteScalar(this) != null)
            {
                updateCommand.Parameters[0].Value = value;
                if (zpk != null)
                    updateCommand.Parameters[1].Value = zpk.Value;
                updateCommand.CO_ExecuteNonQuery(this);
            }
            else
            {
                insertCommand.Parameters[0].Value = value;
                if (zpk != null)
                    insertCommand.Parameters[1].Value = zpk.Value;
                // Only the insert path is serialized on the connection object; the update path
                // runs without this lock.
                lock (insertCommand.Connection) 
                {
                    insertCommand.CO_ExecuteNonQuery(this);
                }
            }
        }

        /// <summary>
        /// Writes a collection's index and its selected-in-document key. A null collection raises
        /// ArgumentException, not ArgumentNullException.
        /// </summary>
        protected internal void UpdateCollectionIndexAndSelectedIn(IPersistencyCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentException("The collection is not the expected type of argument");
            }

            var collectionData = collection.GetCollectionPersistencyData();
            // Works on a clone of the shared prepared command, so the parameter values set here
            // stay out of mUpdateCollectionIndexAndSelected itself; the clone is disposed at the
            // end of the block.
            using (var cmd = (SQLiteCommand)mUpdateCollectionIndexAndSelected.Clone())
            {
                cmd.Parameters["Z_PK"].Value = collection.DatabaseID;
                cmd.Parameters["ZCOLLECTIONINDEX"].Value = collectionData.Index;
                cmd.Parameters["ZSELECTEDINDOCUMENT"].Value = collectionData.SelectedInDocumentPK;
                // The clone still runs on the shared connection, so execution is serialized by
                // locking that connection object, as UpdateOrInsertValue does for inserts.
                lock (cmd.Connection)
                {
                    cmd.CO_ExecuteNonQuery(this);
                }
            }
        }

        /// <summary>
        /// Loads the entity table into both maps. It must run before GetCollectionEntity,
        /// GetEntityID or GetEntityName, because those index the maps directly and throw on a
        /// missing key.
        /// </summary>
        internal void SelectEntities()
        {
            m_entities.Clear();
            m_entitiesByName.Clear();
            using (var reader = mSelectEntities.CO_ExecuteReader())
            {
                while (reader.Read())
                {
                    // Through GetInt and GetString, a DBNull Z_ENT becomes -1 and a DBNull name
                    // becomes an empty string.
                    var e = new Entity { Z_ENT = GetInt(reader["Z_ENT"]), Name = GetString(reader["ZNAME"]) };
                    // Assignment through the indexer rather than Add, so a repeated id or name
                    // keeps the last row read instead of throwing.
                    m_entities[e.Z_ENT] = e;
                    m_entitiesByName[e.Name] = e;
                }
            }
        }

        /// <summary>
        /// Maps a collection to its entity id by testing interfaces in a fixed order, and the first
        /// match wins, so a type that implements several of them gets the earliest one. The
        /// imported, captured and album kinds all share ctAlbum. Recent captures, recent imports
        /// and virtual folders all share ctVirtualFolder. A type that matches none raises
        /// InvalidDataException.
        /// </summary>
        internal long GetCollectionEntity(ICollection c)
        {
            long collectionEntity;
            if (c is ICatalogAllImagesCollection)
            {
                collectionEntity = m_entitiesByName[ctCatalogAllImagesCollection].Z_ENT;
            }
            else if (c is ISessionFolderCollection)
            {
                // Before the folders: a session folder is the loader's own entity.
                collectionEntity = m_entitiesByName[DatabaseEntities.SessionFolderCollection].Z_ENT;
            }
            else if (c is IFolderCollection)
            {
                collectionEntity = m_entitiesByName[ctFolder].Z_ENT;
            }
            else if (c is IImportedCollection)
            {
                collectionEntity = m_entitiesByName[ctAlbum].Z_ENT;
            }
            else if (c is ICapturedCollection)
            {
                collectionEntity = m_entitiesByName[ctAlbum].Z_ENT;
            }
            else if (c is IAlbumCollection)
            {
                collectionEntity = m_entitiesByName[ctAlbum].Z_ENT;
            }
            else if (c is ISmartCollection)
            {
                collectionEntity = m_entitiesByName[ctSmart].Z_ENT;
            }
            else if (c is IProjectCollection)
            {
                collectionEntity = m_entitiesByName[ctProject].Z_ENT;
            }
            else if (c is ICatalogRecentCapturesCollection)
            {
                collectionEntity = m_entitiesByName[ctVirtualFolder].Z_ENT;
            }
            else if (c is ICatalogRecentImportsCollection)
            {
                collectionEntity = m_entitiesByName[ctVirtualFolder].Z_ENT;
            }
            else if (c is ITrashCollection)
            {
                // Tested before IVirtualFolderCollection, so a trash collection that also
                // implements that interface still maps to ctTrash.
                collectionEntity = m_entitiesByName[ctTrash].Z_ENT;
            }
            else if (c is IVirtualFolderCollection)
            {
                collectionEntity = m_entitiesByName[ctVirtualFolder].Z_ENT;
            }
            else if (c is ICatalogReferenceFolderCollection)
            {
                // ctCatalogFolderCollection holds the same name as ctCatalogFolder.
                collectionEntity = m_entitiesByName[ctCatalogFolderCollection].Z_ENT;
            }
            else if (c is ICatalogInternalsFolderCollection)
            {
                collectionEntity = m_entitiesByName[ctCatalogInternalImagesCollection].Z_ENT;
            }
            else
            {
                throw new InvalidDataException("This entity is not recognized for persistency. Missing code?");
            }

            return collectionEntity;
        }

        /// <summary>
        /// Lookup from name to id; throws KeyNotFoundException if SelectEntities did not load that
        /// name.
        /// </summary>
        internal long GetEntityID(string entityName)
        {
            return m_entitiesByName[entityName].Z_ENT;
        }

        internal void AnalyzeIndexes()
        {
            try
            {
                using (var analyzeLimitCmd = SQLiteCommandFactory.create("PRAGMA analysis_limit=1000;", Connection))
                {
                    analyzeLimitCmd.CO_ExecuteNonQuery(this);
                }
                using (var optimizeCmd = SQLiteCommandFactory.create("PRAGMA optimize;", Connection))
                {
                    optimizeCmd.CO_ExecuteNonQuery(this);
                }
            }
            catch (Exception ex) // bugs (Mac, customer, SQLite related) where exceptions were raised
            {
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.DataModel, ex, "DB Optimize failed");
            }
        }

        #endregion

        #region Imported from the ProjectBase class
        public bool UpdateVersionAlreadyTried { get; set; }

        /// <summary>
        /// Reads a database file's version details without opening a document. Returns null when
        /// the file is missing, when it cannot be opened or a query throws, when neither version
        /// table exists, or when the version table holds no row.
        /// </summary>
        [CanBeNull]
        internal static IDocumentFileMetadata GetDocumentInfo(string argDatabasePath, AuthorInfo argVersionInfo)
        {
            if (!File.Exists(argDatabasePath))
            {
                return null;
            }

            // May be null if both open attempts fail; a using statement accepts a null resource.
            using (var conn = OpenDatabaseConnectionForInfo(argDatabasePath))
            {
                try
                {
                    IEnumerable<string> dbTablesNames = null;

                    // Lists every name in sqlite_master to decide which schema layout the file
                    // uses.
                    using (var cmdTablesInfo = SQLiteCommandFactory.create("SELECT name FROM sqlite_master", conn))
                    {
                        using (var r = cmdTablesInfo.CO_ExecuteReader())
                        {
                            var dtTables = new DataTable();
                            dtTables.Load(r);
                            // The DataTable keeps every row after the reader closes, so this lazy
                            // projection can still be enumerated by the Contains checks below.
                            dbTablesNames = dtTables.AsEnumerable().Select(tables => tables.Field<string>("name"));
                        }
                    }

                    // Older layout with a VERSION table: only NUMBER and, if present, AUTHOR are
                    // read. The result is reported as a session with fixed flags, which in the
                    // argument order of the other branch mean compatible, upgradable, beta and not
                    // too recent.
                    if (dbTablesNames.Contains("VERSION"))
                    {
                        using (var cmdVersion = SQLiteCommandFactory.create("SELECT * FROM VERSION", conn))
                        {
                            using (var r = cmdVersion.CO_ExecuteReader())
                            {
                                if (r.HasRows)
                                {
                                    r.Read();
                                    var version = GetInt(r["NUMBER"]);
                                    string author = null;
                                    try
                                    {
                                        // GetString catches its own errors, but the reader's
                                        // indexer throws when the column is absent, so this local
                                        // catch is what leaves author null.
                                        author = GetString(r["AUTHOR"]);
                                    }
                                    catch (Exception)
                                    {
                                        // author does not exist in 404
                                    }
                                    return new DocumentDatabaseInfo(argDatabasePath, version, author, BriviVelDocumentType.Session, true, true, true, false);
                                }
                            }
                        }
                    }
                    else if (dbTablesNames.Contains("ZVERSIONINFO"))
                    {
                        // Newer layout: the join with ZDOCUMENTCONTENT supplies ZDOCUMENTTYPE, and
                        // ordering by ZVERSIONINFO.ROWID descending with LIMIT 1 keeps only the
                        // most recently inserted version row.
                        using (var cmdVersion = SQLiteCommandFactory.create("SELECT ZVERSION, ZAUTHOR, ZCOMPATIBILITY, ZCOMPATIBLEVERSION, ZFORMAT, ZDOCUMENTTYPE, ZVERSIONINFO.ROWID  FROM ZVERSIONINFO JOIN ZDOCUMENTCONTENT ORDER BY ZVERSIONINFO.ROWID DESC LIMIT 1", conn))
                        {
                            using (var r = cmdVersion.CO_ExecuteReader())
                            
                            {
                                if (!r.HasRows)
                                {
                                    // weird, but case 1002056 has been reported
                                    return null;
                                }
                                r.Read();
                                var version = GetInt(r["ZVERSION"]);
                                var documentType = (BriviVelDocumentType)GetInt(r["ZDOCUMENTTYPE"]);
                                var author = GetString(r["ZAUTHOR"]);
                                var isBeta = false;
                                var canUpgrade = false;
                                var isTooRecent = false;

                                // Versions up to 608 are flagged beta; this flag does not depend
                                // on the compatibility result below.
                                if (version <= 608) // beta max version number
                                {
                                    isBeta = true;
                                }

                                // Compatibility comes from ValidateDatabase without upgrading.
                                // DatabaseNeedsUpgrade sets canUpgrade and the not-supported
                                // result sets isTooRecent. Only Ok counts as compatible, so any
                                // other result, such as Error, leaves all three flags false.
                                var dbCanOpen = ValidateDatabase(argDatabasePath, argVersionInfo);
                                if (dbCanOpen == ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade)
                                {
                                    canUpgrade = true;
                                }
                                if (dbCanOpen == ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen)
                                {
                                    isTooRecent = true;
                                }
                                var isCompatible = dbCanOpen == ModelEntitiesErrors.DbResult.Ok;
                                

                                return new DocumentDatabaseInfo(argDatabasePath, version, author, documentType, isCompatible, canUpgrade, isBeta, isTooRecent);
                            }
                        }
                    }
                    else
                    {
                        // It's probably not a session
                    }
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    // Closes an opened connection before the using block disposes it.
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Tries a read-only connection first and, if that throws, retries in normal mode on the
        /// same SQLiteConnection object. Returns null if both attempts throw.
        /// </summary>
        static SQLiteConnection OpenDatabaseConnectionForInfo(string databasePath)
        {
            var conn = new SQLiteConnection();

            try
            {
                var connString = BuildConnectionString(databasePath, true);
                conn.ConnectionString = connString;
                conn.Open();
                return conn;
            }
            catch (Exception)
            {
                // Could not open it readonly ...
                // continue
            }

            try
            {
                var connString = BuildConnectionString(databasePath, false);
                conn.ConnectionString = connString;
                conn.Open();
                return conn;
            }
            catch (Exception)
            {
                // Could not open it normally
                // do nothing
            }

            return null;
        }

        /// <summary>
        /// Classifies a database through the handler's quick check and can also migrate it. With
        /// argSkipQuickCheck the result starts as Ok and returns at once, so skipping the check
        /// also skips any upgrade. An exception from the check is logged and returned as Error.
        /// </summary>
        public static ModelEntitiesErrors.DbResult ValidateDatabase(string argDatabasePath, AuthorInfo argVersionInfo, bool argUpgradeIfNeeded = false, bool argSkipQuickCheck = false)
        {
            // CreateDatabaseHandler returns null on failure. Calling the quick check on a null
            // handler throws, and the catch turns that into Error; if the check is skipped, Ok is
            // returned instead.
            var upgrader = CreateDatabaseHandler(argDatabasePath);
            using (upgrader)
            {
                ModelEntitiesErrors.DbResult retVal;
                try
                {

                    retVal = argSkipQuickCheck ? ModelEntitiesErrors.DbResult.Ok : upgrader.RunQuickDatabaseCheck();
                    if (retVal != ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade)
                        return retVal;
                }
                catch (Exception exc)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Database,
                        $"An Exception was caught when trying to validate the database: Message: {exc.Message}" +
                        $"Error Stack Trace:{exc.StackTrace}");
                    return ModelEntitiesErrors.DbResult.Error;
                }

                // Migration runs only when the check reported DatabaseNeedsUpgrade, the caller
                // asked for an upgrade and a handler exists.
                if (retVal != ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade || !argUpgradeIfNeeded || upgrader == null)
                    return retVal;
                try
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Database,$"Upgrading the database {argDatabasePath}");
                    // Migration starts from an empty extra-data dictionary, and its DbResult
                    // becomes the return value.
                    retVal = upgrader.MigrateToCurrentVersion(argVersionInfo, new DocumentMigrationExtraData(new Dictionary<string, float>()));
                }
                catch (Exception exc)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Database,
                        $"An Exception was caught when trying to validate the database: Message: {exc.Message}" +
                        $"Error Stack Trace:{exc.StackTrace}");
                    // Unlike a failure in the quick check, a migration exception is logged and
                    // then rethrown to the caller.
                    throw;
                }
                return retVal;
            }
        }

        /// <summary>
        /// A path that starts with one backslash gets two more prepended, so "\server\db" becomes
        /// "\\\server\db" and "\\server\db" becomes "\\\\server\db". Null stays null and other
        /// paths are returned unchanged.
        /// </summary>
        static string GetCorrectedPath(string argPath)
        {
            if (argPath == null)
            {
                return null;
            }
            if (argPath.Length > 0 && argPath[0] == '\\')
            {
                return @"\\" + argPath;
            }
            return argPath;
        }

        /// <summary>
        /// Builds the System.Data.SQLite connection string; "C:\a.db" opened read-only gives "data
        /// source=C:\a.db;useutf8encoding=True;Read Only=True;". A null path leaves the data source
        /// empty.
        /// </summary>
        public static string BuildConnectionString(string argDatabasePath, bool argOpenAsReadonly)
        {
            var connString = "data source=" + GetCorrectedPath(argDatabasePath) + ";useutf8encoding=True;";
            if (argOpenAsReadonly)
            {
                connString += "Read Only=True;";
            }
            return connString;
        }

        /// <summary>
        /// Wraps the handler created by DataCoreFactory. On any exception it logs, reports the
        /// exception to user analytics and returns null, so every caller must allow for a null
        /// result.
        /// </summary>
        public static BriviVelDatabaseHandler CreateDatabaseHandler(string argDatabasePath)
        {
            try
            {
                return new BriviVelDatabaseHandler(GARTARO.DataCore.DataCoreFactory.CreateDocumentDatabaseHandler(argDatabasePath, false));
            }
            catch (Exception exc)
            {
                Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Database,
                    $"ERROR : Exception trying to create document verifier: path: {argDatabasePath} ({exc} - {exc.Message})");
                ALLATO.Framework.UserAnalytics.UserAnalyticsMonitor.TrackException(false, exc, "verifying database : {0}", argDatabasePath);
                return null;
            }
        }

        /// <summary>
        /// Writes a version record built from AuthorInfo and a fixed adapter string on every call,
        /// whatever version is already stored. DatabasePath and AuthorInfo must be set first. If
        /// the handler cannot be created it is null, and the UpdateVersionInfo call then throws
        /// NullReferenceException.
        /// </summary>
        public void UpdateVersionIfNeeded()
        {
            var corrector = CreateDatabaseHandler(DatabasePath);
            using (corrector)
            {
                var adapterVersion = "10.0.0 Mac / 10.0.0 Win";
                var currentVersionInfo = GARTARO.DataCore.DataCoreFactory.CreateDatabaseVersionInfo(AuthorInfo.EngineeringName, adapterVersion,
                    AuthorInfo.EngineeringName);
                corrector.UpdateVersionInfo(currentVersionInfo);
            }
        }
        #endregion

        public bool IsTransactionRunning { get; set; }
    }
}
