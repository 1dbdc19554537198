/*
 * Enumerates the images, stacks or variants of a collection while that collection may still be
 * loading. The base enumerator wraps either a plain sequence or a loader, and GetNext advances one
 * enumerator created at construction. The loader listens for stacks being added and for the
 * collection's Loaded change, and puts each newly seen item into a blocking queue. The queue is
 * marked complete once the collection reports Loaded or the loader is disposed, so GetNext can
 * block until an item arrives or adding ends. The three concrete classes only decide how items are
 * taken from a collection or a single stack, and how they are counted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    /// <summary>
    /// Which constructor ran decides which source field is set; the other stays null, and
    /// GetTotalNumberOfItems uses that to choose how it counts.
    /// </summary>
    public abstract class FullICollectionItemEnumerator<T> : Disposable
    {
        private readonly LoadAndEnumerateCollectionItems<T> mICollectionEnumerationHelper;
        private readonly IEnumerable<T> mImages;
        private readonly IEnumerator<T> mEnumerator;

        protected FullICollectionItemEnumerator(LoadAndEnumerateCollectionItems<T> loader)
        {
            mICollectionEnumerationHelper = loader;
            // The loader's enumerator is created once here and every GetNext advances it, so the
            // loader must not be enumerated anywhere else.
            mEnumerator = mICollectionEnumerationHelper.GetEnumerator();
        }

        protected FullICollectionItemEnumerator(IEnumerable<T> images)
        {
            mImages = images;
            mEnumerator = mImages.GetEnumerator();
        }

        /// <summary>
        /// Call this to get a new image.
        /// Note that this call can block for a while becuase it may have to get the images from the database, which is inefficient.
        /// </summary>
        public bool GetNext(out T nextImage)
        {
            // The out value is set up front, so callers get default(T) on both false paths: after
            // disposal and at the end of the items.
            nextImage = default(T);
            if (IsDisposed)
            {
                Log.LogLineAndDebugFail("GetNext called on a disposed FullICollectionImageEnumerator");
                return false;
            }
            // With a loader source, MoveNext can block on the loader's queue until an item is
            // added or adding is completed, and it returns false only after completion once the
            // queue is empty.
            var next = mEnumerator.MoveNext();
            if (next)
            {
                nextImage = mEnumerator.Current;
            }
            return next;
        }

        public int GetTotalNumberOfItems()
        {
            if (mImages != null)
            {
                // LINQ Count() walks the whole sequence unless it exposes a collection count,
                // which may be costly for lazy sequences; this is separate from the enumerator
                // GetNext is using.
                return mImages.Count();
            }
            if (mICollectionEnumerationHelper != null)
            {
                // For a loader, the figure is the collection's reported total, not the number of
                // items delivered so far, so it can be larger than what GetNext has returned.
                return mICollectionEnumerationHelper.GetTotalNumberOfItems();
            }
            return 0;
        }

        /// <summary>
        /// Only the loader is disposed here; a sequence passed in is left to whoever supplied it.
        /// Disposing the loader completes its queue, which ends a pending enumeration.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            if (mICollectionEnumerationHelper != null)
            {
                mICollectionEnumerationHelper.Dispose();
            }
            base.ReleaseManagedResources();
        }
    }

    public class FullICollectionImageEnumerator : FullICollectionItemEnumerator<IImage>
    {
        public FullICollectionImageEnumerator(ModelEntities.ICollection collection)
            : base(new LoadAndEnumerateCollectionImages(collection))
        {
        }

        public FullICollectionImageEnumerator(IEnumerable<IImage> images) : base(images)
        {
        }

        private class LoadAndEnumerateCollectionImages : LoadAndEnumerateCollectionItems<IImage>
        {
            public LoadAndEnumerateCollectionImages(ModelEntities.ICollection collection) : base(collection) {}

            protected override IEnumerable<IImage> GetAllLoadedItemsFromCollection(ModelEntities.ICollection collection)
            {
                return collection != null ? collection.GetAllImages() : new IImage[0];
            }

            protected override IEnumerable<IImage> GetItemsFromIImagesStack(IImagesStack stack)
            {
                // Each added stack contributes a one-element sequence holding its Image.
                return stack != null ? new[] { stack.Image } : new IImage[0];
            }

            protected override int GetTotalNumberOfItemsFromCollection(ModelEntities.ICollection collection)
            {
                // The count comes from the collection's reported image total, cast to int.
                return collection != null ? (int)collection.TotalNumberOfImages : 0;
            }
        }
    }

    public class FullICollectionStackEnumerator : FullICollectionItemEnumerator<IImagesStack>
    {
        public FullICollectionStackEnumerator(ModelEntities.ICollection collection)
            : base(new LoadAndEnumerateCollectionStacks(collection))
        {
        }

        public FullICollectionStackEnumerator(IEnumerable<IImagesStack> stacks) : base(stacks)
        {
        }

        private class LoadAndEnumerateCollectionStacks : LoadAndEnumerateCollectionItems<IImagesStack>
        {
            public LoadAndEnumerateCollectionStacks(ModelEntities.ICollection collection) : base(collection) { }

            protected override IEnumerable<IImagesStack> GetAllLoadedItemsFromCollection(ModelEntities.ICollection collection)
            {
                // Stacks are read from the collection's Stacks list directly.
                return collection != null ? collection.Stacks : new IImagesStack[0];
            }

            protected override IEnumerable<IImagesStack> GetItemsFromIImagesStack(IImagesStack stack)
            {
                return stack != null ? new[] {stack} : new IImagesStack[0];
            }

            protected override int GetTotalNumberOfItemsFromCollection(ModelEntities.ICollection collection)
            {
                return collection != null ? (int)collection.TotalNumberOfImages : 0;
            }
        }
    }

    public class FullICollectionVariantEnumerator : FullICollectionItemEnumerator<IVariant>
    {
        public FullICollectionVariantEnumerator(ModelEntities.ICollection collection) : base(new LoadAndEnumerateCollectionVariants(collection))
        {
        }

        public FullICollectionVariantEnumerator(IEnumerable<IVariant> variants) : base(variants) {}

        private class LoadAndEnumerateCollectionVariants : LoadAndEnumerateCollectionItems<IVariant>
        {
            public LoadAndEnumerateCollectionVariants(ModelEntities.ICollection collection) : base(collection) { }

            protected override IEnumerable<IVariant> GetAllLoadedItemsFromCollection(ModelEntities.ICollection collection)
            {
                return collection != null ? collection.GetAllVariants() : new IVariant[0];
            }

            protected override IEnumerable<IVariant> GetItemsFromIImagesStack(IImagesStack stack)
            {
                // A stack without an Image contributes nothing. The cast gives both branches of
                // the conditional the same type.
                return stack?.Image != null ? stack.Image.Variants : (IEnumerable<IVariant>)new IVariant[0];
            }

            protected override int GetTotalNumberOfItemsFromCollection(ModelEntities.ICollection collection)
            {
                return collection != null ? (int)collection.TotalNumberOfVariants : 0;
            }
        }
    }

    /// <summary>
    /// A single-use producer/consumer. The constructor, the first enumeration and the Loaded
    /// handler take snapshots of the loaded items, and stack-added events add more; mKnownItems
    /// drops repeats, so each item is queued at most once. Items are compared using T's Equals and
    /// GetHashCode.
    /// </summary>
    public abstract class LoadAndEnumerateCollectionItems<T> : Disposable, IEnumerable<T>
    {
        [NotNull]
        private readonly object mSync = new object();
        private readonly ModelEntities.ICollection mCollection;
        [NotNull]
        private readonly HashSet<T> mKnownItems = new HashSet<T>();
        [NotNull]
        private BlockingCollection<T> mKnownItemsNotYetReturned = new BlockingCollection<T>();
        private readonly IDisposable mCollectionPopulator;
        /// <summary>
        /// Only guards against a second enumeration; the iterator body is deferred, so the flag is
        /// set on the first MoveNext, not when GetEnumerator is called.
        /// </summary>
        private bool mGetEnumeratorAlreadyCalled;

        public LoadAndEnumerateCollectionItems(ModelEntities.ICollection collection)
        {
            mCollection = collection;

            if (mCollection != null)
            {
                // The returned handle is held until disposal, when ReleaseManagedResources
                // disposes it.
                mCollectionPopulator = mCollection.RequestPopulateContents();

                mCollection.Stacks.CollectionChanged += OnStackCollectionChanged;
                mCollection.PropertyChanged += OnCollectionPropertyChanged;
                // The snapshot is taken after subscribing, so stacks added in between are not
                // lost; if they arrive through both paths, mKnownItems drops the repeat.
                AddLoadedItems(GetAllLoadedItemsFromCollection(mCollection));

                // If the collection loads all the stacks with its first request then no more items will be added
                if (mCollection.Loaded && !mKnownItemsNotYetReturned.IsAddingCompleted)
                {
                    // Without this, a consumer would wait forever for a Loaded change that has
                    // already happened.
                    mKnownItemsNotYetReturned.CompleteAdding();
                }
            }
        }

        /// <summary>
        /// Returns the items already loaded; it is called at construction, at the start of
        /// enumeration and when Loaded turns true.
        /// </summary>
        protected abstract IEnumerable<T> GetAllLoadedItemsFromCollection(ModelEntities.ICollection collection);

        /// <summary>
        /// Maps one newly added stack to the items it contributes.
        /// </summary>
        protected abstract IEnumerable<T> GetItemsFromIImagesStack(IImagesStack stack);

        /// <summary>
        /// Receives mCollection, which may be null; every subclass shown returns 0 in that case.
        /// </summary>
        protected abstract int GetTotalNumberOfItemsFromCollection(ModelEntities.ICollection collection);

        public IEnumerator<T> GetEnumerator()
        {
            // A second call only logs and then goes on to share the same queue, so two consumers
            // would split the items between them.
            if (mGetEnumeratorAlreadyCalled)
            {
                Log.LogLineAndDebugFail("LoadAndEnumerateCollectionImages GetEnumerator can only be called once - create a new instance of LoadAndEnumerateCollectionImages and iterate over that instead");
            }
            mGetEnumeratorAlreadyCalled = true;
            // With no collection, the enumeration ends at once instead of blocking, because
            // nothing would ever complete the queue.
            if (mCollection != null)
            {
                // Takes in items loaded since construction; this does nothing once adding has been
                // completed.
                AddLoadedItems(GetAllLoadedItemsFromCollection(mCollection));
                // GetConsumingEnumerable removes each item as it is yielded and blocks while the
                // queue is empty; it ends only when adding is complete and the queue is drained.
                foreach (var image in mKnownItemsNotYetReturned.GetConsumingEnumerable())
                {
                    yield return image;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        private void OnCollectionPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Loaded")
            {
                lock (mSync)
                {
                    // The collection is now all loaded, get them and store them
                    // And also if we are done; mark the AddingIsCompleted to no longer wait for any more entries
                    if (mCollection.Loaded)
                    {
                        // A final snapshot before completing picks up loaded items that never
                        // arrived through a stack-added event. Monitor locks are reentrant, so the
                        // nested lock in AddLoadedItems does not deadlock.
                        AddLoadedItems(GetAllLoadedItemsFromCollection(mCollection));
                        if (!mKnownItemsNotYetReturned.IsAddingCompleted)
                        {
                            mKnownItemsNotYetReturned.CompleteAdding();
                        }
                    }
                }
            }
        }

        private void OnStackCollectionChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only care about adds of new Items not removals
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Remove, Replace and Reset are ignored, so items already queued stay queued.
                // Every new item must be an IImagesStack, or the Cast throws.
                AddLoadedItems(e.NewItems.Cast<IImagesStack>().NoNulls().SelectMany(GetItemsFromIImagesStack));
            }
        }

        private void AddLoadedItems(IEnumerable<T> newImages)
        {
            lock (mSync)
            {
                // BlockingCollection.Add throws InvalidOperationException after CompleteAdding, so
                // late snapshots and events are dropped here instead.
                if (mCollection != null && !mKnownItemsNotYetReturned.IsAddingCompleted)
                {
                    foreach (var image in newImages)
                    {
                        if (!mKnownItems.Contains(image))
                        {
                            mKnownItems.Add(image);
                            mKnownItemsNotYetReturned.Add(image);
                        }
                    }
                }
            }
        }

        protected override void ReleaseManagedResources()
        {
            lock (mSync)
            {
                if (!mKnownItemsNotYetReturned.IsAddingCompleted)
                {
                    // Completing releases a consumer blocked in the consuming enumeration, which
                    // then drains what is left and ends.
                    mKnownItemsNotYetReturned.CompleteAdding();
                }
                if (mCollection != null)
                {
                    // Unsubscribing stops the collection from calling back into a disposed loader.
                    mCollection.Stacks.CollectionChanged -= OnStackCollectionChanged;
                    mCollection.PropertyChanged -= OnCollectionPropertyChanged;
                }
                if (mCollectionPopulator != null)
                {
                    mCollectionPopulator.Dispose();
                }
            }
            base.ReleaseManagedResources();
        }

        public int GetTotalNumberOfItems()
        {
            return GetTotalNumberOfItemsFromCollection(mCollection);
        }
    }
}
