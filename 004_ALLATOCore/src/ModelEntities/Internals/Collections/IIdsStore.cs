using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Simplified grouping of variants by image.
    /// </summary>
    internal interface IIdsStore
    {
        
        /// <summary>
        /// Gets the variant ids grouped by image id to which they belong (Reversed Stacks data)
        /// </summary>
        /// <value>The variant ids grouped by image id or null</value>
        IEnumerable<IGrouping<long, IVariantSimplePersistencyData>> VariantIdsGroupedByImageId { get; }



        /// <summary>
        /// Gets the variant ids of this collection
        /// </summary>
        /// <value>Enumerable of all the ids</value>
        IEnumerable<long> VariantIds { get; }

        /// <summary>
        /// Clears the variant ids grouped by image.
        /// </summary>
        void ClearVariantIdsGroupedByImage();


        /// <summary>
        /// Sets or makes a union if already set the given variants references to current references
        /// </summary>
        /// <param name="argListOfGroupedVariants">Variants wich should be referenced in this collection</param>
        void Set(IList<IVariantSimplePersistencyData> argListOfGroupedVariants);

        /// <summary>
        /// Adds the given variant.
        /// </summary>
        /// <param name="argVariant">Variant to add</param>
        void AddVariant(IVariant argVariant);

        /// <summary>
        /// Removes the given variant.
        /// </summary>
        /// <param name="argVariant">Variant to remove</param>
        void RemoveVariant(IVariant argVariant);

        /// <summary>
        /// Looks if there is a variant currently in the collection.
        /// </summary>
        /// <returns>True if there is any variant</returns>
        bool Any();

        /// <summary>
        /// Contains the specified variant id.
        /// </summary>
        /// <param name="argVariantId">The variant id.</param>
        /// <returns>True if contains</returns>
        bool Contains(long argVariantId);
    }
}
