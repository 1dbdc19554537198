using System.Collections.Generic;
using ALLATO.Core.Filters;

using ALLATO.ModelEntities;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Represents a filtered collection, in which the underlying search predicate
    /// can be customized.
    /// </summary>
    public interface ISmartCollection:
        ICollection,
        ISimpleCollection
    {
        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        void ApplyFilter(ISearchCriteria searchCriteria);

        /// <summary>
        /// Gets all currently filtered variants for this smart collection.
        /// </summary>
        /// <returns></returns>
        IReadOnlyList<IVariant> GetAllSmartCollectionVariants();

        /// <summary>
        /// Gets or sets a value indicating whether to suppress variant removal for temporary reset.
        /// </summary>
        /// <value>
        /// <c>true</c> if suppress variant removal for temporary reset; otherwise, <c>false</c>.
        /// </value>
        bool SuppressVariantRemovalForTemporaryReset { get; set; }
    }
}
