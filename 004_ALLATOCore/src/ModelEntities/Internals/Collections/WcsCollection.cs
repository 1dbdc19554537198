/*
 * Defines a collection that takes its behaviour from VariantBasedCollection and can be built from
 * a name or from saved data. A copy made for another document takes only the name.
 */
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.ModelEntities.Internals.Document;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class WcsCollection : VariantBasedCollection, IWcsCollection
    {
        public WcsCollection(string name, BriviVelDocument document)
            : base(name, document)
        {
        }

        /// <summary>
        /// Builds from the stored name first, then applies the remaining persisted data.
        /// </summary>
        public WcsCollection(IPersistencyCollectionData data, BriviVelDocument document)
            : this(data.CollectionName, document)
        {
            this.SetCollectionPersistencyData(data);
        }

        public override ICollection MakeCloneForAnotherDocument(IBriviVelDocument argDestinationDocument, bool argExactClone = false)
        {
            // The clone carries only the name. The destination must be a BriviVelDocument, or
            // the cast throws.
            return new WcsCollection(this.Name, (BriviVelDocument)argDestinationDocument);
        }
    }
}
