using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    internal sealed class SessionSmartCollection : SmartCollectionBase
    {
        private bool mIsFillingCollection = false;
        private readonly Dictionary<ICollection, IDisposable> mScopedCollectionsRequestPopulateTokens = new Dictionary<ICollection, IDisposable>();
        private readonly object mCollectionFillLock = new object();

        public SessionSmartCollection(IPersistencyCollectionData data, IPersistentDocument document,
            IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
            : base(data, document, argStatsEngine, argUUID)
        {
            LoadedFromDatabase = true;
        }

        public SessionSmartCollection(string argName, Filters.ISearchCriteria argSmartCriteria, IPersistentDocument argDocument, Filters.ISearchCriteria argInitialSearch, Filters.ISearchCriteria argInitialFilter,
IBriviVelDocumentSearchStatsEngine argStatsEngine, Guid? argUUID = null)
            : base(argName, argSmartCriteria, argDocument, argInitialSearch,
argInitialFilter, argStatsEngine, argUUID)
        {
            LoadedFromDatabase = true;
        }

        private void PopulateScopedCollections()
        {
            if (Document is IPersistentSession)
            {
                foreach (var collection in
                    Document.Collections.Where(collection => !(collection is ISmartCollection) && !(collection is ISessionFolderCollection))
                    .Concat(Document.Collections.Where(p => p is ISessionFolderCollection).FlattenAllCollections()))
                {
                    Add(collection);
                }
                var session = Document as Session;
                if (session != null)
                {
                    Add(session.SelectsFolderCollection as Collection);
                    Add(session.OutputFolderCollection as Collection);
                    Add(session.CaptureFolderCollection as Collection);
                }
            }
        }

        internal void RemoveCollectionsToFollow(IEnumerable<Collection> argCollections)
        {
            if (!mIsFillingCollection)
            {
                return;
            }
            foreach (var c in argCollections)
            {
                if (!(c is ISmartCollection))
                {
                    Remove(c);
                }
            }
        }

        internal void AddCollectionsToFollow(IEnumerable<Collection> argCollections)
        {
            if (!mIsFillingCollection)
            {
                return;
            }
            foreach (var c in argCollections)
            {
                if (!(c is ISmartCollection) && !(c is ITrashCollection))
                {
                    Add(c);
                }
            }
        }

        private void Remove([CanBeNull] Collection item)
        {
            if (item != null)
            {
                StopWatchingCollection(item);
                lock (mScopedCollectionsRequestPopulateTokens)
                {
                    if (mScopedCollectionsRequestPopulateTokens.ContainsKey(item))
                    {
                        mScopedCollectionsRequestPopulateTokens[item].Dispose();
                        mScopedCollectionsRequestPopulateTokens.Remove(item);
                    }
                }
            }
        }

        private void StopWatchingCollection([CanBeNull] Collection item)
        {
            if (item == null)
            {
                return;
            }

            using (item.StacksSynchronizationObject.GetReadLock())
            {
                foreach (var stack in item.Stacks)
                {
                    stack.ImagesCollectionChanged -= OnStackCollectionChanged;
                    RemoveImageCore(stack.Image as BriviVelImage);
                }
                item.Stacks.CollectionChanged -= StacksCollectionChanged;
            }
        }


        private void StartWatchingCollection([CanBeNull] Collection item)
        {
            if (item == null)
            {
                return;
            }

            using (item.StacksSynchronizationObject.GetReadLock())
            {
                AddStacks(item.Stacks);
                item.Stacks.CollectionChanged += StacksCollectionChanged;
            }
        }

        private void Add(Collection item)
        {
            if (item != null)
            {
                StartWatchingCollection(item);

                lock (mScopedCollectionsRequestPopulateTokens)
                {
                    //Redisigned the method to replace the item instead of adding to the dictionary.
                    if (mScopedCollectionsRequestPopulateTokens.ContainsKey(item))
                    {
                        mScopedCollectionsRequestPopulateTokens[item].Dispose();
                    }  
                    var newToken = item.RequestPopulateContents();
                    mScopedCollectionsRequestPopulateTokens[item] = newToken;
                }
            }
        }
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
        }

        protected override void CollectionFillRequested()
        {
            ClearSearchEngine();
            base.CollectionFillRequested();

            lock (mCollectionFillLock)
            {
                mIsFillingCollection = true;
            }
        }

        protected override void CollectionFillCancelling()
        {
            base.CollectionFillCancelling();

            var collectionsToStopWatching = new List<Collection>();
            lock (mScopedCollectionsRequestPopulateTokens)
            {
                foreach (var p in mScopedCollectionsRequestPopulateTokens)
                {
                    if (p.Key is Collection)
                    {
                        collectionsToStopWatching.Add(p.Key as Collection);
                    }
                    if (p.Value != null)
                    {
                        p.Value.Dispose();
                    }
                }
                mScopedCollectionsRequestPopulateTokens.Clear();
            }
            collectionsToStopWatching.ForEach(StopWatchingCollection);

            lock (mCollectionFillLock)
            {
                mIsFillingCollection = false;
            }
        }

        protected override void FillCollectionImpl(System.Threading.CancellationToken argToken)
        {
            PopulateScopedCollections();
            RemoveImagesThatNoLongerExist(argToken);
            base.FillCollectionImpl(argToken);
        }

        private void RemoveImagesThatNoLongerExist(System.Threading.CancellationToken argToken)
        {
            if (argToken.IsCancellationRequested)
            {
                return;
            }

            var imagesToRemove = new List<IInternalImage>();
            foreach (var image in GetAllInternalImages() ?? new List<IInternalImage>())
            {
                if (argToken.IsCancellationRequested)
                {
                    return;
                }
                if (!image.BelongsToAtLeastOneCloudCollection)
                {
                    if (image.ImageFileNode == null || !image.ImageFileNode.Exist)
                    {
                        imagesToRemove.Add(image);
                    }
                }
            }

            if (argToken.IsCancellationRequested)
            {
                return;
            }

            RemoveImagesCore(imagesToRemove);
        }

        private void StacksCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
#if DEBUG
            System.Diagnostics.Debug.Assert(!CollectionLocks.IsWriteLockHeld, "Should not call this method while holding a write lock");
#endif
            try
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        AddStacks(e.NewItems.Cast<Stack>());
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (Stack s in e.OldItems)
                        {
                            s.ImagesCollectionChanged -= OnStackCollectionChanged;
                            RemoveImageCore(s.Image as BriviVelImage);
                        }
                        break;

                }
            }
            catch (Exception)
            {
                // exceptions are ignored here
            }
        }

        private void AddStacks(IEnumerable<Stack> stackList)
        {
            if (stackList == null)
            {
                return;
            }

            foreach (var stack in stackList)
            {
                stack.ImagesCollectionChanged += OnStackCollectionChanged;
            }

            var nonCloudVariants = FilterForSmartCollection(stackList);
            var nonCloudImages = nonCloudVariants.Select(v => v.Image).Where(i => !i.IsCloudOnly).Distinct().Cast<BriviVelImage>().NoNulls().ToList();

            AddImagesCore(nonCloudImages, false);

            if (nonCloudVariants.Any())
            {
                AddToSmartCollectionBaseVariantList(nonCloudVariants);
            }

        }

        private void OnStackCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
#if DEBUG
            System.Diagnostics.Debug.Assert(!CollectionLocks.IsWriteLockHeld, "Should not call this method while holding a write lock");
#endif
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    AddImagesCoreAfterFilteringSmartCriteria(e.NewItems.Cast<BriviVelImage>(), false);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    RemoveImagesCore(e.OldItems.Cast<BriviVelImage>());
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    RemoveImagesCore(e.OldItems.Cast<BriviVelImage>());
                    AddImagesCoreAfterFilteringSmartCriteria(e.NewItems.Cast<BriviVelImage>(), false);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AddImagesCoreAfterFilteringSmartCriteria(IEnumerable<BriviVelImage> images, bool argFromPersistence)
        {
            if (images == null || !images.Any())
            {
                return;
            }

            var filtered = FilterForSmartCollection(images);
            if (filtered != null)
            {
                AddToSmartCollectionBaseVariantList(filtered);

                var nonCloudVariants = filtered.Select(v => v.Image).Where(i => !i.IsCloudOnly).Distinct().Cast<BriviVelImage>().NoNulls().ToList();
                AddImagesCore(nonCloudVariants, argFromPersistence);

            }
        }

    }
}
