/*
 * Collects per-image database load requests into QueryData records and passes them to a dispatcher
 * that batches them and fetches the images through DocumentPersistency. The dispatcher and
 * scheduler are static, so every DatabaseLoader instance feeds the same dispatcher, and the most
 * recently constructed instance decides which DocumentPersistency does the fetching. Callers queue
 * images with AddImageToQueue, call MarkAsFullCollection once a collection has no more images to
 * add, and call Dispatch to send the jobs still held back below the batch threshold.
 */
using System;
using ALLATO.Core.ModelEntities.Internals.Collections;
using System.Threading;
using GARTARO.DataCore;
using System.Windows.Threading;

namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    #region Database Loader
    internal class DatabaseLoader
    {
        /// <summary>
        /// One scheduler with a limit of eight concurrent workers is shared by all instances and by
        /// every dispatcher created here.
        /// </summary>
        private static DatabaseLoaderScheduler mDatabaseLoaderScheduler = new DatabaseLoaderScheduler(c_MaxNumberOfThreads);
        private static DatabaseLoaderDispatcher mDatabaseLoaderDispatcher = null;
        private static CancellationTokenSource cts = new CancellationTokenSource();

        private DocumentPersistency m_documentPersistency;

        #region Constants
        private const int c_MaxNumberOfThreads = 8;
        #endregion

        #region Query Data
        /// <summary>
        /// Carries one image request from AddImageToQueue through the dispatcher's batch to the
        /// LoadingFinished callback, which receives the collection, stack data and token stored
        /// here.
        /// </summary>
        public class QueryData
        {
            public Collection ImageCollection;
            public IStackDatabaseData stackDatabaseData;
            public Int64 primaryKey;
            public ImageSettingsLoaderCallback callback;
            public CancellationToken cancellationToken;
            public LoadingFinished LoadingFinishedCallback;
            public Priority Priority;
        }
        #endregion

        public DatabaseLoader(DocumentPersistency argDocumentPersistency)
        {
            this.m_documentPersistency = argDocumentPersistency;
            // Each constructor call replaces the shared dispatcher. Jobs still pending in the
            // previous dispatcher are sent as one batch before it is replaced.
            if (mDatabaseLoaderDispatcher != null)
                mDatabaseLoaderDispatcher.DispatchAll();
            mDatabaseLoaderDispatcher = new DatabaseLoaderDispatcher(mDatabaseLoaderScheduler, argDocumentPersistency);
        }

        #region Public Methods
        #region AddImageToQueue
        /// <summary>
        /// Only enqueues the request; the fetch starts later, when more than 200 jobs are pending
        /// or Dispatch is called.
        /// </summary>
        public void AddImageToQueue(Collection c, Int64 argPrimaryKey, IStackDatabaseData stack, LoadingFinished CallbackAction, ImageSettingsLoaderCallback callback, CancellationToken abort, Priority argPriority)
        {
            var queryData = new QueryData()
            {
                ImageCollection = c,
                stackDatabaseData = stack,
                primaryKey = argPrimaryKey,
                callback = callback,
                cancellationToken = abort,
                LoadingFinishedCallback = CallbackAction,
                Priority = argPriority
            };

            mDatabaseLoaderDispatcher.AddJob(queryData);

        }
        #endregion

        public void MarkAsFullCollection(Collection argCollection)
        {
            mDatabaseLoaderDispatcher.MarkCollectionAsDispatched(argCollection);
        }

        public void Dispatch()
        {
            mDatabaseLoaderDispatcher.DispatchAll();
        }
        #endregion

        #region Delegates
        public delegate void LoadingFinished(Collection c, IStackDatabaseData idd, CancellationToken ct, DatabaseImageData did);
        #endregion
    }
    #endregion
}
