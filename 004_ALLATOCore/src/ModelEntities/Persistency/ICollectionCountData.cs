using ALLATO.ModelEntities.Filters;
using ALLATO.Core.Filters;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Data for collection counts, expected total counts of vairants and images.
    /// </summary>
    public interface ICollectionCountData
    {
        /// <summary>
        /// Gets or sets the image count.
        /// </summary>
        /// <value>The image count.</value>
        long ImageCount { get; set; }

        /// <summary>
        /// Gets or sets the variant count.
        /// </summary>
        /// <value>The variant count.</value>
        long VariantCount { get; set; }

    }
}
