/*
 * Keeps the set of variant database row ids that belong to a collection, plus a separate snapshot
 * of variant/image records that can be read grouped by image. Set replaces the snapshot and adds
 * its variant ids to the set. AddVariant records a variant's id at once when it is positive, or
 * otherwise subscribes to DatabaseIdChanged and records the id when it is assigned. Any and
 * Contains read only the id set, never the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ALLATO.Core.Interfaces;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal class IdsStore : IIdsStore
    {
        private readonly ThreadSafeHashSet<long> m_variantIds =
            new ThreadSafeHashSet<long>();

        /// <summary>
        /// Replaced as a whole rather than edited in place; it may hold null entries, which readers
        /// filter out.
        /// </summary>
        private ImmutableArray<IVariantSimplePersistencyData> m_variantAndImageIds =
            ImmutableArray<IVariantSimplePersistencyData>.Empty;

        #region IIdsStore Members

        /// <summary>
        /// Grouping runs against the current snapshot, skipping nulls; records (v1, img5), (v2,
        /// img5), (v3, img7) give two groups, keyed 5 and 7.
        /// </summary>
        public IEnumerable<IGrouping<long, IVariantSimplePersistencyData>> VariantIdsGroupedByImageId =>
            m_variantAndImageIds.Where(x => x != null).GroupBy(x => x.ImageRowID).ToArray();

        /// <summary>
        /// Only the snapshot is reset; ids already in m_variantIds stay, so Contains and Any still
        /// report them.
        /// </summary>
        public void ClearVariantIdsGroupedByImage()
        {
            m_variantAndImageIds = ImmutableArray<IVariantSimplePersistencyData>.Empty;
        }

        /// <summary>
        /// The id set is only added to, never cleared here, so ids from earlier calls remain
        /// alongside the new ones.
        /// </summary>
        public void Set(IList<IVariantSimplePersistencyData> argListOfGroupedVariants)
        {
            m_variantAndImageIds = argListOfGroupedVariants.ToImmutableArray();

            foreach (IVariantSimplePersistencyData d in argListOfGroupedVariants.Where(d => d != null))
            {
                m_variantIds.Add(d.VariantRowID);
            }
        }

        public void AddVariant(IVariant argVariant)
        {
            var persistentImpl = argVariant as Persistency.IPersistencyVariant;
            if (persistentImpl == null)
            {
                return;
            }
            if (m_variantIds.Contains(persistentImpl.DatabaseId))
            {
                return;
            }
            // A DatabaseId of zero or below is not stored; the handler waits for a positive one.
            if (persistentImpl.DatabaseId > 0)
            {
                m_variantIds.Add(persistentImpl.DatabaseId);
            }
            else
            {
                persistentImpl.DatabaseIdChanged += OnVariantDatabaseIdChanged;
            }
        }

        /// <summary>
        /// The handler unsubscribes after its first call even when the new id is still not
        /// positive, so that variant is then never recorded.
        /// </summary>
        private void OnVariantDatabaseIdChanged(object argSender, EventArgs argEventArgs)
        {
            var persistentImpl = argSender as Persistency.IPersistencyVariant;
            if (persistentImpl == null)
            {
                return;
            }
            if (persistentImpl.DatabaseId > 0)
            {
                m_variantIds.Add(persistentImpl.DatabaseId);
            }

            // Don't listen anymore :)
            persistentImpl.DatabaseIdChanged -= OnVariantDatabaseIdChanged;
        }

        /// <summary>
        /// Removes by PersistentId, not DatabaseId, and also drops any pending DatabaseIdChanged
        /// subscription.
        /// </summary>
        public void RemoveVariant(IVariant argVariant)
        {
            m_variantIds.Remove(argVariant.PersistentId);
            var persistentImpl = argVariant as Persistency.IPersistencyVariant;
            if (persistentImpl != null)
            {
                persistentImpl.DatabaseIdChanged -= OnVariantDatabaseIdChanged;
            }
        }

        public bool Any()
        {
            return m_variantIds.Any();
        }

        public bool Contains(long argVariantId)
        {
            return m_variantIds.Contains(argVariantId);
        }

        #endregion

        public IEnumerable<long> VariantIds => m_variantIds.ToHashSetCopy();
    }
}
