/*
 * Maps filter categories to the metadata and variant property names they cover, and lets each
 * filter instance hold one category chosen from a list its subclass fills. Two static
 * bidirectional tables, one for metadata names and one for variant property names, are joined into
 * a third. Static helpers look up names by category or categories by name, translate a category
 * into a UI label, and turn a category into a serializable name and back again. Subclasses must
 * fill supportedCategories in their constructor before assigning Category, because the setter
 * rejects any value not in that list. Serialize writes the current category and the supported list
 * as integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALLATO.Common.ImageCore;
using ALLATO.Core.Resources;
using ALLATO.Framework.Collections;
using ALLATO.Localization;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.Filters;

using I18N = ALLATO.Core.Resources.I18N;

/// <summary>
/// Each instance carries one selected category plus the categories its subclass allows, while the
/// static tables and helpers serve callers that have no instance.
/// </summary>
public class BaseFilterCategory
{
    #region Category

    /// <summary>
    /// All categories, each once (several names of the enum stand for one category)
    /// </summary>
    private static readonly List<FilterCategoryType> s_allCategories =
        new List<FilterCategoryType>(Enum.GetValues(typeof(FilterCategoryType)).Cast<FilterCategoryType>().Distinct());


    /// <summary>
    /// Mapping between search category value and Metadata properties that are combined in that category
    /// </summary>
    public static readonly BidirectionalLookup<FilterCategoryType, string> CategoryTypeToMetadataPropertyMap = new BidirectionalLookup<FilterCategoryType, string>
    {
        { FilterCategoryType.ANY, "ANY" },
        { FilterCategoryType.FILE_NAME, "DisplayName" },
        { FilterCategoryType.TITLE, "IB_S_BASIC_FILENAME" },
        { FilterCategoryType.COPYRIGHT, "IB_S_BASIC_COPYRIGHT" },
        { FilterCategoryType.CAMERA_MAKER, "IB_S_CAMERA_MAKE" },
        { FilterCategoryType.CAMERA_MODEL, "IB_S_CAMERA_MODEL" },
        { FilterCategoryType.SERIAL_NUMBER, "IB_S_CAMERA_SERIAL"},
        { FilterCategoryType.CAMERA_OWNER, "IB_S_CAMERA_OWNER" },
        { FilterCategoryType.CAMERA_LENS, "IB_S_CAMERA_LENS" },
        { FilterCategoryType.CONTACT_PERSON, "IB_S_CONTACT_CREATOR" },
        { FilterCategoryType.CONTACT_TITLE, "IB_S_CONTACT_CREATORSTITLE" },
        { FilterCategoryType.CONTACT_ADDRESS, "IB_S_CONTACT_ADDRESS" },
        { FilterCategoryType.CONTACT_CITY, "IB_S_CONTACT_CITY" },
        { FilterCategoryType.CONTACT_STATE, "IB_S_CONTACT_STATE_PROVINCE" },
        { FilterCategoryType.CONTACT_POSTALCODE, "IB_S_CONTACT_POSTALCODE" },
        { FilterCategoryType.CONTACT_PHONES, "IB_S_CONTACT_PHONES" },
        { FilterCategoryType.CONTACT_EMAIL, "IB_S_CONTACT_EMAILS" },
        { FilterCategoryType.CONTACT_WEBSITES, "IB_S_CONTACT_WEBSITES" },
        { FilterCategoryType.CONTACT_COUNTRY, "IB_S_CONTACT_COUNTRY" },
        { FilterCategoryType.HEADLINE, "IB_S_CONTENT_HEADLINE" },
        { FilterCategoryType.CAPTION, "IB_S_CONTENT_DESCRIPTION" },
        { FilterCategoryType.CAPTION_WRITER, "IB_S_CONTENT_DESCRIPTIONWRITER" },
        { FilterCategoryType.SUBJECT_CODE,"IB_S_CONTENT_SUBJECTCODE" },
        { FilterCategoryType.SUPPLEMENTAL_CATEGORY, "IB_S_CONTENT_SUPPLEMENTALCATEGORIES" },
        { FilterCategoryType.CATEGORY, "IB_S_CONTENT_CATEGORY" },
        { FilterCategoryType.INTELLECTUAL_GENRE, "IB_S_IMAGE_INTELLECTUALGENRE" },
        { FilterCategoryType.SCENE, "IB_S_IMAGE_SCENE" },
        { FilterCategoryType.SUBLOCATION, "IB_S_IMAGE_LOCATION" },
        { FilterCategoryType.CITY, "IB_S_IMAGE_CITY" },
        { FilterCategoryType.COUNTRY_CODE, "IB_S_IMAGE_ISOCOUNTRYCODE" },
        { FilterCategoryType.COUNTRY_NAME, "IB_S_IMAGE_COUNTRY" },
        { FilterCategoryType.PROVINCE, "IB_S_IMAGE_STATE" },
        { FilterCategoryType.HEADLINE_TITLE, "IB_S_STATUS_TITLE" },
        { FilterCategoryType.JOB_ID, "IB_S_STATUS_JOBIDENTIFIER" },
        { FilterCategoryType.INSTRUCTION, "IB_S_STATUS_INSTRUCTIONS" },
        { FilterCategoryType.CREDIT, "IB_S_STATUS_PROVIDER" },
        { FilterCategoryType.SOURCE, "IB_S_STATUS_SOURCE" },
        { FilterCategoryType.USAGE_STATUS, "IB_S_STATUS_USAGETERMS" },
        { FilterCategoryType.COPYRIGHT_STATUS, "IB_S_STATUS_COPYRIGHTNOTICE" },
        { FilterCategoryType.SHUTTER, new [] { "IB_F_EXP_SHUTTERSPEED", "IB_S_EXP_SHUTTERSPEED" } },
        { FilterCategoryType.APERTURE, new [] { "IB_F_EXP_APERTURE", "IB_S_EXP_APERTURE" } },
        { FilterCategoryType.EXPOSURE, new [] { "IB_S_EXP_EXPOSURECOMPENSATION", "IB_F_EXP_EXPOSURECOMPENSATION" } },
        { FilterCategoryType.FOCALLENGTH, new [] { "IB_F_EXP_FOCALLENGTH", "IB_S_EXP_FOCALLENGTH" } },
        { FilterCategoryType.WHITE_BALANCE, new [] { "IB_I_EXP_WHITEBALANCE", "IB_S_EXP_WHITEBALANCE" } },
        { FilterCategoryType.DATE_CREATED, new [] { "IB_S_EXP_DATE", "IB_S_IMAGE_DATECREATED", "_date_year", "_date_yearMonth" } },
        { FilterCategoryType.KEYWORD, "IB_S_CONTENT_KEYWORDS" },
        { FilterCategoryType.IPTC, "IPTC" },
        { FilterCategoryType.EXIF, "EXIF" },
        { FilterCategoryType.FILETYPE, "IB_S_EXP_FORMAT" },
        { FilterCategoryType.RATING, new [] { "IB_I_BASIC_RATING", "IB_S_BASIC_RATING" } },
        { FilterCategoryType.URGENCY, "IB_S_BASIC_URGENCY" },
        { FilterCategoryType.ISO, new [] { "IB_I_ISO", "IB_S_EXP_ISO" } },
        { FilterCategoryType.PROCESSED, "isProcessed" },
        { FilterCategoryType.ADJUSTED, "ADJUSTED" },
        { FilterCategoryType.ANNOTATED, "ANNOTATED" },
        { FilterCategoryType.CROPPED, "CROPPED" },
        { FilterCategoryType.GEOTAGGED, "GEOTAGGED" },
        { FilterCategoryType.MOVIE, "MOVIE" },
        { FilterCategoryType.RAW, "RAW" },
        { FilterCategoryType.JPEG, "JPEG" },
        { FilterCategoryType.TIFF, "TIFF" },
        { FilterCategoryType.PNG, "PNG" },
        { FilterCategoryType.FLASH, new [] { "IB_I_EXP_FLASHMODE", "IB_S_EXP_FLASHMODE" } },
        { FilterCategoryType.FLASH_COMPENSATION, new [] { "IB_S_EXP_FLASHCOMPENSATION", "IB_F_EXP_FLASHCOMPENSATION" } },
        { FilterCategoryType.PROGRAM, new [] { "IB_I_EXP_EXPOSUREPROG", "IB_S_EXP_EXPOSUREPROG" } },
        { FilterCategoryType.EXPOSURE_MODE, new [] { "IB_I_EXP_EXPOSUREMODE", "IB_S_EXP_EXPOSUREMODE" } },
        { FilterCategoryType.METERING_MODE, new [] { "IB_I_EXP_METERINGMODE", "IB_S_EXP_METERINGMODE" } },
        { FilterCategoryType.DRIVE_MODE, new [] { "IB_I_EXP_DRIVEMODE", "IB_S_EXP_DRIVEMODE" } },
        { FilterCategoryType.COLOR_SPACE, "IB_S_EXP_COLORSPACE" },
        { FilterCategoryType.DIMENSIONS, "IB_S_EXP_DIMENSIONS" },
        { FilterCategoryType.WIDTH, "IB_I_WIDTH" },
        { FilterCategoryType.HEIGHT, "IB_I_HEIGHT" },
        { FilterCategoryType.PLACE, "imagePlace" },
        { FilterCategoryType.GETTY_PERSONALITY, "IB_S_GETTY_PERSONALITY" },
        { FilterCategoryType.GETTY_ORIGINAL_FILENAME, "IB_S_GETTY_ORIGINALFILENAME" },
        { FilterCategoryType.GETTY_PARENT_MEID, "IB_S_GETTY_PARENTMEID" },
        { FilterCategoryType.MULTISHOT_SEQUENCEID, "IB_S_MULTISHOT_SEQUENCEID" },
        { FilterCategoryType.MULTISHOT_TYPE, "IB_I_MULTISHOT_TYPE" },
        { FilterCategoryType.MULTISHOT_COUNT, "IB_I_MULTISHOT_COUNT" },
        { FilterCategoryType.MULTISHOT_TOTAL, "IB_I_MULTISHOT_TOTAL" },
        { FilterCategoryType.ORIENTATION, "Orientation" },
        { FilterCategoryType.ASSISTED_REVIEW, "AssistedReview" }
    };

    /// <summary>
    /// Mapping between Category and V.1 Variant Properties
    /// </summary>
    public static readonly BidirectionalLookup<FilterCategoryType, string> CategoryTypeToVariantPropertyNameMap = new BidirectionalLookup<FilterCategoryType, string>
    {
        // IPTC Category
        { FilterCategoryType.COPYRIGHT, "IptcStatusCopyRightNotice" },
        { FilterCategoryType.CONTACT_PERSON, "IptcContactCreator" },
        { FilterCategoryType.CONTACT_TITLE, "IptcContactCreatorTitle" },
        { FilterCategoryType.CONTACT_ADDRESS, "IptcContactAddress" },
        { FilterCategoryType.CONTACT_CITY, "IptcContactCity" },
        { FilterCategoryType.CONTACT_STATE, "IptcContactState" },
        { FilterCategoryType.CONTACT_POSTALCODE, "IptcContactPostCode" },
        { FilterCategoryType.CONTACT_PHONES, "IptcContactPhones" },
        { FilterCategoryType.CONTACT_EMAIL, "IptcContactEmail" },
        { FilterCategoryType.CONTACT_WEBSITES, "IptcContactWebSite" },
        { FilterCategoryType.CONTACT_COUNTRY, "IptcContactCountry" },
        { FilterCategoryType.HEADLINE, "IptcContentHeadline" },
        { FilterCategoryType.CAPTION, "IptcContentDescription" },
        { FilterCategoryType.CAPTION_WRITER, "IptcContentDescriptionWriter" },
        { FilterCategoryType.SUPPLEMENTAL_CATEGORY, "IptcSupplementalCategories" },
        { FilterCategoryType.CATEGORY, "IptcCategory" },
        { FilterCategoryType.GETTY_ORIGINAL_FILENAME, "IptcGettyOriginalFileName" },
        { FilterCategoryType.GETTY_PARENT_MEID, "IptcGettyParentMEID" },
        { FilterCategoryType.GETTY_PERSONALITY, "IptcGettyPersonality" },

        { FilterCategoryType.SUBJECT_CODE,"IptcContentSubjectCode" },
        { FilterCategoryType.INTELLECTUAL_GENRE, "IptcImageIntelGenre" },
        { FilterCategoryType.SCENE, "IptcImageSceneProperty" },
        { FilterCategoryType.PLACE, "IptcImageLocation" },
        { FilterCategoryType.SUBLOCATION, "IptcImageLocation" },
        { FilterCategoryType.CITY, "IptcImageCityProperty" },
        { FilterCategoryType.PLACE, "IptcImageCityProperty" },
        { FilterCategoryType.COUNTRY_CODE, "IptcImageCountryCode" },
        { FilterCategoryType.COUNTRY_NAME, "IptcImageCountry" },
        { FilterCategoryType.PLACE, "IptcImageCountry" },
        { FilterCategoryType.PROVINCE, "IptcImageStateProperty" },
        { FilterCategoryType.PLACE, "IptcImageStateProperty" },
        { FilterCategoryType.HEADLINE_TITLE, "IptcStatusTitle" },
        { FilterCategoryType.JOB_ID, "IptcStatusJobID" },
        { FilterCategoryType.INSTRUCTION, "IptcStatusInstructions" },
        { FilterCategoryType.CREDIT, "IptcStatusProvider" },
        { FilterCategoryType.SOURCE, "IptcStatusSource" },
        { FilterCategoryType.USAGE_STATUS, "IptcStatusUsageTerms" },
        { FilterCategoryType.COPYRIGHT_STATUS, "IptcStatusCopyRightNotice" },
        { FilterCategoryType.KEYWORD, "Keywords" },
        { FilterCategoryType.RATING, "Rating" },
        { FilterCategoryType.URGENCY, "ColorTagId" },
        { FilterCategoryType.ORIENTATION, "Orientation" },

        // Dynamic Properties
        { FilterCategoryType.ADJUSTED, "Adjusted" },
        { FilterCategoryType.ANNOTATED, "HasAnnotations" },

        // Metadata properties 
        { FilterCategoryType.FILETYPE, "FileNameExtension" },
        { FilterCategoryType.DATE_CREATED, "IB_S_EXP_DATE" },

        // DynamicProperty of Assisted review Category : IB_I_ASSISTED_REVIEW_EYES_STATE, IB_I_ASSISTED_REVIEW_EYES_FOCUS, IB_I_ASSISTED_REVIEW_EXPOSURE
        { FilterCategoryType.ASSISTED_REVIEW, "IB_I_ASSISTED_REVIEW_EYES_STATE" },
        { FilterCategoryType.ASSISTED_REVIEW, "IB_I_ASSISTED_REVIEW_EYES_FOCUS" },
        { FilterCategoryType.ASSISTED_REVIEW, "IB_I_ASSISTED_REVIEW_EXPOSURE" }
    };

    /// <summary>
    /// A mapping between the supported search attributes and the corresponding categories
    /// </summary>
    private static readonly BidirectionalLookup<FilterCategoryType, string> s_categoryToProperty =
BidirectionalLookup.Concatenate(
    CategoryTypeToMetadataPropertyMap,
    CategoryTypeToVariantPropertyNameMap
);

    #endregion

    #region Class members and constructors

    /// <summary>
    /// Category of the filter
    /// </summary>
    private FilterCategoryType m_category;

    /// <summary>
    /// List of supported categories
    /// </summary>
    protected List<FilterCategoryType> supportedCategories = new List<FilterCategoryType>();

    /// <summary>
    /// Constructor
    /// </summary>
    public BaseFilterCategory()
    {
    }

    #endregion

    /// <summary>
    /// Category of the property
    /// </summary>
    public FilterCategoryType Category
    {
        get => m_category;
        set
        {
            // Assigning the current value returns before the support check, so it never throws,
            // even for a value that is not in supportedCategories.
            if (m_category == value)
            {
                return;
            }
            // Membership is a linear scan of supportedCategories; StringFilterCategory fills that
            // list with every category, so there any value is accepted.
            if (supportedCategories.Contains(value))
            {
                m_category = value;
                return;
            }
            // A rejected value leaves m_category unchanged and reaches the caller as an
            // ArgumentException rather than a silent fallback.
            throw new ArgumentException("This category is not supported by this filter");
        }
    }

    /// <summary>
    /// Supported categories of the filter
    /// </summary>
    public IReadOnlyList<FilterCategoryType> SupportedCategories => supportedCategories;

    /// <summary>
    /// Serializes category to a C1 settings string.
    /// </summary>
    /// <returns></returns>
    public string Serialize()
    {
        // The output is the category number, a semicolon, then the supported numbers separated by
        // commas; for example, a category with integer value 5 and supported values [5, 7] builds
        // "5;5,7," before the trim below.
        var sb = new StringBuilder(100);
        // Casting to int writes the numeric enum value, not its name, so the string depends on the
        // enum's numbering staying stable.
        sb.Append((int) m_category);
        sb.Append(";");
        foreach (var supportedCategory in SupportedCategories)
        {
            sb.Append((int) supportedCategory);
            sb.Append(",");
        }
        // This drops the trailing comma the loop leaves, turning "5;5,7," into "5;5,7"; if
        // SupportedCategories is empty the last character is the semicolon, so the result is just
        // "5".
        sb.Remove(sb.Length - 1, 1);

        return sb.ToString();
    }

    /// <summary>
    /// Exposes the distinct category list; StringFilterCategory copies it to allow every category.
    /// </summary>
    public static IReadOnlyList<FilterCategoryType> AllCategories => s_allCategories;

    ///<summary>
    /// Gets the corresponding VariantPropertyName mapping based on a category value
    ///</summary>
    public static IEnumerable<string> GetVariantPropertyString(FilterCategoryType argCat)
    {
        // Returns every variant name listed for the category, so ASSISTED_REVIEW yields its three
        // IB_I_ASSISTED_REVIEW_ names, while a category absent from the variant table, such as
        // SHUTTER, yields none.
        return CategoryTypeToVariantPropertyNameMap.GetByFirst(argCat);
    }

    /// <summary>
    /// Gets the corresponding category based on value of variant property.
    /// </summary>
    /// <param name="argPpName">VariantPropertyName</param>
    /// <returns>Category values</returns>
    public static FilterCategoryType[] GetCategoryFromVariantPropertyString(string argPpName)
    {
        return CategoryTypeToVariantPropertyNameMap.GetBySecond(argPpName).ToArray();
    }

    /// <summary>
    /// A read-only Category is defined as the one which is not available in the variant collection
    /// </summary>
    /// <param name="argCat">category which needs to be checked</param>
    /// <returns>true if read only (not available in metamodel) otherwise false</returns>
    public static bool IsCategoryReadOnly(FilterCategoryType argCat)
    {
        // Read-only means the variant table has no name for the category: SHUTTER has only
        // metadata names and so is read-only, while RATING maps to "Rating" and is not.
        return !GetVariantPropertyString(argCat).Any();
    }

    /// <summary>
    ///  A generic method for translating the filter category to its original name (in UI).
    /// </summary>
    public static string Translate(FilterCategoryType argCategory, bool argUseImageCoreStrings = false)
    {
        // Only the first metadata name returned for the category decides which translation path is
        // taken.
        var metadataProperties = CategoryTypeToMetadataPropertyMap.GetByFirst(argCategory);

        // A category with no metadata mapping, such as COLORTAG, goes straight to the switch below.
        var metadataProperty = metadataProperties.Count > 0 ? metadataProperties[0] : string.Empty;

        // A category whose first metadata name has the IB_ prefix takes its label from the
        // image-core field translation, passing that name twice along with argUseImageCoreStrings;
        // for example, CITY maps to IB_S_IMAGE_CITY and returns here without reaching the switch.
        if (metadataProperty.StartsWith("IB_"))
        {
            return ImageCoreI18N.TranslateMetadataFieldName(metadataProperty, metadataProperty, argUseImageCoreStrings);
        }

        // Categories whose first name lacks the prefix, such as ANY ("ANY") or PLACE
        // ("imagePlace"), and categories with no metadata name at all get their label from this
        // switch.
        switch (argCategory)
        {
            case FilterCategoryType.ANY:
                return I18N.FILTER_CATEGORY_ANY;
            // FILE_NAME's metadata name "DisplayName" has no IB_ prefix, so its label is produced
            // here.
            case FilterCategoryType.FILE_NAME:
                return I18N.FILTER_CATEGORY_DISPLAY_NAME;
            case FilterCategoryType.IPTC:
                return I18N.FILTER_CATEGORY_IPTC;
            case FilterCategoryType.EXIF:
                return I18N.FILTER_CATEGORY_EXIF;
            case FilterCategoryType.FILETYPE:
                return I18N.FILTER_CATEGORY_FILETYPE;
            case FilterCategoryType.COLORTAG:
                return I18N.FILTER_CATEGORY_COLORTAG;
            case FilterCategoryType.PROCESSED:
                return I18N.FILTER_CATEGORY_PROCESSED;
            case FilterCategoryType.ADJUSTED:
                return I18N.FILTER_CATEGORY_ADJUSTED;
            case FilterCategoryType.ANNOTATED:
                return I18N.FILTER_CATEGORY_ANNOTATED;
            case FilterCategoryType.CROPPED:
                return I18N.FILTER_CATEGORY_CROPPED;
            case FilterCategoryType.GEOTAGGED:
                return I18N.FILTER_CATEGORY_GEOTAGGED;
            case FilterCategoryType.TIFF:
                return I18N.FILTER_CATEGORY_TIFF;
            case FilterCategoryType.PNG:
                return I18N.FILTER_CATEGORY_PNG;
            case FilterCategoryType.JPEG:
                return I18N.FILTER_CATEGORY_JPEG;
            case FilterCategoryType.MOVIE:
                return I18N.FILTER_CATEGORY_MOVIE;
            case FilterCategoryType.RAW:
                return I18N.FILTER_CATEGORY_RAW;
            case FilterCategoryType.PLACE:
                return I18N.FILTER_CATEGORY_PLACES;
            case FilterCategoryType.ORIENTATION:
                return I18N.FILTER_CATEGORY_ORIENTATION;
            case FilterCategoryType.ASSISTED_REVIEW:
                // The label is two localized strings joined with a single space.
                return string.Join(" ",
                    [Localize.ASSISTED_REVIEW_TOOL_NAME, Localize.INSPECTOR_TOOL_BETA_LABEL]);
            default:
                // Any category without a case here falls back to the enum member's name, which is
                // not localized.
                return argCategory.ToString();
        }

    }

    /// <summary>
    /// Gets a PropertyName (IB/V.1 property) based on a given category (must not be a dynamic property)
    /// NOTE: When both IB and V.1 properties map to same category, the IB names is always preferred
    /// </summary>
    public static IEnumerable<string> GetPropertyName(FilterCategoryType argCat)
    {
        // This looks up the joined table, so a category listed in both source tables can return
        // names from each; RATING, for instance, is listed with IB_I_BASIC_RATING and
        // IB_S_BASIC_RATING in one table and Rating in the other. The joined table is built during
        // static initialization from the two public tables. This works because static field
        // initializers run in textual order and both tables are declared above it.
        return s_categoryToProperty.GetByFirst(argCat);
    }

    public static string GetSerializableName(FilterCategoryType argCategoryType)
    {
        // Prefers the first metadata name, so FILE_NAME serializes as "DisplayName" rather than as
        // a number.
        var metadataNames = CategoryTypeToMetadataPropertyMap.GetByFirst(argCategoryType);

        if (metadataNames.Count > 0)
        {
            return metadataNames[0];
        }

        // Categories with no metadata name, such as COLORTAG, serialize as their integer value,
        // which GetCategoryFromName parses back.
        return ((int)argCategoryType).ToString();
    }

    internal static FilterCategoryType GetCategoryFromName(string argMetadataName)
    {
        // This is the reverse lookup of GetSerializableName: "DisplayName" comes back as
        // FILE_NAME.
        var categories = CategoryTypeToMetadataPropertyMap.GetBySecond(argMetadataName);

        // A numeric string produced by GetSerializableName is read back as the category's integer
        // value. Any other name that is not found falls back to ANY instead of throwing.
        if (categories.Count == 0)
        {
            // Enum.IsDefined rejects integers that match no enum member, so an unknown number also
            // ends up as ANY below.
            if (int.TryParse(argMetadataName, out var categoryValue) && Enum.IsDefined(typeof(FilterCategoryType), categoryValue))
            {
                return (FilterCategoryType)categoryValue;
            }
            return FilterCategoryType.ANY;
        }

        // When a name maps to several categories, only the first one returned is used.
        return categories[0];
    }
}
