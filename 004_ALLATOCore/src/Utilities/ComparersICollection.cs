using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.FileSystem;

namespace ALLATO.Core.Utilities
{
    public static class ComparersICollection
    {
        private static readonly IEqualityComparer<ICollection>
            mEqualityComparerFolderCollectionLocationComparison =
                new CollectionComparerWithIFolderCollectionLocationDetection();

        /// <summary>
        /// Note!! This is a special comparer detecting whether "ICollections are equal". If two folderCollections have the same Folderpath and the same document they are considered equal.
        /// Furthermore if the comparer is called with two "ICollections" the standard comparer is used
        /// </summary>
        public static IEqualityComparer<ICollection> EqualityComparerFolderCollectionLocationComparison => mEqualityComparerFolderCollectionLocationComparison;

        /// <summary>
        /// Folder collections compare equal by document and folder path, not by reference.
        /// </summary>
        private class CollectionComparerWithIFolderCollectionLocationDetection : IEqualityComparer<ICollection>
        {
            public bool Equals(ICollection x, ICollection y)
            {
                if (ReferenceEquals(x, y)) return true;

                if (x is IFolderCollectionBase folderCollectionBase && y is IFolderCollectionBase folderCollectionBase2)
                {
                    if (!Equals(folderCollectionBase.Document, folderCollectionBase2.Document))
                        return false;

                    IDirectoryInfo path1 = folderCollectionBase.Folder;
                    IDirectoryInfo path2 = folderCollectionBase2.Folder;

                    // Two folder collections whose folders are both null are not equal unless they
                    // are the same instance.
                    return path1 != null && path1.IsEqualTo(path2, false);
                }
                else
                    return x != null && x.Equals(y);
            }

            /// <summary>
            /// Hashes folder collections by their document so that equal folder collections get the
            /// same hash; other collections hash by their own hash code.
            /// </summary>
            public int GetHashCode(ICollection obj)
            {
                if (obj is IFolderCollectionBase folderCollectionBase)
                    return folderCollectionBase.Document?.GetHashCode() ?? 0;
                if (obj != null) return ((object)obj).GetHashCode();
                return 0;
            }
        }
    }
}
