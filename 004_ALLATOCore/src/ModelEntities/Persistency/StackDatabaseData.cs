/*
 * Immutable holder for a stack row's database id and its collection's id, optionally with the
 * picked image id, expanded flag and sort-order text.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    public class StackDatabaseData : IStackDatabaseData
    {
        private readonly long mDatabaseId;
        private readonly long mCollectionDatabaseId;

        public StackDatabaseData(long databaseId, long collectionDatabaseId)
        {
            mDatabaseId = databaseId;
            mCollectionDatabaseId = collectionDatabaseId;
        }

        /// <summary>
        /// A stack row as read with its collection: its picked image, outline and sort order.
        /// </summary>
        public StackDatabaseData(long stackRowId, long pickedImageId, long argCollectionDatabaseId, bool expanded, string sortOrder)
            : this(stackRowId, argCollectionDatabaseId)
        {
            PickedImageId = pickedImageId;
            Expanded = expanded;
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Stays -1 when the two-argument constructor is used; in that case Expanded is false and
        /// SortOrder is null.
        /// </summary>
        public long PickedImageId { get; } = -1;

        public bool Expanded { get; }

        public string SortOrder { get; }

        public long DatabaseId => mDatabaseId;

        public long CollectionDatabaseId => mCollectionDatabaseId;
    }
}
