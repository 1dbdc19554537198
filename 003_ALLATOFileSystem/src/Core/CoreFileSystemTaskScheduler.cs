using ALLATO.Framework;
using GARTARO.ResharperAnnotations;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace ALLATO.FileSystem.Core
{
    /// <summary>
    /// Defines the methods/scheduling of operations related to the <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/>
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    internal class CoreFileSystemTaskScheduler
    {
        private class TimerCallbackArgs
        {
            public TimerCallbackArgs(QueueProcessorThreadStartParams startParams, string newThreadName,
                                     CancellationToken cancelOperationToken)
            {
                StartParams          = startParams;
                NewThreadName        = newThreadName;
                CancelOperationToken = cancelOperationToken;
            }

            public QueueProcessorThreadStartParams StartParams
            {
                get; private set;
            }

            public string NewThreadName
            {
                get; private set;
            }

            public CancellationToken CancelOperationToken
            {
                get; private set;
            }
        }

        private class GetItemByPathTaskParams
        {
            public GetItemByPathTaskParams(string path, bool cachedOnly, bool dontLoadSimpleItems, bool isFileSystemPath,
                                           CoreFileSystemDirectory dirToStartWith)
            {
                DontLoadSimpleItems = dontLoadSimpleItems;
                CachedOnly          = cachedOnly;
                IsFileSystemPath    = isFileSystemPath;
                DirToStartWith      = dirToStartWith;
                Path                = path;
            }

            public bool DontLoadSimpleItems
            {
                get; private set;
            }

            public bool CachedOnly
            {
                get; private set;
            }

            public bool IsFileSystemPath
            {
                get; private set;
            }

            public string Path
            {
                get; private set;
            }

            public CoreFileSystemDirectory DirToStartWith
            {
                get; private set;
            }
        }

        private class LoadItemByNameTaskParams
        {
            #region Constructors (1) 

            public LoadItemByNameTaskParams(string parsingName, bool dontLoadNonExistingItems,
                                            bool? forceDirectoryLoadOnly)
            {
                ParsingName             = parsingName;
                ForceDirectoryLoadOnly  = forceDirectoryLoadOnly;
                DontLoadNonExistingItems = dontLoadNonExistingItems;
            }

            #endregion Constructors 

            #region Properties (3) 

            public string ParsingName
            {
                get; private set;
            }

            public bool? ForceDirectoryLoadOnly
            {
                get; private set;
            }

            public bool DontLoadNonExistingItems
            {
                get;
                private set;
            }

            #endregion Properties 
        }

        #region Fields 

        private readonly ConcurrentDictionary<int, Thread> m_helperThreads;
        private readonly int                               m_maxHelpersThreadCount;

        private readonly CancellationTokenSource m_cancelAllThreadsExecutionSource;

        private readonly ManualResetEvent m_synchronousDirEnumQueueItemAddedEvent;
        private readonly ManualResetEvent m_synchronousItemUpdateQueueItemAddedEvent;
        private readonly ManualResetEvent m_dirEnumQueueItemAddedEvent;
        private readonly ManualResetEvent m_itemUpdateQueueItemAddedEvent;

        private readonly ConcurrentQueue<ScheduledTask> m_synchronousDirEnumQueue;
        private readonly ConcurrentQueue<ScheduledTask> m_synchronousItemUpdateQueue;
        private readonly ConcurrentQueue<ScheduledTask> m_dirEnumQueue;
        private readonly ConcurrentQueue<ScheduledTask> m_itemUpdateQueue;

        private readonly Thread m_synchronousDirEnumThread;
        private readonly Thread m_synchronousItemUpdateThread;
        private readonly Thread m_dirEnumThread;
        private readonly Thread m_itemUpdateThread;
        private const int TIME_BEFORE_TAKING_OTHER_JOBS      = 300;
        private const int TIME_BEFORE_SPAWNING_HELPER_THREAD = 2000;
    private const int TIME_BEFORE_SPAWNING_NEXT_HELPER_THREADS = 3000;

    internal static TimeSpan s_stopThreadTimeoutMin = TimeSpan.FromMilliseconds(10);
    internal static TimeSpan s_stopThreadTimeoutMax = TimeSpan.FromSeconds(10);

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the CoreFileSystemTaskScheduler class.
        /// </summary>
        /// <param name="maxHelperThreadsCount">
        /// The maximum number of helpers threads for regular(non synchronous) tasks.
        /// </param>
        public CoreFileSystemTaskScheduler(int maxHelperThreadsCount)
        {
            m_synchronousDirEnumQueue  = new ConcurrentQueue<ScheduledTask>();
            m_synchronousItemUpdateQueue    = new ConcurrentQueue<ScheduledTask>();
            m_dirEnumQueue             = new ConcurrentQueue<ScheduledTask>();
            m_itemUpdateQueue      = new ConcurrentQueue<ScheduledTask>();

            m_synchronousDirEnumQueueItemAddedEvent  = new ManualResetEvent(false);
            m_synchronousItemUpdateQueueItemAddedEvent    = new ManualResetEvent(false);
            m_dirEnumQueueItemAddedEvent             = new ManualResetEvent(false);
            m_itemUpdateQueueItemAddedEvent      = new ManualResetEvent(false);

            m_cancelAllThreadsExecutionSource = new CancellationTokenSource();

            m_helperThreads         = new ConcurrentDictionary<int, Thread>();
            m_maxHelpersThreadCount = maxHelperThreadsCount;

            // There are four permanent threads, one per queue. The synchronous queues get
            // AboveNormal priority so that blocked callers are served ahead of background work.
            m_synchronousDirEnumThread  = CreateSchedulerThread("[FileSystem] Scheduler SynchronousDirEnum", ThreadPriority.AboveNormal);
            m_synchronousItemUpdateThread    = CreateSchedulerThread("[FileSystem] Scheduler SynchronousItemUpdate", ThreadPriority.AboveNormal);
            m_dirEnumThread             = CreateSchedulerThread("[FileSystem] Scheduler DirEnum");
            m_itemUpdateThread      = CreateSchedulerThread("[FileSystem] Scheduler ItemUpdate");

            // Each permanent thread owns one main queue and takes work from the other three when
            // idle. false marks these as permanent threads rather than helpers.
            var startParamsSynchronousDirEnum = new QueueProcessorThreadStartParams(this,
                                                                                    m_synchronousDirEnumQueueItemAddedEvent,
                                                                                    false,
                                                                                    m_cancelAllThreadsExecutionSource.Token,
                                                                                    m_synchronousDirEnumQueue,
                                                                                    new[] { m_synchronousItemUpdateQueue, m_dirEnumQueue, m_itemUpdateQueue });
            var startParamsSynchronousItemUpdate    = new QueueProcessorThreadStartParams(this,
                                                                                    m_synchronousItemUpdateQueueItemAddedEvent,
                                                                                    false,
                                                                                    m_cancelAllThreadsExecutionSource.Token,
                                                                                    m_synchronousItemUpdateQueue,
                                                                                    new[] { m_synchronousDirEnumQueue, m_dirEnumQueue, m_itemUpdateQueue });
            var startParamsDirEnum             = new QueueProcessorThreadStartParams(this,
                                                                                    m_dirEnumQueueItemAddedEvent,
                                                                                    false,
                                                                                    m_cancelAllThreadsExecutionSource.Token,
                                                                                    m_dirEnumQueue,
                                                                                    new[] { m_synchronousDirEnumQueue, m_synchronousItemUpdateQueue, m_itemUpdateQueue });
            var startParamsItemUpdate      = new QueueProcessorThreadStartParams(this,
                                                                                    m_itemUpdateQueueItemAddedEvent,
                                                                                    false,
                                                                                    m_cancelAllThreadsExecutionSource.Token,
                                                                                    m_itemUpdateQueue,
                                                                                    new[] { m_synchronousItemUpdateQueue, m_synchronousDirEnumQueue, m_dirEnumQueue });

            // The threads are started last, after every queue, event and token they use has been
            // created.
            m_synchronousDirEnumThread.Start(startParamsSynchronousDirEnum);
            m_synchronousItemUpdateThread.Start(startParamsSynchronousItemUpdate);
            m_dirEnumThread.Start(startParamsDirEnum);
            m_itemUpdateThread.Start(startParamsItemUpdate);
        }

        #endregion Constructors 

        internal static TimeSpan CalculateResidualTimeoutByNow(DateTime argStopRequestedTime, TimeSpan argTimeout)
        {
            return CalculateResidualTimeout(argStopRequestedTime, DateTime.Now, argTimeout);
        }

        internal static TimeSpan CalculateResidualTimeout(DateTime argStopRequestedTime, DateTime argNow, TimeSpan argTimeout)
        {
            // An infinite or negative timeout cannot be reduced by elapsed time, so it maps to the
            // fixed maximum rather than to an unbounded wait.
            var logInDebug = (argTimeout == Timeout.InfiniteTimeSpan || (argTimeout < TimeSpan.Zero));

            var operationTime         = argNow - argStopRequestedTime;
            var residualTimeout       = argTimeout - operationTime;

            var targetResidualTimeout = logInDebug ? s_stopThreadTimeoutMax : residualTimeout;
            // The result is never below s_stopThreadTimeoutMin, so each thread still gets a short
            // join even after the budget is used up.
            return (targetResidualTimeout >= s_stopThreadTimeoutMin) ? targetResidualTimeout : s_stopThreadTimeoutMin;
        }

        /// <summary>
        /// Stop is requested first through the shared token, so every loop can already be exiting
        /// while the joins run. All joins share one argTimeout budget measured from start. Each
        /// join gets the remainder, but at least 10 ms.
        /// </summary>
        internal void StopThreads(TimeSpan argTimeout)
        {
            var start = DateTime.Now;
            m_cancelAllThreadsExecutionSource.Cancel();
            StopThread(m_synchronousDirEnumThread, CalculateResidualTimeoutByNow(start, argTimeout));
            StopThread(m_synchronousItemUpdateThread, CalculateResidualTimeoutByNow(start, argTimeout));
            StopThread(m_dirEnumThread, CalculateResidualTimeoutByNow(start, argTimeout));
            StopThread(m_itemUpdateThread, CalculateResidualTimeoutByNow(start, argTimeout));

            // Helpers are joined after the permanent threads, and their joins draw from the same
            // remaining budget.
            foreach (var helperThread in m_helperThreads.Values)
            {
                if (helperThread != null)
                {
                    StopThread(helperThread, CalculateResidualTimeoutByNow(start, argTimeout));
                }
            }
        }

        #region Methods 

        // Public Methods 
        #region Item management

        /// <summary>
        /// Loads the item status and updates the item instance by scheduling an operation.
        /// </summary>
        /// <param name="item">
        /// The item whom status needs to be refreshed. If <c>null</c> returns immediately.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="LoadItemAttributes"/> scheduled task.
        /// </param>
        public void LoadItemAttributes(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime)
        {
            if (item == null)
            {
                return;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.LoadAttributes, cancelToken);
            ExecuteSyncTaskOnSTAThread(task);
        }

        /// <summary>
        /// Schedules the loading of the item status and returns immediately.
        /// </summary>
        /// <param name="item">
        /// The item whom status needs to be loaded. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="BeginLoadItemAttributes"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        public IExtendedAsyncResult BeginLoadItemAttributes(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime)
        {
            if (item == null)
            {
                return null;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.LoadAttributes, cancelToken);
            // The task is enqueued before the event is set. A woken thread therefore always finds
            // the item, and the returned task is the handle to wait on.
            m_itemUpdateQueue.Enqueue(task);
            m_itemUpdateQueueItemAddedEvent.Set();
            return task;
        }

        /// <summary>
        /// Loads the item's Name if the Name is [$Empty].
        /// </summary>
        /// <remarks> There is a Non-Synchronous version of this call.
        ///           It schedules the task and returns immediately. See <see cref="BeginLoadItemNames"/> for details.
        /// </remarks>
        /// <param name="item">
        /// The item whose Name needs to be reloaded.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="LoadItemNames"/> scheduled task.
        /// </param>
        public void LoadItemNames(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime)
        {
            if (item == null)
            {
                return;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.LoadNames, cancelToken);
            ExecuteSyncTaskOnSTAThread(task);
        }

        /// <summary>
        /// Schedules the loading of the item's Name and returns immediately.
        /// </summary>
        /// <param name="item">
        /// The item whose Name needs to be reloaded. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="BeginLoadItemNames"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        public IExtendedAsyncResult BeginLoadItemNames(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime)
        {
            if (item == null)
            {
                return null;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.LoadNames, cancelToken);
            m_itemUpdateQueue.Enqueue(task);
            m_itemUpdateQueueItemAddedEvent.Set();
            return task;
        }

        /// <summary>
        /// Refreshes item's status and updates the item instance by scheduling an operation.
        /// </summary>
        /// <param name="item">
        /// The item whom status needs to be refreshed. If <c>null</c> returns immediately.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="RefreshItem"/> scheduled task.
        /// </param>
        public void RefreshItem(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime)
        {
            if (item == null)
            {
                return;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.RefreshItem, cancelToken);
            ExecuteSyncTaskOnSTAThread(task);
        }

        /// <summary>
        /// Schedules the refresh of the item's status and returns immediately.
        /// </summary>
        /// <param name="item">
        /// The item whom status needs to be refreshed. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="BeginRefreshItem"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        public IExtendedAsyncResult BeginRefreshItem(CoreFileSystemItemBase item, CancellationToken cancelToken, DateTime? requestTime)
        {
            if (item == null)
            {
                return null;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.RefreshItem, cancelToken);
            m_itemUpdateQueue.Enqueue(task);
            m_itemUpdateQueueItemAddedEvent.Set();
            return task;
        }

        #endregion Item management

        #region DirEnum Management (File/Directory search)

        /// <summary>
        /// Enumerates the requested elements of the <paramref name="directory"/> and updates it's content.
        /// </summary>
        /// <remarks>
        /// This is a synchronous call, returns after job is complete.
        /// </remarks>
        /// <param name="directory">
        /// The directory which content needs to be refreshed. If <c>null</c> returns immediately.
        /// </param>
        /// <param name="includeDirectories">
        /// if set to <c>true</c> enumerates directories.
        /// </param>
        /// <param name="includeFiles">
        /// if set to <c>true</c> enumerates files.
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="EnumerateDirectory"/> scheduled task.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="token">
        /// The <see cref="ScheduledTask.EnumAsyncState"/> for <see cref="EnumerateDirectory"/> scheduled task.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="EnumerateDirectory"/> scheduled task.
        /// </param>
        public void EnumerateDirectory(CoreFileSystemDirectory directory, bool includeDirectories, bool includeFiles,
                                       IntPtr hwnd, CancellationToken cancelToken, object token, DateTime? requestTime)
        {
            if (directory == null)
            {
                return;
            }

            var op = default(OperationType);
            if (includeDirectories)
            {
                op |= OperationType.EnumerateDirectorySubDirs;
            }

            if (includeFiles)
            {
                op |= OperationType.EnumerateDirectoryFiles;
            }

            // Neither content flag is set, so there is nothing to enumerate and no task is
            // created.
            if (op == default(OperationType))
            {
                return;
            }

            var task = new ScheduledTask(directory, op, hwnd, null, null, token, cancelToken, requestTime);
            ExecuteSyncTaskOnSTAThread(task);
        }

        /// <summary>
        /// Enumerates the requested elements of the <see cref="CoreFileSystemDirectory"/> and updates it's content using
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> technique.
        /// </summary>
        /// <param name="directory">
        /// The directory which content needs to be refreshed. If <c>null</c> returns immediately.
        /// </param>
        /// <param name="includeDirectories">
        /// if set to <c>true</c> enumerates directories.
        /// </param>
        /// <param name="includeFiles">
        /// if set to <c>true</c> enumerates files.
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="EnumerateDirectory"/> scheduled task.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="token">
        /// The <see cref="ScheduledTask.EnumAsyncState"/> for <see cref="EnumerateDirectory"/> scheduled task.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="EnumerateDirectory"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        public IExtendedAsyncResult BeginEnumerateDirectory(CoreFileSystemDirectory directory, bool includeDirectories,
                                                            bool includeFiles, IntPtr hwnd, CancellationToken cancelToken,
                                                            object token, DateTime? requestTime)
        {
            if (directory == null)
            {
                return null;
            }

            var op = default(OperationType);
            if (includeDirectories)
            {
                op |= OperationType.EnumerateDirectorySubDirs;
            }

            if (includeFiles)
            {
                op |= OperationType.EnumerateDirectoryFiles;
            }

            if (op == default(OperationType))
            {
                return null;
            }

            var task = new ScheduledTask(directory, op, hwnd, null, null, token, cancelToken, requestTime);
            m_dirEnumQueue.Enqueue(task);
            m_dirEnumQueueItemAddedEvent.Set();
            return task;
        }

        /// <summary>
        /// Loads a single <see cref="ALLATO.FileSystem.Core.CoreFileSystemItemBase"/> instance from given
        /// <paramref name="itemName"/> into the <paramref name="directory"/> and updates it's content.
        /// </summary>
        /// <remarks>
        /// This is a synchronous call, returns after job is complete.
        /// </remarks>
        /// <param name="directory">
        /// The directory which content needs to be updated with the found item. If <c>null</c> returns
        /// immediately.
        /// </param>
        /// <param name="itemName">
        /// The name of the item [Desktop parsing name]. If <c>null</c> or empty returns immediately.
        /// </param>
        /// <param name="dontLoadSimpleItems">
        /// if set to <c>true</c> each directory in the chain will only be loaded if it exists (in cache or
        /// in disk) otherwise it won't.
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="LoadItemByName"/> scheduled task.
        /// </param>
        /// <param name="token">
        /// The cancel token.
        /// </param>
        /// <param name="forceDirectoryLoadOnly">
        /// if set to <c>true</c> forces the item to be loaded as <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/>;
        /// if <c>false</c> forces the item to be loaded as <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/>. If <c>null</c>
        /// it will use [<see cref="ALLATO.FileSystem.Core.CoreFileSystemFile.IsContainerType"/> And !<see cref="ALLATO.FileSystem.Core.CoreFileSystemFile.IsFileType"/>]
        /// <see cref="ScheduledTask.CustomParam"/> for <see cref="LoadItemByName"/> scheduled task.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="LoadItemByName"/> scheduled task.
        /// </param>
        public void LoadItemByName(CoreFileSystemDirectory directory, string itemName, bool dontLoadSimpleItems,
                                   IntPtr hwnd, CancellationToken token, bool? forceDirectoryLoadOnly, DateTime? requestTime = null)
        {
            // A null directory or a blank name is ignored before any task is created.
            if (directory == null || string.IsNullOrWhiteSpace(itemName))
            {
                return;
            }

            var param = new LoadItemByNameTaskParams(itemName, dontLoadSimpleItems, forceDirectoryLoadOnly);

            var task = new ScheduledTask(directory, OperationType.LoadDirectoryItemByName, hwnd, null, null, param, token, requestTime);
            ExecuteSyncTaskOnSTAThread(task);
        }

        /// <summary>
        /// Loads a single <see cref="ALLATO.FileSystem.Core.CoreFileSystemItemBase"/> instance from given
        /// <paramref name="itemName"/> into the <paramref name="directory"/> and updates it's content using
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> .
        /// </summary>
        /// <param name="directory">
        /// The directory which content needs to be updated with the found item. If <c>null</c> returns
        /// immediately.
        /// </param>
        /// <param name="itemName">
        /// The name of the item [Desktop parsing name]. If <c>null</c> or empty returns immediately.
        /// </param>
        /// <param name="dontLoadSimpleItems">
        /// if set to <c>true</c> each directory in the chain will only be loaded if it exists (in cache or
        /// in disk) otherwise it won't.
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="LoadItemByName"/> scheduled task.
        /// </param>
        /// <param name="token">
        /// The cancel token.
        /// </param>
        /// <param name="forceDirectoryLoadOnly">
        /// if set to <c>true</c> forces the item to be loaded as <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/>;
        /// if <c>false</c> forces the item to be loaded as <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/>. If <c>null</c>
        /// it will use [<see cref="ALLATO.FileSystem.Core.CoreFileSystemFile.IsContainerType"/> And !<see cref="ALLATO.FileSystem.Core.CoreFileSystemFile.IsFileType"/>]
        /// <see cref="ScheduledTask.CustomParam"/> for <see cref="LoadItemByName"/> scheduled task.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="LoadItemByName"/> scheduled task.
        /// </param>
        public IExtendedAsyncResult BeginLoadItemByName(CoreFileSystemDirectory directory, string itemName,
                                                        bool dontLoadSimpleItems, IntPtr hwnd, CancellationToken token,
                                                        bool? forceDirectoryLoadOnly, DateTime? requestTime = null)
        {
            if (directory == null || string.IsNullOrWhiteSpace(itemName))
            {
                return null;
            }

            var param = new LoadItemByNameTaskParams(itemName, dontLoadSimpleItems, forceDirectoryLoadOnly);

            var task = new ScheduledTask(directory, OperationType.LoadDirectoryItemByName, hwnd, null, null, param, token, requestTime);
            m_dirEnumQueue.Enqueue(task);
            m_dirEnumQueueItemAddedEvent.Set();
            return task;
        }

        #endregion DirEnum Management (File/Directory search)

        #region Item Offline state management(via DirEnum thread)

        /// <summary>
        /// Validates the item it's offline state using HACK code to work around the broken Desktop support.
        /// </summary>
        /// <param name="item">
        /// The item to check. If <c>null</c> returns <c>false</c>.
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="ValidateItemOfflineState"/> scheduled task.
        /// </param>
        /// <param name="token">
        /// The cancellation token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="ValidateItemOfflineState"/> scheduled task.
        /// </param>
        /// <returns>
        /// The result of the offline state validation.
        /// </returns>
        /// <remarks>
        /// This is a synchronous call, returns after job is complete.
        /// </remarks>
        public bool ValidateItemOfflineState(CoreFileSystemItemBase item, IntPtr hwnd, CancellationToken token, DateTime? requestTime)
        {
            // A token that is already cancelled returns false at once, without scheduling.
            if (item == null || token.IsCancellationRequested)
            {
                return false;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.ValidateItemOfflineState, hwnd, token);
            ExecuteSyncTaskOnSTAThread(task);
            // Offline validation is routed to the synchronous item queue, and the result is read
            // as a bool from AsyncState once the wait ends.
            return (task.AsyncState as bool?) ?? false;
        }

        /// <summary>
        /// Validates the item it's offline state using HACK code to work around the broken Desktop support.
        /// </summary>
        /// <param name="item">
        /// The item to check. If <c>null</c> returns immediately.
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="ValidateItemOfflineState"/> scheduled task.
        /// </param>
        /// <param name="token">
        /// The cancellation token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="ValidateItemOfflineState"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        public IExtendedAsyncResult BeginValidateItemOfflineState(CoreFileSystemItemBase item, IntPtr hwnd, CancellationToken token, DateTime? requestTime)
        {
            if (item == null || token.IsCancellationRequested)
            {
                return null;
            }

            var task = new ScheduledTask(requestTime, item, OperationType.ValidateItemOfflineState, hwnd, token);
            m_itemUpdateQueue.Enqueue(task);
            m_itemUpdateQueueItemAddedEvent.Set();
            return task;
        }

        /// <summary>
        /// Ends the <see cref="BeginValidateItemOfflineState"/> waiting for the operation to complete.
        /// </summary>
        /// <param name="result">
        /// The instance returned by <see cref="BeginValidateItemOfflineState"/>. Must not be <c>null</c>.
        /// </param>
        /// <param name="timeOut">
        /// The time (ms.) or -1 to wait for to validate the item.
        /// </param>
        /// <returns>
        /// The <see cref="Nullable"/> instance that either contains the status for the operation or is
        /// empty when the operation got cancelled or timed-out.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The IExtendedAsyncResult was not obtained by a call to <see cref="BeginValidateItemOfflineState"/>.
        /// </exception>
        public bool? EndValidateItemOfflineState(IExtendedAsyncResult result, int timeOut = Timeout.Infinite)
        {
            var task = result as ScheduledTask;
            if ((task == null) || (task.Type != OperationType.ValidateItemOfflineState))
            {
                throw new ArgumentException("Invalid AsyncResult given", "result");
            }

            // A task already cancelled gives null right away, without waiting.
            if (task.IsCancelled)
            {
                return null;
            }

            // The wait is limited by timeOut in milliseconds, or unbounded with Timeout.Infinite
            // (-1). A timeout returns null.
            if (task.WaitOne(timeOut))
            {
                return task.AsyncState as bool?;
            }

            return null;
        }

        #endregion Item Offline state management(via DirEnum thread)

        #region Item location from path probing(DirEnum and SyncExec)

        /// <summary>
        /// Gets the <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/> from a given path and updates
        /// it's content.
        /// </summary>
        /// <remarks>
        /// This is a synchronous call, returns after job is complete.
        /// </remarks>
        /// <param name="directoryToStart">
        /// The directory to considerer as starting point. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="path">
        /// The path. [Desktop path, not FileSystem]
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="GetDir"/> scheduled task.
        /// </param>
        /// <param name="cachedOnly">
        /// if set to <c>true</c> only cached items are used.
        /// </param>
        /// <param name="loadOnlyExistingItems">
        /// if set to <c>false</c> loads each directory in the chain as needed, if set to <c>true</c> it will
        /// not explicitly load deeper directories in the chain for you.
        /// </param>
        /// <param name="isFileSystemPath">
        /// <c>true</c> if the path given is actually a FileSystem path(not desktop), <c>false</c> otherwise.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="GetDir"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/> The directory the given <paramref name="path"/> points to.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// argument is not a valid FileSystem Path.
        /// </exception>
        public CoreFileSystemDirectory GetDir(CoreFileSystemDirectory directoryToStart, string path, IntPtr hwnd, bool cachedOnly,
                                              bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken cancelToken, DateTime? requestTime = null)
        {
            return GetItem(directoryToStart, path, hwnd, cachedOnly, loadOnlyExistingItems, isFileSystemPath, true, cancelToken, requestTime) as
                   CoreFileSystemDirectory;
        }

        /// <summary>
        /// Gets the <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/> from a given path and updates
        /// it's content.
        /// </summary>
        /// <remarks>
        /// This is a synchronous call, returns after job is complete.
        /// </remarks>
        /// <param name="directoryToStart">
        /// The directory to considerer as starting point. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="path">
        /// The path. [Desktop path, not FileSystem]
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="GetFile"/> scheduled task.
        /// </param>
        /// <param name="cachedOnly">
        /// if set to <c>true</c> only cached items are used.
        /// </param>
        /// <param name="loadOnlyExistingItems">
        /// if set to <c>false</c> loads each directory in the chain as needed, if set to <c>true</c> it will
        /// not explicitly load deeper directories in the chain for you.
        /// </param>
        /// <param name="isFileSystemPath">
        /// <c>true</c> if the path given is actually a FileSystem path(not desktop), <c>false</c> otherwise.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="GetFile"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/> The file the given <paramref name="path"/> points to.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// argument is not a valid FileSystem Path.
        /// </exception>
        public CoreFileSystemFile GetFile(CoreFileSystemDirectory directoryToStart, string path, IntPtr hwnd, bool cachedOnly,
                                              bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken cancelToken, DateTime? requestTime = null)
        {
            return GetItem(directoryToStart, path, hwnd, cachedOnly, loadOnlyExistingItems, isFileSystemPath, false, cancelToken, requestTime) as
                   CoreFileSystemFile;
        }

        /// <summary>
        /// Gets the <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/> from a given path and updates
        /// it's content using <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> technique.
        /// </summary>
        /// <param name="directoryToStart">
        /// The directory to considerer as starting point. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="path">
        /// The path. [Desktop path, not FileSystem]
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="BeginGetFile"/> scheduled task.
        /// </param>
        /// <param name="cachedOnly">
        /// if set to <c>true</c> only cached items are used.
        /// </param>
        /// <param name="loadOnlyExistingItems">
        /// if set to <c>false</c> loads each directory in the chain as needed, if set to <c>true</c> it will
        /// not explicitly load deeper directories in the chain for you.
        /// </param>
        /// <param name="isFileSystemPath">
        /// <c>true</c> if the path given is actually a FileSystem path(not desktop), <c>false</c> otherwise.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="BeginGetFile"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// argument is not a valid FileSystem Path.
        /// </exception>
        public IExtendedAsyncResult BeginGetFile(CoreFileSystemDirectory directoryToStart, string path, IntPtr hwnd, bool cachedOnly,
                                                 bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken cancelToken, DateTime? requestTime = null)
        {
            return BeginGetItem(directoryToStart, path, hwnd, cachedOnly, loadOnlyExistingItems, isFileSystemPath, false, cancelToken, requestTime);
        }

        /// <summary>
        /// Gets the <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/> from a given path and updates
        /// it's content using <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> technique.
        /// </summary>
        /// <param name="directoryToStart">
        /// The directory to considerer as starting point. If <c>null</c> returns <c>null</c>.
        /// </param>
        /// <param name="path">
        /// The path. [Desktop path, not FileSystem]
        /// </param>
        /// <param name="hwnd">
        /// The <see cref="ScheduledTask.HWND"/> for <see cref="BeginGetDir"/> scheduled task.
        /// </param>
        /// <param name="cachedOnly">
        /// if set to <c>true</c> only cached items are used.
        /// </param>
        /// <param name="loadOnlyExistingItems">
        /// if set to <c>false</c> loads each directory in the chain as needed, if set to <c>true</c> it will
        /// not explicitly load deeper directories in the chain for you.
        /// </param>
        /// <param name="isFileSystemPath">
        /// <c>true</c> if the path given is actually a FileSystem path(not desktop), <c>false</c> otherwise.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <param name="requestTime">
        /// The <see cref="ScheduledTask.RequestTime"/> for <see cref="BeginGetDir"/> scheduled task.
        /// </param>
        /// <returns>
        /// <see cref="T:ALLATO.FileSystem.Core.IExtendedAsyncResult"/> the interface to wait for this operation.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// argument is not a valid FileSystem Path.
        /// </exception>
        public IExtendedAsyncResult BeginGetDir(CoreFileSystemDirectory directoryToStart, string path, IntPtr hwnd, bool cachedOnly,
                                                bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken cancelToken, DateTime? requestTime = null)
        {
            return BeginGetItem(directoryToStart, path, hwnd, cachedOnly, loadOnlyExistingItems, isFileSystemPath, true, cancelToken, requestTime);
        }

        /// <summary>
        /// Ends the <see cref="BeginGetDir"/> waiting for the operation to complete.
        /// </summary>
        /// <param name="result">
        /// The instance returned by <see cref="BeginGetDir"/>. Must not be <c>null</c>.
        /// </param>
        /// <param name="dir">
        /// Will contain the <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/> on success or if the
        /// operation was not completed (Cancelled or timed-out) will contain <c>null</c>.
        /// </param>
        /// <param name="timeOut">
        /// The time (ms.) or -1 to wait for to find the directory.
        /// </param>
        /// <returns>
        /// <c>true</c> when the <paramref name="result"/> contains the <see cref="ALLATO.FileSystem.Core.CoreFileSystemDirectory"/>
        /// instance,false otherwise.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The <paramref name="result"/> was not obtained by a call to <see cref="BeginGetDir"/>.
        /// </exception>
        public bool EndGetDir(IExtendedAsyncResult result, out CoreFileSystemDirectory dir, int timeOut = Timeout.Infinite)
        {
            dir = null;
            CoreFileSystemItemBase item;

            // true means the task finished waiting in time. dir can still be null if the lookup
            // found nothing or the result was not a directory.
            if (EndGetItem(result, out item, true, timeOut))
            {
                dir = item as CoreFileSystemDirectory;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ends the <see cref="BeginGetFile"/> waiting for the operation to complete.
        /// </summary>
        /// <param name="result">
        /// The instance returned by <see cref="BeginGetFile"/>. Must not be <c>null</c>.
        /// </param>
        /// <param name="file">
        /// Will contain the <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/> on success or if the
        /// operation was not completed (Cancelled or timed-out) will contain <c>null</c>.
        /// </param>
        /// <param name="timeOut">
        /// The time (ms.) or -1 to wait for to find the file.
        /// </param>
        /// <returns>
        /// <c>true</c> when the <paramref name="result"/> contains the <see cref="ALLATO.FileSystem.Core.CoreFileSystemFile"/>
        /// instance,false otherwise.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The <paramref name="result"/> was not obtained by a call to <see cref="BeginGetFile"/>.
        /// </exception>
        public bool EndGetFile(IExtendedAsyncResult result, out CoreFileSystemFile file, int timeOut = Timeout.Infinite)
        {
            file = null;
            CoreFileSystemItemBase item;

            // true means the task finished waiting in time. file can still be null if the lookup
            // found nothing or the result was not a file.
            if (EndGetItem(result, out item, false, timeOut))
            {
                file = item as CoreFileSystemFile;
                return true;
            }

            return false;
        }

        private CoreFileSystemItemBase GetItem(CoreFileSystemDirectory directoryToStart, string path, IntPtr hwnd, bool cachedOnly,
                                               bool loadOnlyExistingItems, bool isFileSystemPath, bool directory, CancellationToken cancelToken,
                                               DateTime? requestTime)
        {
            // Path validation runs before the null check on directoryToStart, so an invalid
            // file-system path throws even when there is no start directory.
            if (isFileSystemPath && !Utilities.IsFileSystemPathValid(path))
            {
                throw new ArgumentException("Invalid path", "path");
            }

            if (directoryToStart == null)
            {
                return null;
            }

            var param = new GetItemByPathTaskParams(path, cachedOnly, loadOnlyExistingItems, isFileSystemPath, directoryToStart);

            // Path tasks carry no item. Their start directory and options travel in CustomParam.
            var task = new ScheduledTask(null, directory ? OperationType.GetDirectoryFromPath : OperationType.GetFileFromPath, hwnd,
                                         null, null, param, cancelToken, requestTime);
            // A cached-only lookup runs inline on the caller's thread instead of being queued.
            if (cachedOnly)
            {
                ProcessScheduledTask(task, CancellationToken.None);
            }
            else
            {
                ExecuteSyncTaskOnSTAThread(task);
            }

            return task.AsyncState as CoreFileSystemItemBase;
        }

        private IExtendedAsyncResult BeginGetItem(CoreFileSystemDirectory directoryToStart, string path, IntPtr hwnd, bool cachedOnly,
                                                  bool loadOnlyExistingItems, bool isFileSystemPath, bool directory, CancellationToken cancelToken,
                                                  DateTime? requestTime)
        {
            if (isFileSystemPath && !Utilities.IsFileSystemPathValid(path))
            {
                throw new ArgumentException("Invalid path", "path");
            }

            if (directoryToStart == null)
            {
                return null;
            }

            var param = new GetItemByPathTaskParams(path, cachedOnly, loadOnlyExistingItems, isFileSystemPath, directoryToStart);

            var task = new ScheduledTask(null, directory ? OperationType.GetDirectoryFromPath : OperationType.GetFileFromPath, hwnd,
                                         null, null, param, cancelToken, requestTime);
            // An asynchronous path lookup always goes to the regular directory queue, even when
            // cachedOnly is set.
            m_dirEnumQueue.Enqueue(task);
            m_dirEnumQueueItemAddedEvent.Set();
            return task;
        }

        private bool EndGetItem(IExtendedAsyncResult result, out CoreFileSystemItemBase item, bool directory, int timeOut = Timeout.Infinite)
        {
            var task                = result as ScheduledTask;
            var operationDir        = directory ? OperationType.GetDirectoryFromPath : OperationType.GetFileFromPath;
            if ((task == null) || (task.Type != operationDir))
            {
                throw new ArgumentException("Invalid AsyncResult given", "result");
            }

            // A timeout leaves item null and returns false. A completed task returns true with
            // whatever the lookup stored.
            if (task.WaitOne(timeOut))
            {
                item = task.AsyncState as CoreFileSystemItemBase;
                return true;
            }

            item = null;
            return false;
        }

        #endregion Item location from path probing(SyncExec)

        // Private Methods 

        private static void ProcessTasksThreadFunct(object threadInstructions)
        {
            // A thread started without valid parameters logs, asserts in debug and exits at once.
            var starterParams = threadInstructions as QueueProcessorThreadStartParams;
            FileSystemLog.LogLine("Starting Queue Processor Thread : {0} [{1}]", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
            try
            {
                if (starterParams == null)
                {
                    FileSystemLog.LogLineAndDebugFail("Invalid Queue Processor Thread Start Params: {0} [{1}]", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                    return;
                }

                RunProcessTasksThreadLoop(starterParams);
            }
            finally
            {
                FileSystemLog.LogLine("Stopping Queue Processor Thread : {0} [{1}]", 
                                      Thread.CurrentThread.Name, 
                                      Thread.CurrentThread.ManagedThreadId);

                // A helper unregisters itself however it exits, which frees a slot under the
                // helper cap.
                if (starterParams != null && starterParams.IsHelperThreadOnly && starterParams.Parent != null)
                {
                    starterParams.Parent.RemoveHelperThread(Thread.CurrentThread);
                }
            }
        }

        /// <summary>
        /// This is the main loop of a permanent queue thread. It wakes on stop, on new work, or
        /// after TIME_BEFORE_TAKING_OTHER_JOBS (300 ms) of quiet, and then takes work from the
        /// other queues. Helper threads skip the loop: they drain their queue once and exit.
        /// </summary>
        private static void RunProcessTasksThreadLoop(QueueProcessorThreadStartParams startParams)
        {
            var queue        = startParams.MainQueue;
            var newTaskEvent = startParams.MainQueueItemAddedEvent;
            if ((queue == null) || (newTaskEvent == null))
            {
                FileSystemLog.LogLineAndDebugFail("Invalid Queue Processor Thread Start Params: {0} [{1}]", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
                return;
            }

            if (startParams.IsHelperThreadOnly)
            {
                ProcessQueueJobs(startParams);
                return;
            }

            var fallBackQueues = startParams.FallBackQueues;
            var hasFallBackQueues = (fallBackQueues != null && fallBackQueues.Length > 0);

            // STOP_FLAG == 0 NewTask_FLAG == 1
            var waiters = new WaitHandle[] { startParams.StopThreadToken.WaitHandle, newTaskEvent };
            // The order of the waiters array matters. WaitAny returns the lowest signalled index,
            // so a stop request at index 0 wins over pending work at index 1.
            while (true)
            {
                // With no fallback queues there is nothing to take, so the thread sleeps until
                // signalled instead of waking every 300 ms.
                var waitTimeOut = hasFallBackQueues ? TIME_BEFORE_TAKING_OTHER_JOBS : Timeout.Infinite;
                var waitResult = WaitHandle.WaitAny(waiters, waitTimeOut);

                // The token is checked again so that a thread woken by new work still exits
                // promptly once stopping has begun.
                if ((waitResult == 0) || (startParams.StopThreadToken.IsCancellationRequested))
                {
                    return;
                }

                if (waitResult == 1)
                {
                    // The event is reset before draining, not after. An item enqueued while the
                    // queue is being drained sets the event again, and the next WaitAny picks it
                    // up. Resetting after draining could lose that signal and leave the item
                    // waiting.
                    newTaskEvent.Reset();
                    ProcessQueueJobs(startParams);
                }
                else if (waitResult == WaitHandle.WaitTimeout)
                {
                    //can go to work while the other threads work, if no new jobs arrive "soon"
                    if (hasFallBackQueues)
                    {
                        StealJobsFromIdleQueues(startParams);
                    }
                }
                else
                {
                    FileSystemLog.LogLineAndDebugFail("Invalid Queue Processor Wait handle return value = {2} : {0} [{1}]", Thread.CurrentThread.Name,  Thread.CurrentThread.ManagedThreadId, waitResult);
                }
            }
        }

        /// <summary>
        /// This runs when the thread's own queue has been quiet for 300 ms. It drains the fallback
        /// queues in their listed order. It stops as soon as its own main queue has items, so its
        /// own work keeps priority. Each taken task is timed the same way as own-queue work, so a
        /// long task can spawn helpers for the main queue.
        /// </summary>
        private static void StealJobsFromIdleQueues(QueueProcessorThreadStartParams startParams)
        {
            var fallBackQueues   = startParams.FallBackQueues;
            var mainPriorityQueue      = startParams.MainQueue;
            Timer tmrHelperThreadSpawn = null;

            try
            {
                //For the threads that "sneak" execution time from the queue need a timer to stop the thread for
                //a while so the task can be executed within a [default or given] period of time so others can
                //take it
                var args             = new TimerCallbackArgs(QueueProcessorThreadStartParams.HelperThreadStartParams(startParams),
                                                             Thread.CurrentThread.Name + " Helper",
                                                             startParams.StopThreadToken);
                // The timer is created stopped (Infinite, Infinite). It is armed only around each
                // task, so it can fire only while a task is running.
                tmrHelperThreadSpawn = new Timer(ThreadManagementTimerTick, args, Timeout.Infinite, Timeout.Infinite);
                foreach (var singleQueue in from queue in fallBackQueues where queue != null select queue)
                {
                    // This is checked before each fallback queue so the thread returns to its own
                    // work instead of starting on another queue.
                    if ((mainPriorityQueue != null) && (mainPriorityQueue.Count > 0))
                    {
                        break; // new work has arrived in main queue
                    }
                    ScheduledTask task;
                    while (singleQueue.TryDequeue(out task))
                    {
                        //Helper thread will spawn a new helper thread after 2 seconds
                        //and if that new another after 3 seconds.
                        try
                        {
                            // The timer is armed for this task: the first tick comes after 2000
                            // ms, then every 3000 ms while the task runs. Each tick may add one
                            // helper for the main queue, up to m_maxHelpersThreadCount.
                            tmrHelperThreadSpawn.Change(TIME_BEFORE_SPAWNING_HELPER_THREAD,
                                                        TIME_BEFORE_SPAWNING_NEXT_HELPER_THREADS);
                        }
                        catch (Exception ex)
                        {
                            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.FileSystem, "StealJobsFromIdleQueues: Unable to change the timer: " + ex);
                        }

                        ProcessScheduledTask(task, startParams.StopThreadToken);

                        //if the processed task was completed fast, do NOT spawn any
                        //helper threads Set timer to infinity again.
                        try
                        {
                            // The timer is disarmed as soon as the task ends. A task that finishes
                            // within 2 s therefore never causes a helper thread.
                            tmrHelperThreadSpawn.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                        catch (Exception ex)
                        {
                            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.FileSystem, "StealJobsFromIdleQueues: Unable to set the timer to +inf: " + ex);
                        }

                        // This is checked after every task, so a thread taking other queues' work
                        // gives up after at most one task once its own queue has items.
                        if ((mainPriorityQueue != null) && (mainPriorityQueue.Count > 0))
                        {
                            return; // new work has arrived in main queue
                        }
                    }
                }
            }
            finally
            {
                // The timer is disposed on every exit path, including break, return and
                // exceptions, so no tick can fire after this method ends.
                if (tmrHelperThreadSpawn != null)
                {
                    try
                    {
                        tmrHelperThreadSpawn.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.FileSystem, "StealJobsFromIdleQueues: Unable to dispose the timer: " + ex);
                    }
                }
            }
        }

        /// <summary>
        /// This drains the main queue until it is empty. Only permanent threads get a spawn timer.
        /// Helper threads never create one, so a helper cannot start further helpers.
        /// </summary>
        private static void ProcessQueueJobs(QueueProcessorThreadStartParams startParams)
        {
            var mainQueue = startParams.MainQueue;
            if (mainQueue == null)
            {
                return;
            }

            Timer tmrHelperThreadSpawn = null;
            try
            {
                if (!startParams.IsHelperThreadOnly)
                {
                    //For the threads that "sneak" execution time from the queue need a timer to stop the thread for
                    //a while so the task can be executed within a [default or given] period of time so others can
                    //take it
                    var args = new TimerCallbackArgs(QueueProcessorThreadStartParams.HelperThreadStartParams(startParams),
                                                     Thread.CurrentThread.Name + " Helper",
                                                     startParams.StopThreadToken);
                    tmrHelperThreadSpawn = new Timer(ThreadManagementTimerTick, args, Timeout.Infinite, Timeout.Infinite);
                }

                ScheduledTask task;
                // TryDequeue hands each task to exactly one of the threads sharing this queue,
                // including helpers and threads taking other queues' work.
                while (mainQueue.TryDequeue(out task))
                {
                    if (tmrHelperThreadSpawn != null)
                    {
                        //Helper thread will spawn a new helper thread after 2 seconds
                        //and if that new another after 3 seconds.
                        tmrHelperThreadSpawn.Change(TIME_BEFORE_SPAWNING_HELPER_THREAD,
                                                    TIME_BEFORE_SPAWNING_NEXT_HELPER_THREADS);
                    }

                    ProcessScheduledTask(task, startParams.StopThreadToken);

                    if (tmrHelperThreadSpawn != null)
                    {
                        //if the processed task was completed fast, do NOT spawn any
                        //helper threads Set timer to infinity again.
                        tmrHelperThreadSpawn.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            finally
            {
                if (tmrHelperThreadSpawn != null)
                {
                    tmrHelperThreadSpawn.Dispose();
                }
            }
        }

        /// <summary>
        /// Every task passes through this method, whichever thread runs it. A task that is already
        /// executing or completed, or that is reached after the scheduler has stopped, is skipped.
        /// When the scheduler has stopped, the task is left as it is.
        /// </summary>
        private static void ProcessScheduledTask(ScheduledTask task, CancellationToken cancelToken)
        {
            if ((task == null) || task.IsExecuting || cancelToken.IsCancellationRequested || task.IsCompleted)
            {
                return;
            }

            // A task cancelled before it starts is marked completed without running, so anyone
            // waiting on it is released.
            if (task.IsCancelled && !task.IsCompleted)
            {
                task.IsCompleted = true;
                return;
            }

            // This is set before work begins. The guard above then keeps a second path from
            // running the same task, and the flag appears in the slow-task warning.
            task.IsExecuting = true;
            try
            {
                // The linked token ends the work when either the scheduler stops or the caller
                // cancels the task.
                using (var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, task.CancellationToken))
                {
                    // All three groups are offered every task. Each group checks task.Type and
                    // returns if it does not apply, so a task runs only the groups matching its
                    // flags.
                    ProcessGetItemFromPathTaskGroup(task, cancelSource.Token);
                    ProcessDirectoryContentTaskGroup(task, cancelSource.Token);
                    ProcessItemRelatedTaskGroup(task, cancelSource.Token);
                }
            }
            catch (Exception ex)
            {
                FileSystemLog.LogLineAndDebugFail("ERROR: {0} in ProcessTask {1}. Task execution failed.", ex.ToString(), ex.Message);
                // The exception replaces the result in AsyncState. Callers that cast AsyncState to
                // their expected type see the exception object instead.
                task.AsyncState = ex;
            }
            finally
            {
                // Completion is set in finally, so a failing task is still marked completed and
                // its waiters are released.
                task.IsCompleted = true;
            }
        }

        private static void ProcessGetItemFromPathTaskGroup(ScheduledTask task, CancellationToken tokenToBeUsedFurther)
        {
            // This group applies only to path lookups. Other task types pass through.
            if ((task.Type & (OperationType.GetFileFromPath | OperationType.GetDirectoryFromPath)) == 0)
            {
                return;
            }

            var getFromPathParams = task.CustomParam as GetItemByPathTaskParams;
            if (getFromPathParams == null)
            {
                return;
            }

            // The directory flag is tested first. If both path flags are set, the lookup is done
            // as a directory.
            if (((task.Type & OperationType.GetDirectoryFromPath) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
            {
                task.AsyncState = GetItemFromPathTaskExecute(getFromPathParams.DirToStartWith, getFromPathParams.Path,
                                                             task.HWND, getFromPathParams.CachedOnly,
                                                             getFromPathParams.DontLoadSimpleItems, getFromPathParams.IsFileSystemPath, 
                                                             tokenToBeUsedFurther, true);
            }
            else if (((task.Type & OperationType.GetFileFromPath) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
            {
                task.AsyncState = GetItemFromPathTaskExecute(getFromPathParams.DirToStartWith, getFromPathParams.Path,
                                                             task.HWND, getFromPathParams.CachedOnly,
                                                             getFromPathParams.DontLoadSimpleItems, getFromPathParams.IsFileSystemPath, 
                                                             tokenToBeUsedFurther, false);
            }
        }

        private static void ProcessDirectoryContentTaskGroup(ScheduledTask task, CancellationToken tokenToBeUsedFurther)
        {
            // EnemerateDirectoryContents is used as a mask of the enumeration flags. An exact
            // match selects the full refresh. A partial match selects the files-only or
            // subdirectories-only reload.
            if (((task.Type & OperationType.EnemerateDirectoryContents) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
            {
                var directory = task.Item as CoreFileSystemDirectory;
                if (directory == null)
                {
                    FileSystemLog.LogLineAndDebugFail("ERROR : Null directory in process directory content group");
                    return;
                }

                if (((task.Type & OperationType.EnemerateDirectoryContents) == OperationType.EnemerateDirectoryContents) &&
                    (!tokenToBeUsedFurther.IsCancellationRequested))
                {
                    var taskParam = task.CustomParam;
                    // task.CustomParam is passed through unchanged. For enumeration tasks it holds
                    // the caller's token object from EnumerateDirectory or
                    // BeginEnumerateDirectory.
                    directory.InternalUseOnlyRefreshContents(taskParam, task.HWND, tokenToBeUsedFurther, task.RequestTime);
                }
                else if (((task.Type & OperationType.EnumerateDirectoryFiles) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
                {
                    var taskParam = task.CustomParam;
                    directory.InternalUseOnlyReloadFiles(taskParam, task.HWND, tokenToBeUsedFurther, task.RequestTime);
                }
                else if (((task.Type & OperationType.EnumerateDirectorySubDirs) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
                {
                    var taskParam = task.CustomParam;
                    directory.InternalUseOnlyReloadDirectories(taskParam, task.HWND, tokenToBeUsedFurther, task.RequestTime);
                }
            }

            if (((task.Type & OperationType.LoadDirectoryItemByName) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
            {
                var directory = task.Item as CoreFileSystemDirectory;
                if (directory == null)
                {
                    FileSystemLog.LogLineAndDebugFail("ERROR : Null directory in process directory content group");
                    return;
                }

                // A CustomParam of any other type leaves a load-by-name task as a no-op that still
                // completes.
                var param = task.CustomParam as LoadItemByNameTaskParams;
                if (param != null)
                {
                    directory.InternalUseOnlyLoadItemByName(param.ParsingName, param.DontLoadNonExistingItems, task.HWND,
                                                            tokenToBeUsedFurther, param.ForceDirectoryLoadOnly);
                }
            }
        }

        /// <summary>
        /// This handles item-level operations. It requires task.Item, which the path lookup tasks
        /// leave null, so those tasks always pass through here.
        /// </summary>
        private static void ProcessItemRelatedTaskGroup(ScheduledTask task, CancellationToken tokenToBeUsedFurther)
        {
            var item = task.Item;
            if (item == null)
            {
                return;
            }

            if (((task.Type & OperationType.RefreshItem) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
            {
                // An exact RefreshItem match does a full refresh. The other branches handle a
                // partial overlap with the RefreshItem bits.
                if (((task.Type & OperationType.RefreshItem) == OperationType.RefreshItem) &&
                    (!tokenToBeUsedFurther.IsCancellationRequested))
                {
                    item.InternalUseOnlyRefreshItem(tokenToBeUsedFurther, task.RequestTime);
                }
                else if (((task.Type & OperationType.LoadAttributes) != 0) &&
                         (!tokenToBeUsedFurther.IsCancellationRequested))
                {
                    item.InternalUseOnlyLoadAttributes(task.RequestTime);
                }
                else if (((task.Type & OperationType.LoadNames) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
                {
                    item.InternalUseOnlyLoadNames(tokenToBeUsedFurther, task.RequestTime);
                }
            }

            if (((task.Type & OperationType.ValidateItemOfflineState) != 0) && (!tokenToBeUsedFurther.IsCancellationRequested))
            {
                // The result is stored in AsyncState, which ValidateItemOfflineState and
                // EndValidateItemOfflineState read as a bool.
                task.AsyncState = item.InternalUseOnlyValidateOfflineState(task.HWND, tokenToBeUsedFurther);
            }
        }

        /// <summary>
        /// This resolves a path starting from dirToStart. For a file-system path, it climbs through
        /// parents until one contains the path, then fetches the last name from there. For a
        /// desktop path, it descends one split segment at a time and fetches the last segment as
        /// the item. It returns null when the name is empty, a step fails, or cancellation ends the
        /// walk.
        /// </summary>
        private static ICoreFileSystemItem GetItemFromPathTaskExecute(CoreFileSystemDirectory dirToStart, string path, IntPtr hwnd, bool cachedOnly,
                                                                      bool loadOnlyExistingItems, bool isFileSystemPath, CancellationToken cancelToken,
                                                                      bool directory)
        {
            try
            {
                var name = string.Empty;
                
                // A file-system file path takes its name from the file-name part. Directory paths
                // and desktop paths take their last item name instead.
                if (isFileSystemPath && !directory)
                {
                    name = Utilities.GetFileName(path);
                }
                else
                {
                    name = Utilities.GetLastItemNameFromPath(path);
                }

                // An empty or whitespace last name, such as a bare root, gives null rather than a
                // lookup.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return null;
                }

                ICoreFileSystemDirectory currentDir = dirToStart;
                if (isFileSystemPath)
                {
                    do
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }
                        // Once currentDir contains the path, the item is fetched directly by name.
                        // The !cachedOnly argument means that cached-only lookups never load from
                        // disk.
                        if (currentDir.IsParentTo(path, true))
                        {
                            return directory ? currentDir.GetDirectoryByParsingName(name, hwnd, !cachedOnly, loadOnlyExistingItems, cancelToken) :
                                               currentDir.GetFileByParsingName(name, hwnd, !cachedOnly, loadOnlyExistingItems, cancelToken);
                        }

                        // This moves to the next directory in the chain toward the path. A null
                        // result ends the loop, and the method returns null.
                        currentDir = ((CoreFileSystemDirectory)currentDir).InternalUseOnlyGetParentTo(path, !cachedOnly, loadOnlyExistingItems, hwnd, cancelToken);
                    }
                    while (currentDir != null);
                }
                else
                {
                    var splitName = Utilities.SplitPath(path);

                    for (var i = 0; i < splitName.Length; i++)
                    {
                        if (currentDir == null)
                        {
                            break;
                        }

                        // Only the final segment is fetched as a file or directory. Each earlier
                        // segment must resolve to a directory, or the walk ends at null.
                        if (i == splitName.Length - 1)
                        {
                            return directory ? currentDir.GetDirectoryByParsingName(splitName[i], hwnd, !cachedOnly, loadOnlyExistingItems, cancelToken) :
                                               currentDir.GetFileByParsingName(splitName[i], hwnd, !cachedOnly, loadOnlyExistingItems, cancelToken);
                        }

                        currentDir = currentDir.GetDirectoryByParsingName(splitName[i], hwnd, !cachedOnly, loadOnlyExistingItems, cancelToken);
                    }
                }
            }
            catch (Exception ex)
            {

                FileSystemLog.LogLineAndDebugFail("ERROR: {0} in GetItemFromPath.{1} .path  {2} ({3})", ex.ToString(), ex.Message, path, isFileSystemPath);
                // The exception is logged and rethrown. ProcessScheduledTask then stores it in
                // AsyncState.
                throw;
            }

            return null;
        }

        /// <summary>
        /// This runs on a timer thread while a long task is executing. It adds a helper only while
        /// the scheduler is running and the main queue still holds waiting tasks. Ticks that find
        /// an empty queue do nothing.
        /// </summary>
        private static void ThreadManagementTimerTick(object timerCallbackArgs)
        {
            var args = timerCallbackArgs as TimerCallbackArgs;
            if (args == null)
            {
                return;
            }

            if (!args.CancelOperationToken.IsCancellationRequested && args.StartParams.MainQueue != null 
                && args.StartParams.MainQueue.Count > 0 && args.StartParams.Parent != null)
            {
                args.StartParams.Parent.SpawnHelperThread(args.StartParams, args.NewThreadName);
            }
        }

        /// <summary>
        /// This starts a helper that drains one queue and then exits. The count test caps live
        /// helpers at m_maxHelpersThreadCount. Helpers are keyed by ManagedThreadId so they can
        /// remove themselves on exit.
        /// </summary>
        private void SpawnHelperThread(QueueProcessorThreadStartParams startParameters, string threadName)
        {
            if (startParameters == null)
            {
                return;
            }

            // When the cap is reached, the request is dropped with a warning. A later tick may
            // succeed after a helper has exited.
            if (m_helperThreads.Count >= m_maxHelpersThreadCount)
            {
                FileSystemLog.LogLine("WARNING : Maximum number of helper threads in scheduler reached");
                return;
            }

            var newHelperThread = CreateSchedulerThread(threadName);
            if (m_helperThreads.TryAdd(newHelperThread.ManagedThreadId, newHelperThread))
            {
                // The thread is started only after it is registered, so its removal in
                // ProcessTasksThreadFunct always finds its own entry.
                newHelperThread.Start(startParameters);
            }
        }

        private void RemoveHelperThread(Thread thread)
        {
            if (thread == null)
            {
                return;
            }

            Thread tmp;
            m_helperThreads.TryRemove(thread.ManagedThreadId, out tmp);
        }

        /// <summary>
        /// This runs a synchronous request and blocks until it finishes. A caller already on an STA
        /// thread runs the task inline. Other callers hand it to the synchronous queue for its
        /// type, all of whose threads are STA, and wait. Refresh and offline validation go to the
        /// item queue. Enumeration, load-by-name and path lookups go to the directory queue.
        /// </summary>
        private void ExecuteSyncTaskOnSTAThread(ScheduledTask task)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // When run inline, no scheduler stop token applies. Only the task's own
                // cancellation token can end the work.
                ProcessScheduledTask(task, CancellationToken.None);
            }
            else
            {
                var willWait = false;
                if (((task.Type & OperationType.RefreshItem) != 0) ||
                    ((task.Type & OperationType.ValidateItemOfflineState) != 0))
                {
                    m_synchronousItemUpdateQueue.Enqueue(task);
                    m_synchronousItemUpdateQueueItemAddedEvent.Set();
                    willWait = true;
                }
                else if (((task.Type & OperationType.EnumerateDirectorySubDirs) != 0) ||
                         ((task.Type & OperationType.EnumerateDirectoryFiles) != 0) ||
                         ((task.Type & OperationType.LoadDirectoryItemByName) != 0) ||
                         ((task.Type & OperationType.GetFileFromPath) != 0) ||
                         ((task.Type & OperationType.GetDirectoryFromPath) != 0))
                {
                    m_synchronousDirEnumQueue.Enqueue(task);
                    m_synchronousDirEnumQueueItemAddedEvent.Set();
                    willWait = true;
                }
                if (willWait)
                {
                    //wait for the given task to end in STA thread but check every 
                    //time_before_spawning_helper_thread ms. (this value is a special value
                    //to make use of the action timer, there is no special reason behind it)
                    var loopCount = 0;
                    // The wait has no limit while the scheduler runs. It ends early once the scheduler
                    // has stopped and the task is not executing. Every 2000 ms without completion, a
                    // warning is logged with the total time waited, for example 4000 ms after the
                    // second period.
                    while (!task.WaitOne(TIME_BEFORE_SPAWNING_HELPER_THREAD))
                    {
                        if (m_cancelAllThreadsExecutionSource.IsCancellationRequested && !task.IsExecuting)
                        {
                            break;
                        }

                        FileSystemLog.LogLine("WARNING: Sync task takes more than {0} ms to execute... ({2} - {1})", (++loopCount) * TIME_BEFORE_SPAWNING_HELPER_THREAD, task.IsExecuting.ToString(), task.Type.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// All scheduler threads are STA and background threads, so they never keep the process
        /// alive on exit. Synchronous-queue threads are created with AboveNormal priority.
        /// </summary>
        private static Thread CreateSchedulerThread(string threadName, 
                                                    ThreadPriority priority = ThreadPriority.Normal)
        {
            var thread = new Thread(ProcessTasksThreadFunct)
            {
                Name         = threadName,
                IsBackground = true,
                Priority     = priority
            };

            // The apartment must be set before Start. Work queued by ExecuteSyncTaskOnSTAThread
            // relies on running on STA threads.
            thread.SetApartmentState(ApartmentState.STA);

            return thread;
        }

        /// <summary>
        /// This joins one thread for at most argTimeout and logs whether it stopped. A thread that
        /// does not stop in time is left running. Since it is a background thread, it still does
        /// not keep the process alive.
        /// </summary>
        private static void StopThread([CanBeNull] Thread argThread, TimeSpan argTimeout)
        {
            if (null == argThread)
            {
                FileSystemLog.LogLine("Failed fully stop thread : '" + argThread?.Name + "', Thread was NULL");
                return;
            }

            FileSystemLog.LogLine($"Waiting for thread to stop: '{argThread.Name}' Timeout [MS]: {argTimeout.TotalMilliseconds:.}");
            if (false == argThread.Join(argTimeout))
            {
                FileSystemLog.LogLine("Failed fully stop thread : '" + argThread.Name + "'");
                return;
            }

            FileSystemLog.LogLine("Thread stopped            : '" + argThread.Name + "'");
        }
        #endregion Methods 
    }
}
