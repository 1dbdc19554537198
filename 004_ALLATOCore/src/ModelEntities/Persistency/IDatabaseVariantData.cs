using System;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Variant and associated layer Ids
    /// To serve lazy creation of variants on demand during collections filling.
    /// </summary>
    public interface IDatabaseVariantData
    {
        /// <summary>
        /// Gets Gets the variant database identifier.
        /// </summary>
        /// <value>The variant database identifier.</value>
        long DatabaseID { get; }


        /// <summary>
        /// Gets the variant adjustment layer identifier.
        /// </summary>
        /// <value>The variant adjustment layer identifier.</value>
        long AdjustmentsLayerPK { get; }

        /// <summary>
        /// Gets the variant default layer identifier.
        /// </summary>
        /// <value>The variant default layer identifier.</value>
        long DefaultLayerPK { get; }

        /// <summary>
        /// Gets the variant combined layer identifier.
        /// </summary>
        /// <value>The variant combined layer identifier.</value>
        long CombinedLayerPK { get; }

        /// <summary>
        /// Gets the variant UUID.
        /// </summary>
        /// <value>The variant UUID.</value>
        Guid UUID { get; }

        /// <summary>
        /// Gets a value indicating whether this variant is modified.
        /// </summary>
        /// <value><c>true</c> if this variant is modified; otherwise, <c>false</c>.</value>
        bool IsModified { get; }

        /// <summary>
        /// Gets the process history provider to be used for instatiaters.
        /// </summary>
        /// <returns>Process history provider</returns>
        IProcessHistoryProvider GetProcessHistoryProvider();
    }
}
