/*
 * Turns a collection's filter criteria into a SQL condition over metadata columns.
 * ToDatabaseQueryCondition builds one condition from each of the collection's smart, search and
 * filter criteria and joins the non-blank ones with AND; the smart-collection variant uses the
 * smart criteria alone. GenerateDatabaseFilterString walks the enabled groups of a criteria and
 * keeps only items whose category resolves to a MetadataFieldInfo through GetMetadataFieldInfo.
 * GenerateSearchString renders each kept item as column, operator and value: float columns get a
 * rounded numeric comparison, all others a quoted, quote-escaped literal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.ModelEntities.Persistency
{
    internal static class CollectionSearchCriteriaDatabaseExtension
    {
        /// <summary>
        /// Returns the three conditions joined in smart, search, filter order, and a null criteria
        /// contributes an empty string. When either side is blank the join adds a space instead of
        /// AND, so the result can carry leading or trailing spaces or be whitespace only.
        /// </summary>
        public static string ToDatabaseQueryCondition(this ICollection c, IReadOnlyList<MetadataFieldInfo> metadataFields)
        {
            var smartFilter = string.Empty;
            var searchFilter = string.Empty;
            var withinCollectionFilter = string.Empty;

            if (c.SmartCriteria != null)
            {
                smartFilter = GenerateDatabaseFilterString(c.SmartCriteria, metadataFields);
            }

            if (c.SearchCriteria != null)
            {
                searchFilter = GenerateDatabaseFilterString(c.SearchCriteria, metadataFields);
            }

            if (c.FiltersCriteria != null)
            {
                withinCollectionFilter = GenerateDatabaseFilterString(c.FiltersCriteria, metadataFields);
            }

            // Example: smart empty, search "(A)", filters "(B)" gives " (A)" here, then " (A) AND
            // (B)" after the next step.
            var filterString = smartFilter + (!string.IsNullOrWhiteSpace(smartFilter) &&
                                              !string.IsNullOrWhiteSpace(searchFilter)
                                             ? " AND " + searchFilter
                                             : " " + searchFilter);
            filterString += (!string.IsNullOrWhiteSpace(filterString) &&
                                              !string.IsNullOrWhiteSpace(withinCollectionFilter)
                                             ? " AND " + withinCollectionFilter
                                             : " " + withinCollectionFilter);

            return filterString;
        }

        /// <summary>
        /// Renders the smart part exactly as above but joins nothing to it; a null smart criteria
        /// gives an empty string.
        /// </summary>
        public static string ToDatabaseQueryConditionForSmartCollection(this ISmartCollection c, IReadOnlyList<MetadataFieldInfo> argMetadataFields)
        {
            if (c.SmartCriteria == null)
            {
                return string.Empty;
            }

            return GenerateDatabaseFilterString(c.SmartCriteria, argMetadataFields);
        }

        /// <summary>
        /// Groups are joined by the criteria's MatchType, and items inside a group by the group's
        /// MatchType. Each group that renders at least one item is wrapped in parentheses. Example:
        /// a MatchAll criteria whose first group is MatchAny with items a and b, and whose second
        /// group holds item c, gives ((a OR b) AND (c)).
        /// </summary>
        private static string GenerateDatabaseFilterString(
            ISearchCriteria searchCriteria, IReadOnlyList<MetadataFieldInfo> metadataFields)
        {
            var filterString = "";
            // Empty groups are dropped here, but disabled groups still count toward groupsCount
            // and are only skipped inside the loop.
            var filters = searchCriteria
                .GetFilters()
                .Where(x => !x.IsEmpty);
            var groupsCount = filters.Count();
            // Set after a group that rendered something while more groups remain. The joining
            // operator is then written only once a later group produces its first item, so a later
            // group with no valid items adds no operator.
            var additionalLogicOperatorNeeded = false;
            foreach (var baseGroupFilter in filters)
            {
                if (baseGroupFilter.Enabled)
                {
                    var anyValidFilterItem = false;
                    // Only enabled, non-empty items whose category maps to a known field are kept,
                    // so filtersCount starts at the number of items that can be rendered, apart
                    // from those with a null Condition.
                    var filterItems = baseGroupFilter.GetFilters()
                        .Where(x => x.Enabled && !x.IsEmpty && GetMetadataFieldInfo(x.Category, metadataFields) != null);
                    var filtersCount = filterItems.Count();

                    foreach (var filterItem in filterItems)
                    {
                        if (filterItem.Enabled)
                        {
                            var fieldInfo = GetMetadataFieldInfo(filterItem.Category, metadataFields);
                            // An item with no condition is skipped and taken out of the count, so
                            // the separator check below does not wait for it.
                            if (fieldInfo == null || filterItem.Condition == null)
                            {
                                filtersCount--;
                            }
                            else
                            {
                                if (additionalLogicOperatorNeeded)
                                {
                                    filterString += searchCriteria.MatchType == FiltersMatchType.MatchAll
                                       ? " AND "
                                       : " OR ";
                                    additionalLogicOperatorNeeded = false;
                                }

                                if (!anyValidFilterItem)
                                {
                                    filterString += "(";
                                }

                                anyValidFilterItem = true;
                                filterString += GenerateSearchString(fieldInfo, filterItem);

                                // The count drops with each rendered item, and a separator follows
                                // only while counted items remain, so none follows the last one.
                                if (--filtersCount > 0)
                                {
                                    filterString += baseGroupFilter.MatchType == FiltersMatchType.MatchAll
                                        ? " AND "
                                        : " OR ";
                                }
                            }
                        }
                    }

                    if (anyValidFilterItem)
                    {
                        filterString += ")";
                    }

                    // Decremented for every enabled group, whether or not it rendered anything.
                    if (--groupsCount > 0)
                    {
                        if (anyValidFilterItem)
                        {
                            additionalLogicOperatorNeeded = true;
                        }
                    }
                }
            }

            // The whole condition is parenthesized too, so the AND that joins it to another
            // criteria's condition does not bind to its last group alone.
            return filterString.Length > 0 ? "(" + filterString + ")" : filterString;
        }

        /// <summary>
        /// Float columns compare rounded values on both sides, e.g. round(ZX) &gt;= round(2.5); all
        /// other types compare the bare column with a quoted literal.
        /// </summary>
        private static string GenerateSearchString(MetadataFieldInfo argFieldInfo, BaseFilter argFilter)
        {
            var filterItemString = string.Empty;
            if (argFieldInfo.DatabaseType == MetadataFieldInfo.FLOAT)
            {
                filterItemString += "round(" + argFieldInfo.DatabaseKey + ")";
                filterItemString += " " + GetDatabaseAttributeStringForFloat(argFilter.Attribute, "round(" + ToSqlNumber(argFilter.Condition) + ")");
            }
            else
            {
                filterItemString += argFieldInfo.DatabaseKey;
                // Condition is not null here, because the caller skips items whose Condition is
                // null.
                filterItemString += " " + GetDatabaseAttributeString(argFilter.Attribute, argFilter.Condition.ToString());
            }

            return filterItemString;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one SQL string literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string argValue)
        {
            return argValue?.Replace("'", "''");
        }

        /// <summary>
        /// Invariant-culture round-trip text always uses a decimal point, whatever the current
        /// culture, e.g. 2.5 stays 2.5. Text that does not parse as a number is emitted as a
        /// quoted, escaped string instead.
        /// </summary>
        private static string ToSqlNumber(object argCondition)
        {
            var text = Convert.ToString(argCondition, CultureInfo.InvariantCulture);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? number.ToString("R", CultureInfo.InvariantCulture)
                : "'" + EscapeSqlLiteral(text) + "'";
        }

        /// <summary>
        /// Date-like attributes share the comparison operators: Before is &lt;, After is &gt;,
        /// InTheLast is =. Contains and Include add no % of their own, so any wildcard must already
        /// be in the condition, while StartsWith and EndsWith append or prepend one.
        /// </summary>
        private static string GetDatabaseAttributeString(FilterAttributeType argAttribute, string argCondition)
        {
            argCondition = EscapeSqlLiteral(argCondition);
            switch (argAttribute)
            {
                case FilterAttributeType.Equals:
                case FilterAttributeType.Is:
                case FilterAttributeType.InTheLast:
                    return " = '" + argCondition + "'";
                case FilterAttributeType.DoesNotEqual:
                case FilterAttributeType.IsNot:
                case FilterAttributeType.NotInTheLast:
                    return " != '" + argCondition + "'";
                case FilterAttributeType.GreaterThanOrEqual:
                    return " >= '" + argCondition + "'";
                case FilterAttributeType.LessThanOrEqual:
                    return " <= '" + argCondition + "'";
                case FilterAttributeType.LessThan:
                case FilterAttributeType.Before:
                    return " < '" + argCondition + "'";
                case FilterAttributeType.GreaterThan:
                case FilterAttributeType.After:
                    return " > '" + argCondition + "'";
                case FilterAttributeType.Contains:
                case FilterAttributeType.Include:
                    return " LIKE '" + argCondition + "'";
                case FilterAttributeType.DoesNotContains:
                    return " NOT LIKE '" + argCondition + "'";
                case FilterAttributeType.StartsWith:
                    return " LIKE '" + argCondition + "%'";
                case FilterAttributeType.EndsWith:
                    return " LIKE '%" + argCondition + "'";
                default:
                    // Any other attribute throws, which aborts building the whole condition.
                    throw new ArgumentOutOfRangeException(nameof(argAttribute));
            }
        }

        /// <summary>
        /// Inserts the condition unquoted, so it must already be SQL number text such as
        /// ToSqlNumber produces. Text-matching attributes such as Contains are not handled here and
        /// throw.
        /// </summary>
        private static string GetDatabaseAttributeStringForFloat(FilterAttributeType argAttribute, string argCondition)
        {
            switch (argAttribute)
            {
                case FilterAttributeType.Equals:
                case FilterAttributeType.Is:
                case FilterAttributeType.InTheLast:
                    return " = " + argCondition;
                case FilterAttributeType.DoesNotEqual:
                case FilterAttributeType.IsNot:
                case FilterAttributeType.NotInTheLast:
                    return " != " + argCondition;
                case FilterAttributeType.GreaterThanOrEqual:
                    return " >= " + argCondition;
                case FilterAttributeType.LessThanOrEqual:
                    return " <= " + argCondition;
                case FilterAttributeType.LessThan:
                case FilterAttributeType.Before:
                    return " < " + argCondition;
                case FilterAttributeType.GreaterThan:
                case FilterAttributeType.After:
                    return " > " + argCondition;
                default:
                    throw new ArgumentOutOfRangeException(nameof(argAttribute));
            }
        }

        /// <summary>
        /// Only categories whose serializable name starts with IB_ are looked up, and the first
        /// field with that exact info block key wins. Any other category yields null, which drops
        /// its items from the generated condition.
        /// </summary>
        private static MetadataFieldInfo GetMetadataFieldInfo(FilterCategoryType category,
            IEnumerable<MetadataFieldInfo> metadataFields)
        {
            var categoryName = BaseFilterCategory.GetSerializableName(category);
            if (categoryName.StartsWith("IB_"))
            {
                var fieldInfo =
                    metadataFields.FirstOrDefault(x => x.IsMatchForInfoBlockKey(categoryName));
                return fieldInfo;
            }

            return null;
        }
    }
}
