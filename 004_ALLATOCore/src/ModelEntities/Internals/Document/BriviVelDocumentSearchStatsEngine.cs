/*
 * Keeps each collection's per-category search statistics current on one dedicated background
 * thread. The public methods wrap each request in a work item and put it on a shared priority
 * queue, and they return without waiting for the work to run. The thread started in the
 * constructor takes items one at a time and runs them, logging any exception so that one failing
 * item does not end the loop. Work items hold only a weak reference to their collection, so an
 * item whose collection was garbage-collected before it ran does nothing. Disposal cancels the
 * shared token, closes the queue and waits for the thread to end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.ModelEntities.Internals.Document
   {
   internal class BriviVelDocumentSearchStatsEngine : Disposable, IBriviVelDocumentSearchStatsEngine
      {
      /// <summary>
      /// The single consumer of the queue; no other code runs work items, so they never run
      /// concurrently.
      /// </summary>
      private readonly Thread m_updateSearchStatsThread;
      /// <summary>
      /// Shared by the worker loop and by fast-stats work items, so cancelling it both stops the
      /// loop and cuts short a fast-stats load in progress.
      /// </summary>
      private readonly CancellationTokenSource m_cancelUpdatingSearchStats = new CancellationTokenSource();
      /// <summary>
      /// Written by caller threads and read only by the worker thread.
      /// </summary>
      private readonly PriorityConcurrentQueue<UpdateSearchStatsWorkItem> m_updateSearchStatsWithNewItemsQueue = new PriorityConcurrentQueue<UpdateSearchStatsWorkItem>(5);

      public BriviVelDocumentSearchStatsEngine(string argName)
         {
         m_updateSearchStatsThread = new Thread(UpdateSearchStatsWithNewItemsThread) {Name = "Search Manager for document " + argName + ": Search statistics"};
         // The thread starts at once, so requests made right after construction are picked up. A
         // new Thread is a foreground thread by default, so disposal is what ends it.
         m_updateSearchStatsThread.Start();
         }

      public void GetSearchStatsFastAsync(ICollection argCollection)
         {
         // Receives the engine's token, unlike the other work items, so disposal can stop this
         // load part way.
         ScheduleWorkItem(new GetSearchStatsFastWorkItem(argCollection, m_cancelUpdatingSearchStats.Token), 0);
         }

      public void GetStatsForCategoryForCollection(ICollection argCollection, FilterCategoryType argCategoryType)
         {
         ScheduleWorkItem(new GetStatsForCategoryForCollectionWorkItem(argCollection, argCategoryType), 0);
         }

      public void GetStatsForCollection(ICollection argCollection)
         {
         ScheduleWorkItem(new GetStatsForCollectionWorkItem(argCollection), 0);
         }

      public void UpdateSearchStatsWithNewVariantsAsync(ICollection argCollection, IEnumerable<IVariant> argVariants, bool argForceUpdate = false)
         {
         // Uses the overload without a priority, so the queue's default priority applies rather
         // than the 0 used by the other requests.
         ScheduleWorkItem(new UpdateSearchStatsNewVariants(argCollection, argVariants, argForceUpdate));
         }

      public void UpdateSearchStatsWithDeletedVariantsAsync(ICollection argCollection, IEnumerable<IVariant> argVariants)
         {
         ScheduleWorkItem(new UpdateSearchStatsDeletedVariants(argCollection, argVariants));
         }

      public void ClearSearchStatsAsync(ICollection argCollection)
         {
         ScheduleWorkItem(new ClearSearchStatsForCollection(argCollection), 0);
         }

      public void UpdateVariantSearchStatsOnPropertyChangedAsync(ICollection argCollection, IVariant argVariant, string argPropertyName, object argOldValue, object argNewValue, VariantMetadata argMetadataSnapshot)
         {
         // Old and new values are captured now and applied later on the worker thread.
         ScheduleWorkItem(new UpdateSearchStatsOnVariantPropertyChanged(argCollection, argPropertyName, argOldValue, argNewValue, argMetadataSnapshot), 0);
         }

      /// <summary>
      /// A false result from TryAdd, or any exception it throws, is discarded, so a request that
      /// cannot be queued is dropped without the caller knowing.
      /// </summary>
      private void ScheduleWorkItem(UpdateSearchStatsWorkItem argWorkItem, int argPriority)
         {
         try
            {
            m_updateSearchStatsWithNewItemsQueue.TryAdd(argWorkItem, argPriority);
            }
         catch
            {
            }
         }

      private void ScheduleWorkItem(UpdateSearchStatsWorkItem argWorkItem)
         {
         try
            {
            m_updateSearchStatsWithNewItemsQueue.TryAdd(argWorkItem);
            }
         catch
            {
            }
         }

      private void UpdateSearchStatsWithNewItemsThread()
         {
         // Ends when the queue reports completion or cancellation is requested. After Cancel,
         // items still queued are not run.
         while (!m_updateSearchStatsWithNewItemsQueue.IsCompleted && !m_cancelUpdatingSearchStats.IsCancellationRequested)
            {
            UpdateSearchStatsWorkItem item;
            // The queue is polled rather than blocked on; when it is empty the loop sleeps 100 ms
            // and checks the exit conditions again.
            if (m_updateSearchStatsWithNewItemsQueue.TryTake(out item))
               {
               try
                  {
                  item.DoAction();
                  }
               catch (Exception argE)
                  {
                  // Also catches the InvalidCastException thrown when a collection does not
                  // implement an interface that a work item casts to.
                  Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Search, "The search engine task execution has caught an exception " + argE.Message + argE.StackTrace); //THIS SHOULD NEVER HAPPEN!!!!!
                  }
               }
            else
               Thread.Sleep(100);
            }
         }

      protected override void ReleaseManagedResources()
         {
         // Cancelling first makes the loop exit after its current item and lets a running
         // fast-stats item return early.
         m_cancelUpdatingSearchStats.Cancel();
         if (m_updateSearchStatsWithNewItemsQueue != null)
            m_updateSearchStatsWithNewItemsQueue.CompleteAdding();
         // Waits in one-second steps and logs a warning for each step that passes, so disposal
         // blocks until the thread actually ends.
         while (m_updateSearchStatsThread != null && !m_updateSearchStatsThread.Join(1000))
            {
            Log.LogLine(Log.TraceLevel.Warning, Log.TraceTag.Search, "WARNING : Terminating the search stats engine thread takes too long");
            }
         base.ReleaseManagedResources();
         }

      private abstract class UpdateSearchStatsWorkItem
         {
         /// <summary>
         /// A weak reference, so a queued item does not keep its collection alive.
         /// </summary>
         private readonly WeakReference m_collectionReference;
         
         protected abstract void DoActionImplementation([NotNull] ICollection argCollection);

         protected UpdateSearchStatsWorkItem([NotNull] ICollection argCollection)
            {
            m_collectionReference = new WeakReference(argCollection);
            }

         internal void DoAction()
            {
            ICollection collection = m_collectionReference.Target as ICollection;
            // The collection has been collected, so the item ends with no work and no log entry.
            if (collection == null)
               return;
            DoActionImplementation(collection);
            }
         }

      private class UpdateSearchStatsNewVariants : UpdateSearchStatsWorkItem
         {
         private readonly IEnumerable<IVariant> m_item;
         private readonly bool m_forceUpdate;

         public UpdateSearchStatsNewVariants(ICollection argCollection, IEnumerable<IVariant> argItem, bool argForceUpdate = false) : base(argCollection)
            {
            m_item = argItem;
            m_forceUpdate = argForceUpdate;
            }

         
         protected override void DoActionImplementation(ICollection argCollection)

            {
            // Each item assumes the collection implements ISearchProvider; the cast throws
            // otherwise.
            SearchProviderStats stats = ((ISearchProvider) argCollection).SearchStats;
            foreach (FilterCategoryType catType in stats.PrioritizedCategories)
               {
               if (SearchManager.CategoryIgnoreList.Contains(catType))
                  continue;
               BaseFilterCategoryMetadata metadata = stats.GetCategoryMetadata(catType);
               if (metadata == null)
                  continue;
               // Metadata loaded by a fast-stats item is left unchanged unless the caller forces
               // the update. Clearing a collection resets the flag, so later additions update it
               // again.
               if (m_forceUpdate || (!metadata.WasPrefetchedFromPersistence))
                  BaseFilterMetadataUpdateFunctions.UpdateCategoryMetadataWithNewVariants(metadata, m_item, catType);
               }
            }
         }

      private class UpdateSearchStatsDeletedVariants : UpdateSearchStatsWorkItem
         {
         private readonly IEnumerable<IVariant> m_item;

         public UpdateSearchStatsDeletedVariants(ICollection argCollection, IEnumerable<IVariant> argItem) : base(argCollection)
            {
            m_item = argItem;
            }

         protected override void DoActionImplementation(ICollection argCollection)

            {
            SearchProviderStats stats = ((ISearchProvider) argCollection).SearchStats;
            foreach (FilterCategoryType catType in stats.PrioritizedCategories)
               {
               if (SearchManager.CategoryIgnoreList.Contains(catType))
                  continue;
               BaseFilterCategoryMetadata metadata = stats.GetCategoryMetadata(catType);
               if (metadata == null)
                  continue;
               // Unlike additions, deletions are applied whether or not the metadata was
               // prefetched.
               BaseFilterMetadataUpdateFunctions.UpdateCategoryMetadataWithDeletedVariants(metadata, m_item, catType);
               }
            }
         }

      private class UpdateSearchStatsOnVariantPropertyChanged : UpdateSearchStatsWorkItem
         {
         private readonly string m_propertyName;
         private readonly object m_oldValue;
         private readonly object m_newValue;
         private readonly VariantMetadata m_metaData;

         public UpdateSearchStatsOnVariantPropertyChanged(ICollection argCollection, string argPropertyName, object argOldVal, object argNewVal, VariantMetadata argMetadata) : base(argCollection)
            {
            m_propertyName = argPropertyName;
            m_oldValue = argOldVal;
            m_newValue = argNewVal;
            m_metaData = argMetadata;
            }
         protected override void DoActionImplementation(ICollection argCollection)
            {
            SearchProviderStats stats = ((ISearchProvider) argCollection).SearchStats;
            // Only the categories tied to the changed property are touched, and the ignore list is
            // not consulted here.
            FilterCategoryType[] categories = BaseFilterCategory.GetCategoryFromVariantPropertyString(m_propertyName);
            foreach (FilterCategoryType category in categories)
               {
               BaseFilterCategoryMetadata metadata = stats.GetCategoryMetadata(category);
               if (metadata == null)
                  continue;
               BaseFilterMetadataUpdateFunctions.UpdateCategoryMetadata(metadata, category, m_oldValue, m_newValue, m_propertyName, m_metaData);
               }
            }
         }

      private class ClearSearchStatsForCollection : UpdateSearchStatsWorkItem
         {
         public ClearSearchStatsForCollection(ICollection argCollection) : base(argCollection)
            {
            }

         protected override void DoActionImplementation(ICollection argCollection)

            {
            SearchProviderStats stats = ((ISearchProvider) argCollection).SearchStats;
            // Runs over every known category, not only the prioritized ones, so metadata for
            // non-prioritized categories is reset too.
            foreach (FilterCategoryType catType in BaseFilterCategory.AllCategories)
               {
               if (SearchManager.CategoryIgnoreList.Contains(catType))
                  continue;
               BaseFilterCategoryMetadata metadata = stats.GetCategoryMetadata(catType);
               if (metadata != null)
                  {
                  metadata.ClearFieldCounts();
                  // Clearing the flag lets UpdateSearchStatsNewVariants apply new variants to this
                  // category again.
                  metadata.WasPrefetchedFromPersistence = false;
                  }
               }
            }
         }
      private class GetSearchStatsFastWorkItem : UpdateSearchStatsWorkItem
         {
         private readonly CancellationToken m_cancellationToken;

         public GetSearchStatsFastWorkItem(ICollection argCollection, CancellationToken argCancellationToken) : base(argCollection)
            {
            m_cancellationToken = argCancellationToken;
            }

         protected override void DoActionImplementation(ICollection argCollection)
            {
            SearchProviderStats stats = ((ISearchProvider) argCollection).SearchStats;
            IEnumerable<FilterCategoryType> prioritizedCollections = stats.PrioritizedCategories;
            // Requires the collection to also implement ICollectionFastStatsProvider. Only the
            // prioritized categories are requested, and the token is passed through so the
            // provider can stop early.
            IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> allCollections = ((ICollectionFastStatsProvider) argCollection).GetFastStatsForCategories(prioritizedCollections, m_cancellationToken);
            // Checked before any metadata is changed, so a cancelled load leaves all categories as
            // they were.
            if (m_cancellationToken.IsCancellationRequested)
               return;
            // Iterates the keys the provider returned, which may cover fewer categories than were
            // requested.
            foreach (FilterCategoryType category in allCollections.Keys)
               {
               if (m_cancellationToken.IsCancellationRequested)
                  return;
               BaseFilterCategoryMetadata metadata = stats.GetCategoryMetadata(category);
               if (metadata != null)
                  metadata.WasPrefetchedFromPersistence = BaseFilterMetadataUpdateFunctions.SetFilterMetadata(metadata, allCollections[category], m_cancellationToken);
               }
            }
         }
      private class GetStatsForCategoryForCollectionWorkItem : UpdateSearchStatsWorkItem
         {
         private readonly FilterCategoryType m_categoryType;

         public GetStatsForCategoryForCollectionWorkItem(ICollection argCollection, FilterCategoryType argCategoryType) : base(argCollection)
            {
            m_categoryType = argCategoryType;
            }
         protected override void DoActionImplementation(ICollection argCollection)
            {
            GetStatsForCategory(argCollection, m_categoryType);
            }

         /// <summary>
         /// Rebuilds one category's metadata from all of the collection's variants. It uses
         /// CancellationToken.None, so disposal cannot interrupt it once it has started.
         /// </summary>
         public static void GetStatsForCategory(ICollection argCollection, FilterCategoryType argCategory)
            {
            BaseFilterCategoryMetadata metadata = ((ISearchProvider) argCollection).SearchStats.GetCategoryMetadata(argCategory);
            if (metadata != null)
               BaseFilterMetadataUpdateFunctions.InvalidateCategoryMetadata(metadata, ((ISimpleCollection) argCollection).GetAllVariants(), argCategory, CancellationToken.None);
            }
         }
      private class GetStatsForCollectionWorkItem : UpdateSearchStatsWorkItem
         {
         public GetStatsForCollectionWorkItem([NotNull] ICollection argCollection) : base(argCollection)
            {
            }
         protected override void DoActionImplementation(ICollection argCollection)
            {
            // Rebuilds the prioritized categories in sequence within a single work item, so queued
            // requests wait until every category is done.
            foreach (FilterCategoryType category in ((ISearchProvider)argCollection).SearchStats.PrioritizedCategories)
               GetStatsForCategoryForCollectionWorkItem.GetStatsForCategory(argCollection, category);
            }
         }
      }
   }
