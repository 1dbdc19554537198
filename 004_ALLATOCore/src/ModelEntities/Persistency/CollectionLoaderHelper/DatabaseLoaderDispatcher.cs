/*
 * Buffers image load jobs, groups them into batches and runs each batch as one task that fetches
 * every image by primary key and reports it through the job's callback. AddJob enqueues a job and
 * counts it per collection; a batch starts only when more than 200 jobs are pending, or for all
 * pending jobs on DispatchAll. ProcessJob counts each finished fetch per collection and, once that
 * count equals the number of jobs added and the collection was marked through
 * MarkCollectionAsDispatched, sets the collection's LoadedFromDatabase flag. The counters are
 * shared between the caller thread and the batch tasks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ALLATO.Core.ModelEntities.Internals.Collections;
using GARTARO.DataCore;
using static ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper.DatabaseLoader;

namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    internal class DatabaseLoaderDispatcher
    {
        private const int c_maxJobs = 200;
        private const Priority c_defaultProPriority = Priority.Normal;

        private DatabaseLoaderScheduler scheduler;
        private TaskFactory mTaskFactory;

        private DocumentPersistency m_documentPersistency;

        private BlockingCollection<DatabaseLoader.QueryData> pendingJobs = new BlockingCollection<DatabaseLoader.QueryData>();
        private readonly object processedDictonaryLock = new object();
        private readonly object dispatchedDictonaryLock = new object();

        /// <summary>
        /// Counts jobs added per collection; compared with processedJobCounter to detect that every
        /// queued image of a collection has been fetched.
        /// </summary>
        private readonly ConcurrentDictionary<Collection, Int64> dispatchedJobCounter = new ConcurrentDictionary<Collection, Int64>();
        private readonly ConcurrentDictionary<Collection, Int64> processedJobCounter = new ConcurrentDictionary<Collection, Int64>();
        /// <summary>
        /// False when a collection's first job arrives and true after MarkCollectionAsDispatched;
        /// completion is reported only for collections marked true.
        /// </summary>
        private readonly ConcurrentDictionary<Collection, Boolean> loadedFullCollection = new ConcurrentDictionary<Collection, Boolean>();

        public DatabaseLoaderDispatcher(DatabaseLoaderScheduler argScheduler, DocumentPersistency argDocumentPersistency)
        {
            this.scheduler = argScheduler;
            this.mTaskFactory = Task.Factory;
            this.m_documentPersistency = argDocumentPersistency;
        }

        public void AddJob(DatabaseLoader.QueryData job)
        {
            this.pendingJobs.Add(job);

            lock (this.dispatchedDictonaryLock)
            {
                this.dispatchedJobCounter.AddOrUpdate(job.ImageCollection, 1, (key, value) => value + 1);
            }

            this.loadedFullCollection.TryAdd(job.ImageCollection, false);

            this.DispathJobs();
        }

        public void DispatchAll()
        {
            this.DispathJobs(argDispathAll: true);
        }

        public void MarkCollectionAsDispatched(Collection argCollection)
        {
            // TryUpdate changes the value only from false to true, so the mark takes effect only
            // for a collection that already has a job added; without an entry nothing happens.
            this.loadedFullCollection.TryUpdate(argCollection, true, false);
        }

        private void DispathJobs(bool argDispathAll = false)
        {
            if (this.pendingJobs.Count == 0) // there are no jobs to dispatch - return
            {
                return;
            }

            // Example: adding the 201st job makes the count 201, so 200 jobs are taken and 1 stays
            // pending; with argDispathAll every pending job goes into one batch regardless of
            // size.
            if (this.pendingJobs.Count > c_maxJobs | argDispathAll)
            {
                var count = 0;
                var tempCollection = new System.Collections.ObjectModel.Collection<DatabaseLoader.QueryData>();
                // Starting at Normal means a batch never gets a lower priority: a batch of only
                // Low jobs gets Normal, a batch with one High job gets High.
                var maxPriority = Priority.Normal;

                // aggregate every job in one task by this count
                while (this.pendingJobs.TryTake(out var element))
                {
                    tempCollection.Add(element);

                    // find job with highest priority for this tasks collection
                    if (element.Priority > maxPriority)
                    {
                        maxPriority = element.Priority;
                    }

                    count++;

                    if (count >= c_maxJobs && !argDispathAll)
                    {
                        break;
                    }
                }

                if (tempCollection.Count == 0)
                {
                    return;
                }

                var first = tempCollection.First();

                // The batch's scheduler key and abort token come from its first job only.
                var tempJobCollection = new DatabaseLoadeJobCollection
                {
                    jobs = tempCollection,
                    Priority = maxPriority,
                    schedulerKey = new SchedulerKey(first.primaryKey),
                    AbortToken = first.cancellationToken
                };

                this.mTaskFactory.StartNew(this.ProcessJob, tempJobCollection);
            }
        }

        private void ProcessJob(object argListOfJobs)
        {
            // cast it from the generic object
            DatabaseLoadeJobCollection listOfJobs;

            try
            {
                listOfJobs = (DatabaseLoadeJobCollection)argListOfJobs;
            }
            catch (InvalidCastException)
            {
                return;
            }

            foreach (var item in listOfJobs.jobs)
            {
                var query = item;

                // execute query
                var result = this.m_documentPersistency.FetchImage(item.primaryKey);

                // The processed count rises after every fetch, including jobs whose token is
                // cancelled, so a cancelled job still counts toward completion.
                lock (this.processedDictonaryLock)
                {
                    this.processedJobCounter.AddOrUpdate(item.ImageCollection, 1, (key, value) => value + 1);
                }

                if (query != null)
                {
                    if (query.cancellationToken.IsCancellationRequested)
                    {
                        // A cancelled job is skipped. The remaining jobs of the batch still run.
                        continue;
                    }

                    query.LoadingFinishedCallback(
                        query.ImageCollection,
                        query.stackDatabaseData,
                        query.cancellationToken,
                        result as DatabaseImageData);

                    this.loadedFullCollection.TryGetValue(query.ImageCollection, out var loadedFullCollection);
                    this.processedJobCounter.TryGetValue(query.ImageCollection, out var procesedValue);
                    this.dispatchedJobCounter.TryGetValue(query.ImageCollection, out var dispatchedValue);

                    // LoadedFromDatabase is set only here, after a non-cancelled job, so the
                    // collection must be marked before its last such job finishes for the flag to
                    // be set.
                    if (dispatchedValue == procesedValue && loadedFullCollection)
                    {
                        query.ImageCollection.LoadedFromDatabase = true;
                    }
                }
            }
        }
    }

    internal class DatabaseLoadeJobCollection
    {
        public System.Collections.ObjectModel.Collection<DatabaseLoader.QueryData> jobs;
        public SchedulerKey schedulerKey;
        public Priority Priority;
        public System.Threading.CancellationToken AbortToken;
    }
}
