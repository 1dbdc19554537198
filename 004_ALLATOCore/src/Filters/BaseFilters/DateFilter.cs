/*
 * Filters images by the date they were taken, using a condition that can match a whole day, a
 * month of a year, or a year. A DateComparisonSet pairs a DateTime with the precision to compare
 * at, and that precision drives its equality, hashing, ordering and the invariant-culture text
 * used for serialization. The filter keeps its own condition in m_condition, which SetCondition
 * fills from a DateComparisonSet or a date string once ValidateCondition accepts the value.
 * Matching runs from TestCompliance to Complies, which reads the condition from the
 * ParsedSearchSet through ParseCondition and the image's DateTaken through GetImageDate, then
 * compares them at the condition's precision for the requested attribute. SplitConditions expands
 * one condition into its year, month and day levels for the date hierarchy.
 */
namespace ALLATO.Core.Filters.BaseFilters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    using ALLATO.ModelEntities;
    using ALLATO.ModelEntities.Filters;

    /// <summary>
    /// The date filter.
    /// </summary>
    public class DateFilter : HierarchicalFilter
    {
        #region Enums

        /// <summary>
        /// The date comparison type.
        /// </summary>
        public enum DateComparisonType
        {
            /// <summary>
            /// The year.
            /// </summary>
            Year = 0,

            /// <summary>
            /// The month year.
            /// </summary>
            MonthYear = 1,

            /// <summary>
            /// The full.
            /// </summary>
            Full = 2
        }

        #endregion // Enums

        #region Classes

        /// <summary>
        /// The date comparison set.
        /// </summary>
        public class DateComparisonSet : IComparable
        {
            #region Public Properties

            /// <summary>
            /// The dataType.
            /// </summary>
            public DateTime Value { get; private set; }

            /// <summary>
            /// The DateComparisonType.
            /// </summary>
            public DateComparisonType ComparisonType { get; private set; }

            #endregion // Public Properties

            #region Constructors and Destructors

            /// <summary>
            /// Initializes a new instance of the <see cref="DateComparisonSet"/> class.
            /// </summary>
            public DateComparisonSet(DateTime argValue, DateComparisonType argComparisonType)
            {
                // Value keeps any time of day given here, but CompareTo, Equals, GetHashCode and
                // ToString only look at Year, Month or Date, so the time part never affects
                // equality, order or text.
                this.Value = argValue;
                this.ComparisonType = argComparisonType;
            }

            #endregion // Constructors and Destructors

            #region Public Methods and Operators

            /// <summary>
            /// The compare to.
            /// </summary>
            /// <param name="argObject">
            /// The arg object.
            /// </param>
            /// <returns>
            /// The <see cref="int"/>.
            /// </returns>
            public int CompareTo(object argObject)
            {
                // Ordering uses the coarsest precision either side has. If either set is Year,
                // only years are compared; otherwise, if either is MonthYear, the year and then
                // the month are compared; otherwise whole calendar days are compared.
                DateComparisonSet other = argObject as DateComparisonSet;
                if (other == null)
                {
                    // Anything that is not a DateComparisonSet, null included, makes this instance
                    // sort before the argument.
                    return -1;
                }

                // Example: a Year set and a Full set on any day of the same year have equal years,
                // so the enum order breaks the tie, giving Year(0) against Full(2), which is -1. A
                // year therefore sorts before its own days.
                if (this.ComparisonType == DateComparisonType.Year || other.ComparisonType == DateComparisonType.Year)
                {
                    var result = Value.Year.CompareTo(other.Value.Year);
                    if (result != 0)
                    {
                        return result;
                    }

                    // Ties fall back to the enum order Year < MonthYear < Full, so sets of
                    // different precision never compare as 0. This keeps CompareTo in line with
                    // Equals, which requires the same precision.
                    return this.ComparisonType.CompareTo(other.ComparisonType);
                }

                if (this.ComparisonType == DateComparisonType.MonthYear ||
                    other.ComparisonType == DateComparisonType.MonthYear)
                {
                    var result = Value.Year.CompareTo(other.Value.Year);
                    if (result != 0)
                    {
                        return result;
                    }

                    // Months are only compared once the years are equal. For example, month 3 of a
                    // later year still sorts after month 11 of an earlier year.
                    result = Value.Month.CompareTo(other.Value.Month);
                    if (result != 0)
                    {
                        return result;
                    }

                    // Same year and month: a MonthYear set sorts before a Full set inside that
                    // month, and two MonthYear sets compare as 0.
                    return this.ComparisonType.CompareTo(other.ComparisonType);
                }

                // Both sets are Full here, and Date drops the time of day before comparing.
                return this.Value.Date.CompareTo(other.Value.Date);
            }

            /// <summary>
            /// The to equals.
            /// </summary>
            /// <param name="argOther">
            /// The arg other.
            /// </param>
            /// <returns>
            /// The <see cref="bool"/>.
            /// </returns>
            public override bool Equals(object argOther)
            {
                // Any non-DateComparisonSet argument, null included, is unequal.
                if (!(argOther is DateComparisonSet))
                {
                    return false;
                }

                DateComparisonSet other = (DateComparisonSet)argOther;

                // Sets of different precision are never equal, even when one lies inside the
                // other, such as a month and one of its days.
                if (ComparisonType != other.ComparisonType)
                {
                    return false;
                }

                // Only the parts that the precision covers are compared, so two MonthYear sets on
                // different days of the same month are equal, and two Year sets in the same year
                // are equal.
                switch (ComparisonType)
                {
                    case DateComparisonType.Year:
                        return Value.Year.Equals(other.Value.Year);
                    case DateComparisonType.MonthYear:
                        return Value.Year.Equals(other.Value.Year) && Value.Month.Equals(other.Value.Month);
                    default:
                        return Value.Date.Equals(other.Value.Date);
                }
            }

            /// <summary>
            /// The get hash code.
            /// </summary>
            /// <returns>
            /// The <see cref="int"/>.
            /// </returns>
            public override int GetHashCode()
            {
                // The hash adds the parts that Equals compares to the hash of the precision, so
                // equal sets always hash alike. For Full, Date removes the time, so values that
                // differ only by time share a hash.
                int hashCode = ComparisonType.GetHashCode();
                switch (ComparisonType)
                {
                    case DateComparisonType.Year:
                        return hashCode + Value.Year.GetHashCode();
                    case DateComparisonType.MonthYear:
                        return hashCode + Value.Year.GetHashCode() + Value.Month.GetHashCode();
                    default:
                        return hashCode + Value.Date.GetHashCode();
                }
            }

            /// <summary>
            /// The to string.
            /// </summary>
            /// <returns>
            /// The <see cref="string"/>.
            /// </returns>
            public override string ToString()
            {
                // The text has the shape yyyy, yyyy-MM or yyyy-MM-dd in the invariant culture.
                // GetSerializedCondition uses this output, and its length (4, 7 or 10) is what
                // SetCondition and ParseCondition switch on to recover the precision.
                switch (ComparisonType)
                {
                    case DateComparisonType.MonthYear:
                        return Value.ToString(MONTH_FORMAT, CultureInfo.InvariantCulture);
                    case DateComparisonType.Year:
                        return Value.ToString(YEAR_FORMAT, CultureInfo.InvariantCulture);
                    default:
                        return Value.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
                }
            }

            #endregion // Public Methods and Operators
        } // class DateComparisonSet

        #endregion // Classes

        #region Fields

        /// <summary>
        /// The filter's current condition, where null means no date is set. ConditionEquals,
        /// DisplayCondition, SplitConditions and Complies also treat a condition whose Value is
        /// DateTime.MinValue as empty.
        /// </summary>
        private DateComparisonSet m_condition;

        private const string YEAR_FORMAT = "yyyy";

        private const string MONTH_FORMAT = "yyyy-MM";

        private const string DATE_FORMAT = "yyyy-MM-dd";

        /// <summary>
        /// The serialized marker for a null condition. GetSerializedCondition writes it, and
        /// DeserializeConditionStatic turns it back into null.
        /// </summary>
        private const string NULL_STRING = "null";

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Gets the comparison type of the DateTime filter.
        /// </summary>
        public DateComparisonType ComparisonType
        {
            get
            {
                // Reads through m_condition, so the condition must be set first. ConditionEquals
                // and DisplayCondition test m_condition for null before they use this property.
                return this.m_condition.ComparisonType;
            }
        }
        #endregion

        #region Private Properties

        private DateTime DateValue
        {
            // Like ComparisonType, this requires a non-null m_condition.
            get { return this.m_condition.Value; }
        }

        #endregion // Private Properties

        #region Protected Methods and Operators
        protected override object GetCondition()
        {
            // Returns the stored set itself. Its properties have private setters, so callers
            // cannot change the filter's condition through this reference.
            return m_condition;
        }

        // SetCondition allows to pass a DateComparisonSet or a string in the yyyy, yyyy-mm, or yyyy-mm-dd format
        protected override void SetCondition(object argValue)
        {
            // Validation runs before anything is stored. Null, a DateComparisonSet or a string
            // that TryParseDateTime reads gets through, and any other type, DateTime included,
            // throws.
            if (!this.ValidateCondition(argValue))
            {
                throw new ArgumentException("argValue");
            }

            if (argValue == null)
            {
                m_condition = null;
                return;
            }

            DateComparisonSet conditionAsDate = argValue as DateComparisonSet;
            if (conditionAsDate != null)
            {
                // Stores a copy with the time of day removed, so a set passed in this way is
                // always kept at midnight of its day, with its precision unchanged.
                m_condition = new DateComparisonSet(conditionAsDate.Value.Date, conditionAsDate.ComparisonType);
                return;
            }

            // Must be of type string
            string condition = argValue.ToString();
            // A string longer than 10 characters keeps only the text before its first space, so a
            // date followed by a time becomes its date part. A long string with no space stays
            // whole, because Split then returns the full string.
            if (condition.Length > 10)
            {
                condition = condition.Split(' ')[0];
            }

            DateTime result;
            // The string is parsed again after trimming, and the trimmed text can fail even though
            // the full text passed validation.
            if (TryParseDateTime(condition, out result))
            {
                // The precision comes from the length of the possibly trimmed string: 4 gives
                // Year, 7 gives MonthYear, and any other length, such as a 10-character day, a
                // shorter culture-formatted date or a long string with no space, gives Full.
                switch (condition.Length)
                {
                    case 4:
                        m_condition = new DateComparisonSet(result, DateComparisonType.Year);
                        break;
                    case 7:
                        m_condition = new DateComparisonSet(result, DateComparisonType.MonthYear);
                        break;
                    default:
                        m_condition = new DateComparisonSet(result, DateComparisonType.Full);
                        break;
                }
            }
            else
            {
                // When the trimmed text no longer parses, the filter is left with no condition
                // rather than throwing.
                m_condition = null;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// This function returns a value indicating whether or not the parent category
        /// has a count that is strictly obtained from its children
        /// </summary>
        /// <remarks>
        /// This applies for Category, Location, Tag and Date filters
        /// As an example: If the Date hierarchy is expanded, only the year categories
        /// will display counts, the other years will show no counts at all.
        /// </remarks>
        public override CountInheritanceMode ParentInheritsCountFromChildren
        {
            get
            {
                return CountInheritanceMode.OnlyChildren;
            }
        }
        #endregion

        #region Protected Methods and Operators

        /// <summary>
        /// The validate condition.
        /// </summary>
        /// <param name="argCondition">
        /// The arg condition.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected override bool ValidateCondition(object argCondition)
        {
            return ValidateConditionStatic(argCondition);
        }

        /// <summary>
        /// Accepts null, which clears the condition, any DateComparisonSet, or a string that
        /// TryParseDateTime reads. Every other type fails, so SetCondition throws for it.
        /// </summary>
        internal static bool ValidateConditionStatic(object argCondition)
        {
            if (argCondition == null)
            {
                return true;
            }

            if (argCondition is DateComparisonSet)
            {
                return true;
            }

            var stringCondition = argCondition as string;
            if (stringCondition == null)
            {
                return false;
            }

            DateTime result;
            // The string check is current-culture DateTime.TryParse with a strict yyyy fallback,
            // so date texts beyond the three shapes named above SetCondition also pass.
            return TryParseDateTime(stringCondition, out result);
        }

        /// <summary>
        /// The condition equals.
        /// </summary>
        /// <param name="argValue">
        /// The arg value.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool ConditionEquals(object argValue)
        {
            // An argument or condition whose value is MinValue is treated like null: when both are
            // empty the result is true, and when only one side is empty it is false.
            if (argValue == null)
            {
                return m_condition == null || m_condition.Value.Equals(DateTime.MinValue);
            }

            var comSet = argValue as DateComparisonSet;
            if (comSet != null)
            {
                if (comSet.Value.Equals(DateTime.MinValue))
                {
                    return this.m_condition == null || m_condition.Value.Equals(DateTime.MinValue);
                }
                if (this.m_condition == null || this.m_condition.Value.Equals(DateTime.MinValue))
                {
                    return comSet.Value.Equals(DateTime.MinValue);
                }

                // With both sides set, DateComparisonSet.Equals decides, so the precision must
                // match and only the parts it covers are compared.
                return object.Equals(this.m_condition, comSet);

            }

            if (argValue is DateTime)
            {
                var arg = (DateTime)argValue;

                if (arg.Equals(DateTime.MinValue))
                {
                    return this.m_condition == null || m_condition.Value.Equals(DateTime.MinValue);
                }
                if (this.m_condition == null || this.m_condition.Value.Equals(DateTime.MinValue))
                {
                    return arg.Equals(DateTime.MinValue);
                }

                // A bare DateTime can only match a Full condition, by calendar day. A Year or
                // MonthYear condition returns false even when the day falls inside it.
                if (this.ComparisonType == DateComparisonType.Full)
                {
                    return object.Equals(this.m_condition.Value.Date, arg.Date);
                }

                return false;
            }

            var arg2 = argValue as string;
            if (arg2 != null)
            {
                var asDate = DateTime.MinValue;
                // A string that TryParseDateTime rejects, the empty string included, never
                // matches, not even when the filter has no condition.
                if (!DateFilter.TryParseDateTime(arg2, out asDate))
                {
                    return false;
                }

                if (asDate.Equals(DateTime.MinValue))
                {
                    return this.m_condition == null || m_condition.Value.Equals(DateTime.MinValue);
                }
                if (this.m_condition == null || this.m_condition.Value.Equals(DateTime.MinValue))
                {
                    return asDate.Equals(DateTime.MinValue);
                }

                // As with a DateTime, only a Full condition can match. The precision the string
                // itself was written at plays no part; only its parsed day is compared with the
                // condition's day.
                if (this.ComparisonType == DateComparisonType.Full)
                {
                    return asDate.Date.Equals(this.DateValue.Date);
                }

                return false;

            }

            return false;
        }

        protected override int CompareToInternal(BaseFilter argOther)
        {
            // Only another DateFilter can be compared; any other filter type throws.
            var other = argOther as DateFilter;
            if (other == null)
            {
                throw new ArgumentException("argOther is not a DateFilter!", "argOther");
            }

            // Comparer<T>.Default handles null on either side, sorting null before any set, and
            // otherwise calls DateComparisonSet.CompareTo. The other filter's Condition is cast,
            // so it has to hold a DateComparisonSet or null.
            return Comparer<DateComparisonSet>.Default.Compare(
                this.m_condition,
                (DateComparisonSet)other.Condition);
        }

        public override string DisplayCondition
        {
            get
            {
                // An empty or MinValue condition shows as "--". Otherwise only the finest level of
                // the set is shown, in the current culture: a day as its weekday name and day
                // number, a month by its name alone, and a year as four digits.
                if (this.m_condition == null || DateValue.Equals(DateTime.MinValue))
                {
                    return "--";
                }

                DateTime lModified;
                switch (ComparisonType)
                {
                    case DateComparisonType.Full:
                        lModified = DateValue;
                        return lModified.ToString("dddd dd", CultureInfo.CurrentCulture);
                    case DateComparisonType.MonthYear:
                        lModified = DateValue;
                        return lModified.ToString("MMMM", CultureInfo.CurrentCulture);
                    case DateComparisonType.Year:
                        lModified = DateValue;
                        return lModified.ToString(YEAR_FORMAT, CultureInfo.CurrentCulture);
                    default:
                        // Only an enum value outside the three defined members can reach this
                        // branch.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the supported attributes.
        /// </summary>
        public override IEnumerable<FilterAttributeType> SupportedAttributes
        {
            get
            {
                // Complies throws for any attribute it does not handle, so an attribute listed
                // here but not handled there fails at match time.
                return DateFilterAttribute.SupportedAttributes;
            }
        }

        protected override void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {
            // Do not store date filter in variants!
        }

        /// <summary>
        /// Check if the given image complies with the filter
        /// </summary>
        /// <param name="argImage">
        /// The image
        /// </param>
        /// <param name="argData">
        /// The parsed search data
        /// </param>
        /// <returns>
        /// Whether or not it complies
        /// </returns>
        private static bool Complies(IImage argImage, ParsedSearchSet argData)
        {
            // Complies is static and reads its condition from argData rather than from
            // m_condition. A condition that ParseCondition cannot read arrives here as null.
            DateComparisonSet condition = ParseCondition(argData);
            DateTime? imageDate = GetImageDate(argImage);

            // An empty condition (null, unreadable, or MinValue) matches undated images and images
            // dated MinValue, and rejects every dated image, whatever the attribute.
            if (condition == null || condition.Value.Equals(DateTime.MinValue))
            {
                if (imageDate.HasValue)
                {
                    return imageDate.Value.Equals(DateTime.MinValue);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // With a real condition, condition.Value is not MinValue here, so an undated image
                // always returns false.
                if (!imageDate.HasValue || imageDate.Value.Equals(DateTime.MinValue))
                {
                    return condition.Value.Equals(DateTime.MinValue);
                }
            }

            bool result = false;

            // Each attribute compares only at the condition's precision. Example: a MonthYear
            // condition for month 5 of year Y under LaterThan matches an image in month 6 of Y or
            // in any month of Y+1, but not a later day in month 5 of Y.
            switch (argData.Attribute)
            {
                // The Contains forms of each attribute behave exactly like their plain forms here.
                case FilterAttributeType.Date:
                case FilterAttributeType.ContainsDate:
                {
                    if (condition.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageDate.Value.Date == condition.Value.Date)
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.MonthYear)
                    {
                        if (imageDate.Value.Month == condition.Value.Month && imageDate.Value.Year == condition.Value.Year)
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageDate.Value.Year == condition.Value.Year)
                        {
                            result = true;
                        }
                    }
                    break;
                }
                case FilterAttributeType.NotEqualTo:
                case FilterAttributeType.ContainsNotEqualTo:
                {
                    // NotEqualTo is the exact negation of Date at each precision, so for a dated
                    // image exactly one of the two matches.
                    if (condition.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageDate.Value.Date != condition.Value.Date)
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.MonthYear)
                    {
                        if (imageDate.Value.Month != condition.Value.Month || imageDate.Value.Year != condition.Value.Year)
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageDate.Value.Year != condition.Value.Year)
                        {
                            result = true;
                        }
                    }
                    break;
                }
                case FilterAttributeType.LaterThan:
                {
                    if (condition.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageDate.Value.Date > condition.Value.Date)
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.MonthYear)
                    {
                        // The month only matters once the years are equal. The EarlierThan branch
                        // below mirrors this with the comparisons reversed.
                        if (imageDate.Value.Year > condition.Value.Year || (imageDate.Value.Year == condition.Value.Year && imageDate.Value.Month > condition.Value.Month))
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageDate.Value.Year > condition.Value.Year)
                        {
                            result = true;
                        }
                    }
                    break;
                }
                case FilterAttributeType.EarlierThan:
                {
                    if (condition.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageDate.Value.Date < condition.Value.Date)
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.MonthYear)
                    {
                        if (imageDate.Value.Year < condition.Value.Year || (imageDate.Value.Year == condition.Value.Year && imageDate.Value.Month < condition.Value.Month))
                        {
                            result = true;
                        }
                    }
                    else if (condition.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageDate.Value.Year < condition.Value.Year)
                        {
                            result = true;
                        }
                    }
                    break;
                }
                default:
                    // Any other attribute throws rather than returning false.
                    throw new Exception("This filter attribute is not supported");
            }

            return result;
        }

        private static DateTime? GetImageDate(IImage argImage)
        {
            try
            {
                // The cast and the DateTaken read are wrapped, so an image of another type, or a
                // null image, yields null, which Complies and GetValue treat as undated.
                return ((ICoreImage)argImage).DateTaken;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Parse the search condition into a DateComparisonSet
        /// </summary>
        /// <param name="argData">The data</param>
        /// <returns>A <see cref="DateComparisonSet"/></returns>
        private static DateComparisonSet ParseCondition(ParsedSearchSet argData)
        {
            // Failures of any kind are swallowed and leave null, which Complies treats as an empty
            // condition. This covers a non-numeric 4-character text, a text not in the yyyy-MM or
            // yyyy-MM-dd shape, and a condition of any other type.
            DateComparisonSet condition = null;
            try
            {
                if (argData.Condition is DateComparisonSet)
                {
                    condition = (DateComparisonSet)argData.Condition;
                }
                else if (argData.Condition is string)
                {
                    var conditionAsString = argData.Condition as string;

                    // An empty string is read as today at Full precision, so under Date it matches
                    // images taken today.
                    if (string.IsNullOrEmpty(conditionAsString))
                    {
                        condition = new DateComparisonSet(DateTime.Today, DateComparisonType.Full);
                    }
                    else
                    {
                        switch (conditionAsString.Length)
                        {
                            case 4: // a year
                                // For a year, the stored day is today's month and day moved into
                                // that year, clamped to the month's length. For example, a 29th of
                                // February moved into a year whose February has 28 days becomes
                                // the 28th through Min(29, 28). Year precision compares only the
                                // year, so the month and day chosen here do not affect matching.
                                int year = Convert.ToInt32(conditionAsString);
                                condition = new DateComparisonSet(new DateTime(year, DateTime.Today.Month, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(year, DateTime.Today.Month))), DateComparisonType.Year);
                                break;
                            case 7: // a year with month
                                // An exact yyyy-MM parse gives the first day of that month.
                                condition = new DateComparisonSet(
                                    DateTime.ParseExact(conditionAsString, MONTH_FORMAT, CultureInfo.CurrentCulture),
                                    DateComparisonType.MonthYear);
                                break;
                            default:
                                // Every other length must be exactly yyyy-MM-dd, so a text
                                // carrying a time part throws here and ends as no condition.
                                condition = new DateComparisonSet(
                                DateTime.ParseExact(conditionAsString, DATE_FORMAT, CultureInfo.CurrentCulture),
                                DateComparisonType.Full);
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return condition;
        }

        protected override bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            // A variant's compliance is decided by its image alone.
            return Complies(argVariant.Image, argData);
        }

        internal override string GetSerializedCondition()
        {
            // A null condition serializes as the NULL_STRING marker, which
            // DeserializeConditionStatic maps back to null.
            return this.m_condition != null ? this.m_condition.ToString() : NULL_STRING;
        }

        internal override object DeserializeCondition(string argSerializedCondition)
        {
            return DeserializeConditionStatic(argSerializedCondition);
        }

        internal static string DeserializeConditionStatic(string argSerializedCondition)
        {
            // The text is returned as it stands, not parsed into a set. Only the marker becomes
            // null, so the result is a string that SetCondition and ParseCondition can both read.
            return argSerializedCondition == NULL_STRING ? null : argSerializedCondition;
        }

        protected override IEnumerable GetValue(IVariant argVariant, FilterCategoryType argCategory)
        {
            var date = GetImageDate(argVariant.Image);
            if (!date.HasValue)
            {
                // An undated image yields one null entry rather than an empty sequence.
                return new object[1];
            }

            var imageDate = date.Value;
            // A dated image yields a single Full set that keeps the time of day, which the set's
            // comparisons ignore.
            return new[] { new DateComparisonSet(imageDate, DateComparisonType.Full) };
        }


        public override object[] SplitConditions(object argCondition)
        {
            // Null, a MinValue set or a MinValue DateTime gives a single null element, matching
            // how undated images appear in GetValue.
            if (argCondition == null)
            {
                return new object[1];
            }

            DateComparisonSet asDCS = argCondition as DateComparisonSet;
            if (asDCS != null)
            {
                var conditionAsDate = asDCS;

                if (conditionAsDate.Value.Equals(DateTime.MinValue))
                {
                    return new object[1];
                }

                // A set expands into the chain from year down to its own precision, with every
                // entry sharing the same Value: a Full set gives Year, MonthYear and Full, a
                // MonthYear set gives two entries, and a Year set gives one.
                if (conditionAsDate.ComparisonType == DateComparisonType.Full)
                {
                    return new object[]
                    {
                        new DateComparisonSet(conditionAsDate.Value, DateComparisonType.Year),
                        new DateComparisonSet(conditionAsDate.Value, DateComparisonType.MonthYear),
                        new DateComparisonSet(conditionAsDate.Value, DateComparisonType.Full),
                    };
                }
                else if (conditionAsDate.ComparisonType == DateComparisonType.MonthYear)
                {
                    return new object[]
                    {
                        new DateComparisonSet(conditionAsDate.Value, DateComparisonType.Year),
                        new DateComparisonSet(conditionAsDate.Value, DateComparisonType.MonthYear),
                    };
                }
                else if (conditionAsDate.ComparisonType == DateComparisonType.Year)
                {
                    return new object[]
                    {
                        new DateComparisonSet(conditionAsDate.Value, DateComparisonType.Year),
                    };
                }
            }

            if (argCondition is DateTime)
            {
                var conditionAsDate = (DateTime)argCondition;

                if (conditionAsDate.Equals(DateTime.MinValue))
                {
                    return new object[1];
                }

                // A bare DateTime is taken as a full day and expands to all three levels.
                return new object[]
                {
                    new DateComparisonSet(conditionAsDate, DateComparisonType.Year),
                    new DateComparisonSet(conditionAsDate, DateComparisonType.MonthYear),
                    new DateComparisonSet(conditionAsDate, DateComparisonType.Full),
                };
            }

            // Must be of type string
            string condition = argCondition as string;
            if (argCondition is string)
            {
                DateTime result;

                // Current-culture DateTime.TryParse is tried first and always yields all three
                // levels, whatever precision the text itself had. A text it rejects is then tried
                // as a bare four-digit year, which gives a single Year level.
                if (DateTime.TryParse(condition, out result))
                {
                    if (result.Equals(DateTime.MinValue))
                    {
                        return new object[1];
                    }

                    return new object[]
                    {
                        new DateComparisonSet(result, DateComparisonType.Year),
                        new DateComparisonSet(result, DateComparisonType.MonthYear),
                        new DateComparisonSet(result, DateComparisonType.Full),
                    };
                }
                else if (DateTime.TryParseExact(condition, YEAR_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return new object[]
                    {
                        new DateComparisonSet(result, DateComparisonType.Year),
                    };
                }
            }

            // Reached for any other type and for strings that neither parse accepts.
            throw new ArgumentException("argCondition should be of type DateComparisonSet or string!", "argCondition");
        }

        private static bool TryParseDateTime(string argString, out DateTime argDate)
        {
            // Null or empty text fails and sets MinValue as the output.
            if (string.IsNullOrEmpty(argString))
            {
                argDate = DateTime.MinValue;
                return false;
            }

            // Current-culture DateTime.TryParse runs first. Only if it fails and the text has
            // exactly 4 characters is a strict invariant yyyy parse tried, which gives January 1
            // of that year.
            var response = DateTime.TryParse(argString, out argDate);
            if (!response && argString.Length == 4)
            {
                response = DateTime.TryParseExact(argString, YEAR_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out argDate);
            }

            return response;
        }
    }
}
