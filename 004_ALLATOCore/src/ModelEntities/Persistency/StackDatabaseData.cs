namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Immutable pair identifying a stack row and the collection row it belongs to.
    /// </summary>
    public class StackDatabaseData : IStackDatabaseData
    {
        private readonly long mDatabaseId;
        private readonly long mCollectionDatabaseId;

        public StackDatabaseData(long databaseId, long collectionDatabaseId)
        {
            mDatabaseId = databaseId;
            mCollectionDatabaseId = collectionDatabaseId;
        }

        public long DatabaseId => mDatabaseId;

        public long CollectionDatabaseId => mCollectionDatabaseId;
    }
}
