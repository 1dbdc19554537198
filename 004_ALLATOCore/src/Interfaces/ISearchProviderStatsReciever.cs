using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Filters;

namespace ALLATO.Core.Interfaces
{
    /// <summary>
    /// Interface that collections implement to receive search provider statistics. 
    /// Collections implementing this interface can choose to display additional
    /// information to the user after search operations have completed.
    /// </summary>
    public interface ISearchProviderStatsReciever
    {

        /// <summary>
        /// Passes the search provider statistics for a collection.
        /// </summary>
        /// <param name="argCollection">The collection the statistics belong to.</param>
        /// <param name="argStats">The search provider statistics.</param>
        void SetCollectionSearchStats(ICollection argCollection, SearchProviderStats argStats);

        /// <summary>
        /// Gets an enumerable containing the categories to display in the category panel.
        /// The number of categories to display will vary per search provider technology, so the implementation
        /// will likely want to return a dynamic generated list of categories to appear in the TreeView.
        /// </summary>
        /// <returns>An enumerable of FilterCategoryType representing the categories to display in the Category Panel.</returns>
        IEnumerable<FilterCategoryType> GetPriorityCategoryListForDisplay();

    }
}
