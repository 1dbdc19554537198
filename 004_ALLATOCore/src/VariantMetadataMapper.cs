/*
 * Maps info block metadata field keys to the names of the variant properties that hold their
 * values, with a reverse map built from the forward one. Both dictionaries are built once, when
 * the class is first used. The reverse map is made by swapping each pair's key and value, so an
 * edit to the forward map shows up in both. Static field initializers run in textual order, and
 * the reverse map's initializer reads the forward map, so the forward map must stay declared
 * first. Looking up a key that is not in a map with the indexer throws KeyNotFoundException, while
 * TryGetValue returns false instead.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core
{
    /// <summary>
    /// Which variant property holds the value of an info block metadata field: the field's key
    /// (as the engine, the filters and the database name it) to the property's name. Fields of the
    /// file alone (camera, exposure, size) have no variant property.
    /// </summary>
    public static class VariantMetadataMapper
    {
        /// <summary>
        /// Keys use the default case-sensitive string comparer. Each property name on the right
        /// must differ from every other, whether written as a literal or taken from a
        /// VariantPropertyStrings constant, or else ToDictionary throws while the reverse map is
        /// built and the type fails to initialize. For example, "IB_I_BASIC_RATING" maps to
        /// "Rating", and the reverse map takes "Rating" back to "IB_I_BASIC_RATING".
        /// </summary>
        public static readonly Dictionary<string, string> MetaDataPropertiesToVariantMap = new Dictionary<string, string>
        {
            { "IB_I_BASIC_RATING", "Rating" },
            { "IB_S_CONTACT_CREATOR", VariantPropertyStrings.IptcContactCreatorProperty },
            { "IB_S_CONTACT_CREATORSTITLE", VariantPropertyStrings.IptcContactCreatorTitleProperty },
            { "IB_S_CONTACT_ADDRESS", "IptcContactAddress" },
            { "IB_S_CONTACT_CITY", "IptcContactCity" },
            { "IB_S_CONTACT_STATE_PROVINCE", "IptcContactState" },
            { "IB_S_CONTACT_POSTALCODE", VariantPropertyStrings.IptcContactPostCodeProperty },
            { "IB_S_CONTACT_PHONES", VariantPropertyStrings.IptcContactPhonesProperty },
            { "IB_S_CONTACT_EMAILS", VariantPropertyStrings.IptcContactEmailProperty },
            { "IB_S_CONTACT_WEBSITES", VariantPropertyStrings.IptcContactWebSiteProperty },
            { "IB_S_CONTACT_COUNTRY", "IptcContactCountry" },
            { "IB_S_CONTENT_HEADLINE", VariantPropertyStrings.IptcContentHeadlineProperty },
            { "IB_S_CONTENT_DESCRIPTION", VariantPropertyStrings.IptcContentDescriptionProperty },
            { "IB_S_CONTENT_DESCRIPTIONWRITER", VariantPropertyStrings.IptcContentDescriptionWriterProperty },
            { "IB_S_CONTENT_SUBJECTCODE", VariantPropertyStrings.IptcContentSubjectCodeProperty },
            { "IB_S_CONTENT_SUPPLEMENTALCATEGORIES", VariantPropertyStrings.IptcContentSupplementalCategoriesProperty },
            { "IB_S_CONTENT_CATEGORY", VariantPropertyStrings.IptcContentCategoryProperty },
            { "IB_S_CONTENT_KEYWORDS", "Keywords" },
            { "IB_S_IMAGE_INTELLECTUALGENRE", VariantPropertyStrings.IptcImageIntelGenreProperty },
            { "IB_S_IMAGE_SCENE", VariantPropertyStrings.IptcImageSceneProperty },
            { "IB_S_IMAGE_LOCATION", "IptcImageLocation" },
            { "IB_S_IMAGE_CITY", VariantPropertyStrings.IptcImageCityProperty },
            { "IB_S_IMAGE_ISOCOUNTRYCODE", "IptcImageCountryCode" },
            { "IB_S_IMAGE_COUNTRY", "IptcImageCountry" },
            { "IB_S_IMAGE_STATE", VariantPropertyStrings.IptcImageStateProperty },
            { "IB_S_IMAGE_DATECREATED", "IptcImageDateCreated" },
            { "IB_S_STATUS_TITLE", "IptcStatusTitle" },
            { "IB_S_STATUS_JOBIDENTIFIER", "IptcStatusJobID" },
            { "IB_S_STATUS_INSTRUCTIONS", "IptcStatusInstructions" },
            { "IB_S_STATUS_PROVIDER", "IptcStatusProvider" },
            { "IB_S_STATUS_SOURCE", "IptcStatusSource" },
            { "IB_S_STATUS_USAGETERMS", VariantPropertyStrings.IptcStatusUsageTermsProperty },
            { "IB_S_STATUS_COPYRIGHTNOTICE", VariantPropertyStrings.IptcStatusCopyRightNoticeProperty },
            { "IB_S_GETTY_PERSONALITY", "IptcGettyPersonality" },
        };

        /// <summary>
        /// The other way: each variant property to its metadata field's key.
        /// </summary>
        public static readonly Dictionary<string, string> VariantToMetadataPropertiesMap =
            MetaDataPropertiesToVariantMap.ToDictionary(p => p.Value, p => p.Key);
    }
}
