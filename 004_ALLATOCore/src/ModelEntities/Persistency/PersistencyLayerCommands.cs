/*
 * Computes per-category value counts for a collection's variants and loads images, their variants
 * and layer rows from the catalog's SQLite connection. For counts,
 * GetFastStatsForCategoriesForCollection resolves the collection's variant ids once and asks
 * GetFastStatsForCategoryForCollection for each category. That method gets SQL from
 * GetDatabaseQueryString, which puts a column expression and the comma-joined ids into one shared
 * template. It reads (value, count) rows, and some categories are post-processed or, for dates,
 * regrouped by day. FetchImageAndVariants reads one image row through PopulateDatabaseImageData
 * and then its variant rows through FetchVariantsData, caching column ordinals in a static shared
 * by all instances. Variant-layer queries are built once per reusable command and re-bound through
 * parameters by position.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    #region usings

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Threading;



    using global::ALLATO.ModelEntities.Filters;


    using Log = Framework.Log;
    using NotNullAttribute = GARTARO.ResharperAnnotations.NotNullAttribute;
using ALLATO.Core.Filters;
using static ALLATO.Core.Filters.BaseFilters.DateFilter;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Framework;

    #endregion

    internal partial class PersistencyLayerCommands : PersistencyLayerCommandsBase
    {
        #region Public Methods and Operators

        /// <summary>
        /// Builds a map from each requested category to its slim count entries, resolving the
        /// variant ids once and sharing them with every per-category call. Categories whose stats
        /// come back null are left out of the map rather than mapped to null. If cancellation is
        /// requested, the map built so far is returned, so callers can receive fewer keys than they
        /// asked for.
        /// </summary>
        public IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> GetFastStatsForCategoriesForCollection(
            Collection argCollection,
            IEnumerable<FilterCategoryType> argCategories,
            CancellationToken argCancellationToken)
        {
            // Ids already held on the collection are preferred, and the database lookup runs only
            // when that list is null or empty.
            IEnumerable<long> variantIds;
            if ((argCollection.VariantIds != null) && argCollection.VariantIds.Any())
            {
                variantIds = argCollection.VariantIds;
            }
            else
            {
                variantIds = this.GetVariantIdsForCollectionCore(argCollection, argCancellationToken);
            }

            // Materialised once so each category call reuses the same list instead of enumerating
            // a lazy sequence again. If the lookup returned null, this stays null, and each
            // category call then repeats the lookup itself.
            var variantIdsList = variantIds?.ToList();
            var retval = new Dictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>>();

            // Dictionary.Add below throws on a repeated key, so a category listed twice in
            // argCategories ends the loop with an exception.
            foreach (var filterCategoryType in argCategories)
            {
                var getFastStatsForCategoryForCollection = this.GetFastStatsForCategoryForCollection(
                    argCollection,
                    filterCategoryType,
                    argCancellationToken, variantIdsList);
                // Null marks a category that cannot be counted, has no ids or query, or failed,
                // and such a category gets no entry.
                if (getFastStatsForCategoryForCollection != null)
                {
                    // Special case date category. We want to group the items by day
                    if (filterCategoryType == FilterCategoryType.Date)
                    {
                        // Date rows arrive per distinct value, so the text before the first space
                        // is taken as the day in yyyy-MM-dd form and counts on the same day are
                        // summed. For example, two rows for one day with counts 3 and 4 become a
                        // single Full-comparison date entry with count 7. A null value groups
                        // under a null key and yields an entry with a null comparison set.
                        getFastStatsForCategoryForCollection =
                            getFastStatsForCategoryForCollection.GroupBy(
                                    s => ((string)s.Value)?.Split(' ')[0],
                                    (key, values) => new BaseFilterCategoryMetadataSlim(
                                        FilterCategoryType.Date,
                                        key != null
                                            ? new DateComparisonSet(
                                                DateTime.ParseExact(key, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                                                DateComparisonType.Full)
                                            : null,
                                        values.Sum(v => v.Count)))
                                .ToList();
                    }

                    retval.Add(filterCategoryType, getFastStatsForCategoryForCollection);
                }

                // Checked after each category, so one category's query runs to completion before
                // cancellation is noticed.
                if (argCancellationToken.IsCancellationRequested)
                {
                    return retval;
                }
            }

            return retval;
        }

        /// <summary>
        ///     Get "fast" data for the filters in the argCategory.  FAST counts.
        /// </summary>
        /// <param name="argCategory">the filter category for the BaseFilterCategory being populated</param>
        /// <param name="argCancellationToken"></param>
        /// <param name="argCollection"></param>
        /// <param name="argVariantIds">(optional) If we already have the variant ids, the method will just use those.</param>
        /// <returns>
        ///     Should return NULL if we had an exception when trying to get the stats. Should return
        ///     an empty enumerable if the stats for the variant are empty.
        /// </returns>
        public IEnumerable<BaseFilterCategoryMetadataSlim> GetFastStatsForCategoryForCollection(
            ICollection argCollection,
            FilterCategoryType argCategory,
            CancellationToken argCancellationToken,
            IEnumerable<long> argVariantIds = null)
        {
            // Every failure inside, including SQL errors and conversion errors, is logged and
            // turned into a null result, so callers cannot tell a failure apart from an
            // unsupported category.
            try
            {
                // Categories this collection cannot count are rejected before any id lookup or
                // query is done.
                if (!this.CanGetFastSearchStatsForCategoryForCollection(argCollection, argCategory))
                {
                    return null;
                }

                var variantIds = new List<long>();

                // Ids supplied by the caller skip the database lookup entirely.
                if (argVariantIds != null)
                {
                    variantIds = argVariantIds.ToList();
                }
                else
                {
                    variantIds = this.GetVariantIdsForCollectionCore(argCollection, argCancellationToken)?.ToList();
                }

                // A null id lookup also yields null and not an empty list.
                if (variantIds == null)
                {
                    return null;
                }

                // Ids are inlined into the SQL text. For example, ids 5, 9 and 12 become "5,9,12".
                // An empty id list joins to an empty string, so it also returns null.
                var variantIdsForSql = string.Join(",", variantIds);
                if (string.IsNullOrEmpty(variantIdsForSql))
                {
                    return null;
                }

                // A null or empty query means the category has no countable column, such as
                // Watermark or an unmatched default category.
                var query = this.GetDatabaseQueryString(variantIdsForSql, argCategory);

                if (string.IsNullOrEmpty(query))
                {
                    return null;
                }

                // For these categories the raw (value, count) pairs are collected first, and
                // FastStatsHelpers turns them into the final entries, so rows need not map
                // one-to-one to results.
                if (argCategory.CategoryFastStatsRequiresPostProcessing())
                {
                    var postProcessingRecordsReceived = new List<Tuple<object, long>>();
                    using (var cmd = SQLiteCommandFactory.create(query, this.Connection))
                    {
                        using (var reader = cmd.CO_ExecuteReader())
                        {
                            // Column 0 holds the grouped value as returned by SQLite and column 1
                            // holds its count, converted through GetInt.
                            while (reader.Read())
                            {
                                postProcessingRecordsReceived.Add(
                                    new Tuple<object, long>(
                                        reader[0],
                                        PersistencyLayerCommandsBase.GetInt(reader[1])));
                            }
                        }
                    }

                    return FastStatsHelpers.PostProcessCategoryFastStats(postProcessingRecordsReceived, argCategory);
                }

                // In the plain case each result row becomes one entry tagged with the requested
                // category, in the order the query returns them.
                var retval = new List<BaseFilterCategoryMetadataSlim>();
                using (var cmd = SQLiteCommandFactory.create(query, this.Connection))
                {
                    using (var reader = cmd.CO_ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            retval.Add(
                                new BaseFilterCategoryMetadataSlim(
                                    argCategory,
                                    reader[0],
                                    PersistencyLayerCommandsBase.GetInt(reader[1])));
                        }
                    }
                }

                return retval;
            }
            catch (Exception e)
            {
                // The category is included in the logged message, because the caller only receives
                // null.
                Log.LogException(
                    Log.TraceLevel.Error,
                    Log.TraceTag.Database,
                    e,
                    $"An exception was caught while trying to get stats for collection. Category: {argCategory}");
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Chooses the column or SQL function expression to count for a category and puts it into
        /// slot 0 of c_getCategoryStatsCommandSql, with the id list in slot 1. Returning null tells
        /// the caller that this category has no query.
        /// </summary>
        private string GetDatabaseQueryString(string argVariantIdsForSql, FilterCategoryType argCategory)
        {
            switch (argCategory)
            {
                // Exclude watermarks from category requests.
                case FilterCategoryType.Watermark:
                    // Watermark is never counted, so its stats always come back null.
                    return null;

                // We need to special case these as we need to do some custom processing when
                // constructing the key to search on to avoid overcomplicated SQL biznass.
                case FilterCategoryType.Cropped:
                    {
                        // For this and the following cases the expression text is inserted
                        // verbatim, so any function it names must be callable on the connection
                        // that runs the query.
                        var selectableQueryColumn = "ISIMAGECROPPED(ZCROP)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Modified:
                    {
                        var selectableQueryColumn = "ZISMODIFIED";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Png:
                    {
                        var selectableQueryColumn = "ISIMAGEPNG(ZEXP_FORMAT)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Raw:
                    {
                        var selectableQueryColumn = "ISIMAGERAW(ZEXP_FORMAT)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Raster:
                    {
                        var selectableQueryColumn = "ISIMAGETIFF(ZEXP_FORMAT)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Movie:
                    {
                        var selectableQueryColumn = "ISIMAGEMOVIE(ZIMAGECLASSIFICATION)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Filetype:
                    {
                        var selectableQueryColumn = "GETIMAGEEXTENSION(ZIMAGEFILENAME)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.VariantName:
                    {
                        var selectableQueryColumn = "ZDISPLAYNAME";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Place:
                    {
                        var selectableQueryColumn = "GETIMAGEPLACE(ZIMAGE_COUNTRY, ZIMAGE_STATE, ZIMAGE_CITY, ZIMAGE_LOCATION)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Date:
                    {
                        // This returns values that GetFastStatsForCategoriesForCollection later
                        // splits at the first space and parses as yyyy-MM-dd, so a change to this
                        // function's output format has to keep that prefix.
                        var selectableQueryColumn = "GETIMAGEDATE(ZEXP_DATE)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.Resolution:
                    {
                        // Unlike the other expressions, this one uses the ZI alias, so it works
                        // only while the shared template defines that alias.
                        var selectableQueryColumn = "GETIMAGEDIMENSIONS(ZI.ZWIDTH, ZI.ZHEIGHT)";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.ExposureCompensation:
                    {
                        var selectableQueryColumn = "ZEXP_EXPOSURECOMPENSATION";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                case FilterCategoryType.FlashCompensation:
                    {
                        var selectableQueryColumn = "ZEXP_FLASHCOMPENSATION";
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }

                default:
                    {
                        // Other categories are matched by name against the variant and image
                        // metadata fields, and the first match wins. Its DatabaseKey is used as a
                        // plain column.
                        var columns = VariantMetadataFields.Concat(ImageMetadataFields);
                        var categoryName = BaseFilterCategory.GetSerializableName(argCategory);
                        var categoryColumn = columns.FirstOrDefault(columnName => CompareCategoryToColumnName(categoryName, columnName));
                        // A category with no matching metadata field produces no query, and its
                        // stats come back null.
                        if (categoryColumn == null)
                        {
                            return null;
                        }

                        var selectableQueryColumn = categoryColumn.DatabaseKey;
                        return string.Format(
                            PersistencyLayerCommands.c_getCategoryStatsCommandSql,
                            selectableQueryColumn,
                            argVariantIdsForSql);
                    }
            }
        }

        /// <summary>
        /// Re-reads one variant row by database id and swaps the fresh object into argVariants,
        /// keeping the index stored with it. Any exception, including a missing argKey when the
        /// indexer below is evaluated, makes the method return null and leaves the dictionary
        /// unchanged.
        /// </summary>
        internal override DatabaseVariantData FetchVariant(
            long argKey, ConcurrentDictionary<long, Tuple<long, DatabaseVariantData>> argVariants,
            DatabaseImageData argDatabaseImageData)
        {
            try
            {
                using (var cmd = SQLiteCommandFactory.create(DatabaseImageData.FetchVariantDataQueryInfo.GetVariantDataByDatabaseIdSqlQueryString(argKey), this.mConn))
                {
                    using (var variantReader = cmd.CO_ExecuteReader())
                    {
                        variantReader.Read();
                        var v = DatabaseVariantData.ReadDatabaseVariantData(variantReader, this, this.mStylesProvider);
                        // TryUpdate replaces the entry for v.DatabaseID only if its current value
                        // still equals the one found under argKey. If another thread changed it in
                        // between, the dictionary is left as it is, but the freshly read variant
                        // is still returned.
                        argVariants.TryUpdate(v.DatabaseID, new Tuple<long, DatabaseVariantData>(v.Index, v), argVariants[argKey]);

                        return v;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the image data and its variants from the current row of a reader positioned by
        /// the caller, plus the row's collection-link flags. The reader must already be on a row,
        /// and argOrdinals must match its column layout.
        /// </summary>
        [NotNull]
        private (DatabaseImageData d, ImageCollectionLinkData l) FetchImageAndVariantsAndImageLinkData(
            SQLiteDataReader imgReader,
            OrdinalsProvider argOrdinals,
            long imgId)
        {
            var d = PopulateDatabaseImageData(imgId, imgReader, argOrdinals);

            // Variants are loaded with a separate query per image, so loading many images issues
            // one extra query each.
            FetchVariantsData(imgId, d);

            var collapsed = imgReader.GetValue(argOrdinals.Get("ZCOLLAPSED"));
            // A NULL ZCOLLAPSED counts as expanded. For example, DBNull gives isExpanded true and
            // so a link that is not collapsed, while a stored value is read through GetBool.
            var isExpanded = collapsed is DBNull || PersistencyLayerCommandsBase.GetBool(collapsed);
            var manualSortIndex = PersistencyLayerCommandsBase.GetInt(imgReader.GetValue(argOrdinals.Get("ZMANUALSORTINDEX")));

            // The link takes a collapsed flag, hence the negation of isExpanded.
            var l = new ImageCollectionLinkData(!isExpanded, manualSortIndex);
            return (d, l);
        }

        /// <summary>
        /// Loads one image by database id together with all of its variants, using the static
        /// ordinal cache for the image query's columns.
        /// </summary>
        internal override DatabaseImageData FetchImageAndVariants(long argImgDatabaseId)
        {
            using (var cmd =
                       SQLiteCommandFactory.create(DatabaseImageData.FetchImageDataQueryInfo.GetImageDataSqlQueryString(argImgDatabaseId), this.mConn))
            {
                using (var imgReader = cmd.CO_ExecuteReader())
                {
                    // The ordinals come from the first reader and are reused by every later call
                    // and instance, so this holds only while GetImageDataSqlQueryString returns
                    // the same column set for every id.
                    if (s_ordinalsForGetImageDataQuery == null)
                    {
                        s_ordinalsForGetImageDataQuery = new OrdinalsProvider(imgReader);
                    }

                    imgReader.Read();
                    // The image fields are read before the variant query runs, and the variant
                    // query reuses the same connection while this reader is still open.
                    var d = PopulateDatabaseImageData(argImgDatabaseId, imgReader, s_ordinalsForGetImageDataQuery);
                    this.FetchVariantsData(argImgDatabaseId, d);
                    return d;
                }
            }
        }

        /// <summary>
        /// Creates image data from the reader's current row, resolves its cross-platform path and
        /// attaches metadata read from the same row. The result is flagged as partially loaded.
        /// </summary>
        private DatabaseImageData PopulateDatabaseImageData(long argImgDatabaseId, SQLiteDataReader imgReader, OrdinalsProvider argOrdinals)
        {
            var d = new DatabaseImageData(this, imgReader, argOrdinals) { ImageDatabaseID = argImgDatabaseId };

            // The path is looked up from the image's location key. If the store has no entry for
            // it, ImageCrossPlatformPath is left as the constructor set it.
            var cpp = this.GetPathLocationsStore().FromID(d.ImageLocationPK);
            if (cpp != null)
            {
                d.ImageCrossPlatformPath = cpp.CrossPlatformPath;
            }

            // Flagged so that consumers know only the fields from this query are present.
            d.IsPartiallyLoaded = true;

            // Metadata is read from the same row with the instance's ImageMetadataFields, so
            // argOrdinals must also cover those columns.
            d.ImageMetadata = new DatabaseImageMetadataData(imgReader, this.ImageMetadataFields, argOrdinals);
            return d;
        }

        /// <summary>
        /// Reads every variant row of one image and adds each to argData, keyed by its database id,
        /// with the variant's index stored next to it.
        /// </summary>
        private void FetchVariantsData(long argImgDatabaseId, DatabaseImageData argData)
        {
            using (var cmd =
                       SQLiteCommandFactory.create(DatabaseImageData.FetchVariantDataQueryInfo.GetVariantDataForImageSqlQueryString(argImgDatabaseId), this.mConn))
            {
                using (var variantReader = cmd.CO_ExecuteReader())
                {
                    while (variantReader.Read())
                    {
                        // Each row is read into a DatabaseVariantData with access to this layer
                        // and the styles provider.
                        var v = DatabaseVariantData.ReadDatabaseVariantData(variantReader, this, this.mStylesProvider);
                        argData.TryAddVariants(v.DatabaseID, new Tuple<long, DatabaseVariantData>(v.Index, v));
                    }
                }
            }
        }

        /// <summary>
        /// Factory for the reusable command that fetches one combined layer by primary key together
        /// with the variant's layers whose Z_ENT is one of the two listed values. Parameters are
        /// added in the order Z_PK, VARIANT_PK, and GetVariantCombinedClonedAndLocalAdjLayer binds
        /// them by position 0 and 1.
        /// </summary>
        private static SQLiteCommand ConstructgetVariantLayerDataForCombinedClonedAndLocalAdjLayerLayerSqlCommand()
        {
            var toReturn = SQLiteCommandFactory.create(
                @"SELECT ZVL.Z_ENT, ZVL.Z_PK, ZVL.ZINDEX, ZVL.ZMETADATA, ZVL.ZVARIANT, 
                                                             ZVL.ZBRIGHTNESS, ZVL.ZBWBLUE, ZVL.ZBWCYAN, ZVL.ZBWDARKTONEHUE, 
                                                             ZVL.ZBWDARKTONESATURATION, ZVL.ZBWENABLED, ZVL.ZBWGREEN, 
                                                             ZVL.ZBWLIGHTTONEHUE, ZVL.ZBWLIGHTTONESATURATION, ZVL.ZBWMAGENTA, 
                                                             ZVL.ZBWRED, ZVL.ZBWYELLOW, ZVL.ZCANVASSIZE, ZVL.ZCLARITY, 
                                                             ZVL.ZCLARITYMETHOD, ZVL.ZCLARITYSTRUCTURE, ZVL.ZCLEANLONGEXPOSUREAMOUNT, 
                                                             ZVL.ZCNRAMOUNT, ZVL.ZCOLORBALANCE, ZVL.ZCOLORCORRECTIONS, ZVL.ZCONTRAST,
                                                             ZVL.ZCORRESPONDINGPOINTS, ZVL.ZCROP, ZVL.ZCROPOUTSIDEIMAGE, ZVL.ZENABLED, 
                                                             ZVL.ZEXPOSURE, ZVL.ZFILMCURVE, ZVL.ZFINEGRAINAMOUNT, 
                                                             ZVL.ZGEOMETRYCANVASCLIPPING, ZVL.ZGEOMETRYKEYSTONEAMOUNT, 
                                                             ZVL.ZGEOMETRYKEYSTONEASPECT, ZVL.ZGEOMETRYKEYSTONEFOCALLENGTH, 
                                                             ZVL.ZGEOMETRYKEYSTONETILTX, ZVL.ZGEOMETRYKEYSTONETILTY, ZVL.ZGRADATIONCURVE, 
                                                             ZVL.ZGRADATIONCURVEBLUE, ZVL.ZGRADATIONCURVEGREEN, ZVL.ZGRADATIONCURVERED,
                                                             ZVL.ZGRADATIONCURVEY, ZVL.ZHIGHLIGHTRECOVERY, ZVL.ZIMAGEDIMENSIONS,
                                                             ZVL.ZLENSAPERTURE, ZVL.ZLENSCHROMABRENABLED, ZVL.ZLENSCHROMABRORIGIN, 
                                                             ZVL.ZLENSCOLORCASTENABLED, ZVL.ZLENSCUSTOMCHROMABR, 
                                                             ZVL.ZLENSCUSTOMCHROMABRNAME, ZVL.ZLENSDEFAULTCHROMABR, 
                                                             ZVL.ZLENSDISTORTION, ZVL.ZLENSDUSTREMOVALENABLED, ZVL.ZLENSFOCALLENGTH,
                                                             ZVL.ZLENSLCCLIGHTFALLOFF, ZVL.ZLENSLIGHTFALLOFF, ZVL.ZLENSLCCLIGHTFALLOFFAMOUNT, 
                                                             ZVL.ZLENSLCCBITMAPHASH, ZVL.ZLENSOPTICCENTER, ZVL.ZLENSOPTICCENTERENABLED, 
                                                             ZVL.ZLENSIDGUID, ZVL.ZLENSPURPLEFRINGINGAMOUNT, ZVL.ZLENSREVISIONIDGUID,
                                                             ZVL.ZLENSRADIALBLUR, ZVL.ZLENSSHIFT, ZVL.ZLENSSHIFTDIRECTION, 
                                                             ZVL.ZLENSTILT, ZVL.ZLENSTILTDIRECTION, ZVL.ZLENSVIGNETTING, ZVL.ZLEVELSHIGHLIGHT,
                                                             ZVL.ZLEVELSSHADOW, ZVL.ZLEVELSTARGETENABLE, ZVL.ZLEVELSTARGETHIGHLIGHT, 
                                                             ZVL.ZLEVELSTARGETSHADOW, ZVL.ZMASKUUID, ZVL.ZMIDTONE, ZVL.ZMOIRE, ZVL.ZNAME, 
                                                             ZVL.ZNOISEREDUCTIONAMOUNT, ZVL.ZRELATIVEDUST, ZVL.ZRELATIVESPOTS, ZVL.ZROTATION, 
                                                             ZVL.ZSATURATION, ZVL.ZSHADOWRECOVERY, ZVL.ZSPOTS, ZVL.ZSTYLEMODIFIED, 
                                                             ZVL.ZSTYLESOURCE, ZVL.ZSTYLEUUID, ZVL.ZSURFACESMOOTHNESSAMOUNT, ZVL.ZUSMAMOUNT, 
                                                             ZVL.ZUSMRADIUS, ZVL.ZUSMTHRESHOLD, ZVL.ZWHITEBALANCE, ZVL.ZICCPROFILE, 
                                                             ZVL.ZLENSLCC, ZVL.ZLENSSHIFTXY, ZVL.ZLENSCHROMAFRINGING, ZVL.ZFLIP,
                                                             ZVL.ZNOISEDETAILSAMOUNT, ZVL.ZLAYERSELECTPOINT, ZVL.ZFILMGRAINAMOUNT, 
                                                             ZVL.ZFILMGRAINDENSITY, ZVL.ZFILMGRAINGRANULARITY, ZVL.ZFILMGRAINTYPE, 
                                                             ZVL.ZTECHNICALPROCESSINGMETHOD, ZVL.ZCOLORBALANCESHADOW, ZVL.ZCOLORBALANCEMIDTONE, 
                                                             ZVL.ZCOLORBALANCEHIGHLIGHT, ZVL.ZUSMMETHOD, ZVL.ZUSMHALOCONTROL, ZVL.ZWHITERECOVERY, ZVL.ZBLACKRECOVERY,
                                                             ZVL.ZDEHAZEAMOUNT, ZVL.ZDEHAZECOLOR, ZVL.ZCALCULATEDDEHAZECOLOR, ZVL.ZDEHAZELEVELHIGH, ZVL.ZDEHAZELEVELLOW,
                                                             ZVL.ZLENSDIFFRACTIONCORRECTIONENABLED, ZOPACITY
                                                      FROM ZVARIANTLAYER ZVL WHERE Z_PK = @Z_PK OR (ZVARIANT = @VARIANT_PK AND (Z_ENT = 23 OR Z_ENT = 43))");

            // This order must stay in step with the positional assignments in
            // GetVariantCombinedClonedAndLocalAdjLayer, or the layer key and variant id would be
            // swapped.
            toReturn.Parameters.Add("Z_PK", DbType.Int64);
            toReturn.Parameters.Add("VARIANT_PK", DbType.Int64);

            return toReturn;
        }

        /// <summary>
        /// Hands out a pooled copy of the combined-layer command, bound to argConnection and to the
        /// given layer key and variant id. The command list is created on first use with the
        /// factory above.
        /// </summary>
        [NotNull]
        private ReusableObjectList<SQLiteCommand>.ReusableObjectWrapper GetVariantCombinedClonedAndLocalAdjLayer(SQLiteConnection argConnection, long argCombinedLayerPk, long argVariantId)
        {
            // The reusable list is created lazily on first use, and GetOrCreateObject then
            // supplies a command from it, building a new one with the factory when needed.
            if (this.m_getVariantLayerDataForCombinedClonedAndLocalAdjLayerSqlCommandReusablesList.Value == null)
            {
                this.m_getVariantLayerDataForCombinedClonedAndLocalAdjLayerSqlCommandReusablesList.Value =
                    new ReusableObjectList<SQLiteCommand>(PersistencyLayerCommands
                        .ConstructgetVariantLayerDataForCombinedClonedAndLocalAdjLayerLayerSqlCommand);
            }

            var retval = this.m_getVariantLayerDataForCombinedClonedAndLocalAdjLayerSqlCommandReusablesList.Value
                .GetOrCreateObject();
            // A pooled command may still point at another connection from earlier use, so it is
            // re-pointed only when the connection differs.
            if (retval.Object.Connection == null || !retval.Object.Connection.Equals(argConnection))
            {
                retval.Object.Connection = argConnection;
            }

            // Binding is by position. Index 0 is @Z_PK and index 1 is @VARIANT_PK, matching the
            // order in which the factory adds them.
            retval.Object.Parameters[0].Value = argCombinedLayerPk;
            retval.Object.Parameters[1].Value = argVariantId;

            return retval;
        }

        /// <summary>
        /// Factory for a command that selects every layer of a variant except the one with the
        /// given primary key. It uses the same column list as the combined-layer command, so both
        /// commands yield rows of the same shape.
        /// </summary>
        private static SQLiteCommand ConstructgetAllVariantLayersDataForVariantIdSqlExceptForCombinedLayerSqlCommand()
        {
            var toReturn = SQLiteCommandFactory.create(
                @"SELECT ZVL.Z_ENT, ZVL.Z_PK, ZVL.ZINDEX, ZVL.ZMETADATA, ZVL.ZVARIANT, 
                                                             ZVL.ZBRIGHTNESS, ZVL.ZBWBLUE, ZVL.ZBWCYAN, ZVL.ZBWDARKTONEHUE, 
                                                             ZVL.ZBWDARKTONESATURATION, ZVL.ZBWENABLED, ZVL.ZBWGREEN, 
                                                             ZVL.ZBWLIGHTTONEHUE, ZVL.ZBWLIGHTTONESATURATION, ZVL.ZBWMAGENTA, 
                                                             ZVL.ZBWRED, ZVL.ZBWYELLOW, ZVL.ZCANVASSIZE, ZVL.ZCLARITY, 
                                                             ZVL.ZCLARITYMETHOD, ZVL.ZCLARITYSTRUCTURE, ZVL.ZCLEANLONGEXPOSUREAMOUNT, 
                                                             ZVL.ZCNRAMOUNT, ZVL.ZCOLORBALANCE, ZVL.ZCOLORCORRECTIONS, ZVL.ZCONTRAST,
                                                             ZVL.ZCORRESPONDINGPOINTS, ZVL.ZCROP, ZVL.ZCROPOUTSIDEIMAGE, ZVL.ZENABLED, 
                                                             ZVL.ZEXPOSURE, ZVL.ZFILMCURVE, ZVL.ZFINEGRAINAMOUNT, 
                                                             ZVL.ZGEOMETRYCANVASCLIPPING, ZVL.ZGEOMETRYKEYSTONEAMOUNT, 
                                                             ZVL.ZGEOMETRYKEYSTONEASPECT, ZVL.ZGEOMETRYKEYSTONEFOCALLENGTH, 
                                                             ZVL.ZGEOMETRYKEYSTONETILTX, ZVL.ZGEOMETRYKEYSTONETILTY, ZVL.ZGRADATIONCURVE, 
                                                             ZVL.ZGRADATIONCURVEBLUE, ZVL.ZGRADATIONCURVEGREEN, ZVL.ZGRADATIONCURVERED,
                                                             ZVL.ZGRADATIONCURVEY, ZVL.ZHIGHLIGHTRECOVERY, ZVL.ZIMAGEDIMENSIONS,
                                                             ZVL.ZLENSAPERTURE, ZVL.ZLENSCHROMABRENABLED, ZVL.ZLENSCHROMABRORIGIN, 
                                                             ZVL.ZLENSCOLORCASTENABLED, ZVL.ZLENSCUSTOMCHROMABR, 
                                                             ZVL.ZLENSCUSTOMCHROMABRNAME, ZVL.ZLENSDEFAULTCHROMABR, 
                                                             ZVL.ZLENSDISTORTION, ZVL.ZLENSDUSTREMOVALENABLED, ZVL.ZLENSFOCALLENGTH,
                                                             ZVL.ZLENSLCCLIGHTFALLOFF, ZVL.ZLENSLIGHTFALLOFF, ZVL.ZLENSLCCLIGHTFALLOFFAMOUNT, 
                                                             ZVL.ZLENSLCCBITMAPHASH, ZVL.ZLENSOPTICCENTER, ZVL.ZLENSOPTICCENTERENABLED, 
                                                             ZVL.ZLENSIDGUID, ZVL.ZLENSPURPLEFRINGINGAMOUNT, ZVL.ZLENSREVISIONIDGUID,
                                                             ZVL.ZLENSRADIALBLUR, ZVL.ZLENSSHIFT, ZVL.ZLENSSHIFTDIRECTION, 
                                                             ZVL.ZLENSTILT, ZVL.ZLENSTILTDIRECTION, ZVL.ZLENSVIGNETTING, ZVL.ZLEVELSHIGHLIGHT,
                                                             ZVL.ZLEVELSSHADOW, ZVL.ZLEVELSTARGETENABLE, ZVL.ZLEVELSTARGETHIGHLIGHT, 
                                                             ZVL.ZLEVELSTARGETSHADOW, ZVL.ZMASKUUID, ZVL.ZMIDTONE, ZVL.ZMOIRE, ZVL.ZNAME, 
                                                             ZVL.ZNOISEREDUCTIONAMOUNT, ZVL.ZRELATIVEDUST, ZVL.ZRELATIVESPOTS, ZVL.ZROTATION, 
                                                             ZVL.ZSATURATION, ZVL.ZSHADOWRECOVERY, ZVL.ZSPOTS, ZVL.ZSTYLEMODIFIED, 
                                                             ZVL.ZSTYLESOURCE, ZVL.ZSTYLEUUID, ZVL.ZSURFACESMOOTHNESSAMOUNT, ZVL.ZUSMAMOUNT, 
                                                             ZVL.ZUSMRADIUS, ZVL.ZUSMTHRESHOLD, ZVL.ZWHITEBALANCE, ZVL.ZICCPROFILE, 
                                                             ZVL.ZLENSLCC, ZVL.ZLENSSHIFTXY, ZVL.ZLENSCHROMAFRINGING, ZVL.ZFLIP,
                                                             ZVL.ZNOISEDETAILSAMOUNT, ZVL.ZLAYERSELECTPOINT, ZVL.ZFILMGRAINAMOUNT, 
                                                             ZVL.ZFILMGRAINDENSITY, ZVL.ZFILMGRAINGRANULARITY, ZVL.ZFILMGRAINTYPE, 
                                                             ZVL.ZTECHNICALPROCESSINGMETHOD, ZVL.ZCOLORBALANCESHADOW, ZVL.ZCOLORBALANCEMIDTONE, 
                                                             ZVL.ZCOLORBALANCEHIGHLIGHT, ZVL.ZUSMMETHOD, ZVL.ZUSMHALOCONTROL, ZVL.ZWHITERECOVERY, ZVL.ZBLACKRECOVERY,
                                                             ZVL.ZDEHAZEAMOUNT, ZVL.ZDEHAZECOLOR, ZVL.ZCALCULATEDDEHAZECOLOR, ZVL.ZDEHAZELEVELHIGH, ZVL.ZDEHAZELEVELLOW,
                                                             ZVL.ZLENSDIFFRACTIONCORRECTIONENABLED, ZOPACITY
                                                      FROM ZVARIANTLAYER ZVL WHERE ZVARIANT = @ZVARIANT AND Z_PK != @Z_PK");

            // The order here is ZVARIANT, then Z_PK, which is the reverse of the combined-layer
            // command, so positional binding must use index 0 for the variant id and index 1 for
            // the excluded key.
            toReturn.Parameters.Add("ZVARIANT", DbType.Int64);
            toReturn.Parameters.Add("Z_PK", DbType.Int64);

            return toReturn;
        }

        #endregion
    }
}
