using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Variant store implementation for folder collection of a catalog
    /// </summary>
    /// <remarks>
    /// Basically works as the variants ids on a folder collection, but has a special case if the "show contents of subfolder" - so we need to add the variant ids from the sub folders ....
    /// </remarks>
    class CatalogReferencedFoldersIdsStore : IIdsStore
    {
        /// <summary>
        /// Mutations and grouped ids affect only this folder's own store. VariantIds and Any also
        /// take in subfolder ids while ShouldShowContentsOfSubfolders is set.
        /// </summary>
        private readonly CatalogFolderCollection m_folderCollection;

        private readonly IdsStore m_idsStore;

        public CatalogReferencedFoldersIdsStore(CatalogFolderCollection argFolderCollection)
        {
            m_idsStore = new IdsStore();
            m_folderCollection = argFolderCollection;
        }
        #region ISimpleMultipleIdsStore implementation

        public IEnumerable<IGrouping<Int64, IVariantSimplePersistencyData>> VariantIdsGroupedByImageId => m_idsStore.VariantIdsGroupedByImageId;

        public IEnumerable<Int64> VariantIds
        {
            get
            {
                // When we show all the images of subfolders => variants of all the sub folders are included
                if (m_folderCollection.ShouldShowContentsOfSubfolders)
                {
                    // Only direct CatalogFolderCollection children are read. Subfolder ids come
                    // first, and Distinct removes repeats: own [1,2] with subfolder [2,3] gives
                    // [2,3,1].
                    var ownVariantIds = m_idsStore.VariantIds.ToList();

                    var folderSubCollections = m_folderCollection.Collections.OfType<CatalogFolderCollection>();
                    var subFolderVariantIds = new List<Int64>();
                    foreach (var folderSubCollection in folderSubCollections)
                    {
                        // takes the variants of subfolders into account
                        subFolderVariantIds.AddRange(folderSubCollection.VariantIds);
                    }
                    // Add all of the variant ids of the subfolders to the browser; else they don't show...
                    subFolderVariantIds.AddRange(ownVariantIds);
                    return subFolderVariantIds.Distinct();
                }
                else
                {
                    // The flag is read on every access, so toggling it changes the next result.
                    return m_idsStore.VariantIds;
                }
            }
        }

        public void ClearVariantIdsGroupedByImage()
        {
            m_idsStore.ClearVariantIdsGroupedByImage();
        }

        public void Set(IList<IVariantSimplePersistencyData> argListOfGroupedVariants)
        {
            m_idsStore.Set(argListOfGroupedVariants);
        }

        public void AddVariant(IVariant argVariant)
        {
            m_idsStore.AddVariant(argVariant);
        }

        public void RemoveVariant(IVariant argVariant)
        {
            m_idsStore.RemoveVariant(argVariant);
        }

        #endregion
        
        #region ISimpleMultipleIdsStore implementation

        public bool Any()
        {
            // Own ids are checked first, then each subfolder until the first non-empty one.
            if (m_idsStore.Any())
            {
                return true;
            }
            if (m_folderCollection.ShouldShowContentsOfSubfolders)
            {
                var folderSubCollections = m_folderCollection.Collections.OfType<CatalogFolderCollection>();
                foreach (var folderSubCollection in folderSubCollections)
                {
                    // takes the variants of subfolders into account
                    if (folderSubCollection.VariantIds.Any())
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks only this folder's own ids, even when subfolder contents are shown.
        /// </summary>
        public bool Contains(Int64 argVariantId) => m_idsStore.Contains(argVariantId);

        #endregion
    }
}
