/*
 * Converts sort settings between their persisted text form and a SortedOrder plus an ascending
 * flag, with one lookup table driving both directions. A descending order is written as the table
 * key plus "_desc", and reading strips that suffix before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Static helper to support mapping between c1lnk file string values and the SortedOrder enumeration.
    /// </summary>
    public static class SortOrderParser
    {
        /// <summary>
        /// Keys are lowercase and matched case-sensitively, so "Date" is not found; "-" stands for
        /// manual order.
        /// </summary>
        private static readonly Dictionary<string, SortedOrder> s_persistenceSortOrderLUT = new Dictionary<string, SortedOrder>
        {
            {"filename", SortedOrder.filename},
            {"date", SortedOrder.date},
            {"rating", SortedOrder.rating},
            {"iso", SortedOrder.iso},
            {"size", SortedOrder.size},
            {"colortag", SortedOrder.colorTag},
            {"processstate", SortedOrder.processState},
            {"width", SortedOrder.width},
            {"cameralens", SortedOrder.cameraLens},
            {"focallength", SortedOrder.focalLength},
            {"aperture", SortedOrder.aperture},
            {"shutterspeed", SortedOrder.shutterSpeed},
            {"-", SortedOrder.manual},
            {"extension", SortedOrder.extension},
            {"height", SortedOrder.height},
            {"sequenceid", SortedOrder.SequenceId}
        };

        private const string c_sortOrderDescendingSuffix = "_desc";

        public static string SortOrderToString(SortedOrder argSortOrder, bool argAscending)
        {
            string exportSortOrderString = null;
            // The reverse lookup scans every entry and takes the first key whose value matches. An
            // order missing from the table yields null whatever the direction; date with
            // descending gives "date_desc".
            var exportedSortOrders = s_persistenceSortOrderLUT
                .Where(e => e.Value == argSortOrder)
                .ToArray();
            if (exportedSortOrders.Length > 0)
                exportSortOrderString = exportedSortOrders[0].Key;
            if (exportSortOrderString == null)
                return null;
            // If we are descending in an asc sort, append descending suffix
            if (!argAscending)
                return exportSortOrderString + c_sortOrderDescendingSuffix;
            return exportSortOrderString;
        }

        public static void SortStringToCollectionValue(string argSortOrderString, out SortedOrder argSortOrder, out bool argAscending)
        {
            argSortOrder = SortedOrder.filename; // default
            argAscending = true; // default
            // Null text leaves the defaults: filename, ascending.
            if (argSortOrderString == null) return;
            string bareSortOrderString;
            // Empty or whitespace text maps to "-", giving manual, ascending.
            if (!String.IsNullOrWhiteSpace(argSortOrderString))
            {
                // Detect and remove descending suffix
                if (argSortOrderString.EndsWith(c_sortOrderDescendingSuffix))
                {
                    bareSortOrderString = argSortOrderString.Substring(0, argSortOrderString.Length -
                                                                          c_sortOrderDescendingSuffix.Length);
                    argAscending = false;
                }
                else
                    bareSortOrderString = argSortOrderString;
            }
            else bareSortOrderString = "-";
            // And return the sort order
            if (!s_persistenceSortOrderLUT.TryGetValue(bareSortOrderString, out var sortOrder)) return;
            // An unknown key returns filename but keeps a descending flag already set, so
            // "foo_desc" gives filename, descending, while "rating_desc" gives rating, descending.
            argSortOrder = sortOrder;
        }
    }
}
