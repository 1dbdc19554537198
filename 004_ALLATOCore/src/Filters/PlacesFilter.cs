/*
 * Filters and counts images by their IPTC place hierarchy, encoded as one pipe-separated string of
 * country, state, city and location. TestCompliance splits a condition into up to four segments
 * and pairs each with the image's matching field, lowercased, and every pair must pass.
 * GetFilterMetadata and UpdateFilterMetadataWithVariants count distinct place tuples built by
 * PrepareCombinedConditionForStats. UpdateFilterMetadata moves one image between tuples after a
 * single place property has changed. ApplyToVariant writes condition segments back onto an image
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Core.ModelEntities.Internals.Collections;
using System.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Persistency.Metadata;

namespace ALLATO.Core.Filters
{
    internal static class PlacesFilter
    {
        /// <summary>
        /// A null condition matches every image. A non-null condition must be a string, since the
        /// cast throws otherwise. Both sides are lowercased, so matching ignores case.
        /// </summary>
        internal static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            bool retVal = false;

            if (argData.Condition == null)
            {
                return true;
            }

            string s = ((string)argData.Condition).ToLowerInvariant();

            // Missing fields become empty strings, so the string tests below run without null
            // checks.
            var placesCountry = "";
            if (argVariant.IptcImageCountry != null)
            {
                placesCountry = argVariant.IptcImageCountry.ToLowerInvariant();
            }

            var placesState = "";
            if (argVariant.IptcImageState != null)
            {
                placesState = argVariant.IptcImageState.ToLowerInvariant();
            }

            var placesCity = "";
            if (argVariant.IptcImageCity != null)
            {
                placesCity = argVariant.IptcImageCity.ToLowerInvariant();
            }

            var placesLocation = "";
            if (argVariant.IptcImageLocation != null)
            {
                placesLocation = argVariant.IptcImageLocation.ToLowerInvariant();
            }

            // Split always returns at least one element, so the country pair always exists, and
            // segments after the fourth are ignored. For "germany|bavaria", only country and state
            // are tested.
            string[] keys = s.Split('|');

            var kvs = new List<KeyValuePair<string, string>>();
            kvs.Add(new KeyValuePair<string, string>(keys[0], placesCountry));
            if (keys.Length > 1)
            {
                kvs.Add(new KeyValuePair<string, string>(keys[1], placesState));
            }
            if (keys.Length > 2)
            {
                kvs.Add(new KeyValuePair<string, string>(keys[2], placesCity));
            }
            if (keys.Length > 3)
            {
                kvs.Add(new KeyValuePair<string, string>(keys[3], placesLocation));
            }

            if (kvs.Count == 0)
            {
                return true;
            }

            int matches = 0;

            // Every branch requires all pairs to pass. The substring tests also require a
            // non-empty image field, so an image with no state fails any state segment, even an
            // empty one. eOpEquals compares exactly, so an empty segment there matches only an
            // empty field.
            switch (argData.Attribute)
            {
                // The pair's key is the condition segment and its value is the image field, so
                // this tests whether the image's field starts with the segment.
                case FilterAttributeType.eOpStartsWith:
                    matches = kvs.Count(k => k.Value.StartsWith(k.Key) && !String.IsNullOrEmpty(k.Value));
                    if (matches == kvs.Count)
                    {
                        retVal = true;
                    }
                    break;
                // An empty segment is contained in every string, so it makes this test fail for
                // that pair. Example: "us|ca" against country "usa" and state "california" passes
                // eOpStartsWith and eOpContains but fails here.
                case FilterAttributeType.eOpDoesNotContain:
                    matches = kvs.Count(k => !k.Value.Contains(k.Key) && !String.IsNullOrEmpty(k.Value));
                    if (matches == kvs.Count)
                    {
                        retVal = true;
                    }
                    break;
                case FilterAttributeType.eOpEndsWith:
                    matches = kvs.Count(k => k.Value.EndsWith(k.Key) && !String.IsNullOrEmpty(k.Value));
                    if (matches == kvs.Count)
                    {
                        retVal = true;
                    }
                    break;
                case FilterAttributeType.eOpContains:
                case FilterAttributeType.eOpContainsAll:
                    matches = kvs.Count(k => k.Value.Contains(k.Key) && !String.IsNullOrEmpty(k.Value));
                    if (matches == kvs.Count)
                    {
                        retVal = true;
                    }
                    break;
                case FilterAttributeType.eOpEquals:
                    matches = kvs.Count(k => k.Key == k.Value);
                    if (matches == kvs.Count)
                    {
                        retVal = true;
                    }
                    break;
                // Every segment must differ from its field. "us|ca" against "us" and "texas" fails
                // because the country matches.
                case FilterAttributeType.eOpNotEqual:
                    matches = kvs.Count(k => k.Key != k.Value);
                    if (matches == kvs.Count)
                    {
                        retVal = true;
                    }
                    break;
                default:
                    throw new Exception("This filter attribute is not supported");
            }


            return retVal;
        }

        /// <summary>
        /// Shows the most specific segment given. "germany|bavaria|munich" gives "munich",
        /// "germany|" gives an empty string, and null or empty input is returned unchanged.
        /// </summary>
        public static string GetDisplayCondition(string argCondition)
        {
            if (String.IsNullOrEmpty(argCondition))
            {
                return argCondition;
            }

            string[] keys = argCondition.Split('|');

            return keys.LastOrDefault();
        }

        /// <summary>
        /// String.Join renders null fields as empty, so an image with no place data yields "|||",
        /// which splits into four empty segments.
        /// </summary>
        private static string PrepareCombinedConditionForStats(IVariant argVariant)
        {
            string p0 = argVariant.IptcImageCountry;

            string p1 = argVariant.IptcImageState;

            string p2 = argVariant.IptcImageCity;

            string p3 = argVariant.IptcImageLocation;

            string combinedCondition = String.Join("|", new List<string> { p0, p1, p2, p3 });

            return combinedCondition;
        }

        /// <summary>
        /// Same contract as the enum counter: returns null on cancellation and fills argCmt in
        /// place when it is given. Unlike the enum counter, no fields are seeded, so only tuples
        /// seen in the data or returned by the provider appear.
        /// </summary>
        internal static BaseFilterCategoryMetadata GetFilterMetadata(IEnumerable<ICoreVariant> argVariantList, FilterCategoryType argCategory, CancellationToken argCancellationToken, BaseFilterCategoryMetadata argCmt = null, ICollectionFastStatsProvider argFastStatsProvider = null)
        {
            var dict = new List<object>();

            var cmt = argCmt ?? new BaseFilterCategoryMetadata(argCategory);

            // Retrieve counts in the fastest possible manner 
            if ((argFastStatsProvider != null) && (argFastStatsProvider.CanGetFastSearchStatsForCategory(argCategory)))
            {
                var fastStats = argFastStatsProvider.GetFastStatsForCategory(argCategory,argCancellationToken);

                if (fastStats != null)
                {
                    // Each provider value is a combined place string. Its count is stored with
                    // SetCachedCount rather than built up by increments.
                    foreach (BaseFilterCategoryMetadataSlim result in fastStats)
                    {
                        if (argCancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }
                        // Split the result field into its components
                        string[] keys = result.Value.ToString().Split('|');
                        BaseFilterFieldMetadata ffm = cmt.AddField(keys);
                        ffm.SetCachedCount(result.Count);
                    }

                    // We have our result
                    return cmt;
                }
                // Else we fall back to the slow path
            }

            foreach (IVariant variant in argVariantList.Cast<IVariant>())
            {
                if (argCancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                string combinedCondition = PrepareCombinedConditionForStats(variant);

                // The "|||" string from an image with no place data is not whitespace, so such
                // images are counted here under four empty segments.
                if (String.IsNullOrWhiteSpace(combinedCondition))
                {
                    continue;
                }

                // Duplicates are detected on the lowercased string, while AddField and
                // IncrementFieldCount receive the segments in their original case. For example,
                // "Paris" seen after "paris" takes the increment-only branch with "Paris"
                // segments.
                string combinedConditionForDictionary = combinedCondition.ToLowerInvariant();
                string[] splitKeys = combinedCondition.Split('|');

                if (!dict.Contains(combinedConditionForDictionary))
                {
                    dict.Add(combinedConditionForDictionary);
                    cmt.AddField(splitKeys);
                    cmt.IncrementFieldCount(splitKeys);
                }
                else
                {
                    cmt.IncrementFieldCount(splitKeys);
                }
            }

            return cmt;
        }

        /// <summary>
        /// Called after one place property of argVariant has already changed: the variant holds the
        /// new tuple, and argOldValue restores the old one. argNewValue is used only in the
        /// equality check; the new tuple is read from the variant.
        /// </summary>
        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt, string argPropertyName)
        {
            var dict = new List<object>();

            if (argVariant == null)
            {
                return false;
            }

            if (argCmt == null)
            {
                return false;
            }

            // Both parameters are object, so this compares references, not string contents.
            if (argOldValue == argNewValue)
            {
                return true;
            }

            // A null old value is rendered as empty, matching how PrepareCombinedConditionForStats
            // joins null fields.
            if (argOldValue == null)
            {
                argOldValue = "";
            }

            // Extract old values

            string p0 = argVariant.IptcImageCountry ?? "";

            string p1 = argVariant.IptcImageState ?? "";

            string p2 = argVariant.IptcImageCity ?? "";

            string p3 = argVariant.IptcImageLocation ?? "";

            // Make old vals from variant updated to the correct value
            if (argPropertyName == "IptcImageCountry")
            {
                p0 = argOldValue.ToString();
            }
            else if (argPropertyName == "IptcImageStateProperty")
            {
                p1 = argOldValue.ToString();
            }
            else if (argPropertyName == "IptcImageCityProperty")
            {
                p2 = argOldValue.ToString();
            }
            else if (argPropertyName == "IptcImageLocation")
            {
                p3 = argOldValue.ToString();
            }
            else
            {
                return false;
            }

            // Example: the city changed from "munich" to "nuremberg" on a germany/bavaria image
            // with no location. This line decrements germany, bavaria, munich and an empty
            // location, and the block below counts germany, bavaria, nuremberg and an empty
            // location.
            argCmt.DecrementFieldCount(new object[] { p0, p1, p2, p3 });

            string combinedCondition = PrepareCombinedConditionForStats(argVariant);

            if (!String.IsNullOrWhiteSpace(combinedCondition))
            {
                string combinedConditionForDictionary = combinedCondition.ToLowerInvariant();
                string[] splitKeys = combinedCondition.Split('|');

                // dict starts empty on each call, so this branch always adds the field before
                // incrementing.
                if (!dict.Contains(combinedConditionForDictionary))
                {
                    dict.Add(combinedConditionForDictionary);
                    argCmt.AddField(splitKeys);
                    argCmt.IncrementFieldCount(splitKeys);
                }
                else
                {
                    argCmt.IncrementFieldCount(splitKeys);
                }
            }

            argCmt.ClearNonOccuringFields();

            return true;
        }

        /// <summary>
        /// A null variant or null data throws ArgumentNullException, while a null or non-string
        /// condition leaves the variant unchanged. Segments are written in order, so "us|ca" sets
        /// country and state and leaves city and location as they were.
        /// </summary>
        internal static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            if (argVariant == null)
            {
                throw new ArgumentNullException("argVariant");
            }

            if (argData == null)
            {
                throw new ArgumentNullException("argData");
            }

            if (argData.Condition == null)
            {
                return;
            }

            string c = argData.Condition as string;

            if (c != null)
            {
                string[] keys = c.Split('|');

                if (keys.Length >= 1)
                {
                    argVariant.IptcImageCountry = keys[0];
                }

                if (keys.Length >=2)
                {
                    argVariant.IptcImageState = keys[1];
                }

                if (keys.Length >= 3)
                {
                    argVariant.IptcImageCity = keys[2];
                }

                if (keys.Length >= 4)
                {
                    argVariant.IptcImageLocation = keys[3];
                }
            }
        }

        /// <summary>
        /// Batch version of the count update. Added images are counted as in the slow scan, with
        /// duplicates tracked only within this call, and removed images decrement their tuple.
        /// Pruning runs once after the loop.
        /// </summary>
        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt)
        {
            var dict = new List<object>();

            foreach (IVariant variant in argVariants.Cast<IVariant>())
            {
                string combinedCondition = PrepareCombinedConditionForStats(variant);

                if (String.IsNullOrWhiteSpace(combinedCondition))
                {
                    continue;
                }

                string combinedConditionForDictionary = combinedCondition.ToLowerInvariant();
                string[] splitKeys = combinedCondition.Split('|');

                if (argItemsAdded)
                {
                    if (!dict.Contains(combinedConditionForDictionary))
                    {
                        dict.Add(combinedConditionForDictionary);
                        argCmt.AddField(splitKeys);
                        argCmt.IncrementFieldCount(splitKeys);
                    }
                    else
                    {
                        argCmt.IncrementFieldCount(splitKeys);
                    }
                }
                else
                {
                    argCmt.DecrementFieldCount(splitKeys);
                }
            }

            argCmt.ClearNonOccuringFields();

            return argCmt;
        }

        /// <summary>
        /// Accepts a string or null, matching TestCompliance, where null means match every image.
        /// </summary>
        public static bool ValidateCondition(object argValue)
        {
            if (argValue is string)
            {
                return true;
            }
            else if (argValue == null)
            {
                return true;
            }

            return false;
        }

    }

}
