/*
 * Decides which filter categories can use fast stats and turns raw (value, image count) pairs from
 * the database into sorted per-value counts. IsCategorySupportedForFastStats and
 * CategoryFastStatsRequiresPostProcessing classify a category. PostProcessCategoryFastStats then
 * merges the pairs into a string-keyed dictionary of summed counts. It splits list values, bands
 * numeric ones through ProcessNumericStats, normalises Iso min/max values and groups text as-is.
 * The result is ordered by key with a culture-invariant comparer, and an empty key becomes a null
 * value. Categories that a switch does not handle throw ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Core.Filters;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.ModelEntities.Persistency {
    internal static class FastStatsHelpers {
        /// <summary>
        /// The first group returns true and a second explicit group returns false. Any enum value
        /// not listed in either group throws instead of falling to a default answer. A new
        /// FilterCategoryType member must therefore be placed in one of the two groups before this
        /// method is called with it.
        /// </summary>
        internal static bool IsCategorySupportedForFastStats(FilterCategoryType argCategory) {
            switch (argCategory) {
                case FilterCategoryType.CameraMaker:
                case FilterCategoryType.CameraModel:
                case FilterCategoryType.Lens:
                case FilterCategoryType.LensFocalLength:
                case FilterCategoryType.LensFocalLength35ermMM:
                case FilterCategoryType.LensApertureAvailable:
                case FilterCategoryType.LensApertureUsed:
                case FilterCategoryType.MaxLensAperture:
                case FilterCategoryType.Metering:
                case FilterCategoryType.MaxLensFocalLength35ermMM:
                case FilterCategoryType.Flash:
                case FilterCategoryType.IsoAvailable:
                case FilterCategoryType.IsoUsed:
                case FilterCategoryType.Orientation:
                case FilterCategoryType.Rating:
                case FilterCategoryType.Pick:
                case FilterCategoryType.Filename:
                case FilterCategoryType.SourceFileName:
                case FilterCategoryType.Keywords:
                case FilterCategoryType.HasKeywords:
                case FilterCategoryType.AVChannels:
                case FilterCategoryType.ItemName:
                case FilterCategoryType.HasItemName:
                case FilterCategoryType.Caption:
                case FilterCategoryType.WordCount:
                case FilterCategoryType.VersionType:
                case FilterCategoryType.IsorHasVersions:
                case FilterCategoryType.HasVersions:
                case FilterCategoryType.Video:
                case FilterCategoryType.Process:
                case FilterCategoryType.CaptureMode:
                case FilterCategoryType.IsRaw:
                case FilterCategoryType.ColorMode:
                case FilterCategoryType.HasBeenAccessed:
                case FilterCategoryType.LensUsed:
                case FilterCategoryType.IsoMinUsed:
                case FilterCategoryType.IsoMaxUsed:
                case FilterCategoryType.FocalLengthUsed:
                case FilterCategoryType.LensFocalLengthUsed:
                case FilterCategoryType.AFPoint:
                case FilterCategoryType.ExposureCompMinUsed:
                case FilterCategoryType.ExposureCompMaxUsed:
                case FilterCategoryType.HasBeenModified:
                case FilterCategoryType.SourceMediaType:
                case FilterCategoryType.Collection:
                case FilterCategoryType.Creator:
                case FilterCategoryType.CreateYear:
                case FilterCategoryType.MaxLensApertureUsed:
                case FilterCategoryType.FlashExposureComp:
                case FilterCategoryType.Aperture:
                case FilterCategoryType.FocusMode:
                case FilterCategoryType.MeteringUsed:
                case FilterCategoryType.FlashUsed:
                case FilterCategoryType.FlashModeUsed:
                case FilterCategoryType.FlashRatioUsed:
                case FilterCategoryType.WhiteBalanceUsed:
                case FilterCategoryType.Reviewed:
                case FilterCategoryType.AVChannelsXY:
                case FilterCategoryType.ExposureCompUsed:
                case FilterCategoryType.CameraMakerModel:
                case FilterCategoryType.CameraBodyRigID:
                case FilterCategoryType.IsAutoCreated:
                case FilterCategoryType.HasRatingAttribute:
                case FilterCategoryType.HasGeoInformation:
                case FilterCategoryType.ItemNameLike:
                case FilterCategoryType.ColorspaceProfile:
                case FilterCategoryType.CaptureSession:
                case FilterCategoryType.Cropped:
                case FilterCategoryType.Modified:
                case FilterCategoryType.Png:
                case FilterCategoryType.Raw:
                case FilterCategoryType.Raster:
                case FilterCategoryType.Filetype:
                case FilterCategoryType.VariantName:
                case FilterCategoryType.Place:
                case FilterCategoryType.Date:
                case FilterCategoryType.Resolution:
                case FilterCategoryType.ExposureCompensation:
                case FilterCategoryType.FlashCompensation:
                    return true;
                case FilterCategoryType.None:
                case FilterCategoryType.Watermark:
                case FilterCategoryType.CustomResolution:
                case FilterCategoryType.AspectRatio:
                case FilterCategoryType.AspectRatioOrientation:
                case FilterCategoryType.Humidity:
                case FilterCategoryType.HasFlashModule:
                case FilterCategoryType.FilterOption:
                case FilterCategoryType.DetailMode:
                case FilterCategoryType.ReadyForTransfer:
                case FilterCategoryType.HasTable:
                case FilterCategoryType.HasUnrenderedElements:
                case FilterCategoryType.HasThumbnail:
                case FilterCategoryType.Count:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argCategory));
            }
        }

        internal static bool CategoryFastStatsRequiresPostProcessing(this FilterCategoryType argCategory) {
            // The value-type check runs before the switch, so every Text category returns true,
            // even one listed under false below. Categories missing from the switch, such as
            // CameraMaker or Filename, return true only if their value type is Text; otherwise
            // they throw.
            var filterType = FilterDefinitionMethods.GetFilterValueType(argCategory);
            if (filterType == FilterValueType.Text) {
                return true;
            }
            // The true cases match exactly the categories that PostProcessCategoryFastStats
            // handles by explicit case. If a non-Text category is marked true here but has no case
            // there, it reaches that method's default branch and throws.
            switch (argCategory) {
                case FilterCategoryType.Keywords:
                case FilterCategoryType.Process:
                case FilterCategoryType.Collection:
                case FilterCategoryType.IsoAvailable:
                case FilterCategoryType.IsoUsed:
                case FilterCategoryType.Aperture:
                case FilterCategoryType.FlashExposureComp:
                case FilterCategoryType.Lens:
                case FilterCategoryType.IsoMinUsed:
                case FilterCategoryType.IsoMaxUsed:
                case FilterCategoryType.FocalLengthUsed:
                case FilterCategoryType.ExposureCompUsed:
                    return true;
                case FilterCategoryType.None:
                case FilterCategoryType.Orientation:
                case FilterCategoryType.Rating:
                case FilterCategoryType.Pick:
                case FilterCategoryType.HasKeywords:
                case FilterCategoryType.AVChannels:
                case FilterCategoryType.HasItemName:
                case FilterCategoryType.WordCount:
                case FilterCategoryType.VersionType:
                case FilterCategoryType.IsorHasVersions:
                case FilterCategoryType.HasVersions:
                case FilterCategoryType.Video:
                case FilterCategoryType.CaptureMode:
                case FilterCategoryType.IsRaw:
                case FilterCategoryType.ColorMode:
                case FilterCategoryType.HasBeenAccessed:
                case FilterCategoryType.AFPoint:
                case FilterCategoryType.ExposureCompMinUsed:
                case FilterCategoryType.ExposureCompMaxUsed:
                case FilterCategoryType.HasBeenModified:
                case FilterCategoryType.SourceMediaType:
                case FilterCategoryType.CreateYear:
                case FilterCategoryType.FocusMode:
                case FilterCategoryType.WhiteBalanceUsed:
                case FilterCategoryType.Reviewed:
                case FilterCategoryType.AVChannelsXY:
                case FilterCategoryType.IsAutoCreated:
                case FilterCategoryType.HasRatingAttribute:
                case FilterCategoryType.HasGeoInformation:
                case FilterCategoryType.CustomResolution:
                case FilterCategoryType.AspectRatio:
                case FilterCategoryType.AspectRatioOrientation:
                case FilterCategoryType.Humidity:
                case FilterCategoryType.HasFlashModule:
                case FilterCategoryType.FilterOption:
                case FilterCategoryType.DetailMode:
                case FilterCategoryType.ReadyForTransfer:
                case FilterCategoryType.HasTable:
                case FilterCategoryType.HasUnrenderedElements:
                case FilterCategoryType.HasThumbnail:
                case FilterCategoryType.Cropped:
                case FilterCategoryType.Modified:
                case FilterCategoryType.Png:
                case FilterCategoryType.Raw:
                case FilterCategoryType.Raster:
                case FilterCategoryType.Filetype:
                case FilterCategoryType.VariantName:
                case FilterCategoryType.Place:
                case FilterCategoryType.Date:
                case FilterCategoryType.Resolution:
                case FilterCategoryType.ExposureCompensation:
                case FilterCategoryType.FlashCompensation:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argCategory));
            }
        }

        /// <summary>
        /// Merges numeric values that fall in the same display band. Each value is mapped to a
        /// display condition; if an existing key maps to an equal condition, the count is added to
        /// that key. Otherwise the value's invariant string becomes a new key, so the first value
        /// seen in a band names it.
        /// </summary>
        private static void ProcessNumericStats([NotNull] IEnumerable<Tuple<object, long>> argStats, FilterCategoryType argCategory,
            [NotNull] Dictionary<string, long> argProcessedStats) {
            foreach (var item in argStats.NoNulls()) {
                // DBNull maps to NaN, so it still goes through banding and, if no key shares its
                // band, is stored under "NaN". Other values are converted with the invariant
                // number format, so a string such as "2.8" converts the same way under any
                // culture.
                var stat = item.Item1 is DBNull ? float.NaN : Convert.ToSingle(item.Item1, CultureInfo.InvariantCulture.NumberFormat);
                var bandIdentifier = NumericFilter.GetDisplayCondition(stat, argCategory);
                // Existing keys are strings, so each one is passed back through
                // GetDisplayCondition and compared with this value's band. A key whose condition
                // is null never matches.
                var similarKeys = argProcessedStats.Keys.Where(k => {
                        var condition = NumericFilter.GetDisplayCondition(k, argCategory);
                        return condition != null && condition.Equals(bandIdentifier);
                    })
                    .ToList();
                
                // For example, if 2.8 with 10 images arrives first and then 2.9 with 3 images in
                // the same band, the result is one key "2.8" with 13. Only the first matching key
                // receives the count.
                if (similarKeys.Any()) {
                    argProcessedStats[similarKeys.First()] += item.Item2;
                } else {
                    argProcessedStats.Add(stat.ToString(CultureInfo.InvariantCulture), item.Item2);
                }
            }
        }

        /// <summary>
        /// Given a sequence of tuples, including the related metadata value and the number of images in the
        /// database with that metadata value, builds a list of FilterMetadataSlim objects with the same information,
        /// applying any necessary post-processing. It returns the result in an order determined by a culture-invariant
        /// comparer.
        /// </summary>
        [NotNull]
        // ReSharper disable once CognitiveComplexity
        internal static IEnumerable<BaseFilterCategoryMetadataSlim> PostProcessCategoryFastStats([NotNull] IEnumerable<Tuple<object, long>> argStats,
            FilterCategoryType argCategory) {
            // Keys are the grouped display values and values are the summed image counts. An empty
            // key collects missing values and becomes the null entry in the result.
            var processedStats = new Dictionary<string, long>();
            var hasExtraFiles = false;
            char separationChar = ',';
            switch (argCategory) {
                case FilterCategoryType.IsoMinUsed:
                case FilterCategoryType.IsoMaxUsed:
                    foreach (var item in argStats.NoNulls()) {
                        // Only boxed long values keep their number; any other type, including
                        // DBNull, is counted under "0". For example, (100L,5), (DBNull,2) and
                        // (100L,1) give "100"→6 and "0"→2.
                        var key = item.Item1 is long ? item.Item1.ToString() : "0";
                        if (processedStats.ContainsKey(key)) {
                            processedStats[key] += item.Item2;
                        } else {
                            processedStats.Add(key, item.Item2);
                        }
                    }
                    break;
                #region ValueType.List
                case FilterCategoryType.Lens:
                case FilterCategoryType.Keywords:
                case FilterCategoryType.Process:
                case FilterCategoryType.Collection:
                case FilterCategoryType.ExposureCompUsed:
                    hasExtraFiles = true;
                    // Only ExposureCompUsed lists are split on a semicolon; the other list
                    // categories use a comma.
                    separationChar = argCategory == FilterCategoryType.ExposureCompUsed ? ';' : ',';
                    foreach (var item in argStats.NoNulls()) {
                        var str = item.Item1 as string ?? string.Empty;
                        // hasExtraFiles is set to true just above, so this check never skips
                        // anything here. Null and empty values are counted under the empty key,
                        // which later becomes the null entry.
                        if (str == string.Empty && !hasExtraFiles) { continue; }
                        // An empty string is kept as one empty element, because Split with
                        // RemoveEmptyEntries would yield nothing for it. For example, "a,b,,c"
                        // with count 4 adds 4 to each of a, b and c. A name repeated inside one
                        // string adds the count once per repetition.
                        foreach (var s in str == string.Empty ? new [] { str } : str.Split(new[] { separationChar }, StringSplitOptions.RemoveEmptyEntries)) {
                            // Everything from the first "||" onward is dropped, so "Tag||extra"
                            // and "Tag" count under the same key "Tag". A piece that starts with
                            // "||" falls into the empty key.
                            var pipeIndex = s.IndexOf("||", StringComparison.InvariantCulture);
                            var key = pipeIndex != -1 ? s.Substring(0, pipeIndex) : s;
                            if (processedStats.ContainsKey(key)) {
                                processedStats[key] += item.Item2;
                            } else {
                                processedStats.Add(key, item.Item2);
                            }
                        }
                    }
                    break;
                #endregion
                #region ValueType.Numeric
                case FilterCategoryType.IsoAvailable:
                case FilterCategoryType.IsoUsed:
                case FilterCategoryType.Aperture:
                case FilterCategoryType.FlashExposureComp:
                case FilterCategoryType.FocalLengthUsed:
                    ProcessNumericStats(argStats, argCategory, processedStats);
                    break;
                #endregion
                #region ValueType.Text
                default:
                    // Remaining categories are accepted only if their value type is Text. Their
                    // strings are grouped as-is, and both null and non-string values map to the
                    // empty key.
                    if (FilterDefinitionMethods.GetFilterValueType(argCategory) == FilterValueType.Text) {
                        foreach (var item in argStats.NoNulls()) {
                            var str = item.Item1 as string ?? string.Empty;
                            if (processedStats.ContainsKey(str)) {
                                processedStats[str] += item.Item2;
                            } else {
                                processedStats.Add(str, item.Item2);
                            }
                        }
                    } else {
                        throw new ArgumentOutOfRangeException(nameof(argCategory));
                    }
                    break;
                #endregion
            }
            // Sorting compares keys as invariant-culture strings, so numeric keys sort as text:
            // "1000" comes before "200", and "0" before both. The Select is deferred, so new
            // BaseFilterCategoryMetadataSlim objects are built each time the result is enumerated.
            return processedStats.OrderBy(item => item.Key, StringComparer.InvariantCulture)
                .Select(item => new BaseFilterCategoryMetadataSlim(argCategory,
                    string.IsNullOrEmpty(item.Key) ? null : item.Key, item.Value));
        }
    }
}
