using System.Collections.Generic;
using ALLATO.Core.ModelEntities.Persistency;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Defines a collection based on variants, for querying the variants directly.
    /// Variant based collections made of referenced variant Ids are capable of lazily loading
    /// required variants.
    /// </summary>
    public interface IVariantBasedCollection:
        ICollection,
        ISimpleCollection
    {
        

        /// <summary>
        /// Gets the variant ids this collection of variants was linked to in the database.
        /// </summary>
        /// <value>Expected variant links or null if this is a volatile content collection.</value>
        IReadOnlyCollection<long> VariantLinksFromDB { get; }


        /// <summary>
        /// Gets a value indicating whether this variant based collection is currently selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected in the document; otherwise, <c>false</c>.</value>
        bool IsSelectedCollection { get; }
        
        
        /// <summary>
        /// Gets a value indicating whether [collection has been loaded at least once].
        /// </summary>
        /// <remarks>
        /// This value is saved when the document is serialized. This way if the document is loaded but the collection
        /// was not, more information is available during the startup.
        /// </remarks>
        /// <value><c>true</c> if [collection has been loaded at least once]; otherwise, <c>false</c>.</value>
        bool CollectionHasBeenLoadedAtLeastOnce { get; }

        /// <summary>
        /// Gets the persistent document to which the collection belongs
        /// </summary>
        /// <value>The persistent document or null if none</value>
        IPersistentDocument PersistentDocument { get; }

        /// <summary>
        /// Gets a set of ids of variants links for this type of collection.
        /// </summary>
        /// <param name="argVariant">Argument variant to check presence in collection</param>
        /// <returns></returns>
        bool Contains(IVariant argVariant);
    }
}
