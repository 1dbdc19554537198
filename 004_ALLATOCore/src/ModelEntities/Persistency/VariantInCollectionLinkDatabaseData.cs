/*
 * Immutable pair linking a variant's database id to a collection's database id, both set once by
 * the constructor.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    public class VariantInCollectionLinkDatabaseData : IVariantInCollectionLinkDatabaseData
    {
        private readonly long m_collectionId;
        private readonly long m_variantId;

        public VariantInCollectionLinkDatabaseData(long argCollectionId, long argVariantId)
        {
            m_collectionId = argCollectionId;
            m_variantId = argVariantId;
        }

        public long CollectionId => m_collectionId;

        public long VariantId => m_variantId;
    }
}
