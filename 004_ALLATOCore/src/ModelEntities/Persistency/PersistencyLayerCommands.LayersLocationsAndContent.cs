/*
 * Reads and writes the SQLite catalog's variant layers, path locations, sidecar entries and
 * collection image content, turning rows into DatabaseVariantLayerData, PathLocationEntry,
 * SideCarEntry and ImageRelatedData objects. LoadShallowIntoVariantSettings drives layer loading:
 * it reads the combined and local-adjustment layers in one query, then calls VariantDataLoadFull
 * for the style stack, and every layer row goes through ReadDatabaseVariantLayerData, which runs a
 * second query for its metadata row. The image loaders are lazy iterators over mConn, so their SQL
 * runs only while the caller enumerates them. Insert commands that are shared or cloned are
 * executed under a lock on their connection object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.LocalAdjustments;
using ALLATO.ModelEntities;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Persistency
{
	internal partial class PersistencyLayerCommands : PersistencyLayerCommandsBase
	{
		#region Sql Commands
		
		/// <summary>
		/// Takes a command from the reusable list held in the field's Value slot, creating that
		/// list on first use with the construct method as its factory. The caller owns the returned
		/// wrapper and disposes it, as VariantDataLoadFull does with using.
		/// </summary>
		private ReusableObjectList<SQLiteCommand>.ReusableObjectWrapper GetAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerQueryString(SQLiteConnection argConnection, long argDatabaseId, long argCombinedLayerPk)
		{
			if (m_getAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerSqlCommandReusablesList.Value == null)
				m_getAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerSqlCommandReusablesList.Value = new ReusableObjectList<SQLiteCommand>(ConstructgetAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerSqlCommand);

			ReusableObjectList<SQLiteCommand>.ReusableObjectWrapper result = m_getAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerSqlCommandReusablesList.Value.GetOrCreateObject();
			// Connection and both positional parameters are rebound on every call because the
			// command may have been used by an earlier call: index 0 takes the variant id and
			// index 1 takes the combined layer's pk.
			result.Object.Connection = argConnection;
			result.Object.Parameters[0].Value = argDatabaseId;
			result.Object.Parameters[1].Value = argCombinedLayerPk;
			return result;
		}


		/// <summary>
		/// Returns the layer rows the query yields for variant argDatabaseId, each read through
		/// ReadDatabaseVariantLayerData without defaults. A row that reads as null is logged and
		/// skipped, so the list can be shorter than the row count.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "<Pending>")]
		[ItemNotNull]
		[NotNull]
		public List<DatabaseVariantLayerData> VariantDataLoadFull(long argDatabaseId, long argCombinedLayerPk)
		{
			var result = new List<DatabaseVariantLayerData>();

			DatabaseVariantLayerData variantLayerData;

			// With a closed connection no query runs and the empty list is returned.
			if (mConn.State != ConnectionState.Closed)
			{
				using (ReusableObjectList<SQLiteCommand>.ReusableObjectWrapper selectVariantLayers = GetAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerQueryString(mConn, argDatabaseId, argCombinedLayerPk))
				using (SQLiteDataReader variantLayerReader = selectVariantLayers.Object.CO_ExecuteReader())
				{
					while (variantLayerReader.Read())
					{
						variantLayerData = ReadDatabaseVariantLayerData(variantLayerReader);
						if (variantLayerData != null)
						{
							result.Add(variantLayerData);
						}
						else
						{
							Log.LogLineAndDebugFail(string.Format("The variant layer could not be loaded for some reason. Variant ID:{0}", argDatabaseId));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Walks one result set. A row whose Z_ENT is 20 becomes the combined layer, read on top of
		/// argCombinedLayerDefaultValues. Rows of the local adjustments, local adjustments style or
		/// clone entities become CoreLocalAdjustmentsLayer objects, and all other rows are read and
		/// then dropped. The variant's style stack is then loaded by a second query through
		/// VariantDataLoadFull.
		/// </summary>
		internal void LoadShallowIntoVariantSettings(long argCombinedLayerPk, IPropertySet argCombinedLayerDefaultValues, long argDatabaseId, VariantSettings argVariantSettings)
		{
			DatabaseVariantLayerData combinedLayerData = null;
			LocalAdjustmentsLayerCollection layerTree = null;
			
			if (mConn.State != ConnectionState.Closed)
			{
				using (ReusableObjectList<SQLiteCommand>.ReusableObjectWrapper selectVariantLayers = GetVariantCombinedClonedAndLocalAdjLayer(mConn, argCombinedLayerPk, argDatabaseId))
				using (SQLiteDataReader variantLayerReader = selectVariantLayers.Object.CO_ExecuteReader())
				{
					while (variantLayerReader.Read())
					{
						// Z_ENT is found by ordinal through FetchVariantLayerDataQueryInfo; a null
						// value gives -1, which never equals 20.
						if (GetInt(variantLayerReader[DatabaseImageData.FetchVariantLayerDataQueryInfo.GetOrdinalForColumnName("Z_ENT")], -1) == 20)
						{
							combinedLayerData = ReadDatabaseVariantLayerData(variantLayerReader, argCombinedLayerDefaultValues);
							// A failed combined-layer read aborts the whole load rather than
							// falling back to the computed combination below.
							if (combinedLayerData == null)
								throw new Exception("The combined layer could not be loaded");
						}
						else
						{
							var variantLayerData = ReadDatabaseVariantLayerData(variantLayerReader);

							if (variantLayerData != null)
							{
								CoreLocalAdjustmentsLayer layer = null;
								if (variantLayerData.EntityID == GetEntityID(ctLocalAdjustmentsLayer) ||
									variantLayerData.EntityID == GetEntityID(ctLocalAdjustmentsStyleLayer) ||
									variantLayerData.EntityID == GetEntityID(ctCloneLayer))
								{
									// These layer kinds cannot be built without their mask, so a
									// row lacking the LocalAdjustmentsMask value throws instead of
									// being skipped.
									if (!variantLayerData.TryGetValue("LocalAdjustmentsMask", out LocalAdjustmentsMask mask))
									{
										throw new InvalidOperationException($"Layer is missing mask when loading layers from database. Layer.DatabaseID: {variantLayerData.DatabaseID} Layer.EntityID: {variantLayerData.EntityID} ");
									}

									layer = CoreLocalAdjustmentsLayerFactory.CreateWithProperties(mask, variantLayerData);
									// The row's Z_PK is copied onto the layer so the layer keeps
									// its database identity.
									layer.DatabaseId = variantLayerData.DatabaseID;
								}

								if (layer != null)
								{
									// The collection is created only on the first matching layer,
									// so it stays null when no such layer exists.
									layerTree = layerTree ?? new LocalAdjustmentsLayerCollection();
									layerTree.AddWithNoUndo(layer, true);
								}
							}
						}
					}
				}
			}

			if (combinedLayerData != null)
				argVariantSettings.SetCombined(combinedLayerData);
			else
			{
				// With no combined row, the combined values are computed from the settings' own
				// defaults merged with their adjustments.
				var defaults = argVariantSettings.GetDefaults(false);
				var adjustments = argVariantSettings.GetAdjustments(false);
				argVariantSettings.SetCombined(PropertySet.CombineValues(defaults, adjustments));
			}

			// Existing LocalAdjustmentsLayers are replaced only when at least one layer was read;
			// otherwise they are left as they were.
			if (layerTree != null)
				argVariantSettings.LocalAdjustmentsLayers = layerTree;

			// The style layer rows are the variant's style stack, in the order they were written.
			argVariantSettings.SetStyles(VariantDataLoadFull(argDatabaseId, argCombinedLayerPk).Where(l => l.EntityID == GetEntityID(ctVariantStyleLayer))
				.Select(l => Style.StyleFromPropertySet(l, argVariantSettings.ProcessingEngine, StyleOrigins.ContainedInVariant)), true);
		}

		/// <summary>
		/// Builds the single-parameter lookup of one ZVARIANTMETADATA row by Z_PK.
		/// ReadDatabaseVariantLayerData creates it once per Value slot and then reuses it.
		/// </summary>
		[NotNull]
		private static SQLiteCommand CreateSelectMetadataCommand()
		{
			var command = SQLiteCommandFactory.create(@"SELECT * FROM ZVARIANTMETADATA WHERE Z_PK = @Z_PK");
			command.Parameters.Add("Z_PK", DbType.Int64);
			return command;
		}

		/// <summary>
		/// Builds a DatabaseVariantLayerData named after the row's entity. Default values are
		/// copied first, so the columns listed in VariantFields then overwrite them. A second query
		/// on ZVARIANTMETADATA by the row's ZMETADATA id fills the metadata values; if that query
		/// returns no row, the metadata is left unset. A null Z_PK column gives a DatabaseID of -1.
		/// </summary>
		private DatabaseVariantLayerData ReadDatabaseVariantLayerData(SQLiteDataReader argVariantLayerReader, IReadOnlyPropertySet argDefaultValues = null)
		{
			if (argVariantLayerReader == null)
				throw new ArgumentNullException(nameof(argVariantLayerReader));

			var entityId = GetInt(argVariantLayerReader[DatabaseImageData.FetchVariantLayerDataQueryInfo.GetOrdinalForColumnName("Z_ENT")], -1);
			var metadataId = GetInt(argVariantLayerReader[DatabaseImageData.FetchVariantLayerDataQueryInfo.GetOrdinalForColumnName("ZMETADATA")], -1);
			var data = new DatabaseVariantLayerData(GetEntityName(entityId))
			{
				DatabaseID = GetInt(argVariantLayerReader[DatabaseImageData.FetchVariantLayerDataQueryInfo.GetOrdinalForColumnName("Z_PK")], -1),
				EntityID = entityId,
			};

			if (argDefaultValues != null)
				data.SetValues(argDefaultValues.GetValues(argDefaultValues.GetSetKeys().ToArray()));

			data.SetValuesFromReader(argVariantLayerReader, VariantFields);

			if (m_selectMetadataCommand.Value == null)
				m_selectMetadataCommand.Value = CreateSelectMetadataCommand();

			// The metadata command runs on Connection, not on the reader's command, and is rebound
			// before every execution because it is reused.
			m_selectMetadataCommand.Value.Connection = Connection;
			// A null ZMETADATA column arrives here as -1.
			m_selectMetadataCommand.Value.Parameters[0].Value = metadataId;

			using (SQLiteDataReader sqliteMetadataDataReader = m_selectMetadataCommand.Value.CO_ExecuteReader())
			{
				if (sqliteMetadataDataReader.Read())
				{
					data.SetMetadataValuesFromReader(sqliteMetadataDataReader, VariantMetadataFields);
				}
			}

			return data;
		}

		/// <summary>
		/// Reads every path location row into a PathLocationEntry resolved against
		/// argDocumentFolderPath. The whole result set is read before returning, and because the
		/// result is a ConcurrentBag, row order is not preserved.
		/// </summary>
		internal IEnumerable<PathLocationEntry> SelectPathLocations([GARTARO.ResharperAnnotations.CanBeNull] string argDocumentFolderPath)
		{
			var result = new ConcurrentBag<PathLocationEntry>();

			// A clone per call: folder collections fill on several workers at once, and two readers
			// on one prepared command throw "DataReader already active".
			using (var cmd = (SQLiteCommand)m_selectPathLocations.Clone())
			using (SQLiteDataReader reader = cmd.CO_ExecuteReader())
			{
				while (reader.Read())
				{
					var pk       = (int)GetInt(reader["Z_PK"], -1);
					var winRoots = GetString(reader["ZWINROOT"]);
					var macRoots = GetString(reader["ZMACROOT"]);
					var relPath  = GetString(reader["ZRELATIVEPATH"]);
					var isRel    = GetBool(reader["ZISRELATIVE"]);
					var volume   = GetString(reader["ZVOLUME"]);
					var winAttr  = GetString(reader["ZWINATTRIBUTE"]);

					// Every entry gets the same document folder path, which may be null.
					var entry = new PathLocationEntry(pk, winRoots, macRoots, relPath, isRel, volume, winAttr, argDocumentFolderPath);
					
					result.Add(entry);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the pk of an already stored location that matches cpp; otherwise it inserts a
		/// row and registers the new entry in the data store. The lookup and the insert share one
		/// lock on the cloned command's connection, so two callers adding the same path under that
		/// lock cannot both insert it.
		/// </summary>
		internal long AddNewPathLocation(CrossPlatformPath cpp, DatabasePathLocationDataStore databasePathLocationDataStore, [GARTARO.ResharperAnnotations.CanBeNull] string argDocumentFolderPath)
		{
			using (var cmd = (SQLiteCommand)m_insertPathLocation.Clone())
			{
				cpp.GetPersistencyData(out string windowsRoot, out string macRoots, out string relPath, out string alsoWindowsRoots, out string winVolume, out bool isRelative, out string volume, out string winAttr);

				cmd.Parameters["Z_ENT"].Value         = GetEntityID(ctPathLocation);
				cmd.Parameters["ZWINROOT"].Value      = windowsRoot;
				// Mac roots are stored with forward slashes whatever the platform; on Windows, for
				// example, "a\b" is written as "a/b".
				cmd.Parameters["ZMACROOT"].Value      = macRoots.Replace(Path.DirectorySeparatorChar, '/');
				cmd.Parameters["ZRELATIVEPATH"].Value = relPath;
				// The flag is stored as an integer, 1 or 0.
				cmd.Parameters["ZISRELATIVE"].Value   = isRelative ? 1 : 0;
				cmd.Parameters["ZVOLUME"].Value       = volume;
				cmd.Parameters["ZWINATTRIBUTE"].Value = winAttr;

				long result;
				lock (cmd.Connection)
				{
					// The existing-match check runs inside the lock, so a location added by
					// another thread between the clone and this point is still found.
					var match = databasePathLocationDataStore.FromCrossPlatformPath(cpp);
					if (match != null)
						return match.PK;

					// The scalar from the insert is taken as the new row's pk and must be a long
					// for this cast.
					result = (long)cmd.CO_ExecuteScalar(this);

					var newPath = new PathLocationEntry(result, windowsRoot, macRoots, relPath, isRelative, volume, winAttr, argDocumentFolderPath);
					databasePathLocationDataStore.Locations.Add(newPath);
				}

				return result;
			}
		}
		#endregion
		#region sidecars
		/// <summary>
		/// m_insertSidecar is one shared command instance, so its parameters are set and executed
		/// under a lock on its connection to keep concurrent calls from mixing values. If the
		/// insert yields no scalar, the error is logged and the returned entry carries pk -1.
		/// </summary>
		internal SideCarEntry AddSideCarEntry(string argHash, string argRelativePath, string argDisplayName, SideCarEntry.SideCarType argType)
		{
			object newPK;
			lock (m_insertSidecar.Connection)
			{
				// Z_ENT is written as the fixed value 29 for every sidecar row.
				m_insertSidecar.Parameters["Z_ENT"].Value = 29;
				m_insertSidecar.Parameters["ZNAME"].Value = argRelativePath;
				m_insertSidecar.Parameters["ZDISPLAYNAME"].Value = argDisplayName;
				m_insertSidecar.Parameters["ZTYPE"].Value = (int)argType;
				m_insertSidecar.Parameters["ZFILEHASH"].Value = argHash;
				newPK = m_insertSidecar.CO_ExecuteScalar(this);
			}

			if (newPK == null)
			{
				Log.LogLineAndDebugFail("Error: AddSideCarEntry failed - newPK is null");
				newPK = -1L;
			}

			return new SideCarEntry((long)newPK, argHash, argRelativePath, argDisplayName, argType);
		}

		/// <summary>
		/// Returns the raw scalar from the shared count command unconverted, leaving its type to
		/// the caller.
		/// </summary>
		internal object CountSidecarReferences(long argSidecarId)
		{
			m_countSidecarReference.Parameters["Z_PK"].Value = argSidecarId;
			return m_countSidecarReference.CO_ExecuteScalar(this);
		}

		internal void RemoveSideCars(long sideCarID)
		{
			m_deleteSidecar.Parameters["Z_PK"].Value = sideCarID;
			m_deleteSidecar.CO_ExecuteNonQuery(this);
		}

		/// <summary>
		/// Reads every sidecar row from the shared select command into a ConcurrentBag, so the
		/// result is complete before return but unordered.
		/// </summary>
		internal IEnumerable<SideCarEntry> SelectSidecars()
		{
			var result = new ConcurrentBag<SideCarEntry>();

			using (SQLiteDataReader reader = m_selectSidecars.CO_ExecuteReader())
			{
				while (reader.Read())
				{
					var pk           = (int)GetInt(reader["Z_PK"], -1);
					var relativePath = GetString(reader["ZNAME"]);
					var displayName = GetString(reader["ZDISPLAYNAME"]);
					// A null ZTYPE becomes -1 and is cast to SideCarType as it is.
					var type         = (SideCarEntry.SideCarType)(int)GetInt(reader["ZTYPE"], -1);
					var hash         = GetString(reader["ZFILEHASH"]);

					var entry = new SideCarEntry(pk, hash, relativePath, displayName, type);
					result.Add(entry);
				}
			}

			return result;
		}
		#endregion

		/// <summary>
		/// Lazy iterator: nothing below runs, argument checks included, until the caller first
		/// enumerates. Unless argForceLoad is set, variant ids already present in
		/// argVariantDatabaseIdLUT are dropped. The query is then chosen by collection kind, and
		/// one ImageRelatedData is yielded for each distinct image, fetched through a second
		/// per-image query.
		/// </summary>
		internal IEnumerable<ImageRelatedData> LoadPartialContentForCollection([NotNull] Collection argCollection, [NotNull] List<long> argVariantIdList, CancellationToken argAbort, HashSet<long> argVariantDatabaseIdLUT, bool argForceLoad = false)
		{
			string sql = null;

			IEnumerable<long> loadToVariants = argForceLoad
				? argVariantIdList
				: from x in argVariantIdList where !argVariantDatabaseIdLUT.Contains(x) select x;

			// Duplicates collapse here; for example, ids [5, 5, 7] become the list "5,7" placed in
			// IN ({0}).
			var variantIDs = new HashSet<long>(loadToVariants);

			long collectionId = argCollection.DatabaseID;
			// A collection without a project uses project id 1 for the smart-collection filter.
			long projectId = argCollection.Project != null ? ((IPersistencyCollection)argCollection.Project).DatabaseID : 1;

			if (!variantIDs.Any())
				yield break;

			sql = @"SELECT ZI.ROWID IMAGEROWID, ZV.ROWID VARIANTROWID
                         FROM ZIMAGE ZI, ZVARIANT ZV
                         WHERE
                         ZI.Z_PK = ZV.ZIMAGE 
                         AND ZV.Z_PK IN ({0})";

			// The all-images and trash queries select no stack columns, unlike the stack join in
			// the last branch.
			if (argCollection is ICatalogAllImagesCollection)
			{
				sql += @" AND (ZI.ZISTRASHED != 1 OR ZI.ZISTRASHED is NULL)";
				#pragma warning disable CA1305
				sql = string.Format(sql, string.Join(",", variantIDs));
			}
			else if (argCollection is ITrashCollection)
			{
				sql += @" AND (ZI.ZISTRASHED = 1)";
				#pragma warning disable CA1305
				sql = string.Format(sql, string.Join(",", variantIDs));
			}
			else
			{
				sql = @"SELECT ZI.ROWID IMAGEROWID, ZV.ROWID VARIANTROWID, ZS.Z_PK STACKROWID, ZS.ZOUTLINE STACKOUTLINE, ZS.ZSORTORDER STACKSORTORDER, ZS.ZPICKEDIMAGE STACKPICKEDIMAGE, ZS.ZCOLLECTION COLLECTIONROWID
                         FROM ZSTACK ZS, ZSTACKIMAGELINK ZII, ZIMAGE ZI, ZVARIANT ZV
                         WHERE
                         ZII.ZSTACK = ZS.Z_PK 
                         AND ZII.ZIMAGE = ZI.Z_PK 
                         AND ZI.Z_PK = ZV.ZIMAGE 
                         AND (ZI.ZISTRASHED != 1 OR ZI.ZISTRASHED is NULL) 
                         AND ZV.Z_PK IN ({0})";

				if (argCollection is ISmartCollection)
				{
					// Smart collections take images from stacks of any collection in the owning
					// project.
					sql += @" AND ZS.ZCOLLECTION IN (SELECT Z_PK FROM ZCOLLECTION where ZPROJECT = {1})";
					#pragma warning disable CA1305
					sql = string.Format(sql, string.Join(",", variantIDs), projectId);
				}
				else if (argCollection is ProjectCollectionBase)
				{
					// Project collections use their own DatabaseID as the ZPROJECT value.
					sql += @" AND ZS.ZCOLLECTION IN (SELECT Z_PK FROM ZCOLLECTION where ZPROJECT = {1})";
					#pragma warning disable CA1305
					sql = string.Format(sql, string.Join(",", variantIDs), argCollection.DatabaseID);
				}
				else
				{
					// Every other collection keeps only stack rows whose ZCOLLECTION equals this
					// collection's id.
					sql += @" AND ZCOLLECTION = {1}";
					#pragma warning disable CA1305
					sql = string.Format(sql, string.Join(",", variantIDs), collectionId);
				}
			}

			SQLiteCommand command = SQLiteCommandFactory.create(sql, mConn);

			var loadedImages = new List<long>();

			using (command)
			using (var reader = command.CO_ExecuteReader())
			{
				// The stack ordinals are looked up only when stack data is read.
				bool retrieveStackData = ((IPersistencyCollection)argCollection).ShouldPersistStacks;
				int imgRowIdOrdinal = reader.GetOrdinal("IMAGEROWID");
				// The -1 placeholders are never read, because the stack columns are used only when
				// retrieveStackData is true.
				int stackOutlineOrdinal = retrieveStackData ? reader.GetOrdinal("STACKOUTLINE") : -1;
				int stackSortOrderOrdinal = retrieveStackData ? reader.GetOrdinal("STACKSORTORDER") : -1;
				int stackPickedImageOrdinal = retrieveStackData ? reader.GetOrdinal("STACKPICKEDIMAGE") : -1;
				int stackRowIdOrdinal = retrieveStackData ? reader.GetOrdinal("STACKROWID") : -1;
				OrdinalsProvider imageOrdinals = null;
				// The loop also ends when the connection is closed between yields or when
				// cancellation is requested; the images already yielded stay yielded.
				while (mConn != null && mConn.State == ConnectionState.Open && reader.Read())
				{
					if (argAbort.IsCancellationRequested)
						break;

					var imgRowId = GetInt(reader[imgRowIdOrdinal], -1);

					// The join can return one image several times, once per variant or stack link,
					// so only its first row is used. loadedImages is a List, so each Contains
					// check scans every image seen so far.
					if (!loadedImages.Contains(imgRowId))
					{
						loadedImages.Add(imgRowId);

						#pragma warning disable CA1506
						StackDatabaseData stackInfo = null;

						if (retrieveStackData)
						{
							stackInfo = new StackDatabaseData
							(
								stackRowId: GetInt(reader[stackRowIdOrdinal], -1),
								pickedImageId: GetInt(reader[stackPickedImageOrdinal], -1),
								argCollectionDatabaseId: collectionId,
								expanded: GetString(reader[stackOutlineOrdinal]) == stackExpanded,
								sortOrder: GetString(reader[stackSortOrderOrdinal])
							);
						}

						using (var fetchImage = SQLiteCommandFactory.create(DatabaseImageData.FetchImageDataQueryInfo.GetImageDataWithCollectionLinkDataSqlQueryString(imgRowId, argCollection.DatabaseID), mConn))
						{
							using (var imgReader = fetchImage.CO_ExecuteReader())
							{
								// Ordinals are taken from the first image reader and reused for
								// every later one, which relies on all fetch queries returning the
								// same column layout.
								if (imageOrdinals == null)
									imageOrdinals = new OrdinalsProvider(imgReader);

								imgReader.Read();
								var (image, collectionLink) = FetchImageAndVariantsAndImageLinkData(imgReader, imageOrdinals, imgRowId);

								// Yielding inside the usings keeps this fetch command and its
								// reader open until the caller asks for the next item.
								yield return new ImageRelatedData(image, collectionLink, stackInfo);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// With prioritized ids, the query joins variants and sorts on whether each row's variant
		/// is in the list; the boolean is 1 or 0, so DESC puts those images first. The left join
		/// supplies ZCOLLAPSED and ZMANUALSORTINDEX for this collection, or nulls when no
		/// properties row exists. The returned sequence is lazy, and argPrioritizedVariantIds is
		/// enumerated twice here, once by Any and once by Join.
		/// </summary>
		internal IEnumerable<ImageRelatedData> LoadContentForAllImagesCollectionInCatalog(long argCollectionDatabaseId, IEnumerable<long> argPrioritizedVariantIds, HashSet<long> argImageIdsToSkip)
		{
			SQLiteCommand command;

			if (argPrioritizedVariantIds.Any())
			{
				command = SQLiteCommandFactory.create($@"SELECT DISTINCT IMG.*, COLLPROP.ZCOLLAPSED, COLLPROP.ZMANUALSORTINDEX
                    FROM ZIMAGE IMG, ZVARIANT VARIANT LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES COLLPROP ON COLLPROP.ZIMAGE = IMG.Z_PK AND COLLPROP.ZCOLLECTION = @ZCOLLECTIONID
                    WHERE VARIANT.ZIMAGE = IMG.Z_PK AND (IMG.ZISTRASHED != 1 OR IMG.ZISTRASHED is NULL)
                    ORDER BY (VARIANT.Z_PK IN ({string.Join(",", argPrioritizedVariantIds)})) DESC", mConn);
			}
			else
			{
				command = SQLiteCommandFactory.create($@"SELECT IMG.*, COLLPROP.ZCOLLAPSED, COLLPROP.ZMANUALSORTINDEX
	                FROM ZIMAGE IMG LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES COLLPROP ON COLLPROP.ZIMAGE = IMG.Z_PK AND COLLPROP.ZCOLLECTION = @ZCOLLECTIONID WHERE (IMG.ZISTRASHED != 1 OR IMG.ZISTRASHED is NULL)", mConn);
			}

			command.Parameters.Add("ZCOLLECTIONID", DbType.Int64);
			command.Parameters["ZCOLLECTIONID"].Value = argCollectionDatabaseId;

			return RetrieveImageRelatedData(command, argImageIdsToSkip);
		}

		/// <summary>
		/// Clones the shared prepared command so this call's ZPROJECT value and reader are its own.
		/// Being an iterator, the clone is made on first enumeration and is disposed only after the
		/// caller enumerates to the end.
		/// </summary>
		internal IEnumerable<ImageRelatedData> LoadContentForProjectCollectionInCatalog([NotNull] IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip)
		{
			var command = (SQLiteCommand)m_selectImagesForCatalogProjectCollection.Clone();
			command.Parameters["ZPROJECT"].Value = argCollection.DatabaseID;

			foreach (ImageRelatedData imageAndCollectionLink in ReadImageRelatedSQLDataWithStacks(argCollection, command, argImageIdsToSkip))
			{
				yield return imageAndCollectionLink;
			}

			command.Dispose();
		}

		/// <summary>
		/// Selects the non-trashed images stored in the collection's folder location, taken from
		/// the folder's DatabaseId. The collection-properties join uses the persistency data's
		/// DatabaseID.
		/// </summary>
		internal IEnumerable<ImageRelatedData> LoadContentForReferencedCollectionInCatalog([NotNull] IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip)
		{
			var command = SQLiteCommandFactory.create($@"SELECT IMG.*, COLLPROP.ZCOLLAPSED, COLLPROP.ZMANUALSORTINDEX
	                FROM ZIMAGE IMG LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES COLLPROP ON COLLPROP.ZIMAGE = IMG.Z_PK AND COLLPROP.ZCOLLECTION = @ZCOLLECTIONID WHERE IMG.ZIMAGELOCATION = @ZIMAGELOCATION AND (IMG.ZISTRASHED != 1 OR IMG.ZISTRASHED is NULL)", mConn);
			command.Parameters.Add("ZIMAGELOCATION", DbType.Int64);
			command.Parameters.Add("ZCOLLECTIONID", DbType.Int64);
			var data = argCollection.GetCollectionPersistencyData();
			var imageLocationDatabaseId = data.FolderLocationData.DatabaseId;
			command.Parameters["ZIMAGELOCATION"].Value = imageLocationDatabaseId;
			command.Parameters["ZCOLLECTIONID"].Value = data.DatabaseID;

			return RetrieveImageRelatedData(command, argImageIdsToSkip);
		}

		/// <summary>
		/// Selects every image flagged as inside the catalog, with no trash filter, joined to this
		/// collection's properties.
		/// </summary>
		internal IEnumerable<ImageRelatedData> LoadContentForInternalCollectionInCatalog([NotNull] IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip)
		{
			var command = SQLiteCommandFactory.create($@"SELECT IMG.*, COLLPROP.ZCOLLAPSED, COLLPROP.ZMANUALSORTINDEX
	                FROM ZIMAGE IMG LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES COLLPROP ON COLLPROP.ZIMAGE = IMG.Z_PK AND COLLPROP.ZCOLLECTION = @ZCOLLECTIONID WHERE IMG.ZISINSIDECATALOG = 1", mConn);
			command.Parameters.Add("ZCOLLECTIONID", DbType.Int64);
			command.Parameters["ZCOLLECTIONID"].Value = argCollection.DatabaseID;

			return RetrieveImageRelatedData(command, argImageIdsToSkip);
		}
		
		/// <summary>
		/// Runs argCommand when enumeration starts and resolves column ordinals once for the whole
		/// result set. Images whose Z_PK is in argImageIdsToSkip are passed over, and the rest are
		/// yielded without stack data. The command is disposed after the loop ends.
		/// </summary>
		private IEnumerable<ImageRelatedData> RetrieveImageRelatedData(SQLiteCommand argCommand, HashSet<long> argImageIdsToSkip)
		{
			using (var reader = argCommand.CO_ExecuteReader())
			{
				var ordinals = new OrdinalsProvider(reader);

				while (mConn != null && mConn.State == ConnectionState.Open && reader.Read())
				{
					var databasePk = GetInt(reader["Z_PK"], -1);

					if (!argImageIdsToSkip.Contains(databasePk))
					{
						var (image, collectionLink) = FetchImageAndVariantsAndImageLinkData(reader, ordinals, databasePk);

						yield return new ImageRelatedData(image, collectionLink, null);
					}
				}
			}

			argCommand.Dispose();
		}

		/// <summary>
		/// Selects only trashed images, joined to the properties of argCollection.
		/// </summary>
		internal IEnumerable<ImageRelatedData> LoadContentForTrashCatalog([NotNull] IPersistencyCollection argCollection, HashSet<long> argImageIdsToSkip)
		{
			var command = SQLiteCommandFactory.create($@"SELECT IMG.*, COLLPROP.ZCOLLAPSED, COLLPROP.ZMANUALSORTINDEX
	                FROM ZIMAGE IMG LEFT JOIN ZIMAGEINCOLLECTIONPROPERTIES COLLPROP ON COLLPROP.ZIMAGE = IMG.Z_PK AND COLLPROP.ZCOLLECTION = @ZCOLLECTIONID WHERE IMG.ZISTRASHED = 1", mConn);
			command.Parameters.Add("ZCOLLECTIONID", DbType.Int64);
			command.Parameters["ZCOLLECTIONID"].Value = argCollection.DatabaseID;

			return RetrieveImageRelatedData(command, argImageIdsToSkip);
		}
	}
}
