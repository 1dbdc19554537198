/*
 * Turns groups of user filters into a SQLite WHERE fragment, turns a sort choice into an ORDER BY
 * term, and joins those pieces into a full SELECT statement. GetFilterQueryString walks the
 * enabled groups, and each group walks its filters. Each filter is written through a comparator
 * chosen by its category and by the column's DbType, all appending into StringBuilder instances.
 * Every level reports a FilterCreationResult, and an Unsupported or Ignored filter lowers the
 * overall result from FoundAll to FoundSome. GenerateQueryFromFilter then reads that result:
 * FoundAll puts the condition in WHERE, and any other result turns it into a computed priority
 * column used only for ordering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ALLATO.Core.Database;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Extensions;
using ALLATO.ModelEntities.Filters;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Filters
{
    /// <summary>
    /// Holds the filter groups, top-level match type and table helper given at construction, so one
    /// instance can produce both the filter condition and the sort term for a query;
    /// GenerateQueryFromFilter is static and needs no instance.
    /// </summary>
    internal class SQLQueryGenerator
    {
        /// <summary>
        /// Outcome of writing one filter or one group. Only Added means the text is kept. At group
        /// level, Unsupported also covers filters that were Ignored, and that is what lowers the
        /// query result to FoundSome.
        /// </summary>
        private enum FilterCreationResult
        {
            Added = 0,
            Unsupported = 1,
            Disabled = 2,
            Ignored = 3,
        }
        
        /// <summary>
        /// Both joiners end in a space so that string.Join and Append can place them directly
        /// between conditions, e.g. "(A) AND (B) ".
        /// </summary>
        private const string SQL_AND = "AND ";

        private const string SQL_OR = "OR ";

        /// <summary>
        /// Enumerated twice per GetFilterQueryString call (Any, then foreach), so it should yield
        /// the same groups each time.
        /// </summary>
        private IEnumerable<BaseGroupFilter> filterList;
        private SqliteTableHelper tableHelper;

        /// <summary>
        /// Filters whose value type is outside this set are reported Unsupported before their
        /// category is looked at.
        /// </summary>
        private readonly HashSet<FilterValueType> m_supportedFilterValues = new HashSet<FilterValueType>
        {
            FilterValueType.Integer,
            FilterValueType.Float,
            FilterValueType.Rational,
            FilterValueType.Boolean,
            FilterValueType.String,
            FilterValueType.Exif,
            FilterValueType.IPTC
        };

        /// <summary>
        /// Joins the group clauses: MatchAll gives AND and any other value gives OR, as decided by
        /// MatchTypeToSQL.
        /// </summary>
        private FiltersMatchType topLevelMatchType;

        /// <summary>
        /// Only stores the references; nothing is checked or built until one of the query methods
        /// is called.
        /// </summary>
        public SQLQueryGenerator([NotNull] IEnumerable<BaseGroupFilter> argFilterList, FiltersMatchType argTopLevelMatchType, [NotNull] SqliteTableHelper argSqliteTableHelper)
        {
            filterList = argFilterList;
            topLevelMatchType = argTopLevelMatchType;
            tableHelper = argSqliteTableHelper;
        }

        /// <summary>
        /// Builds " ( G1 AND G2 ) " style text with one bracketed clause per enabled group, each
        /// produced by GetGroupFilterQueryString appending into the same builder. The result is
        /// FoundAll unless some group reported Unsupported, in which case it is FoundSome.
        /// </summary>
        public SQLQueryGeneratorResult GetFilterQueryString()
        {
            var conditionString = new StringBuilder();

            // An empty list gives an empty string, but it is marked FoundSome, not FoundAll.
            if (!filterList.Any())
            {
                return new SQLQueryGeneratorResult() { SQLString = "", Result = SQLQueryGeneratorResult.QueryResult.FoundSome };
            }


            // Starts at FoundAll and can only be lowered inside the loop, never raised again.
            var returnValue = SQLQueryGeneratorResult.QueryResult.FoundAll;
            var atLeastOneAdded = false;

            conditionString.Append(" ( ");
            conditionString.AppendLine();

            foreach (var group in filterList)
            {
                if (!group.Enabled)
                    continue;

                // The joiner goes between the groups that are written, so a disabled group leaves
                // none behind.
                if (atLeastOneAdded)
                    conditionString.Append(MatchTypeToSQL(topLevelMatchType));

                atLeastOneAdded = true;

                var groupResult = GetGroupFilterQueryString(group, tableHelper, conditionString);
                
                // Only Unsupported lowers the result. Added and Ignored group results leave it
                // unchanged, so a group whose GetFilters returned null does not count against it.
                if (groupResult == FilterCreationResult.Unsupported)
                    returnValue = SQLQueryGeneratorResult.QueryResult.FoundSome;
            }

            // When every group is disabled the clause becomes " ( 1 ) ", which SQLite treats as
            // true, so the brackets never close around nothing.
            if (!atLeastOneAdded)
            {
                conditionString.Append(@"1");
            }
            
            conditionString.Append(" ) ");

            return new SQLQueryGeneratorResult()
            {
                SQLString = conditionString.ToString(),
                Result = returnValue
            };
        }

        /// <summary>
        /// Maps a SortedOrder to a column name from the table helper and appends " ASC" or " DESC".
        /// For example, SortedOrder.size with argAscendingOrder false gives the Filesize column
        /// name followed by " DESC".
        /// </summary>
        public SQLQueryGeneratorResult GetSortOrderQueryString([NotNull] SortedOrder argParameter, [NotNull] bool argAscendingOrder, string argDefaultSortParameter = null)
        {
            var sortType = argAscendingOrder ? " ASC" : " DESC";
            var parameterString = string.Empty;
            var resultType = SQLQueryGeneratorResult.QueryResult.FoundAll;

            switch (argParameter)
            {
                case SortedOrder.filename:
                    parameterString = tableHelper.Image.Displayname.Name;
                    break;
                case SortedOrder.date:
                    parameterString = tableHelper.Image.Date.Name;
                    break;
                case SortedOrder.rating:
                    parameterString = tableHelper.VariantMetadata.Rating.Name;
                    break;
                case SortedOrder.iso:
                    parameterString = tableHelper.Image.ISOSpeedRating.Name;
                    break;
                case SortedOrder.size:
                    parameterString = tableHelper.Image.Filesize.Name;
                    break;
                case SortedOrder.colorTag:
                    parameterString = tableHelper.VariantMetadata.ColorTag.Name;
                    break;
                case SortedOrder.width:
                    parameterString = tableHelper.Image.Width.Name;
                    break;
                case SortedOrder.cameraLens:
                    parameterString = tableHelper.Image.Lens.Name;
                    break;
                case SortedOrder.focalLength:
                    parameterString = tableHelper.Image.FocalLength.Name;
                    break;
                case SortedOrder.aperture:
                    parameterString = tableHelper.Image.Aperture.Name;
                    break;
                case SortedOrder.shutterSpeed:
                    parameterString = tableHelper.Image.ShutterSpeed.Name;
                    break;
                case SortedOrder.height:
                    parameterString = tableHelper.Image.Height.Name;
                    break;
                case SortedOrder.SequenceId:
                    parameterString = tableHelper.Image.MultiShotSequenceId.Name;
                    break;
            }

            // An enum value with no case above leaves the string empty. The sort then falls back
            // to argDefaultSortParameter, or to the Variant primary key when that is null, and the
            // result is marked FoundNone so callers can tell the requested order was not used.
            if (parameterString == string.Empty)
            {
                parameterString = argDefaultSortParameter ?? tableHelper.Variant.PrimaryKey.Name;
                resultType = SQLQueryGeneratorResult.QueryResult.FoundNone;
            }

            string sortParameter = parameterString + sortType;


            return new SQLQueryGeneratorResult()
            {
                SQLString = sortParameter,
                Result = resultType
            };
        }
        
        /// <summary>
        /// Assembles the final statement from the caller's SELECT list, FROM clause, base WHERE
        /// condition and ORDER BY term, plus the filter result. Only a FoundAll result narrows the
        /// rows. Any other result keeps every row matching argBasicCondition and uses the filter
        /// condition purely for ordering.
        /// </summary>
        public static string GenerateQueryFromFilter(string argSelect, string argFrom, string argBasicCondition, string argBasicOrder, SQLQueryGeneratorResult argExtendedCondition, IEnumerable<long> argPriorityVariantIDs = null)
        {
            string queryString = string.Empty;
      
            if (argExtendedCondition.Result == SQLQueryGeneratorResult.QueryResult.FoundAll)
            {
                // With no extended condition the statement is just "SELECT s FROM f WHERE c ORDER
                // BY o".
                if (string.IsNullOrEmpty(argExtendedCondition.SQLString))
                {
                    queryString = @"SELECT " + argSelect + @" FROM " + argFrom + " WHERE " + argBasicCondition + @" ORDER BY " + argBasicOrder;
                }
                else
                {
                    // The extended condition already carries its own outer brackets from
                    // GetFilterQueryString, so joining it with AND cannot bind into an OR inside
                    // it.
                    queryString = @"SELECT " + argSelect + @" FROM " + argFrom + @" WHERE " + argBasicCondition + @" AND " +
                                  argExtendedCondition.SQLString + @" ORDER BY " + argBasicOrder;
                }
            }
            else
            {
                // The condition is evaluated per row as a value: SQLite yields 1 for a true
                // comparison, so matching rows get PRIORITY_FILTER 20. All other rows get 10,
                // including rows where the condition is NULL.
                var priorityFilterCondition = ", CASE "+ argExtendedCondition.SQLString + @" WHEN 1 THEN 20 ELSE 10 END AS PRIORITY_FILTER";
                string priorityVariantCondition = string.Empty;
                
                // Without priority IDs no PRIORITY_VARIANT column is selected, and the order below
                // names only the filter priority.
                if (argPriorityVariantIDs != null)
                {
                    // The IDs are written as plain integers, e.g. 4, 9 and 12 become "4,9,12";
                    // being longs, they need no quoting or escaping.
                    var priorityVariantIDs = string.Join(",", argPriorityVariantIDs.ToList().ConvertAll((item) => item.ToString()));
                    // ZV.Z_PK means argFrom must expose the variant table under the alias ZV
                    // whenever priority IDs are passed.
                    priorityVariantCondition = ", CASE (ZV.Z_PK IN (" + priorityVariantIDs + @")) WHEN 1 THEN 40 ELSE 10 END AS PRIORITY_VARIANT";
                }

                // Both priorities sort ascending, so rows with the lower priority values come
                // first; rows of equal priority follow the basic order.
                var priorityOrder = (argPriorityVariantIDs != null ? " ORDER BY PRIORITY_VARIANT, PRIORITY_FILTER" : " ORDER BY PRIORITY_FILTER") + ", " + argBasicOrder;

                // The priority columns are appended after argSelect, so they appear as extra
                // result columns that callers reading by position must allow for.
                queryString = @"SELECT " + argSelect + priorityFilterCondition + priorityVariantCondition + @" FROM " + argFrom + @" WHERE " + argBasicCondition + priorityOrder;
            }

            return queryString;

        }



        /// <summary>
        /// Writes one group as " ( F1 AND F2 ) " followed by a line break, using the group's own
        /// match type. Each filter is rendered into its own builder first, so a filter that fails
        /// part way leaves nothing in the shared output.
        /// </summary>
        FilterCreationResult GetGroupFilterQueryString(BaseGroupFilter argBaseGroupFilter, SqliteTableHelper argTabelHelper, [NotNull]StringBuilder argStringBuilder)
        {
            // Rechecks Enabled, so callers other than GetFilterQueryString get the same skip.
            if (argBaseGroupFilter == null || !argBaseGroupFilter.Enabled)
                return FilterCreationResult.Ignored;
            
            var filters = argBaseGroupFilter.GetFilters();

            // A null filter list returns before the opening bracket, so nothing is written for
            // this group.
            if (filters == null) return FilterCreationResult.Ignored;
            
            var returnValue = FilterCreationResult.Added;
            var matchType = argBaseGroupFilter.MatchType == FiltersMatchType.MatchAll ? SQL_AND : SQL_OR;

            // Each filter is written on its own and only the written ones are joined, so a clause
            // such as "( A AND B )" never holds a dangling or doubled AND or OR, whichever filters
            // are skipped or disabled.
            var addedConditions = new List<string>();

            argStringBuilder.Append(" ( ");

            foreach (var baseFilter in filters)
            {
                var filterString = new StringBuilder();
                var filterParseResult = GetBaseFilterQueryString(baseFilter, argTabelHelper, filterString);
                // A filter with a null condition (Ignored) counts like an unsupported one and
                // lowers the group result. Disabled filters are skipped silently and leave the
                // result at Added.
                if (filterParseResult == FilterCreationResult.Unsupported || filterParseResult == FilterCreationResult.Ignored)
                {
                    returnValue = FilterCreationResult.Unsupported;
                    continue;
                }

                if (filterParseResult == FilterCreationResult.Added)
                    addedConditions.Add(filterString.ToString());
            }
            
            // With MatchAll and two written filters A and B this gives " ( A AND B ) ". With one
            // written filter, no joiner appears.
            argStringBuilder.Append(string.Join(matchType, addedConditions));

            // If no filter was written, the group still yields " ( 1 ) ", a true clause. Under AND
            // that group matches every row, and under OR it makes the whole group set true.
            if (addedConditions.Count == 0)
            {
                argStringBuilder.Append(@"1");
            }

            argStringBuilder.Append(" ) ");
            argStringBuilder.AppendLine();

            return returnValue;
        }

        /// <summary>
        /// Dispatches one filter by category to a comparator that appends its SQL to
        /// argStringBuilder and returns the outcome. The checks run in a fixed order: Enabled, then
        /// a non-null condition, then a supported value type, then the category.
        /// </summary>
        FilterCreationResult GetBaseFilterQueryString(BaseFilter argBaseFilter, SqliteTableHelper argTableHelper, StringBuilder argStringBuilder)
        {
            if (!argBaseFilter.Enabled)
                return FilterCreationResult.Disabled;
            
            if (!ValidateFilter(argBaseFilter))
                return FilterCreationResult.Ignored;

            FilterCategoryType filterCategoryType = argBaseFilter.Category;
            object condition = argBaseFilter.Condition;
            FilterAttributeType filterAttributeType = argBaseFilter.Attribute;
            FilterValueType filterValueType = argBaseFilter.Type;

            if (!m_supportedFilterValues.Contains(filterValueType))
            {
                return FilterCreationResult.Unsupported;
            }

            // Only the categories listed here are written. Any other category, even one that
            // GetSqliteColumnFromCategory can map, ends at Unsupported below.
            switch (filterCategoryType)
            {
                case FilterCategoryType.CameraMake:
                case FilterCategoryType.CameraModel:
                case FilterCategoryType.CameraOwner:
                case FilterCategoryType.GettyParentMEID:
                case FilterCategoryType.GettyOriginalFilename:
                    return GetComparatorForType(filterAttributeType, condition, GetSqliteColumnFromCategory(filterCategoryType, argTableHelper), argStringBuilder);
                                     
                // Rating and ColorTag pass zeroAsNull, which asks GetComparatorForType to wrap the
                // column in IFNULL(col,0). SQLite then compares a NULL value as 0, so a
                // less-than-2 test also picks rows with no value.
                case FilterCategoryType.Rating:
                case FilterCategoryType.ColorTag:
                {
                    SqliteColumn tabelColumn = GetSqliteColumnFromCategory(filterCategoryType, argTableHelper);
                    return GetComparatorForType(filterAttributeType, condition, tabelColumn, argStringBuilder, zeroAsNull: true);
                }
                case FilterCategoryType.Keywords:
                {
                    var tabelColumn = GetSqliteColumnFromCategory(filterCategoryType, argTableHelper);
                    // Only trailing whitespace is trimmed and quotes are doubled here; the list
                    // comparator splits on commas afterwards. So "sun, sea " yields the items
                    // "sun" and " sea", with the leading space kept.
                    var keywordFilter = condition.ToString().TrimEnd();
                    return GetComparatorForListProperty(filterAttributeType, EscapeSqlString(keywordFilter), ',', tabelColumn, argStringBuilder);
                }
                // Produces "(datetime(col, 'unixepoch') BETWEEN ... AND ...) ": the stored column
                // is read as seconds since 1970 and compared with the filter's bounds, converted
                // the same way.
                case FilterCategoryType.Date:
                {
                    argStringBuilder.Append("(");

                    SqliteColumn sqliteColumn = GetSqliteColumnFromCategory(filterCategoryType, argTableHelper);
                    argStringBuilder.Append(ToSqliteDateTime(sqliteColumn.Name, true));
                    
                    var returnType = GetComparatorForDate(argBaseFilter as DateFilter, argStringBuilder);
                    
                    argStringBuilder.Append(") ");
                    
                    return returnType;
                }
                  
                // MediaType ignores the filter's condition and attribute. It always writes a test
                // that the variant's primary key appears in the ProcessHistory table's Variant
                // column.
                case FilterCategoryType.MediaType:
                    IfForeignKeyInForeignTableExists(argTableHelper.Variant.PrimaryKey, argTableHelper.ProcessHistory.Variant, argTableHelper.ProcessHistory, argStringBuilder);
                    return FilterCreationResult.Added;
            }


            // Reached by categories with no case above, after validation and the value type check
            // have passed.
            return FilterCreationResult.Unsupported;
        }

        /// <summary>
        /// Doubles each single quote except in the first and last character, e.g. "it's" becomes
        /// "it''s", while a leading or trailing quote is copied unchanged. Null, empty or
        /// whitespace-only input returns an empty string.
        /// </summary>
        public static string RemoveConflictCharactersFromKeywordValue(string argKeywordValue)
        {
            string cleanKeywordFilter = string.Empty;
            
            //Guard
            if (string.IsNullOrWhiteSpace(argKeywordValue))
            {
                return string.Empty;
            }
            
            string stringToReplace = "'";
            string replacement = @"''";
            char[] charArray = argKeywordValue.ToCharArray();
                
            if (charArray.Any())
            {
                // A one-character input is both first and last, so it is returned as is.
                for (int i = 0; i < charArray.Count(); i++)
                {
                    var charString = charArray[i].ToString();

                    // Keep first and last character.
                    if (i == 0 || i == charArray.Count() - 1)
                    {
                        cleanKeywordFilter += charString;
                        continue;
                    }
                
                    // Replace characters it is different
                    if (string.Equals(charString, stringToReplace))
                    {
                        charString = replacement;
                    }
                
                    cleanKeywordFilter += charString;
                }                    
            }
                
            return cleanKeywordFilter;
        }

        /// <summary>
        /// Doubles every single quote, the SQL way of writing a quote inside a '...' literal, e.g.
        /// "it's" becomes "it''s"; null stays null.
        /// </summary>
        private static string EscapeSqlString(string argValue)
        {
            return argValue?.Replace("'", "''");
        }
        
        #region Getter for SQLColumn

        /// <summary>
        /// Writes "( key IN (SELECT DISTINCT fk FROM table) ) ", which is true when the row's key
        /// appears in the foreign table's column. The optional WHERE narrows that subquery and is
        /// added only when both the column and the value are given.
        /// </summary>
        private void IfForeignKeyInForeignTableExists(SqliteColumn argKey, SqliteColumn argForeignKey, SqliteBaseTableHelper argForeignTable, StringBuilder argStringBuilder, SqliteColumn argSimpleWhereKey = null, string argSimpleWhereValue = null, FilterAttributeType argFilterAttributeType = FilterAttributeType.Contains)
        {
            argStringBuilder.Append("( ");
            argStringBuilder.Append(argKey.Name);
            argStringBuilder.Append(" IN (SELECT DISTINCT ");
            argStringBuilder.Append(argForeignKey.Name);
            argStringBuilder.Append(" FROM ");
            argStringBuilder.Append(argForeignTable.Name);

            if (argSimpleWhereKey != null && argSimpleWhereValue != null)
            {
                argStringBuilder.Append(" WHERE ");
                argStringBuilder.Append(argSimpleWhereKey.Name);
                GetComparatorForString(argFilterAttributeType, argSimpleWhereValue, argStringBuilder);
            }

            argStringBuilder.Append(") ");
            argStringBuilder.Append(") ");
        }

        #endregion
        
        #region Getter for comparator type
        
        /// <summary>
        /// Writes "(column comparator value) " for text and integer columns. The column's DbType,
        /// not the filter's value type, picks the path; on success it returns Added.
        /// </summary>
        FilterCreationResult GetComparatorForType(FilterAttributeType argFilterAttributeType, object argCondition,
            SqliteColumn argSqliteColumn, StringBuilder argStringBuilder, bool zeroAsNull = false)
        {
            var validArgument = false;
            // Records the length before the opening bracket, so the failure path can remove
            // exactly that bracket.
            var lastLength = argStringBuilder.Length;
            argStringBuilder.Append("(");
            switch (argSqliteColumn.Type)
            {
                case DbType.String:
                    argStringBuilder.Append(argSqliteColumn.Name).Append(" ");
                    var filterStringValue = argCondition as string;
                    GetComparatorForString(argFilterAttributeType, filterStringValue, argStringBuilder);
                    validArgument = true;
                    break;

                // Date and floating-point columns throw instead of returning Unsupported, so the
                // exception propagates out of GetFilterQueryString. Dates are written by the Date
                // case of GetBaseFilterQueryString instead.
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    throw new InvalidDataException("Dates should be handled manually with GetComparatorForDate(....)");

                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    // zeroAsNull decides whether the column name is written wrapped as
                    // IFNULL(col,0). SQLite's IFNULL gives 0 for NULL, so missing values take part
                    // in the comparison as 0.
                    argStringBuilder.AppendSurroundedIf("IFNULL(", ",0)", argSqliteColumn.Name, zeroAsNull);
                    
                    argStringBuilder.Append(" ");
                    
                    // The value is then written by GetComparatorForInteger; for example,
                    // GreaterThanOrEqualTo with 3 gives ">= 3" after the column text.
                    var filterIntValue = argCondition as int?;
                    
                    GetComparatorForInteger(argFilterAttributeType, filterIntValue, argStringBuilder);
                    validArgument = true;
                    break;
            }

            // DbTypes with no case above, such as Boolean, reach here with validArgument false and
            // end as Unsupported.
            if (validArgument)
            {
                argStringBuilder.Append(") ");
                return FilterCreationResult.Added;
            }

            // Only the opening bracket was written on this path.
            argStringBuilder.Remove(lastLength, 1);
            return FilterCreationResult.Unsupported;
        }


        /// <summary>
        /// Writes one LIKE test per separator-delimited item, all joined with AND, so every item
        /// must occur somewhere in the column. All positive attributes, including BeginsWith and
        /// EndsWith, produce the same contains test. For example, "sun,sea" with Contains gives
        /// "(col LIKE '%sun%' AND col LIKE '%sea%') ".
        /// </summary>
        FilterCreationResult GetComparatorForListProperty(FilterAttributeType argFilterAttributeType, object argCondition,
            char argSeparator, SqliteColumn argColumn, [NotNull] StringBuilder argStringBuilder)
        {
            var conditionString = argCondition.ToString();
            var resultAppender = FilterCreationResult.Added;
            
            switch (argFilterAttributeType)
            {
                case FilterAttributeType.EqualTo:
                case FilterAttributeType.Contains:
                case FilterAttributeType.BeginsWith:
                case FilterAttributeType.EndsWith:
                case FilterAttributeType.LikeRegex:
                    SqliteStringListComparison(conditionString, argStringBuilder, argColumn.Name, argSeparator);
                    break;
                case FilterAttributeType.NotEqualTo:
                case FilterAttributeType.DoesNotContain:
                case FilterAttributeType.DoesNotLikeRegex:
                    // DoesNotContain with "sun,sea" keeps the rows that lack at least one item:
                    // NOT (has sun AND has sea). Attributes not listed, such as GreaterThan, write
                    // nothing and return Unsupported.
                    argStringBuilder.Append(" NOT (");
                    SqliteStringListComparison(conditionString, argStringBuilder, argColumn.Name, argSeparator);
                    argStringBuilder.Append(") ");
                    break;
                    

                default:
                    resultAppender = FilterCreationResult.Unsupported;
                    break;
            }

            return resultAppender;
        }
        

        /// <summary>
        /// Widens the filter's date to a range by ComparisonType and converts both ends to
        /// Unix-seconds datetime expressions. It then appends the operator and bounds after the
        /// column expression the caller wrote. Condition must be a DateComparisonSet, or the cast
        /// throws InvalidCastException.
        /// </summary>
        FilterCreationResult GetComparatorForDate([NotNull] DateFilter argDateFilter, [NotNull] StringBuilder argStringBuilder)
        {
            DateTime startDate = ((DateFilter.DateComparisonSet)argDateFilter.Condition).Value;
            DateTime endDate = startDate;
            

            // Any other comparison type leaves start and end equal to the exact stored time, so
            // BETWEEN then matches only that time.
            switch (argDateFilter.ComparisonType)
            {
                case DateFilter.DateComparisonType.Full:
                {
                    // Covers the whole calendar day from 00:00:00 to 23:59:59. endDate is built
                    // from startDate after startDate has been reset, which keeps the same day.
                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                    endDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 23, 59, 59);
                    break;
                }    

                case DateFilter.DateComparisonType.MonthYear:
                {
                    // DaysInMonth picks the last day, e.g. 29 for February in a leap year and 30
                    // for April.
                    startDate = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0);
                    int days = DateTime.DaysInMonth(startDate.Year, startDate.Month);
                    endDate = new DateTime(startDate.Year, startDate.Month, days, 23, 59, 59);
                    break;
                }

                case DateFilter.DateComparisonType.Year:
                {
                    // December always has 31 days, so the range runs from 1 January 00:00:00 to 31
                    // December 23:59:59 of that year.
                    startDate = new DateTime(startDate.Year, 1, 1, 0, 0, 0);
                    int days = DateTime.DaysInMonth(startDate.Year, 12);
                    endDate = new DateTime(startDate.Year, 12, days, 23, 59, 59);
                    break;                    
                }

            }

            var from = ToSqliteDateTime(startDate);
            var to = ToSqliteDateTime(endDate);
            switch (argDateFilter.Attribute)
            {
                case FilterAttributeType.EqualTo:
                case FilterAttributeType.LikeRegex:
                    argStringBuilder.Append("BETWEEN ").Append(from).Append(" AND ").Append(to);
                    return FilterCreationResult.Added;

                case FilterAttributeType.IsNotOn:
                    argStringBuilder.Append("NOT BETWEEN ").Append(from).Append(" AND ").Append(to);
                    return FilterCreationResult.Added;

                // IsAfter compares with the end of the range and IsBefore with its start, so for a
                // Full filter both exclude the chosen day itself.
                case FilterAttributeType.IsAfter:
                    argStringBuilder.Append("> ").Append(to);
                    return FilterCreationResult.Added;
                
                case FilterAttributeType.IsBefore:
                    argStringBuilder.Append("< ").Append(from);
                    return FilterCreationResult.Added;
            }
            
            // Other attributes write nothing more and return Unsupported. The group then discards
            // this filter's builder, including the column expression already written.
            return FilterCreationResult.Unsupported;
        }

        /// <summary>
        /// Appends the operator and value after the column text; LikeRegex is handled as equality
        /// and DoesNotLikeRegex as inequality. Attributes not listed throw NotImplementedException
        /// rather than returning Unsupported, so such a filter stops the whole query build.
        /// </summary>
        void GetComparatorForInteger(FilterAttributeType argFilterAttributeType, int? argCondition, StringBuilder argStringBuilder)
        {
            var condition = argCondition;

            switch (argFilterAttributeType)
            {
                case FilterAttributeType.EqualTo:
                case FilterAttributeType.LikeRegex:
                    argStringBuilder.Append("= ").Append(condition);
                    return;

                case FilterAttributeType.GreaterThanOrEqualTo:
                    argStringBuilder.Append(">= ").Append(condition);
                    return;

                case FilterAttributeType.GreaterThan:
                    argStringBuilder.Append("> ").Append(condition);
                    return;

                case FilterAttributeType.NotEqualTo:
                case FilterAttributeType.DoesNotLikeRegex:
                    argStringBuilder.Append("!= ").Append(condition);
                    return;

                case FilterAttributeType.LessThan:
                    argStringBuilder.Append("< ").Append(condition);
                    return;

                case FilterAttributeType.LessThanOrEqualTo:
                    argStringBuilder.Append("<= ").Append(condition);
                    return;

            }

            throw new NotImplementedException("Integer Filter attribute not implemented");
        }

        /// <summary>
        /// Escapes the value, then appends an operator and a quoted literal. For example,
        /// BeginsWith "ab" gives "LIKE 'ab%'" and EndsWith gives "LIKE '%ab'". LIKE in SQLite
        /// ignores ASCII case by default, while = and != compare exactly. Unlisted attributes throw
        /// NotImplementedException.
        /// </summary>
        void GetComparatorForString(FilterAttributeType argFilterAttributeType, string argCondition, StringBuilder argStringBuilder)
        {
            argCondition = EscapeSqlString(argCondition);

            switch (argFilterAttributeType)
            {
                case FilterAttributeType.Contains:
                    SqliteStringComparisson(argCondition, argStringBuilder);
                    return;

                case FilterAttributeType.DoesNotContain:
                    argStringBuilder.Append("NOT ");
                    SqliteStringComparisson(argCondition, argStringBuilder);
                    return;

                case FilterAttributeType.BeginsWith:
                    SqliteStringComparisson(argCondition, argStringBuilder, allowPrefix: false);
                    return;

                case FilterAttributeType.EndsWith:
                    SqliteStringComparisson(argCondition, argStringBuilder, allowSuffix: false);
                    return;

                case FilterAttributeType.NotEqualTo:
                    argStringBuilder.Append(" != '").Append(argCondition).Append("'");
                    return;

                case FilterAttributeType.EqualTo:
                case FilterAttributeType.LikeRegex:
                    argStringBuilder.Append("= '").Append(argCondition).Append("'");
                    return;
            }

            throw new NotImplementedException("String Filter attribute not implemented");
        }

        /// <summary>
        /// Items are written as Split returns them, including empty ones. So "a,,b" yields three
        /// tests, and the empty one becomes LIKE '%', which every non-NULL value matches.
        /// </summary>
        void SqliteStringListComparison(string argValue, StringBuilder argStringBuilder, string colName, char argSeparator, bool allowPrefix = true, bool allowSuffix = true)
        {
            var comparisonList = argValue.Split(argSeparator);

            argStringBuilder.Append("(");
            for (int i = 0; i < comparisonList.Count(); i++)
            {
                argStringBuilder.Append(colName);
                argStringBuilder.Append(" ");

                SqliteStringComparisson(comparisonList[i], argStringBuilder, allowPrefix, allowSuffix);

                // The AND goes between items only, never after the last one.
                if (i != comparisonList.Count() - 1)
                    argStringBuilder.Append(" AND ");
            }
            argStringBuilder.Append(") ");
        }

        /// <summary>
        /// Wraps the value in % wildcards: both flags true gives '%v%', allowPrefix false gives
        /// 'v%', and allowSuffix false gives '%v'. The value must already be escaped, since it is
        /// appended as is.
        /// </summary>
        void SqliteStringComparisson(string argValue, StringBuilder argStringBuilder, bool allowPrefix = true, bool allowSuffix = true)
        {
            argStringBuilder.Append("LIKE '");
            if (allowPrefix)
                argStringBuilder.Append("%");

            argStringBuilder.Append(argValue);

            // For an empty value only one % is written, giving LIKE '%' instead of LIKE '%%'; both
            // match any non-NULL text.
            if (allowSuffix && argValue != string.Empty)
                argStringBuilder.Append("%");

            argStringBuilder.Append("'");
        }

        /// <summary>
        /// For a DateTime, converts the value to seconds since 1970-01-01 00:00:00 and wraps it as
        /// datetime(n, 'unixepoch'); any other type, such as a column name string, is inserted as
        /// is. For example, a value exactly one day after that start gives 86400 and
        /// "datetime(86400, 'unixepoch')".
        /// </summary>
        private static string ToSqliteDateTime<T>([NotNull] T argTimestamp, bool argTrailingSpace = false)
        {
            object input = argTimestamp;
            if (typeof(T) == typeof(DateTime))
            {
                // The subtraction ignores DateTime.Kind, and SQLite's unixepoch reads the seconds
                // as UTC, so stored values and filter values must use the same clock.
                input = ((DateTime)(object)argTimestamp - new DateTime(1970, 1, 1)).TotalSeconds;
            }

            string returnString = argTrailingSpace ? @" " : string.Empty;
            // argTrailingSpace adds one space after the closing bracket so that an operator can
            // follow directly, as in the Date case.
            return "datetime(" + input + ", 'unixepoch')" + returnString;
        }

        #endregion

        #region Convenience methods
        
        /// <summary>
        /// Only MatchAll yields AND; every other match type yields OR.
        /// </summary>
        string MatchTypeToSQL(FiltersMatchType argMatchType)
        {
            switch (argMatchType)
            {
                case FiltersMatchType.MatchAll:
                    return SQL_AND;

                default:
                    return SQL_OR;
            }
        }
        
        /// <summary>
        /// Convenience method returning the Tabel column a Filter Category maps to
        /// </summary>
        /// <param name="argCategoryType"></param>
        /// <param name="argTableHelper"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        private SqliteColumn GetSqliteColumnFromCategory(FilterCategoryType argCategoryType, SqliteTableHelper argTableHelper)
        {
            switch (argCategoryType)
            {
                case FilterCategoryType.CameraMake:
                    return argTableHelper.Image.Cameramake;
                case FilterCategoryType.CameraOwner:
                    return argTableHelper.Image.Cameraowner;
                case FilterCategoryType.CameraModel:
                    return argTableHelper.Image.Cameramodel;
                case FilterCategoryType.Rating:
                    return argTableHelper.VariantMetadata.Rating;
                case FilterCategoryType.ColorTag:
                    return argTableHelper.VariantMetadata.ColorTag;
                case FilterCategoryType.Date:
                    return argTableHelper.Image.Date;
                case FilterCategoryType.Keywords:
                    return argTableHelper.VariantMetadata.Keywords;
                case FilterCategoryType.Address:
                    return argTableHelper.VariantMetadata.Adress;
                case FilterCategoryType.City:
                    return argTableHelper.VariantMetadata.City;
                case FilterCategoryType.Country:
                    return argTableHelper.VariantMetadata.Country;
                case FilterCategoryType.Creator:
                    return argTableHelper.VariantMetadata.Creator;
                case FilterCategoryType.CreatorsJobTitle:
                    return argTableHelper.VariantMetadata.CreatorsJobTitle;
                case FilterCategoryType.Description:      
                case FilterCategoryType.Copyright:
                    return argTableHelper.VariantMetadata.Description;
                case FilterCategoryType.Emails:
                    return argTableHelper.VariantMetadata.Emails;
                case FilterCategoryType.Headline:
                    return argTableHelper.VariantMetadata.Headline;
                case FilterCategoryType.ImageCity:
                    return argTableHelper.VariantMetadata.ImageCity;
                case FilterCategoryType.ImageCountry:
                    return argTableHelper.VariantMetadata.ImageCountry;
                case FilterCategoryType.Instructions:
                    return argTableHelper.VariantMetadata.Instructions;
                case FilterCategoryType.IntellectualGenre:
                    return argTableHelper.VariantMetadata.IntellectualGenre;
                case FilterCategoryType.IPTCScene:
                    return argTableHelper.VariantMetadata.IPTCScene;
                case FilterCategoryType.IPTCSubject:
                    return argTableHelper.VariantMetadata.IPTCSubject;
                case FilterCategoryType.IsoCountryCode:
                    return argTableHelper.VariantMetadata.ISOCountryCode;
                case FilterCategoryType.JobIdenifier:
                    return argTableHelper.VariantMetadata.JobIdentifier;
                case FilterCategoryType.Location:
                    return argTableHelper.VariantMetadata.Location;
                case FilterCategoryType.Phones:
                    return argTableHelper.VariantMetadata.Phones;
                case FilterCategoryType.PostalCode:
                    return argTableHelper.VariantMetadata.PostalCode;
                case FilterCategoryType.RightsUsageTerms:
                    return argTableHelper.VariantMetadata.RightsUsageTerms;
                case FilterCategoryType.Source:
                    return argTableHelper.VariantMetadata.Source;
                case FilterCategoryType.State_Province:
                    return argTableHelper.VariantMetadata.StateProvince;
                case FilterCategoryType.Title:
                    return argTableHelper.VariantMetadata.Title;
                case FilterCategoryType.Websites:
                    return argTableHelper.VariantMetadata.Websites;
                case FilterCategoryType.GettyOriginalFilename:
                    return argTableHelper.VariantMetadata.GettyOriginalFilename;
                case FilterCategoryType.GettyParentMEID:
                    return argTableHelper.VariantMetadata.GettyParentMEID;
                
                //Camera Exposure Settings
                case FilterCategoryType.Aperture:
                    return argTableHelper.Image.Aperture;
                case FilterCategoryType.CameraSerial:
                    return argTableHelper.Image.CameraSerial;
                case FilterCategoryType.DriveMode:
                    return argTableHelper.Image.DriveMode;
                case FilterCategoryType.ExposureCompensation:
                    return argTableHelper.Image.ExposureCompensation;
                case FilterCategoryType.ExposureMode:
                    return argTableHelper.Image.ExposureMode;
                case FilterCategoryType.ExposureProgram:
                    return argTableHelper.Image.ExposureProgram;
                case FilterCategoryType.FlashCompensation: 
                    return argTableHelper.Image.FlashCompensation;
                case FilterCategoryType.FlashMode:
                    return argTableHelper.Image.FlashMode;
                case FilterCategoryType.FocalLength:
                    return argTableHelper.Image.FocalLength;
                case FilterCategoryType.ISOSpeedRating:
                    return argTableHelper.Image.ISOSpeedRating;
                case FilterCategoryType.Lens:
                    return argTableHelper.Image.Lens;
                case FilterCategoryType.MeteringMode:
                    return argTableHelper.Image.MeteringMode;
                case FilterCategoryType.ShutterSpeed:
                    return argTableHelper.Image.ShutterSpeed;
                case FilterCategoryType.WhiteBalance:
                    return argTableHelper.Image.WhiteBalance;
                // Multishot
                case FilterCategoryType.MultiShotSequenceId: 
                    return argTableHelper.Image.MultiShotSequenceId;
                case FilterCategoryType.MultiShotType: 
                    return argTableHelper.Image.MultiShotType;
                case FilterCategoryType.MultiShotCount: 
                    return argTableHelper.Image.MultiShotCount;
                case FilterCategoryType.MultiShotTotal: 
                    return argTableHelper.Image.MultiShotTotal;

                //Not yet implemented
                case FilterCategoryType.NONE:
                case FilterCategoryType.Dimensions:
                case FilterCategoryType.Filesize:
                case FilterCategoryType.FileDateChanged:
                case FilterCategoryType.FileDateCreated:
                case FilterCategoryType.FileFileType:
                case FilterCategoryType.ForDeletionAll:
                case FilterCategoryType.IsAuto:
                case FilterCategoryType.MediaType:
                case FilterCategoryType.Orientation:
                case FilterCategoryType.Path2Originalfile:
                // These labels and any other value throw, so a category reaching this method must
                // have a mapping above. GetBaseFilterQueryString writes MediaType itself without
                // calling here.
                default:
                    throw new NotImplementedException("Not defined or implemented");
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Only a null Condition fails and yields Ignored; an empty string or a zero still passes
        /// and is written as a comparison.
        /// </summary>
        bool ValidateFilter([NotNull] BaseFilter argBaseFilter)
        {
            if (argBaseFilter.Condition == null)
                return false;
            
            return true;
        }

        #endregion
        
    }
}
