using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALLATO.ModelEntities;

#pragma warning disable 1591

namespace ALLATO.Core {
    /// <summary>
    /// Provides functionality for detecting metadata conflicts
    /// </summary>
    internal class MetadataConflictDetector {
        /// <summary>
        /// Checks variants for any conflicts and returns those variant for which a conflicting metadata is found along with the reason for the conflict
        /// </summary>
        /// <param name="argVariants">Variants to be check for conflict</param>
        /// <param name="argMetadataValues">Metadata values to be matched</param>
        /// <returns>KeyValuePair containing a variant UUID and corresponding list of metadatas whose set values/adjustment mismatched</returns>
        [GARTARO.ResharperAnnotations.NotNull]
        internal static List<KeyValuePair<string, List<string>>> CheckForConflicts(ICoreVariant[] argVariants, IReadOnlyPropertySet argMetadataValues) {
            var result = new List<KeyValuePair<string, List<string>>>();

            // One result entry per variant with at least one conflict; variants without conflicts
            // are left out, so an empty list means no conflicts.
            foreach(ICoreVariant variant in argVariants) {
                var conflictedMetadataList = new List<string>();
                IReadOnlyPropertySet setAdjustments = variant.Settings.GetAdjustmentsValues(false);
                // Only keys that are both mapped metadata properties and already set as
                // adjustments on the variant are compared; keys set on only one side never count
                // as conflicts.
                foreach(var metadataKey in argMetadataValues.GetSetKeys().Where(metadataKey => VariantMetadataMapper.MetaDataPropertiesToVariantMap.ContainsValue(metadataKey) && setAdjustments.Contains(metadataKey))) {
                    if(IsValueForGivenKeyConflicted(metadataKey, setAdjustments, argMetadataValues)) {
                        string metadataMode;
                        // A key that passed the filter above but has no reverse mapping means the
                        // two maps disagree, which is treated as a data error.
                        if(VariantMetadataMapper.VariantToMetadataPropertiesMap.TryGetValue(metadataKey, out metadataMode)) {
                            conflictedMetadataList.Add(metadataMode);
                        }
                        else {
                            throw new InvalidDataException("metadataKey");
                        }
                    }
                }
                if(conflictedMetadataList.Count > 0) {
                    // The UUID is written in "D" format, hyphenated with no braces.
                    result.Add(new KeyValuePair<string, List<string>>(variant.UUID.ToString("D"), conflictedMetadataList));
                }
            }
            return result;
        }

        /// <summary>
        /// Checks if the value set for the metadata and the variant adjustment are same or not
        /// </summary>
        /// <param name="argMetadataKey">Metadata mode in variant to be matched i.e. "Rating", "ColorTag", etc.</param>
        /// <param name="argAdjustments">Variant adjustments</param>
        /// <param name="argCurrentMetadataValues">Metadata values to be matched</param>
        /// <returns>True if the values differ</returns>
        private static bool IsValueForGivenKeyConflicted(string argMetadataKey, IReadOnlyPropertySet argAdjustments, IReadOnlyPropertySet argCurrentMetadataValues) {
            if(argCurrentMetadataValues == null)
                throw new ArgumentNullException("argCurrentMetadataValues");

            // Rating and ColorTagId are compared as integers; every other key is compared as a
            // string, ordinal and case-sensitive, and two null strings count as equal.
            if(argMetadataKey.Equals("Rating", StringComparison.InvariantCultureIgnoreCase) || argMetadataKey.Equals("ColorTagId", StringComparison.InvariantCultureIgnoreCase)) {
                if(argAdjustments.GetValue<int>(argMetadataKey) == argCurrentMetadataValues.GetValue<int>(argMetadataKey))
                    return false;
            }
            else {
                if(argAdjustments.GetValue<string>(argMetadataKey) == argCurrentMetadataValues.GetValue<string>(argMetadataKey))
                    return false;
            }
            return true;
        }
    }
}
