using System.Collections.Generic;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// Internal contract on search stats computing based on search strategy.
    /// </summary>
    internal interface IBriviVelDocumentSearchStatsEngine
    {

        /// <summary>
        /// Updates the search stats (stacked/unstacked, videos/raws, etc...) with new variants.
        /// </summary>
        /// <param name="argCollection">Collection to update</param>
        /// <param name="argVariants">Variants</param>
        /// <param name="argForceUpdate">if true, updates regargdless of other state flags such as document closing</param>
        void UpdateSearchStatsWithNewVariantsAsync(ICollection argCollection, IEnumerable<IVariant> argVariants, bool argForceUpdate = false);

        /// <summary>
        /// Updates the search stats with deleted variants.
        /// </summary>
        /// <param name="argCollection">Collection to update</param>
        /// <param name="argVariants">Variants removed</param>
        void UpdateSearchStatsWithDeletedVariantsAsync(ICollection argCollection, IEnumerable<IVariant> argVariants);

        /// <summary>
        /// Clears the search stats for the given collection.
        /// </summary>
        /// <param name="argCollection">Collection</param>
        void ClearSearchStatsAsync(ICollection argCollection);


        /// <summary>
        /// Updates the variant search stats on property changed async.
        /// </summary>
        /// <param name="argCollection">Collection</param>
        /// <param name="v">Variant that updated</param>
        /// <param name="argPropertyName">Property name</param>
        /// <param name="argOldValue">Old property value</param>
        /// <param name="argNewValue">New property value</param>
        /// <param name="argMetadataSnapshot">A snapshot of the variant with non lazy properties at property changed event invokation, to be used for search stat computation</param>
        void UpdateVariantSearchStatsOnPropertyChangedAsync(ICollection argCollection, IVariant v, string argPropertyName, object argOldValue, object argNewValue, VariantMetadata argMetadataSnapshot);

        /// <summary>
        /// Gets the search stats fast.
        /// </summary>
        /// <param name="argCollection">The collection to save fast stats.</param>
        void GetSearchStatsFastAsync(ICollection argCollection);

        /// <summary>
        /// Gets the stats for category in collection and saves them to IDocumentStatistics interface.
        /// </summary>
        /// <param name="argCollection">The collection to save the stats.</param>
        /// <param name="argCategoryType">The category type.</param>
        void GetStatsForCategoryForCollection(ICollection argCollection, FilterCategoryType argCategoryType);

        /// <summary>
        /// Gets the stats for collection for all categories. This operation is async.
        /// No action occurs if called by a Smart Collection or if called on a prospective document.
        /// </summary>
        /// <param name="argCollection">The collection to save the stats.</param>
        void GetStatsForCollection(ICollection argCollection);
    }
}
