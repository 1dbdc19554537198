/*
 * Logs the search and filter statistics of every collection in the document, walking the
 * collection tree the same way as the collection dump. For each collection it writes a
 * dashed-framed header with its name and runtime type. It then lists only the filter categories
 * marked as prioritized, each followed by its field tree with a count per field. Everything is
 * collected in one StringBuilder and logged once at the end.
 */
using System.Linq;

namespace ALLATO.Core.ModelEntities.Internals.DumpModel
{
    using System.Text;
    using ALLATO.Core.Filters;
    using ALLATO.Framework;


    /// <summary>
    /// This class allows to dump collection contents for the Search & Filter functionality.
    /// </summary>
    public static class DumpSearchStatsDataModel
    {
        /// <summary>
        /// Strategic dumping method.
        /// </summary>
        public static void Dump(IBriviVelDocument argDoc)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ICollection collection in argDoc.GetReallyAllCollections())
            {
                DumpCollection(sb, 0, collection);
            }

            Log.LogLineApplication(sb.ToString());
        }


        #region Dump collection

        private static void DumpCollection(StringBuilder argSb, int argLevel, ICollection argCollection)
        {
            string collectionHeader = $"Name: {argCollection.Name} Type: {argCollection.GetType()}";
            argSb.AppendDashedLine(collectionHeader.Length);
            // The header is appended without the depth argument, so it does not record how deeply
            // the collection is nested.
            argSb.AppendLine(collectionHeader);
            argSb.AppendDashedLine(collectionHeader.Length);

            SearchProviderStats stats = argCollection.SearchStats;

            // This keeps the order of stats.Categories and drops every category whose type is
            // missing from PrioritizedCategories.
            var filterCategories = stats.Categories.Where(c => stats.PrioritizedCategories.Contains(c.CategoryType));
            foreach (BaseFilterCategoryMetadata filterCategoryMetadata in filterCategories)
            {
                DumpFilterCategory(filterCategoryMetadata, argSb, argLevel + 1);
            }

            foreach (ICollection childCollection in argCollection.Collections)
            {
                DumpCollection(argSb, argLevel + 1, childCollection);
            }
        }


        private static void DumpFilterCategory(BaseFilterCategoryMetadata argCategory, StringBuilder argSb, int argLevel)
        {
            argSb.Append(argLevel, argCategory.CategoryType.ToString());

            foreach (BaseFilterFieldMetadata field in argCategory.FieldMetadataList)
            {
                // Fields sit one level below their category, and each nested child field goes one
                // level deeper again.
                DumpFilterFieldRecursively(field, argSb, argLevel+1);
            }
        }

        private static void DumpFilterFieldRecursively(BaseFilterFieldMetadata argField, StringBuilder argSb, int argLevel)
        {
            DumpFilterField(argField, argSb, argLevel);

            foreach (BaseFilterFieldMetadata child in argField.Children)
            {
                DumpFilterFieldRecursively(child, argSb, argLevel+1);
            }
        }


        private static void DumpFilterField(BaseFilterFieldMetadata argField, StringBuilder argSb, int argLevel)
        {
            // Writes one line per field, such as "Portrait: 12" for a field displayed as Portrait
            // with a count of 12.
            argSb.Append(argLevel, $"{argField.DisplayValue}: {argField.Count}");
        }

        #endregion Dump collection
    }
}
