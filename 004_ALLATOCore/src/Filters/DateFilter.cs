/*
 * Filters images by the date they were taken and builds per-date counts for the filter category
 * panel. Complies turns the search condition into a date plus a granularity (day, month-year or
 * year) through ParseCondition, reads the image date through GetImageDate and compares the two
 * with the requested operator. GetFilterMetadata builds counts either from a collection's fast
 * stats provider or by walking the variants once per distinct image. UpdateFilterMetadata and
 * UpdateFilterMetadataWithVariants later adjust those counts as dates change or images are added
 * and removed. Every date is cut to its calendar day, so the time of day never affects a match or
 * a count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using System.Threading;

namespace ALLATO.Core.Filters
{
    internal static class DateFilter
    {
        /// <summary>
        /// Sets how much of a date a comparison uses: Full compares the calendar day, MonthYear
        /// only the month and year, Year only the year. Full is the default (zero) value, so a
        /// DateParsedConditionSet keeps it when parsing fails.
        /// </summary>
        private enum DateComparisonType
        {
            Full,
            MonthYear,
            Year
        }

        /// <summary>
        /// Pairs the condition date with the granularity chosen from the condition's form; for Year
        /// conditions only the Year part of ParsedCondition is meaningful.
        /// </summary>
        private class DateParsedConditionSet
        {
            public DateTime ParsedCondition { get; set; }
            public DateComparisonType ComparisonType { get; set; }
        }

        #region Public and Internal Functions
        /// <summary>
        /// Accepts the condition types ParseCondition understands (string or DateTime) plus null;
        /// any other type, such as an int, is rejected.
        /// </summary>
        public static bool ValidateCondition(object argValue) {
            if (argValue is string || argValue is DateTime || argValue == null) {
                return true;
            }
            else {
                return false;
            }
        }
        #endregion

        #region IFilterLogic functions
        /// <summary>
        /// Returns false for a null condition or for an image whose date is missing or unreadable.
        /// Otherwise each operator compares at the condition's granularity. For MonthYear, after
        /// and before order by year first and then by month, so an image in month 1 of 2021 is
        /// after a "2020-12" condition, while one in month 11 of 2020 is not. Operators other than
        /// the four handled here throw.
        /// </summary>
        internal static bool Complies(IImage argImage, ParsedSearchSet argData)
        {
            if (argData.Condition == null)
            {
                return false;
            }

            // If the condition can't be parsed, parsedData holds DateTime.MinValue with Full
            // granularity, and the comparisons below run against that value.
            DateParsedConditionSet parsedData = ParseCondition(argData);

            DateTime? imageData = GetImageDate(argImage);

            if (!imageData.HasValue)
            {
                return false;
            }

            bool answer = false;

            switch (argData.Attribute)
            {
                case FilterAttributeType.eOpEquals:
                    if (parsedData.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageData.Value.Date == parsedData.ParsedCondition.Date)
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.MonthYear)
                    {
                        if (imageData.Value.Month == parsedData.ParsedCondition.Date.Month && imageData.Value.Year == parsedData.ParsedCondition.Year)
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageData.Value.Year == parsedData.ParsedCondition.Year)
                            answer = true;
                    }
                    break;
                case FilterAttributeType.eOpNotEqual:
                    if (parsedData.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageData.Value.Date != parsedData.ParsedCondition.Date)
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.MonthYear)
                    {
                        // True when either the month or the year differs, which is the exact
                        // negation of the MonthYear equality test.
                        if (imageData.Value.Month != parsedData.ParsedCondition.Date.Month || imageData.Value.Year != parsedData.ParsedCondition.Year)
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageData.Value.Year != parsedData.ParsedCondition.Year)
                            answer = true;
                    }
                    break;
                case FilterAttributeType.eOpIsAfter:
                    if (parsedData.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageData.Value.Date > parsedData.ParsedCondition.Date)
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.MonthYear)
                    {
                        if (imageData.Value.Year > parsedData.ParsedCondition.Year || (imageData.Value.Year == parsedData.ParsedCondition.Year && imageData.Value.Month > parsedData.ParsedCondition.Date.Month))
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageData.Value.Year > parsedData.ParsedCondition.Year)
                            answer = true;
                    }
                    break;
                case FilterAttributeType.eOpIsBefore:
                    if (parsedData.ComparisonType == DateComparisonType.Full)
                    {
                        if (imageData.Value.Date < parsedData.ParsedCondition.Date)
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.MonthYear)
                    {
                        if (imageData.Value.Year < parsedData.ParsedCondition.Year || (imageData.Value.Year == parsedData.ParsedCondition.Year && imageData.Value.Month < parsedData.ParsedCondition.Date.Month))
                            answer = true;
                    }
                    else if (parsedData.ComparisonType == DateComparisonType.Year)
                    {
                        if (imageData.Value.Year < parsedData.ParsedCondition.Year)
                            answer = true;
                    }
                    break;
                default:
                    throw new Exception("This filter attribute is not supported");
            }

            return answer;
        }

        /// <summary>
        /// Any failure, including an image that is not an ICoreImage or a DateTaken that fails to
        /// parse, becomes null, so callers treat the image as having no date.
        /// </summary>
        private static DateTime? GetImageDate(IImage argImage)
        {
            try
            {
                return GetDateFromInfoBlockString(((ICoreImage)argImage).DateTaken);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Tries the fixed colon-separated form "yyyy:MM:dd HH:mm:ss" first, then falls back to
        /// DateTime.Parse. Null, blank or "--" input, and input that neither form accepts, all give
        /// null. Any result has its time part dropped.
        /// </summary>
        internal static DateTime? GetDateFromInfoBlockString(string argDateStr)
        {
            DateTime? date = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(argDateStr) && argDateStr != "--")
                {
                    try
                    {
                        DateTime dateExact;
                        
                        // The invariant culture keeps this exact form independent of the machine's
                        // regional settings, unlike the fallback below.
                        bool parseWorked = DateTime.TryParseExact(argDateStr, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateExact);

                        if (parseWorked)
                            return dateExact.Date;
                    }
                    catch { }
                    // Parses with the current culture; a FormatException here is caught by the
                    // outer handler and yields null.
                    date = DateTime.Parse(argDateStr);
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (date.HasValue)
                return date.Value.Date;
            return null;
        }

        /// <summary>
        /// Picks the granularity from the condition's form. A DateTime is compared Full, and an
        /// empty string means today. A 7-character string is read as "yyyy-MM" (MonthYear), a
        /// 4-character one as a year (Year), and anything else as "yyyy-MM-dd" (Full).
        /// </summary>
        private static DateParsedConditionSet ParseCondition(ParsedSearchSet argData)
        {
            DateParsedConditionSet data = new DateParsedConditionSet();
            try
            {
                if (argData.Condition is DateTime)
                {
                    data.ParsedCondition = (DateTime)argData.Condition;
                    data.ComparisonType = DateComparisonType.Full;
                }
                else if (argData.Condition is string)
                {
                    string argCondition = argData.Condition as string;
                    if (string.IsNullOrEmpty(argCondition)) {
                        data.ParsedCondition = DateTime.Today;
                        data.ComparisonType = DateComparisonType.Full;
                    }
                    else if (argCondition.Length == 7)
                    {
                        data.ParsedCondition = DateTime.ParseExact(argCondition, "yyyy-MM", CultureInfo.CurrentCulture);
                        data.ComparisonType = DateComparisonType.MonthYear;
                    }
                    else if (argCondition.Length == 4)
                    {
                        // Only the year is compared for Year conditions; today's month and day
                        // only serve to build a valid DateTime. A 4-character value that isn't a
                        // number throws, and the exception is swallowed below.
                        data.ParsedCondition = new DateTime(Convert.ToInt32(argCondition), DateTime.Today.Month, DateTime.Today.Day);
                        data.ComparisonType = DateComparisonType.Year;
                    }
                    else
                    {
                        data.ParsedCondition = DateTime.ParseExact(argCondition, "yyyy-MM-dd", CultureInfo.CurrentCulture);
                        data.ComparisonType = DateComparisonType.Full;
                    }
                }
            }
            catch (Exception) { }
            // When a parse throws, no property has been assigned, so the set comes back with
            // DateTime.MinValue and Full.
            return data;
        }

        /// <summary>
        /// A variant matches exactly when its image does, so every variant of one image gets the
        /// same result.
        /// </summary>
        internal static bool TestCompliance(IVariant argVariant, ParsedSearchSet argData)
        {
            return Complies(argVariant.Image, argData);
        }
        #endregion

        #region ILogicOnCollection functions
        /// <summary>
        /// Returns null as soon as cancellation is seen. Fields are keyed by year and year-month
        /// strings plus the day, so a day in month 3 of 2021 gives "2021" and "2021-03".
        /// </summary>
        internal static BaseFilterCategoryMetadata GetFilterMetadata(
            IEnumerable<ICoreVariant> argVariantList, 
            FilterCategoryType argCategory, 
            CancellationToken argCancellationToken,
            BaseFilterCategoryMetadata argCmt = null,  
            ICollectionFastStatsProvider argFastStatsProvider = null)
        {
            // Passing argCmt lets callers add to existing metadata instead of starting a fresh
            // category.
            BaseFilterCategoryMetadata cmt = argCmt ?? new BaseFilterCategoryMetadata(argCategory);

            List<object> checkList = new List<object>();

            // If we can, try to get the stats for our category from the collection's fast stats provider first.
            if (argFastStatsProvider != null && argFastStatsProvider.CanGetFastSearchStatsForCategory(argCategory))
            {
                // A null result falls through to the variant scan below; a non-null one is final,
                // even if it is empty.
                var fastStats = argFastStatsProvider.GetFastStatsForCategory(argCategory, argCancellationToken);

                if (fastStats != null)
                {
                    foreach (var stat in fastStats)
                    {
                        if (argCancellationToken.IsCancellationRequested)
                            return null;

                        if (stat.Value != null)
                        {
                            // Stat values are matched by their string form, so they go through the
                            // same date parser as image DateTaken strings.
                            DateTime? date = GetDateFromInfoBlockString(stat.Value.ToString());

                            if (date.HasValue)
                            {
                                BaseFilterFieldMetadata fieldMetadata = cmt.AddField(
                                        date.Value.ToString("yyyy"),
                                        date.Value.ToString("yyyy-MM"),
                                        date.Value
                                    );

                                // The provider's count is used directly, because each stat already
                                // totals its images.
                                fieldMetadata.SetCachedCount(stat.Count);
                            }

                        }
                    }

                    return cmt;
                }
            }

            // Counts each image once even when several of its variants are listed. Contains on
            // this list is a linear search, so the scan grows quadratically with the number of
            // images.
            List<ICoreImage> distinctImageList = new List<ICoreImage>();

            foreach (IVariant variant in argVariantList)
            {
                if (argCancellationToken.IsCancellationRequested)
                    return null;

                if (!((IEnumerable<ICoreImage>)distinctImageList).Contains(((ICoreVariant)variant).CoreImage))
                {
                    distinctImageList.Add(((ICoreVariant)variant).CoreImage);

                    DateTime? date = GetImageDate(variant.Image);

                    if (date.HasValue)
                    {
                        // checkList holds boxed dates, which compare by value, so AddField runs
                        // once per distinct day while IncrementFieldCount runs once per image.
                        if (!checkList.Contains(date))
                        {
                            checkList.Add(date);
                            cmt.AddField(
                                date.Value.ToString("yyyy"),
                                date.Value.ToString("yyyy-MM"),
                                date.Value);
                            cmt.IncrementFieldCount(date.Value.ToString("yyyy"), date.Value.ToString("yyyy-MM"), date.Value);
                        }
                        else
                        {
                            cmt.IncrementFieldCount(date.Value.ToString("yyyy"), date.Value.ToString("yyyy-MM"), date.Value);
                        }

                    }
                }
            }
            return cmt;
        }

        internal static void ApplyToVariant(IVariant argVariant, ParsedSearchSet argData)
        {

        }

        /// <summary>
        /// Moves one count from the old date to the image's current date. Returns false only for a
        /// null variant or null metadata. When the image has no readable date, nothing changes but
        /// true is still returned. Otherwise argOldValue must hold a DateTime, because it is
        /// unboxed and its Value is read without a check.
        /// </summary>
        internal static bool UpdateFilterMetadata(IVariant argVariant, object argOldValue, object argNewValue, BaseFilterCategoryMetadata argCmt)
        {
            if (argVariant == null || argCmt == null)
                return false;

            DateTime? date = GetImageDate(argVariant.Image);
            DateTime? oldDate;

            if (date != null && date.HasValue)
            {
                oldDate = (DateTime?)(argOldValue);
                argCmt.DecrementFieldCount(oldDate.Value.ToString("yyyy"), oldDate.Value.ToString("yyyy-MM"), oldDate.Value);
                argCmt.IncrementFieldCount(date.Value.ToString("yyyy"), date.Value.ToString("yyyy-MM"), date.Value);
            }
            return true;
        }

        /// <summary>
        /// checkList is local to this call, so the once-per-day AddField guard covers only the
        /// variants passed in.
        /// </summary>
        internal static BaseFilterCategoryMetadata UpdateFilterMetadataWithVariants(IEnumerable<ICoreVariant> argVariants, bool argItemsAdded, BaseFilterCategoryMetadata argCmt)
        {
            // Updates the count for the statistics of the date filter when an image is added or removed from the collection.
            // argVariants is either the list of variants of an image that is added or a list of variants that has been removed from the collection for a particular
            // image.

            List<object> checkList = new List<object>();

            List<IImage> distinctImageList = new List<IImage>();
            // Variants without an image are skipped, and each image is counted once no matter how
            // many of its variants are listed.
            foreach (IVariant variant in argVariants)
            {
                if (!distinctImageList.Contains(variant.Image) && variant.Image != null)
                {
                    distinctImageList.Add(variant.Image);
                    DateTime? date = GetImageDate(variant.Image);

                    if (date.HasValue && date != null)
                    {
                        if (argItemsAdded)
                        {
                            if (!checkList.Contains(date))
                            {
                                checkList.Add(date);
                                argCmt.AddField(
                                    date.Value.ToString("yyyy"),
                                    date.Value.ToString("yyyy-MM"),
                                    date.Value);

                                argCmt.IncrementFieldCount(date.Value.ToString("yyyy"), date.Value.ToString("yyyy-MM"), date.Value);
                            }
                            else
                            {
                                argCmt.IncrementFieldCount(date.Value.ToString("yyyy"), date.Value.ToString("yyyy-MM"), date.Value);
                            }
                        }
                        else
                        {
                            // Removal only decrements counts; ClearNonOccuringFields then runs
                            // once, after the whole list has been processed.
                            argCmt.DecrementFieldCount(date.Value.ToString("yyyy"), date.Value.ToString("yyyy-MM"), date.Value);
                        }
                    }
                }
            }
            argCmt.ClearNonOccuringFields();
            return argCmt;
        }
        #endregion
    }
}
