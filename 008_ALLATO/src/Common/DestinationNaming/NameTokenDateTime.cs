/*
 * Represents one date or time part of a destination name. The constructor passes the base a label
 * that CreateStringToken builds from a localized I18N template and a pattern text. At naming time,
 * RetrieveString picks the moment according to DateTimeOrigin, either the clock or a date stored
 * in the NameGenerationData. GetDateTimeString then renders that moment with the custom .NET
 * pattern that Format selects. Format and origin are readonly, so a token's label and its output
 * rule stay fixed after construction.
 */
using System;
using ALLATO.Common.Resources;

namespace ALLATO.Common.DestinationNaming
{
    public class NameTokenDateTime : NameTokenBase
    {
        /*** ENUMS ***/
        public enum DateTimeFormat
        {
            #region DateFormats
            /// <summary>
            /// The explicit numbers do not follow declaration order.
            /// DestinationNameLegacySerialization parses these member names with Enum.TryParse, so
            /// renaming a member stops older files that use the old name from parsing. A numeric
            /// string in such a file maps through these values instead.
            /// </summary>
            DateFormat1 = 0,    // Jan 01 2014
            DateFormat2 = 12,   // 14-01-01
            DateFormat3 = 13,   // 01-01-14
            DateFormat4 = 18,   // 2014 01-01 20.42.22
            #endregion //DateFormats

            #region TimeFormats
            TimeFormat1 = 1,    // 4-12 PM
            TimeFormat2 = 14,   // 16-12
            TimeFormat3 = 15,   // 16-12-22
            TimeFormat4 = 19,   // 16
            TimeFormat5 = 20,   // 12
            TimeFormat6 = 21,   // 22
            #endregion

            #region YearFormats
            YearShort = 2,      // 14
            YearLong = 3,       // 2014
            #endregion

            #region MonthFormats
            MonthDigitsShort = 4,// 1
            MonthDigitsLong = 5, // 01
            #endregion

            #region MonthDayFormats
            MonthDayShort = 6,  // 1
            MonthDayLong = 7,   // 01
            #endregion

            #region WeekdayFormats
            WeekdayShort = 8,   // Mon
            WeekdayLong = 11,    // Monday
            WeekdaySuperShort = 16, // M
            #endregion


            #region MonthNameFormats
            MonthNameShort = 9, // Jan
            MonthNameLong = 10,  // January
            MonthNameSuperShort = 17 // J
            #endregion
        }

        /// <summary>
        /// Chooses both the pattern GetDateTimeString applies and the pattern text
        /// CreateStringToken puts into the label.
        /// </summary>
        public readonly DateTimeFormat Format;
        /// <summary>
        /// Current reads the clock at each RetrieveString call. Image, Import and Export read a
        /// date stored in the naming data, so the same token can render differently per image.
        /// </summary>
        public readonly NameTokenDateTimeOrigin DateTimeOrigin;

        //===============================================================================
        //=== Constructor, Destructor
        //===============================================================================
        public NameTokenDateTime(DateTimeFormat argFormat, NameTokenDateTimeOrigin argDateTimeOrigin)
            : base(NameTokenType.DateTime, CreateStringToken(argFormat, argDateTimeOrigin))
        {
            // CreateStringToken runs inside the base call, before these fields are assigned. That
            // is why it is static and takes format and origin as arguments instead of reading
            // them.
            Format = argFormat;
            DateTimeOrigin = argDateTimeOrigin;
        }

        //===============================================================================
        //=== Functions
        //===============================================================================
        public override string RetrieveString(NameGenerationData argData)
        {
            // An origin not handled by the switch below keeps this clock value.
            DateTime? result = DateTime.Now; // Default is current
            switch (DateTimeOrigin)
            {
                case NameTokenDateTimeOrigin.Current:
                    result = DateTime.Now;
                    break;
                case NameTokenDateTimeOrigin.Image:
                case NameTokenDateTimeOrigin.Import:
                case NameTokenDateTimeOrigin.Export:
                    // When the stored date for this origin is null, GetDateTimeString returns an
                    // empty string, so the token renders as nothing rather than falling back to
                    // the clock.
                    result = argData.DateTimes.Get(DateTimeOrigin);
                    break;
            }

            return GetDateTimeString(result);
        }

        public string GetDateTimeString(DateTime? argDateTime)
        {
            string result = string.Empty;
            // Both a null input and any Format not matched by the switch below yield the empty
            // string.
            if (!argDateTime.HasValue)
            {
                return result;
            }

            var dt = argDateTime.Value;

            // DateTime.ToString(format) uses the current culture, so month and weekday names and
            // the AM/PM designator follow it. Hyphens, dots and spaces in these patterns are
            // literal and, unlike '/' and ':', do not change with the culture's separators. For
            // 2014-01-01 20:42:22, DateFormat4 gives "2014-01-01 20.42.22" and TimeFormat2 gives
            // "20-42".
            switch (Format)
            {
                #region Date
                case DateTimeFormat.DateFormat1:
                    result = dt.ToString("MMM dd yyyy");
                    break;
                case DateTimeFormat.DateFormat2:
                    result = dt.ToString("yy-MM-dd");
                    break;
                case DateTimeFormat.DateFormat3:
                    result = dt.ToString("dd-MM-yy");
                    break;
                case DateTimeFormat.DateFormat4:
                    result = dt.ToString("yyyy-MM-dd HH.mm.ss");
                    break;
                #endregion Date

                #region Time
                case DateTimeFormat.TimeFormat1:
                    // For 16:12 in an English culture this gives "4-12 PM". The h has no leading
                    // zero, so 9:05 gives "9-05 AM".
                    result = dt.ToString("h-mm tt");
                    break;
                case DateTimeFormat.TimeFormat2:
                    result = dt.ToString("HH-mm");
                    break;
                case DateTimeFormat.TimeFormat3:
                    result = dt.ToString("HH-mm-ss");
                    break;
                case DateTimeFormat.TimeFormat4:
                    // HH is the 24-hour clock with a leading zero, so 9:05 gives "09" here and
                    // "05" for TimeFormat5.
                    result = dt.ToString("HH");
                    break;
                case DateTimeFormat.TimeFormat5:
                    result = dt.ToString("mm");
                    break;
                case DateTimeFormat.TimeFormat6:
                    result = dt.ToString("ss");
                    break;
                #endregion

                #region Year
                case DateTimeFormat.YearShort:
                    result = dt.ToString("yy");
                    break;
                case DateTimeFormat.YearLong:
                    result = dt.ToString("yyyy");
                    break;
                #endregion Year

                #region Month
                case DateTimeFormat.MonthDigitsShort:
                    // A lone "M" would be read as the standard month/day pattern, so the % forces
                    // the custom one- or two-digit month. January gives "1", October gives "10".
                    result = dt.ToString("%M");
                    break;
                case DateTimeFormat.MonthDigitsLong:
                    result = dt.ToString("MM");
                    break;
                case DateTimeFormat.MonthNameShort:
                    result = dt.ToString("MMM");
                    break;
                case DateTimeFormat.MonthNameLong:
                    result = dt.ToString("MMMM");
                    break;
                case DateTimeFormat.MonthNameSuperShort:
                    // Takes the first character of the abbreviated name, so "Jan" gives "J".
                    // Months sharing a first letter, such as June and July in English, give the
                    // same result.
                    result = dt.ToString("MMM").Substring(0, 1);
                    break;
                #endregion

                #region Day
                case DateTimeFormat.MonthDayShort:
                    // A lone "d" would be the standard short date pattern, so the % forces the day
                    // number; the 5th gives "5", while MonthDayLong gives "05".
                    result = dt.ToString("%d");
                    break;
                case DateTimeFormat.MonthDayLong:
                    result = dt.ToString("dd");
                    break;

                #endregion Day

                #region Weekday
                case DateTimeFormat.WeekdayShort:
                    result = dt.ToString("ddd");
                    break;
                case DateTimeFormat.WeekdayLong:
                    result = dt.ToString("dddd");
                    break;
                case DateTimeFormat.WeekdaySuperShort:
                    // "Mon" gives "M". In English, Tuesday and Thursday both give "T", as do
                    // Saturday and Sunday with "S".
                    result = dt.ToString("ddd").Substring(0, 1);
                    break;
                    #endregion 

            }

            return result;
        }


        /// <summary>
        /// Builds the label text for the token. It passes the pattern text as the {0} argument of
        /// the chosen I18N template, so the pattern is shown to the user, not applied to a date.
        /// Any format and origin combination not listed below yields an empty string.
        /// </summary>
        public static string CreateStringToken(DateTimeFormat argFormat, NameTokenDateTimeOrigin argDateTimeOrigin)
        {
            string result = string.Empty;
            // Import and Export only have labels for the four date formats. A time, year, month,
            // day or weekday format with these origins gives an empty label.
            if (argDateTimeOrigin == NameTokenDateTimeOrigin.Import || argDateTimeOrigin == NameTokenDateTimeOrigin.Export)
            {
                string stringFormat = argDateTimeOrigin == NameTokenDateTimeOrigin.Import
                    ? I18N.STRING_TOKEN_DATETIME_IMPORTDATE
                    : I18N.STRING_TOKEN_DATETIME_EXPORTDATE;

                switch (argFormat)
                {
                    #region Date                
                    case DateTimeFormat.DateFormat1:
                        result = string.Format(stringFormat, "MMM dd yyyy");
                        break;
                    case DateTimeFormat.DateFormat2:
                        result = string.Format(stringFormat, "yy-MM-dd");
                        break;
                    case DateTimeFormat.DateFormat3:
                        result = string.Format(stringFormat, "dd-MM-yy");
                        break;
                    case DateTimeFormat.DateFormat4:
                        result = string.Format(stringFormat, "yyyy-MM-dd HH.mm.ss");
                        break;
                    #endregion Date
                }
            } else
            {
                // Every origin other than Import and Export lands here, and only Image selects the
                // image templates. Current, and any other value, uses the plain date, time, year,
                // month, day and weekday templates.
                bool isImage = argDateTimeOrigin == NameTokenDateTimeOrigin.Image;

                switch (argFormat)
                {
                    #region Date                
                    case DateTimeFormat.DateFormat1:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEDATE : I18N.STRING_TOKEN_DATETIME_DATE, "MMM dd yyyy");
                        break;
                    case DateTimeFormat.DateFormat2:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEDATE : I18N.STRING_TOKEN_DATETIME_DATE, "yy-MM-dd");
                        break;
                    case DateTimeFormat.DateFormat3:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEDATE : I18N.STRING_TOKEN_DATETIME_DATE, "dd-MM-yy");
                        break;
                    case DateTimeFormat.DateFormat4:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEDATE : I18N.STRING_TOKEN_DATETIME_DATE, "yyyy-MM-dd HH.mm.ss");
                        break;
                    #endregion Date

                    #region Time
                    case DateTimeFormat.TimeFormat1:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGETIME : I18N.STRING_TOKEN_DATETIME_TIME, "h-mm tt");
                        break;
                    case DateTimeFormat.TimeFormat2:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGETIME : I18N.STRING_TOKEN_DATETIME_TIME, "HH-mm");
                        break;
                    case DateTimeFormat.TimeFormat3:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGETIME : I18N.STRING_TOKEN_DATETIME_TIME, "HH-mm-ss");
                        break;
                    case DateTimeFormat.TimeFormat4:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGETIME : I18N.STRING_TOKEN_DATETIME_TIME, "HH");
                        break;
                    case DateTimeFormat.TimeFormat5:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGETIME : I18N.STRING_TOKEN_DATETIME_TIME, "mm");
                        break;
                    case DateTimeFormat.TimeFormat6:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGETIME : I18N.STRING_TOKEN_DATETIME_TIME, "ss");
                        break;
                    #endregion

                    #region Year
                    case DateTimeFormat.YearShort:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEYEAR : I18N.STRING_TOKEN_DATETIME_YEAR, "yy");
                        break;
                    case DateTimeFormat.YearLong:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEYEAR : I18N.STRING_TOKEN_DATETIME_YEAR, "yyyy");
                        break;
                    #endregion Year

                    #region Month
                    case DateTimeFormat.MonthDigitsShort:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEMONTH : I18N.STRING_TOKEN_DATETIME_MONTH, "M");
                        break;
                    case DateTimeFormat.MonthDigitsLong:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEMONTH : I18N.STRING_TOKEN_DATETIME_MONTH, "MM");
                        break;
                    case DateTimeFormat.MonthNameShort:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEMONTH : I18N.STRING_TOKEN_DATETIME_MONTH, "MMM");
                        break;
                    case DateTimeFormat.MonthNameLong:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEMONTH : I18N.STRING_TOKEN_DATETIME_MONTH, "MMMM");
                        break;
                    case DateTimeFormat.MonthNameSuperShort:
                        // Pattern texts in this branch are labels only. For MonthNameSuperShort
                        // and WeekdaySuperShort, the rendered output comes from the first-letter
                        // logic in GetDateTimeString, not from these strings.
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEMONTH : I18N.STRING_TOKEN_DATETIME_MONTH, "MMMMM");
                        break;
                    #endregion

                    #region Day
                    case DateTimeFormat.MonthDayShort:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEDAY : I18N.STRING_TOKEN_DATETIME_DAY, "d");

                        break;
                    case DateTimeFormat.MonthDayLong:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEDAY : I18N.STRING_TOKEN_DATETIME_DAY, "dd");

                        break;

                    #endregion Day

                    #region Weekday
                    case DateTimeFormat.WeekdayShort:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEWEEKDAY : I18N.STRING_TOKEN_DATETIME_WEEKDAY, "ddd");
                        break;
                    case DateTimeFormat.WeekdayLong:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEWEEKDAY : I18N.STRING_TOKEN_DATETIME_WEEKDAY, "dddd");
                        break;
                    case DateTimeFormat.WeekdaySuperShort:
                        result = string.Format(isImage ? I18N.STRING_TOKEN_DATETIME_IMAGEWEEKDAY : I18N.STRING_TOKEN_DATETIME_WEEKDAY, "ddddd");
                        break;
                        #endregion
                }
            }
            return result;
        }
    }
}
