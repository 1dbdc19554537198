using System.Collections.Generic;
using ALLATO.Core.Filters;
using System.Threading;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.ModelEntities.Filters;
namespace ALLATO.Core.ModelEntities.Internals.Collections {
    /// <summary>
    /// Contract on collection of variants for retrieving stats
    /// fast from the underlying database if possible.
    /// </summary>
    internal interface ICollectionFastStatsProvider {
        

        /// <summary>
        /// Returns true if the provider can provide collection stats from persistency
        /// for the given category.
        /// </summary>
        /// <param name="argCategory">Category</param>
        /// <returns>True if argument query can be resolved</returns>
        bool CanGetFastSearchStatsForCategory(FilterCategoryType argCategory);

        /// <summary>
        /// Gets the fast search stats for the given category
        /// </summary>
        /// <param name="argCategory">Category to resolve</param>
        /// <param name="argCancellationToken">cancellation token</param>
        /// <returns></returns>
        IEnumerable<BaseFilterCategoryMetadataSlim> GetFastStatsForCategory(FilterCategoryType argCategory, CancellationToken argCancellationToken);

        /// <summary>
        /// Gets the fast search stats for the given categories.
        /// </summary>
        /// <param name="argCategories">Categories to resolve</param>
        /// <param name="argCancellationToken">cancellation token</param>
        /// <returns></returns>
        IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> GetFastStatsForCategories(IEnumerable<FilterCategoryType> argCategory, CancellationToken argCancellationToken);

    }
}
