/*
 * Holds one image row of the document database together with the variant rows read for it, and
 * builds the image's settings from those variants on request. The constructor copies the image
 * columns out of an SQLite reader, finding each column's position through the ordinals provider.
 * Variants arrive afterwards through TryAddVariants, keyed by database id and carrying their
 * index. LoadPartially and LoadFully both walk the variants in index order, have each one load,
 * collect their VariantSettings into one ImageSettings and raise PropertyChanged for the matching
 * flag. The nested query-info classes supply the SQL texts and the column positions of the rows
 * those texts return.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Core.UndoSupport;
using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// One image row of the document database with the variants read for it; the loader of the
	/// image's settings. The nested query infos hold the SQL that reads the rows and name the
	/// columns by which the readers are indexed.
	/// </summary>
	internal class DatabaseImageData : ILoadImageSettings
	{
		/// <summary>
		/// The image row: every ZIMAGE column, and for a collection also the image's properties in it.
		/// </summary>
		internal static class FetchImageDataQueryInfo
		{
			/// <summary>
			/// The two trailing NULL columns give this query the same column list as
			/// c_selectWithLink, so one ordinal table serves both; {0} receives the image id, so
			/// image 42 gives WHERE I.Z_PK = 42.
			/// </summary>
			private const string c_select = "SELECT I.*, NULL AS ZCOLLAPSED, NULL AS ZMANUALSORTINDEX FROM ZIMAGE I WHERE I.Z_PK = {0}";

			/// <summary>
			/// LEFT JOIN keeps the image row when the image has no properties row for collection
			/// {1}; ZCOLLAPSED and ZMANUALSORTINDEX then come back NULL, just as in c_select.
			/// </summary>
			private const string c_selectWithLink = "SELECT I.*, P.ZCOLLAPSED, P.ZMANUALSORTINDEX FROM ZIMAGE I " +
			                                        "LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES P ON P.ZIMAGE = I.Z_PK AND P.ZCOLLECTION = {1} WHERE I.Z_PK = {0}";

			/// <summary>
			/// Positions here must match the rows the queries return: the ZIMAGE columns that I.*
			/// expands to, then the two appended columns. There are 59 names, so ZIMAGEFILENAME is
			/// 3 and ZMANUALSORTINDEX is 58; one name out of step shifts the ordinal of every
			/// column after it.
			/// </summary>
			private static readonly string[] s_columns =
			{
				"Z_PK", "Z_ENT", "Z_OPT", "ZIMAGEFILENAME", "ZIMAGELOCATION", "ZDISPLAYNAME", "ZISTRASHED", "ZISINSIDECATALOG",
				"ZIMAGECLASSIFICATION", "ZWIDTH", "ZHEIGHT", "ZEXP_DRIVEMODE", "ZEXP_FOCALLENGTH", "ZEXP_EXPOSUREPROG",
				"ZEXP_FLASHMODE", "ZEXP_WHITEBALANCE", "ZEXP_METERINGMODE", "ZEXP_FORMAT", "ZEXP_EXPOSURECOMPENSATION",
				"ZEXP_FLASHCOMPENSATION", "ZEXP_COLORSPACE", "ZEXP_APERTURE", "ZEXP_SHUTTERSPEED", "ZEXP_EXPOSUREMODE",
				"ZEXP_DATE", "ZCAMERA_SOFTWARE", "ZCAMERA_SERIAL", "ZCAMERA_FIRMWARE", "ZCAMERA_MODEL", "ZCAMERA_MAKE",
				"ZCAMERA_OWNER", "ZCAMERA_LENS", "ZMULTISHOT_SEQUENCEID", "ZMULTISHOT_TYPE", "ZMULTISHOT_COUNT",
				"ZMULTISHOT_TOTAL", "ZFILE_SIZE", "ZEXP_ISO", "ZIMAGEUUID", "ZIMPORTDATE", "ZSIDECARPATH", "ZAUTHOR",
				"ZBITMAPHASH", "ZVERSION", "ZSETTINGSMODIFIEDDATE", "ZRAWMETADATAMODIFICATIONDATE",
				"ZXMPMETADATAMODIFICATIONDATE", "ZPIXELWIDTH", "ZPIXELHEIGHT", "ZINDEX", "ZRAWFILEFULLHASH",
				"ZRAWFILEQUICKHASH", "ZRAWFILEHASHDATE", "ZGPSALTITUDE", "ZGPSLATITUDE", "ZGPSLONGITUDE", "ZMETADATA",
				"ZCOLLAPSED", "ZMANUALSORTINDEX"
			};

			public static string GetImageDataSqlQueryString(long argImageId)
			{
				// The id is written into the SQL text itself rather than bound as a parameter.
				return string.Format(c_select, argImageId);
			}

			public static string GetImageDataWithCollectionLinkDataSqlQueryString(long argImageId, long argCollectionId)
			{
				return string.Format(c_selectWithLink, argImageId, argCollectionId);
			}

			/// <summary>
			/// The column's place in the rows these queries give (the table's columns in schema order).
			/// </summary>
			public static int GetOrdinalForColumnName(string argColumnName)
			{
				// Array.IndexOf gives -1 for a name that is not in the list, which is no valid
				// reader position; "Z_ENT", for example, gives 1.
				return Array.IndexOf(s_columns, argColumnName);
			}
		}

		/// <summary>
		/// The variant rows: every ZVARIANT column.
		/// </summary>
		internal static class FetchVariantDataQueryInfo
		{
			public static string GetVariantDataByDatabaseIdSqlQueryString(long argVariantId)
			{
				return "SELECT * FROM ZVARIANT WHERE Z_PK = " + argVariantId;
			}

			public static string GetVariantDataForImageSqlQueryString(long argImageId)
			{
				// ORDER BY ZINDEX returns the variants in their index order within the image; the
				// variant reader reads its columns by name, so SELECT * needs no ordinal table.
				return "SELECT * FROM ZVARIANT WHERE ZIMAGE = " + argImageId + " ORDER BY ZINDEX";
			}
		}

		/// <summary>
		/// The layer rows, as the layer commands select them: the columns in their select lists' order.
		/// </summary>
		internal static class FetchVariantLayerDataQueryInfo
		{
			private static readonly string[] s_leadingColumns = { "Z_ENT", "Z_PK", "ZINDEX", "ZMETADATA", "ZVARIANT" };

			public static int GetOrdinalForColumnName(string argColumnName)
			{
				// Only these five names resolve; any other column name gives -1.
				return Array.IndexOf(s_leadingColumns, argColumnName);
			}
		}

		private readonly PersistencyLayerCommands m_commands;
		/// <summary>
		/// Keyed by variant database id. Each tuple's Item1 is the variant's index within the
		/// image, used for ordering, and Item2 is the variant data. ConcurrentDictionary lets
		/// TryAdd run from several threads while the values are being read, without a lock.
		/// </summary>
		private readonly ConcurrentDictionary<long, Tuple<long, DatabaseVariantData>> m_variants = new ConcurrentDictionary<long, Tuple<long, DatabaseVariantData>>();

		public DatabaseImageData(PersistencyLayerCommands argCommands, SQLiteDataReader argReader, OrdinalsProvider argOrdinals)
		{
			m_commands = argCommands;
			// Looks the column up by name through the ordinals provider and reads the value at the
			// position it returns; every read below goes through it.
			object Value(string argColumn) => argReader.GetValue(argOrdinals.Get(argColumn));

			ImageFileName = PersistencyLayerCommandsBase.GetString(Value("ZIMAGEFILENAME"));
			ImageLocationPK = PersistencyLayerCommandsBase.GetInt(Value("ZIMAGELOCATION"));
			DisplayName = PersistencyLayerCommandsBase.GetString(Value("ZDISPLAYNAME"));
			IsImageTrashed = PersistencyLayerCommandsBase.GetBool(Value("ZISTRASHED"));
			IsDocumentManaged = PersistencyLayerCommandsBase.GetBool(Value("ZISINSIDECATALOG"));
			// The classification is read as a long, 0 when NULL, and then cast to uint; in an
			// unchecked context the cast keeps the low 32 bits, so a stored 5 gives mask 5.
			ImageClassificationMask = (uint)PersistencyLayerCommandsBase.GetInt(Value("ZIMAGECLASSIFICATION"), 0);
			// Width and height stay null when their columns are NULL rather than defaulting to 0.
			ImageWidth = PersistencyLayerCommandsBase.GetNullableInt(Value("ZWIDTH"));
			ImageHeight = PersistencyLayerCommandsBase.GetNullableInt(Value("ZHEIGHT"));
			// The pixel sizes are read as single-precision values and widened into the double?
			// properties.
			PixelWidth = PersistencyLayerCommandsBase.GetNullableSingle(Value("ZPIXELWIDTH"));
			PixelHeight = PersistencyLayerCommandsBase.GetNullableSingle(Value("ZPIXELHEIGHT"));
			ImageUUID = PersistencyLayerCommandsBase.GetString(Value("ZIMAGEUUID"));
			ImportDate = PersistencyLayerCommandsBase.GetNullableDate(Value("ZIMPORTDATE"));
			SideCarPath = PersistencyLayerCommandsBase.GetString(Value("ZSIDECARPATH"));
			Author = PersistencyLayerCommandsBase.GetString(Value("ZAUTHOR"));
			BitmapHash = PersistencyLayerCommandsBase.GetString(Value("ZBITMAPHASH"));
			Version = PersistencyLayerCommandsBase.GetInt(Value("ZVERSION"), 0);
			SettingsModifiedDate = PersistencyLayerCommandsBase.GetNullableDate(Value("ZSETTINGSMODIFIEDDATE"));
			RawMetadataModifiedDate = PersistencyLayerCommandsBase.GetNullableDate(Value("ZRAWMETADATAMODIFICATIONDATE"));
			XmpMetadataModifiedDate = PersistencyLayerCommandsBase.GetNullableDate(Value("ZXMPMETADATAMODIFICATIONDATE"));
			Index = PersistencyLayerCommandsBase.GetInt(Value("ZINDEX"), 0);
			RawFileFullHash = PersistencyLayerCommandsBase.GetString(Value("ZRAWFILEFULLHASH"));
			RawFileQuickHash = PersistencyLayerCommandsBase.GetString(Value("ZRAWFILEQUICKHASH"));
			RawFileHashDate = PersistencyLayerCommandsBase.GetNullableDate(Value("ZRAWFILEHASHDATE"));
			GpsAltitude = PersistencyLayerCommandsBase.GetString(Value("ZGPSALTITUDE"));
			GpsLatitude = PersistencyLayerCommandsBase.GetString(Value("ZGPSLATITUDE"));
			GpsLongitude = PersistencyLayerCommandsBase.GetString(Value("ZGPSLONGITUDE"));
			// Only the metadata row's key is kept, and ImageMetadata itself is not filled here.
			// Z_PK is not read either, so ImageDatabaseID and ImageCrossPlatformPath keep their
			// defaults until the caller sets them.
			ImageMetadataID = PersistencyLayerCommandsBase.GetInt(Value("ZMETADATA"));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string ImageFileName { get; set; }
		public long ImageLocationPK { get; set; }
		public CrossPlatformPath ImageCrossPlatformPath { get; set; }
		public long ImageMetadataID { get; set; }
		public long ImageDatabaseID { get; set; }
		public double? PixelHeight { get; set; }
		public double? PixelWidth { get; set; }
		public DateTime? ImportDate { get; set; }
		public DateTime? XmpMetadataModifiedDate { get; set; }
		public long Version { get; set; }
		public DateTime? SettingsModifiedDate { get; set; }
		public DateTime? RawMetadataModifiedDate { get; set; }
		public long Index { get; set; }
		public string ImageUUID { get; set; }
		public long? ImageWidth { get; set; }
		public long? ImageHeight { get; set; }
		public string Author { get; set; }
		public string SideCarPath { get; set; }
		public string BitmapHash { get; set; }
		public string DisplayName { get; set; }
		public bool IsDocumentManaged { get; set; }
		public uint ImageClassificationMask { get; set; }
		public bool IsImageTrashed { get; set; }
		public string RawFileFullHash { get; set; }
		public string RawFileQuickHash { get; set; }
		public DateTime? RawFileHashDate { get; set; }
		public string GpsAltitude { get; set; }
		public string GpsLatitude { get; set; }
		public string GpsLongitude { get; set; }

		/// <summary>
		/// The image's metadata columns, by info block key and model property name.
		/// </summary>
		public IPropertySet ImageMetadata { get; set; }

		public IPropertySet Metadata => ImageMetadata;

		/// <summary>
		/// Only LoadFully sets this, whereas IsPartiallyLoaded below can also be set from outside.
		/// </summary>
		public bool IsFullyLoaded { get; private set; }

		public bool IsPartiallyLoaded { get; set; }

		/// <summary>
		/// The variants by database id, each with its index in the image.
		/// </summary>
		public IReadOnlyDictionary<long, Tuple<long, DatabaseVariantData>> Variants => m_variants;

		/// <summary>
		/// Each read builds a new list of the variants ordered by index, so indexes 2, 0 and 1 come
		/// out as 0, 1, 2. The list is a snapshot: a variant added during a load is not picked up
		/// until the next read.
		/// </summary>
		public IEnumerable<ILoadVariantSettings> VariantSettingsLoader =>
			m_variants.Values.OrderBy(v => v.Item1).Select(v => (ILoadVariantSettings)v.Item2).ToList();

		public bool TryAddVariants(long argVariantId, Tuple<long, DatabaseVariantData> argVariant)
		{
			// Returns false and keeps the first entry when the variant id is already present.
			return m_variants.TryAdd(argVariantId, argVariant);
		}

		/// <summary>
		/// Loads every variant's settings from its layers into the image's settings.
		/// </summary>
		public ImageSettings LoadFully(IImage image, ImageSettings settings)
		{
			// With no settings passed in, a new ImageSettings is made from the image's undo
			// manager, so the image must implement IUndo or the cast throws InvalidCastException.
			var result = settings ?? new ImageSettings(((IUndo)image).UndoManager);
			// Clearing first lets a passed or earlier-loaded settings object be filled again
			// without the variants being added twice.
			result.Variants.Clear();
			foreach (var loader in VariantSettingsLoader)
			{
				// Each variant must load before its VariantSettings is read, because loading is
				// what creates that settings object.
				loader.LoadFully();
				result.Variants.Add(loader.VariantSettings);
			}

			result.BitmapHash = BitmapHash;
			IsFullyLoaded = true;
			// The flag is set before the event is raised, so handlers read true.
			OnPropertyChanged(nameof(IsFullyLoaded));
			return result;
		}

		/// <summary>
		/// Loads the variants' combined settings only (what thumbnails and filters need).
		/// </summary>
		public ImageSettings LoadPartially(IImage image)
		{
			// This is always a fresh ImageSettings, so no clearing is needed; an image without
			// variants still gets one, with an empty variant list.
			var result = new ImageSettings(((IUndo)image).UndoManager);
			foreach (var loader in VariantSettingsLoader)
			{
				loader.LoadPartially();
				result.Variants.Add(loader.VariantSettings);
			}

			result.BitmapHash = BitmapHash;
			IsPartiallyLoaded = true;
			OnPropertyChanged(nameof(IsPartiallyLoaded));
			return result;
		}

		public void Dispose()
		{
			// Disposes the data of every variant; the dictionary keeps its entries.
			foreach (var variant in m_variants.Values)
			{
				variant.Item2.Dispose();
			}
		}

		private void OnPropertyChanged(string argName)
		{
			// The null-conditional call skips raising the event when nothing is subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argName));
		}
	}
}
