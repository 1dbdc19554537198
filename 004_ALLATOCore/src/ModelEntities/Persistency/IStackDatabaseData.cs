/*
 * Holds the read-only database ids of a stack and its collection.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    public interface IStackDatabaseData
    {
        #region Public Properties

        long DatabaseId { get; }

        long CollectionDatabaseId { get; }

        #endregion
    }
}
