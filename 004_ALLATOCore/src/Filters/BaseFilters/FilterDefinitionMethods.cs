using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


using ALLATO.Localization;
using ALLATO.ModelEntities.Filters;
using ALLATO.Common.ImageCore;
using ALLATO.Common.OpenCore.PropertyStringFormatters;
using static ALLATO.Core.Filters.BaseFilterCategory;

namespace ALLATO.Core.Filters.BaseFilters
{
    /// <summary>
    /// Provides methods for managing filters by category
    /// </summary>
    public static class FilterDefinitionMethods
    {
        /// <summary>
        /// Categories with no listed choices return this one shared empty instance. Callers get the
        /// same object on every call.
        /// </summary>
        private static readonly IReadOnlyCollection<object> s_emptyConditions;

        private static readonly IReadOnlyCollection<object> s_ratingConditions;

        private static readonly IReadOnlyCollection<object> s_colorTagConditions;
        private static readonly IReadOnlyCollection<object> s_whiteBalanceConditions;
        private static readonly IReadOnlyCollection<object> s_flashModeConditions;
        private static readonly IReadOnlyCollection<object> s_exposureProgramConditions;
        private static readonly IReadOnlyCollection<object> s_exposureModeConditions;
        private static readonly IReadOnlyCollection<object> s_meteringModeConditions;
        private static readonly IReadOnlyCollection<object> s_driveModeConditions;
        private static readonly IReadOnlyCollection<object> s_multishotTypeConditions;
        private static readonly IReadOnlyCollection<object> s_orientationConditions;
        private static readonly IReadOnlyCollection<object> s_assistedReviewConditions;

        static FilterDefinitionMethods()
        {
            s_emptyConditions = new List<object>();
            // Enum.GetValues returns the boxed members sorted by their underlying value, not by
            // declaration order. These lists are built once and shared by every caller.
            s_whiteBalanceConditions = Enum.GetValues(typeof(ImgCore.IC_POMDWhiteBalance_t)).Cast<object>().ToList();
            s_flashModeConditions = Enum.GetValues(typeof(ImgCore.IC_POMDFlash_t)).Cast<object>().ToList();
            s_exposureProgramConditions = Enum.GetValues(typeof(ImgCore.IC_POMDExposureProgram_t)).Cast<object>().ToList();
            s_exposureModeConditions = Enum.GetValues(typeof(ImgCore.IC_POMDExposureMode_t)).Cast<object>().ToList();
            s_meteringModeConditions = Enum.GetValues(typeof(ImgCore.IC_POMDMeteringMode_t)).Cast<object>().ToList();
            s_driveModeConditions = Enum.GetValues(typeof(ImgCore.IC_POMDDriveMode_t)).Cast<object>().ToList();
            s_multishotTypeConditions = Enum.GetValues(typeof(GARTARO.ModelCoreWrapper.McMultiShotType)).Cast<object>().ToList();
            s_orientationConditions = Enum.GetValues(typeof(Orientation)).Cast<object>().ToList();
            // Ratings run from 0 to 5 inclusive, stored as boxed ints.
            s_ratingConditions = new List<object>() { 0, 1, 2, 3, 4, 5 };
            // Color tags run from 0 to 7 inclusive, stored as boxed ints.
            s_colorTagConditions = new List<object>() { 0, 1, 2, 3, 4, 5, 6, 7 };
            // Only these status and sub-status pairs are valid assisted review conditions.
            // ValidateCondition checks membership with Contains, so it relies on the condition
            // set's equality. The order of this list is the order in which ValidConditions and
            // FixedConditions return the choices.
            s_assistedReviewConditions = new List<object>()
            {
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.NoIssuesDetected,
                    AssistedReviewFilter.AssistedReviewSubStatus.None),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.NeedsReview,
                    AssistedReviewFilter.AssistedReviewSubStatus.None),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.NeedsReview,
                    AssistedReviewFilter.AssistedReviewSubStatus.LikelyClosedEyes),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.NeedsReview,
                    AssistedReviewFilter.AssistedReviewSubStatus.LikelyOutOfFocusEyes),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.IssuesDetected,
                    AssistedReviewFilter.AssistedReviewSubStatus.None),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.IssuesDetected,
                    AssistedReviewFilter.AssistedReviewSubStatus.ClosedEyes),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.IssuesDetected,
                    AssistedReviewFilter.AssistedReviewSubStatus.OutOfFocusEyes),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.IssuesDetected,
                    AssistedReviewFilter.AssistedReviewSubStatus.BadExposure),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.CantTell,
                    AssistedReviewFilter.AssistedReviewSubStatus.None),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.CantTell,
                    AssistedReviewFilter.AssistedReviewSubStatus.ClosedEyes),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.CantTell,
                    AssistedReviewFilter.AssistedReviewSubStatus.OutOfFocusEyes),
                new AssistedReviewFilter.AssistedReviewConditionSet(
                    AssistedReviewFilter.AssistedReviewStatus.NotReviewed,
                    AssistedReviewFilter.AssistedReviewSubStatus.None)
            };
        }

        /// <summary>
        /// Shown for null conditions, for empty text, and when a formatter returns null.
        /// </summary>
        private const string c_prettyNullString = "--";

        /// <summary>
        /// Returns <c>True</c> if the specified <paramref name="argType"/> is a category
        /// that has a hierarchical value type
        /// </summary>
        /// <param name="argType">Category type to check</param>
        /// <returns>
        /// <c>True</c> if the specified <paramref name="argType"/> is a category
        /// that has a hierarchical value type
        /// </returns>
        /// <remarks>
        /// A category has a hierarchical value type henceforth called a category is hierarchical
        /// when it has a value space that implies path-based search/filtering
        ///
        /// E.g. The keyword filter category has a hierarchical value space because all keyword
        /// conditions are hierarchical, indicating a set of keyword hierarchy paths. The Places
        /// category has a similar hierarchical value space representing a set of Place paths. 
        /// </remarks>
        public static bool CategoryIsHierarchical(FilterCategoryType argType)
        {
            // DATE_DATE_TAKEN is hierarchical here even though its value type is DATE, not
            // HIERARCHICAL. Whether a category is hierarchical and what its value type is are
            // separate questions.
            switch (argType)
            {
                case FilterCategoryType.DATE_DATE_TAKEN:
                case FilterCategoryType.KEYWORD:
                case FilterCategoryType.PLACES:
                case FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Return the <see cref="FilterValueType" /> for the provided <paramref name="argCategory"/>
        /// </summary>
        /// <param name="argCategory"><see cref="FilterCategoryType" /> to determine the <see cref="FilterValueType"/> for</param>
        /// <returns><see cref="FilterValueType" /> of the <paramref name="argCategory"/></returns>
        public static FilterValueType GetFilterValueType(FilterCategoryType argCategory)
        {
            // This mapping drives CanAddTermsToCategory and the BOOLEAN shortcut in
            // ValidConditions and FixedConditions. Moving a category to another value type changes
            // whether users may add terms to it and which choices it offers.
            switch (argCategory)
            {
                // Date-based category types
                case FilterCategoryType.DATE_DATE_TAKEN:
                    return FilterValueType.DATE;

                // Specialized value filter categories
                case FilterCategoryType.COMMON_METER_FILTERS_RATING:
                    return FilterValueType.WHOLE_NUMBER;
                case FilterCategoryType.COMMON_METER_FILTERS_COLOR_TAG:
                    return FilterValueType.COLOR_TAG;

                // Boolean filter category types, which are represented simply as
                // positive or negative searches within their category
                case FilterCategoryType.COMMON_METER_FILTERS_MULTIMETING:
                case FilterCategoryType.FILE_TYPE_JPG:
                case FilterCategoryType.FILE_TYPE_PNG:
                case FilterCategoryType.FILE_TYPE_TIF:
                case FilterCategoryType.FILE_TYPE_WEBP:
                case FilterCategoryType.FILE_TYPE_BMP:
                case FilterCategoryType.FILE_TYPE_HEIC:
                case FilterCategoryType.FILE_TYPE_AVIF:
                case FilterCategoryType.FILE_TYPE_DNG:
                case FilterCategoryType.MEDIA_PROOFING:
                    return FilterValueType.BOOLEAN;

                case FilterCategoryType.PLACES:
                    return FilterValueType.HIERARCHICAL_PLACE;

                // Numeric filter category types with ranged conditions
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_TIME:
                case FilterCategoryType.COMMON_METER_FILTERS_APERTURE:
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_COMPENSATION:
                case FilterCategoryType.COMMON_METER_FILTERS_FOCAL_LENGTH:
                case FilterCategoryType.COMMON_METER_FILTERS_ISO:
                case FilterCategoryType.COMMON_METER_FILTERS_BURST_INDEX:
                case FilterCategoryType.COMMON_METER_FILTERS_GPS_LATITUDE:
                case FilterCategoryType.COMMON_METER_FILTERS_GPS_LONGITUDE:
                case FilterCategoryType.COMMON_METER_FILTERS_FOCUS_DISTANCE:
                case FilterCategoryType.COMMON_METER_FILTERS_GPS_HEADING:
                    return FilterValueType.NUMERIC;

                // Enumeration-based filter category types
                case FilterCategoryType.COMMON_METER_FILTERS_FLASH_MODE:
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_PROGRAM:
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_MODE:
                case FilterCategoryType.COMMON_METER_FILTERS_METERING_MODE:
                case FilterCategoryType.COMMON_METER_FILTERS_DRIVE_MODE:
                case FilterCategoryType.COMMON_METER_FILTERS_WHITE_BALANCE:
                case FilterCategoryType.COMMON_METER_FILTERS_MULTISHOT_TYPE:
                case FilterCategoryType.COMMON_METER_FILTERS_ORIENTATION:
                    return FilterValueType.ENUM;

                // Hierarchical category types
                case FilterCategoryType.KEYWORD:
                    return FilterValueType.HIERARCHICAL;

                // String list filter category types
                case FilterCategoryType.COMMON_METER_FILTERS_KEYWORDS:
                case FilterCategoryType.COMMON_METER_FILTERS_PERFORM_ACTION:
                case FilterCategoryType.COMMON_METER_FILTERS_PROJECT_NAME:
                case FilterCategoryType.COMMON_METER_FILTERS_REFINED_BY:
                    return FilterValueType.STRING;

                case FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW:
                    return FilterValueType.ASSISTED_REVIEW;

                // Unlisted categories report NONE. CanAddTermsToCategory treats NONE as open to
                // new terms.
                default:
                    return FilterValueType.NONE;
            }
        }

        /// <summary>
        /// Examine the input condition for validity and, if it is valid, deserialize it into
        /// whatever value supports the filter for the provided category. If the condition is
        /// invalid, it will not deserialize correctly, and the filter for the category will
        /// be unable to interpret the condition properly.
        /// </summary>
        /// <param name="argCondition">The condition to interpret and possibly deserialize</param>
        /// <param name="argCategory">The category for the filter deserializing this condition</param>
        /// <returns>The deserialized or "interpreted" version of the input condition,
        /// or <c>null</c> if the intput condition is not valid</returns>
        public static object DeserializeCondition(string argCondition, FilterCategoryType argCategory)
        {
            // Unlisted categories fall through to StringFilter, so any category missing here is
            // read as plain text. The groups here should be kept in step with GetFilterValueType.
            return argCategory switch
            {
                FilterCategoryType.DATE_DATE_TAKEN => DateFilter.DeserializeConditionStatic(argCondition),
                FilterCategoryType.COMMON_METER_FILTERS_RATING => RatingFilter.DeserializeConditionStatic(argCondition),
                FilterCategoryType.COMMON_METER_FILTERS_COLOR_TAG => ColorTagFilter.DeserializeConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_MULTIMETING or FilterCategoryType.FILE_TYPE_JPG or FilterCategoryType.FILE_TYPE_PNG or FilterCategoryType.FILE_TYPE_TIF or FilterCategoryType.FILE_TYPE_WEBP or FilterCategoryType.FILE_TYPE_BMP or FilterCategoryType.FILE_TYPE_HEIC or FilterCategoryType.FILE_TYPE_AVIF or FilterCategoryType.FILE_TYPE_DNG or FilterCategoryType.MEDIA_PROOFING => BooleanFilter.DeserializeConditionStatic(argCondition),
                FilterCategoryType.PLACES => PlacesFilter.DeserializeConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_TIME or FilterCategoryType.COMMON_METER_FILTERS_APERTURE or FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_COMPENSATION or FilterCategoryType.COMMON_METER_FILTERS_FOCAL_LENGTH or FilterCategoryType.COMMON_METER_FILTERS_ISO or FilterCategoryType.COMMON_METER_FILTERS_BURST_INDEX or FilterCategoryType.COMMON_METER_FILTERS_GPS_LATITUDE or FilterCategoryType.COMMON_METER_FILTERS_GPS_LONGITUDE or FilterCategoryType.COMMON_METER_FILTERS_FOCUS_DISTANCE or FilterCategoryType.COMMON_METER_FILTERS_GPS_HEADING => NumericFilter.DeserializeConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_FLASH_MODE or FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_PROGRAM or FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_MODE or FilterCategoryType.COMMON_METER_FILTERS_METERING_MODE or FilterCategoryType.COMMON_METER_FILTERS_DRIVE_MODE or FilterCategoryType.COMMON_METER_FILTERS_WHITE_BALANCE or FilterCategoryType.COMMON_METER_FILTERS_MULTISHOT_TYPE or FilterCategoryType.COMMON_METER_FILTERS_ORIENTATION => EnumFilter.DeserializeConditionStatic(argCondition),
                FilterCategoryType.KEYWORD => KeywordFilter.DeserializeConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_KEYWORDS or FilterCategoryType.COMMON_METER_FILTERS_PERFORM_ACTION or FilterCategoryType.COMMON_METER_FILTERS_PROJECT_NAME or FilterCategoryType.COMMON_METER_FILTERS_REFINED_BY => StringListFilter.DeserializeConditionStatic(argCondition),
                FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW => AssistedReviewFilter.DeserializeConditionStatic(argCondition),

                _ => StringFilter.DeserializeConditionStatic(argCondition),
            };
        }

        /// <summary>
        /// Check if the returned values from <see cref="DeserializeCondition(string, FilterCategoryType)"/>
        /// or that were passed in to add a new condition to a filter is valid for the specified <see cref="FilterCategoryType"/>
        /// </summary>
        /// <param name="argCondition">Condition value to check</param>
        /// <param name="argCategory">Category against value to check</param>
        /// <returns><c>True</c> if the <paramref name="argCondition"/> is valid for <paramref name="argCategory"/>>, <see langword="False"/> otherwise</returns>
        public static bool ValidateCondition(object argCondition, FilterCategoryType argCategory)
        {
            // Assisted review takes two checks. The value must pass the filter's own type check,
            // and it must also be one of the pairs in s_assistedReviewConditions. A pair not
            // listed there, such as NoIssuesDetected with ClosedEyes, is rejected. Adding a pair
            // to that list makes it valid here and offers it as a choice.
            return argCategory switch
            {
                FilterCategoryType.DATE_DATE_TAKEN => DateFilter.ValidateConditionStatic(argCondition),
                FilterCategoryType.COMMON_METER_FILTERS_RATING => RatingFilter.ValidateConditionStatic(argCondition),
                FilterCategoryType.COMMON_METER_FILTERS_COLOR_TAG => ColorTagFilter.ValidateConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_MULTIMETING or FilterCategoryType.FILE_TYPE_JPG or FilterCategoryType.FILE_TYPE_PNG or FilterCategoryType.FILE_TYPE_TIF or FilterCategoryType.FILE_TYPE_WEBP or FilterCategoryType.FILE_TYPE_BMP or FilterCategoryType.FILE_TYPE_HEIC or FilterCategoryType.FILE_TYPE_AVIF or FilterCategoryType.FILE_TYPE_DNG or FilterCategoryType.MEDIA_PROOFING => BooleanFilter.ValidateConditionStatic(argCondition),
                FilterCategoryType.PLACES => PlacesFilter.ValidateConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_TIME or FilterCategoryType.COMMON_METER_FILTERS_APERTURE or FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_COMPENSATION or FilterCategoryType.COMMON_METER_FILTERS_FOCAL_LENGTH or FilterCategoryType.COMMON_METER_FILTERS_ISO or FilterCategoryType.COMMON_METER_FILTERS_BURST_INDEX or FilterCategoryType.COMMON_METER_FILTERS_GPS_LATITUDE or FilterCategoryType.COMMON_METER_FILTERS_GPS_LONGITUDE or FilterCategoryType.COMMON_METER_FILTERS_FOCUS_DISTANCE or FilterCategoryType.COMMON_METER_FILTERS_GPS_HEADING => NumericFilter.ValidateConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_FLASH_MODE or FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_PROGRAM or FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_MODE or FilterCategoryType.COMMON_METER_FILTERS_METERING_MODE or FilterCategoryType.COMMON_METER_FILTERS_DRIVE_MODE or FilterCategoryType.COMMON_METER_FILTERS_WHITE_BALANCE or FilterCategoryType.COMMON_METER_FILTERS_MULTISHOT_TYPE or FilterCategoryType.COMMON_METER_FILTERS_ORIENTATION => EnumFilter.ValidateConditionStatic(argCondition),
                FilterCategoryType.KEYWORD => KeywordFilter.ValidateConditionStatic(argCondition),

                FilterCategoryType.COMMON_METER_FILTERS_KEYWORDS or FilterCategoryType.COMMON_METER_FILTERS_PERFORM_ACTION or FilterCategoryType.COMMON_METER_FILTERS_PROJECT_NAME or FilterCategoryType.COMMON_METER_FILTERS_REFINED_BY => StringListFilter.ValidateConditionStatic(argCondition),
                FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW => AssistedReviewFilter.ValidateConditionStatic(argCondition) && s_assistedReviewConditions.Contains(argCondition),

                _ => StringFilter.ValidateConditionStatic(argCondition),
            };
        }

        /// <summary>
        /// <para>Indicates if the provided <paramref name="argCategory"/> is a category
        /// for which filter terms should be able to be added to a filter with the term type
        /// of the <paramref name="argCategory"/></para>
        /// </summary>
        /// <param name="argCategory">The category for which to determine if a new term can be
        /// created on a filter using that new term's type</param>
        /// <returns><c>True</c> if new terms can be added to the <paramref name="argCategory"/></returns>
        /// <remarks>
        /// Read-only categories never accept new terms. Otherwise only categories whose value
        /// type has no fixed value space accept them.
        /// </remarks>
        public static bool CanAddTermsToCategory(FilterCategoryType argCategory)
        {
            // The read-only check comes first, so a read-only category is closed even if its value
            // type would otherwise accept terms.
            if (IsCategoryReadOnly(argCategory))
            {
                return false;
            }

            var valueType = GetFilterValueType(argCategory);
            // Only value types with no fixed value space accept new terms. For example, RATING
            // maps to WHOLE_NUMBER and so returns false, while PROJECT_NAME maps to STRING and
            // returns true.
            return valueType switch
            {
                FilterValueType.NONE => true,
                FilterValueType.STRING => true,
                FilterValueType.HIERARCHICAL_PLACE => true,
                _ => false,
            };
        }

        /// <summary>
        /// Returns the collection of valid conditions for the provided <paramref name="argCategory"/>
        /// </summary>
        /// <param name="argCategory"><see cref="FilterCategoryType"/> to get conditions for</param>
        /// <returns>Collection of condition values that are valid for the <paramref name="argCategory"/></returns>
        public static IEnumerable<object> ValidConditions(FilterCategoryType argCategory)
        {
            // This branch handles every category that GetFilterValueType maps to BOOLEAN before
            // the switch, so none of them needs its own case. A new list is built on each call,
            // with false first.
            if (GetFilterValueType(argCategory) == FilterValueType.BOOLEAN)
            {
                return new List<object>(new object[] { false, true });
            }

            // Categories not listed here, such as numeric, date, keyword and string ones, get the
            // shared empty collection. In that case the absence of choices means free-form values.
            return argCategory switch
            {
                FilterCategoryType.COMMON_METER_FILTERS_RATING => s_ratingConditions,
                FilterCategoryType.COMMON_METER_FILTERS_COLOR_TAG => s_colorTagConditions,

                FilterCategoryType.COMMON_METER_FILTERS_FLASH_MODE => s_flashModeConditions,
                FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_PROGRAM => s_exposureProgramConditions,
                FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_MODE => s_exposureModeConditions,
                FilterCategoryType.COMMON_METER_FILTERS_METERING_MODE => s_meteringModeConditions,
                FilterCategoryType.COMMON_METER_FILTERS_DRIVE_MODE => s_driveModeConditions,
                FilterCategoryType.COMMON_METER_FILTERS_WHITE_BALANCE => s_whiteBalanceConditions,
                FilterCategoryType.COMMON_METER_FILTERS_MULTISHOT_TYPE => s_multishotTypeConditions,
                FilterCategoryType.COMMON_METER_FILTERS_ORIENTATION => s_orientationConditions,
                FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW => s_assistedReviewConditions,
                _ => s_emptyConditions,
            };
        }

        /// <summary>
        /// Returns the choices offered as a fixed list. It covers booleans, rating, color tag,
        /// white balance and assisted review. Other enum categories get an empty collection here,
        /// even though ValidConditions lists their members.
        /// </summary>
        public static IEnumerable<object> FixedConditions(FilterCategoryType argCategory)
        {
            // The boolean shortcut is the same as in ValidConditions, with a fresh list on each
            // call.
            if (GetFilterValueType(argCategory) == FilterValueType.BOOLEAN)
            {
                return new List<object>(new object[] { false, true });
            }

            return argCategory switch
            {
                FilterCategoryType.COMMON_METER_FILTERS_RATING => s_ratingConditions,
                FilterCategoryType.COMMON_METER_FILTERS_COLOR_TAG => s_colorTagConditions,
                FilterCategoryType.COMMON_METER_FILTERS_WHITE_BALANCE => s_whiteBalanceConditions,
                FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW => s_assistedReviewConditions,
                _ => s_emptyConditions,
            };
        }

        /// <summary>
        /// Gets the displayable value for a condition in a filter category
        /// </summary>
        /// <param name="argCategory">The filter category where we want to display the condition</param>
        /// <param name="argCondition">The condition to display</param>
        /// <returns>A displayable value for the condition</returns>
        public static string GetDisplayString(FilterCategoryType argCategory, object argCondition)
        {
            // Null is handled before the switch because every branch below calls ToString or
            // converts the value.
            if (argCondition == null)
            {
                return c_prettyNullString;
            }

            switch (argCategory)
            {
                // Empty text is caught before splitting so that it shows the placeholder instead
                // of an empty label.
                case FilterCategoryType.PLACES:
                    if (string.IsNullOrEmpty(argCondition.ToString()))
                    {
                        return c_prettyNullString;
                    }

                    // NB: we expect that the condition is a single place, but this works for any unique place
                    // terms, so "Paris|France|Arrondissement 1" yeilds "Arrondissement 1"
                    return argCondition.ToString().Split('|').LastOrDefault() ?? c_prettyNullString;

                // Empty text is caught before splitting so that it shows the placeholder instead
                // of an empty label.
                case FilterCategoryType.KEYWORD:
                    if (string.IsNullOrEmpty(argCondition.ToString()))
                    {
                        return c_prettyNullString;
                    }

                    // NB: we expect that the condition is a single keyword, however this works for any unique
                    // paths of keywords, so "foo|bar|baz" will yield the end keyword of "baz"
                    return argCondition.ToString().Split('|').LastOrDefault() ?? c_prettyNullString;

                // Each numeric case converts with the invariant culture, so a string such as "0.5"
                // reads the same under any locale. Text that is not numeric makes Convert.ToSingle
                // throw instead of falling back to the placeholder.
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_TIME:
                    float exposureTime = Convert.ToSingle(argCondition, CultureInfo.InvariantCulture.NumberFormat);
                    return new PropertyExposureTimeObjectFormatter().Format(exposureTime) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_APERTURE:
                    float aperture = Convert.ToSingle(argCondition, CultureInfo.InvariantCulture.NumberFormat);
                    return new PropertyApertureObjectFormatter().Format(aperture) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_FOCAL_LENGTH:
                    float focalLength = Convert.ToSingle(argCondition, CultureInfo.InvariantCulture.NumberFormat);
                    return new PropertyFocalLengthObjectFormatter().Format(focalLength) ?? c_prettyNullString;
                // ISO has no formatter. It is printed as a plain invariant number, so 1600 shows
                // as "1600".
                case FilterCategoryType.COMMON_METER_FILTERS_ISO:
                    float iso = Convert.ToSingle(argCondition, CultureInfo.InvariantCulture.NumberFormat);
                    return iso.ToString(CultureInfo.InvariantCulture);
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_COMPENSATION:
                    float exposureCompensation = Convert.ToSingle(argCondition, CultureInfo.InvariantCulture.NumberFormat);
                    return new PropertyExposureCompensationObjectFormatter().Format(exposureCompensation) ?? c_prettyNullString;
                // The enum cases pass the condition unchanged, so the formatter decides how to
                // read a boxed enum or an int.
                case FilterCategoryType.COMMON_METER_FILTERS_FLASH_MODE:
                    return new PropertyFlashModeObjectFormatter().Format(argCondition) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_PROGRAM:
                    return new PropertyExposureProgramObjectFormatter().Format(argCondition) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_EXPOSURE_MODE:
                    return new PropertyExposureModeObjectFormatter().Format(argCondition) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_METERING_MODE:
                    return new PropertyMeteringModeObjectFormatter().Format(argCondition) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_DRIVE_MODE:
                    return new PropertyDriveModeObjectFormatter().Format(argCondition) ?? c_prettyNullString;
                case FilterCategoryType.COMMON_METER_FILTERS_WHITE_BALANCE:
                    return new PropertyWhiteBalanceObjectFormatter().Format(argCondition) ?? c_prettyNullString;
                // Convert.ToInt32 accepts a boxed enum, an int or numeric text. The cast does not
                // check that the number is a defined member.
                case FilterCategoryType.COMMON_METER_FILTERS_MULTISHOT_TYPE:
                    return ImageCoreI18N.TranslateMultishotTypeEnumValue((GARTARO.ModelCoreWrapper.McMultiShotType)Convert.ToInt32(argCondition, CultureInfo.InvariantCulture.NumberFormat));
                case FilterCategoryType.COMMON_METER_FILTERS_ORIENTATION:
                    return ImageCoreI18N.TranslateOrientationTypeEnumValue((ALLATO.Common.ImageCore.Orientation)Convert.ToInt32(argCondition, CultureInfo.InvariantCulture.NumberFormat));
                // Assisted review is categorical in that each condition is listed. We just
                // translate the provided condition set into human readable string to display.
                case FilterCategoryType.COMMON_METER_FILTERS_ASSISTED_REVIEW:
                    // Any value that is not a condition set, such as raw text, is shown as the
                    // placeholder.
                    if (argCondition is AssistedReviewFilter.AssistedReviewConditionSet subStatusConditionSet)
                    {
                        return TranslateAssistedReviewCondition(subStatusConditionSet);
                    }
                    else
                    {
                        return c_prettyNullString;
                    }
                // Categories not listed above show their ToString text, or the placeholder when
                // that text is empty.
                default:
                    return (!string.IsNullOrEmpty(argCondition.ToString())) ? argCondition.ToString() : c_prettyNullString;
            }
        }

        /// <summary>
        /// Turns a status and sub-status pair into a localized label. A sub-status other than None
        /// takes precedence and the status is not shown. For example, (IssuesDetected, ClosedEyes)
        /// gives the closed eyes text, while (IssuesDetected, None) gives the issues detected text.
        /// </summary>
        private static string TranslateAssistedReviewCondition(AssistedReviewFilter.AssistedReviewConditionSet argConditionSet)
        {
            string translation;
            // None means the pair describes only the status, so the status label is used.
            if (argConditionSet.SubStatus != AssistedReviewFilter.AssistedReviewSubStatus.None)
            {
                // A sub-status with no localized text falls back to its enum name rather than the
                // placeholder.
                translation = argConditionSet.SubStatus switch
                {
                    AssistedReviewFilter.AssistedReviewSubStatus.LikelyClosedEyes => Localize.ASSISTED_REVIEW_FILTER_LIKELY_CLOSED_EYES,
                    AssistedReviewFilter.AssistedReviewSubStatus.LikelyOutOfFocusEyes => Localize.ASSISTED_REVIEW_FILTER_LIKELY_OUT_OF_FOCUS_EYES,
                    AssistedReviewFilter.AssistedReviewSubStatus.ClosedEyes => Localize.ASSISTED_REVIEW_FILTER_CLOSED_EYES,
                    AssistedReviewFilter.AssistedReviewSubStatus.OutOfFocusEyes => Localize.ASSISTED_REVIEW_FILTER_OUT_OF_FOCUS_EYES,
                    AssistedReviewFilter.AssistedReviewSubStatus.BadExposure => Localize.ASSISTED_REVIEW_FILTER_BAD_EXPOSURE,
                    _ => argConditionSet.SubStatus.ToString(),
                };
            }
            else
            {
                // A status with no localized text falls back to its enum name.
                translation = argConditionSet.Status switch
                {
                    AssistedReviewFilter.AssistedReviewStatus.NoIssuesDetected => Localize.ASSISTED_REVIEW_FILTER_NO_ISSUES_DETECTED,
                    AssistedReviewFilter.AssistedReviewStatus.NeedsReview => Localize.ASSISTED_REVIEW_FILTER_NEED_REVIEW,
                    AssistedReviewFilter.AssistedReviewStatus.IssuesDetected => Localize.ASSISTED_REVIEW_FILTER_ISSUES_DETECTED,
                    AssistedReviewFilter.AssistedReviewStatus.CantTell => Localize.ASSISTED_REVIEW_FILTER_CANT_TELL,
                    AssistedReviewFilter.AssistedReviewStatus.NotReviewed => Localize.ASSISTED_REVIEW_FILTER_NOT_REVIEWED,
                    _ => argConditionSet.Status.ToString(),
                };
            }
            return translation;
        }
    }
}
