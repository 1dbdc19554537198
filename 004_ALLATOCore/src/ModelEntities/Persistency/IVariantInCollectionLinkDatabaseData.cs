/*
 * Holds the read-only pair of ids linking a variant to a collection.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    public interface IVariantInCollectionLinkDatabaseData
    {
        #region Public Properties

        long CollectionId { get; }

        long VariantId { get; }

        #endregion
    }
}
