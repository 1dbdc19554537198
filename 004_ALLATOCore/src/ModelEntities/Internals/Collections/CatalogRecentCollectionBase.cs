/*
 * Shared logic for recent containers such as captures and imports. Child collections are kept
 * newest first by DateCreated and capped at ten, and the overflow child is removed from both this
 * container and the persistent document. Image and variant totals are sums over the children.
 * Children's total changes are passed up, and a child whose image total drops to zero is removed.
 * Subclasses choose which child types are accepted through CanContainCollection(Collection).
 */
using System;
using System.ComponentModel;
using System.Linq;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Base class for recent collections (captures and imports)
    /// </summary>
    internal abstract class CatalogRecentCollectionBase : FixedNameCollection, IRecentCollection
    {
        /// <summary>
        /// The upper limit on child collections; AddRecentCollection evicts the collection at this
        /// index whenever the count goes above it.
        /// </summary>
        private const int MAX_RECENT_COLLECTIONS_COUNT = 10;

        protected abstract bool CanContainCollection(Collection collection);

        #region c-stors

        protected CatalogRecentCollectionBase(BriviVelDocument argDocument, string argCollecitonFixedName, ISearchCriteria argInitialSearch, ISearchCriteria argInitialFilter, IBriviVelDocumentSearchStatsEngine argStatsEngine) : 
            base(argDocument, argCollecitonFixedName, true, argInitialSearch, argInitialFilter, argStatsEngine)
        { }

        #endregion

        /// <summary>
        /// Does it make sense to consider the count of this collection (regardless of whether it is partially loaded) (not the case)
        /// </summary>
        public sealed override bool IsItemsCountKnownEvenOnUnloaded => false;

        #region Persistency

        protected override IPersistencyCollectionData GetCollectionPersistencyData()
        {
            IPersistencyCollectionData data = base.GetCollectionPersistencyData();
            // Must be set manually so that it persists
            data.ParentCollectionPK = data.ProjectPK;
            return data;
        }

        #endregion

        protected override Stack CreateStackForImage([NotNull] IInternalImage argImage, [CanBeNull] IStackDatabaseData argStackDatabaseData, [CanBeNull] ImageCollectionProperties argImageCollectionProperties)
        {
            // Unlike the internal folder collection, recent containers use persistable stacks and
            // keep the stack database data.
            return new StackPersistable(this, argImage, argStackDatabaseData, argImageCollectionProperties);
        }

        protected override bool InsertLoadedCollection(Collection argCollection)
        {
            // Children restored from persistence are added as existing collections loaded from the
            // source; rejected types return false so the caller can treat them elsewhere.
            if (CanContainCollection(argCollection))
            {
                AddRecentCollection(argCollection, false, true);
                return true;
            }
            return false;
        }

        public sealed override bool IsContainerOnly => true;

        public void AddRecentCollection(Collection collection, bool isNewCollection, bool isBeingLoadedFromSource = false)
        {
            if (!CanContainCollection(collection))
            {
                throw new System.InvalidOperationException("This collection cannot be added!");
            }
            // insert newest at top
            var insertAt = 0;
            // The scan stops at the first child that is not strictly newer than the new one. For
            // example, with children created on days 9, 7 and 3 and a new one from day 8, it stops
            // at index 1 and inserts there; a child with an equal date goes before it.
            for (int i = 0; i < Collections.Count; i++)
            {
                if (!(Collections[i].DateCreated > collection.DateCreated))
                    break;
                insertAt++;
            }
            InsertCollectionCore(insertAt, collection, isNewCollection, isBeingLoadedFromSource);

            // After inserting, an eleventh child means the one at index 10, the oldest, is dropped
            // from this container and deleted from the document, and its handler is detached.
            if (Collections.Count > MAX_RECENT_COLLECTIONS_COUNT)
            {
                var last = Collections[MAX_RECENT_COLLECTIONS_COUNT];

                RemoveCollectionCore(last);
                PersistentDocument.RemoveCollections(new[] { last });
                last.PropertyChanged -= ChildCollectionPropertyChanged;
            }

            collection.PropertyChanged += ChildCollectionPropertyChanged;

            // Both totals are sums over the children, so they are raised after every add.
            OnPropertyChanged(nameof(TotalNumberOfImages), true);
            OnPropertyChanged(nameof(TotalNumberOfVariants), true);
        }

        private void ChildCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(TotalNumberOfImages):
                case nameof(TotalNumberOfVariants):
                    // The child's change is passed up with the same arguments, so listeners on
                    // this container see the updated sums.
                    OnPropertyChanged(e, true);

                    // if the updated collection counts are 0 remove collection
                    if (sender is Collection col && col.TotalNumberOfImages == 0)
                    {
                        RemoveCollectionCore(col);
                        PersistentDocument.RemoveCollections(new[] { col });
                    }
                    break;
            }
        }
        
        public override bool CanModifyCollections => false;

        /// <summary>
        /// With no children, both sums are 0.
        /// </summary>
        public override long TotalNumberOfImages => Collections.Sum(c => c.TotalNumberOfImages);
        public override long TotalNumberOfVariants => Collections.Sum(c => c.TotalNumberOfVariants);
        public override long TotalNumberOfLoadedVariants => TotalNumberOfVariants;

        #region IRecentCollection

        bool IRecentCollection.CanAddRecentCollection(IImportedImageConsumerCollection collection)
        {
            // A non-Collection argument becomes null after the cast, and the subclasses' type
            // checks reject null.
            return CanContainCollection(collection as Collection);
        }

        void IRecentCollection.AddRecentCollection(IImportedImageConsumerCollection collection)
        {
            // Interface callers always add as a new collection; a rejected type throws from
            // AddRecentCollection.
            AddRecentCollection(collection as Collection, true);
        }

        #endregion

        #region CollectionBase

        protected override void ReleaseManagedResources()
        {
            // Make sure that we released the resources from all our collections (because it keeps an event on our collections ChildCollectionPropertyChanged)
            foreach (var collection in Collections)
            {
                // Each child keeps a handler on this container, so all of them are detached before
                // the base release runs.
                collection.PropertyChanged -= ChildCollectionPropertyChanged;    
            }
            base.ReleaseManagedResources();
        }

        #endregion
    }
}
