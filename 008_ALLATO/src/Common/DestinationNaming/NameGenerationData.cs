/*
 * Carries the values that name tokens read when building a destination name: folder, job, document
 * and recipe names, the counter value, per-token metadata and date-times keyed by origin. Null
 * strings become empty strings, so tokens can concatenate them without null checks. Metadata and
 * DateTimes are stored as given and may be null.
 */
using System;

namespace ALLATO.Common.DestinationNaming
{
    public class NameGenerationData
    {
        public readonly string FolderName;
        public readonly int CounterValue;
        public readonly string JobName;
        public readonly string DocumentName;
        public readonly string RecipeName;
        public readonly string RecipeFormat;
        public readonly NamingMetadataContainer<NameTokenType, string> Metadata;
        public readonly NamingMetadataContainer<NameTokenDateTimeOrigin, DateTime?> DateTimes;

        public NameGenerationData(
            string argFolderName,
            int argCounterValue,
            NamingMetadataContainer<NameTokenType, string> argMetadata,
            NamingMetadataContainer<NameTokenDateTimeOrigin, DateTime?> argDateTimes,
            string argJobName,
            string argRecipeName,
            string argRecipeFormat,
            string argDocumentName)
        {
            FolderName = argFolderName ?? string.Empty;
            CounterValue = argCounterValue;
            JobName = argJobName ?? string.Empty;
            RecipeName = argRecipeName ?? string.Empty;
            RecipeFormat = argRecipeFormat ?? string.Empty;
            DocumentName = argDocumentName ?? string.Empty;
            Metadata = argMetadata;
            DateTimes = argDateTimes;
        }
    }
}
