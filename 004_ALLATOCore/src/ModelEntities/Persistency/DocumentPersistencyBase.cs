/*
 * Keeps an in-memory image document and its SQLite database in step, as a base class that
 * subclasses complete with loading, creating and upgrading. Callers either write synchronously
 * under the dbCommands.SyncObject lock inside a counted transaction, or schedule images, stacks,
 * variants, variant-collection links and image-collection properties onto queues. A dedicated
 * thread, started when State first becomes Loaded, wakes on a signal, takes everything queued in a
 * fixed order and writes each batch in its own transaction. BeginTransaction, Commit and Rollback
 * share one nesting counter, so only the outermost pair touches the database, and RenameList lives
 * for one outermost transaction. OpenDatabase must succeed before any database work, and disposal
 * stops and joins the thread before closing the connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;
using GARTARO.DataCore;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.CatalogBackupHelpers;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.Resources;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.DebugHelpers;
using ALLATO.Framework.IO;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ModelEntities;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities;

using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.Core.Import;
using ALLATO.ModelEntities.Filters;
using static ALLATO.Core.ModelEntities.ModelEntitiesErrors;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    ///     Abstract base for document persistency classes. Introduced in order to have same functionality for
    ///     session and catalog persistency layer.
    /// </summary>
    internal abstract class DocumentPersistencyBase : Disposable, IDocumentPersistency
    {
        /// <summary>
        ///     Delegate used for callbacks when commit errors occur.
        /// </summary>
        /// <param name="error"></param>
        public delegate void CommitErrorHandler(string error);

        /// <summary>
        ///     The persistency state enum.
        /// </summary>
        protected enum PersistencyState
        {
            /// <summary>
            /// Declaration order matters: checks such as State &lt; PersistencyState.Loaded treat
            /// Uninitialized, Initializd, Opened and Error as not loaded, and treat Loaded and
            /// Persisting as loaded.
            /// </summary>
            Uninitialized,
            Initializd,
            Opened,
            Error,
            Loaded,
            Persisting,
        }

        /// <summary>
        ///     Event for when commit fails
        /// </summary>
        public event CommitErrorHandler OnCommitError;

        /// <summary>
        /// Starts with an empty handler, so the persistence thread can raise it with no subscriber.
        /// It is raised on that thread, with null arguments, after each pass of writing and
        /// deleting that ends without an uncaught exception.
        /// </summary>
        public event EventHandler PersistedNewItemsEvent = (sender, args) => { };

        /// <summary>
        /// Raised on the persistence thread with null arguments at the start of every pass, before
        /// the scheduler's items are fetched. Like the event above, it starts with an empty
        /// handler.
        /// </summary>
        public event EventHandler PersistingNewItemsEvent = (sender, args) => { };

        /// <summary>
        ///     Worker used to commit transactions asynchronously.
        /// </summary>
        [NotNull]
        protected readonly BackgroundWorker mBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Its token is handed to the collections-adding factory in the constructor and cancelled
        /// during disposal, so one Cancel call reaches the handler built from it as well as the
        /// pending queries.
        /// </summary>
        [NotNull]
        protected readonly CancellationTokenSource mPersistencyLayerCancelAllPendingRequests = new CancellationTokenSource();

        /// <summary>
        /// Pending database query tasks. A non-zero count makes DatabaseQueriesArePending true, and
        /// the queue is completed for adding during disposal.
        /// </summary>
        [NotNull]
        protected readonly PriorityConcurrentQueue<DatabaseQueryTask> mPendingRequestedDatabaseQueries = new PriorityConcurrentQueue<DatabaseQueryTask>(5);

        /// <summary>
        /// Path of the open database file. It is used to rebuild the connection string when the
        /// read-only flag changes, in IoErr log messages, for the full collection update and to
        /// name and locate the backup.
        /// </summary>
        protected string mDatabasePath = "";

        /// <summary>
        /// Supplies the document name, version info and metadata syncing used while writing. It is
        /// set to null during disposal.
        /// </summary>
        protected IDocumentContentProvider documentContent;
        [CanBeNull]
        protected IPersistentDocument document;
        /// <summary>
        /// Used by OpenDatabase to test whether the database file already exists.
        /// </summary>
        protected IFileServices fileSystemService;
        /// <summary>
        /// Runs every SQL command. Its SyncObject is the lock that serializes all database work in
        /// this class. It is disposed and set to null during disposal.
        /// </summary>
        protected IPersistenceService dbCommands;

        /// <summary>
        /// Filled by AddToRenameDictionary and cleared whenever the outermost transaction begins,
        /// commits or rolls back, so its entries last for one outermost transaction only.
        /// </summary>
        [NotNull] 
        protected readonly Dictionary<long, IImage> RenameList = new Dictionary<long, IImage>();
        /// <summary>
        /// Seconds the persistence thread waits before each pass, so passes are at least this far
        /// apart unless disposal cuts the wait short.
        /// </summary>
        private readonly int m_persistIntervalInSeconds;
        /// <summary>
        /// Manual-reset, so once it is set during disposal every later wait on it returns at once
        /// and the persistence thread cannot block again.
        /// </summary>
        [NotNull] 
        private readonly ManualResetEvent m_isDisposingEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds the latest error text written by SetLastErrorString; each new message replaces the
        /// previous one.
        /// </summary>
        protected string mLastError;
        /// <summary>
        /// Transaction nesting depth. BeginTransaction increments it, and Commit and Rollback
        /// decrement it. Interlocked is used, so the count stays exact across threads.
        /// </summary>
        private int TTSCounter;
        /// <summary>
        /// Set first in ReleaseManagedResources. The persistence thread's loop ends once it sees
        /// this flag.
        /// </summary>
        protected bool Disposing;
        /// <summary>
        /// Created at most once, on the first move to Loaded, and joined during disposal.
        /// </summary>
        private Thread mItemsPersistingThread;
        /// <summary>
        /// Backing field for State. Writing it directly skips the thread start that the property
        /// setter performs.
        /// </summary>
        protected PersistencyState state = PersistencyState.Uninitialized;
        /// <summary>
        /// Holds the images, stacks and variants scheduled for writing or deleting, until the
        /// persistence thread takes them all in one GetItemsToPersistAndDelete call.
        /// </summary>
        protected readonly PersistenceScheduler m_scheduler = new PersistenceScheduler();

		/// <summary>
		///     Queue of image collection properties waiting to be persisted.
		/// </summary>
		[NotNull]
		private readonly QueueSet<ImageCollectionProperties> mPersistImageCollectionPropertiesQueue = new QueueSet<ImageCollectionProperties>();
		/// <summary>
		/// Guards the image-collection properties queue. Both the persistence thread and callers of
		/// SaveImageCollectionProperties and DeleteImageCollectionProperties take it.
		/// </summary>
		[NotNull]
		private readonly object mPersistImageCollectionPropertiesQueueLockObject = new object();

        /// <summary>
        /// Variant-collection links waiting to be inserted. A link whose variant or collection has
        /// no database id yet stays here until a later pass.
        /// </summary>
        [NotNull]
        private readonly QueueSet<IVariantInCollectionLink> mPersistVariantLinksQueue = new QueueSet<IVariantInCollectionLink>();
        [NotNull]
        private readonly object mPersistVariantLinksQueueLockObject = new object();

        /// <summary>
        /// Links waiting to be deleted. A link that is also queued here is dropped from the insert
        /// queue instead of being inserted.
        /// </summary>
        [NotNull]
        private readonly QueueSet<IVariantInCollectionLink> mDeleteVariantLinksQueue = new QueueSet<IVariantInCollectionLink>();
        [NotNull]
        private readonly object mDeleteVariantLinksQueueLockObject = new object();
        /// <summary>
        /// Built once in the constructor from the caller's factory and disposed during disposal.
        /// </summary>
        [NotNull]
        protected readonly ICollectionsAdding mCollectionsAddingHandler;
        protected Task mPerformeDatabaseQueriesTask;

        /// <summary>
        /// Auto-reset, so several Set calls made before the thread wakes collapse into one wake-up.
        /// Everything scheduled in the meantime is taken in that single pass.
        /// </summary>
        [NotNull] 
        private readonly AutoResetEvent mWakeUpPersistNewItemsEvent = new AutoResetEvent(false);

        /// <summary>
        ///     Initializes a new instance of the <see cref="DocumentPersistencyBase" /> class.
        /// </summary>
        /// <param name="argPersistIntervalInSeconds">
        ///     The num of seconds to wait between checks for new items that should be persisted.
        /// </param>
        /// <param name="argCollectionsAddingHandler"> </param>
        public DocumentPersistencyBase(int argPersistIntervalInSeconds, Func<CancellationToken, ICollectionsAdding> argCollectionsAddingHandler)
        {
            m_persistIntervalInSeconds = argPersistIntervalInSeconds;
            // The factory receives the shared cancellation token, so the handler it returns is
            // cancelled when CancelAllPendingRequestedDatabaseQueries runs at disposal.
            mCollectionsAddingHandler = argCollectionsAddingHandler(mPersistencyLayerCancelAllPendingRequests.Token);
        }

        /// <summary>
        /// Moving to Loaded is the only transition with a side effect: it starts the persistence
        /// thread. Setting the current value again does nothing, and leaving Loaded does not stop
        /// the thread.
        /// </summary>
        protected PersistencyState State
        {
            get
            {
                return state;
            }

            set
            {
                if (value != state)
                {
                    state = value;
                    if (value == PersistencyState.Loaded)
                    {
                        StartPersistingAsyncTask();
                    }
                }
            }
        }
		/// <summary>
		/// Refuses, with a debug failure, to start before Loaded. The null check keeps it to one
		/// thread for the object's lifetime, even if State returns to Loaded after a close and
		/// reopen.
		/// </summary>
		private void StartPersistingAsyncTask()
		{
			if (State < PersistencyState.Loaded)
			{
				Log.LogLineAndDebugFail("The task cannot be started if the database is not loaded.");
				return;
			}
			if (mItemsPersistingThread == null)
			{
				// Created with default settings, so it is a foreground thread.
				// ReleaseManagedResources signals it and joins it.
				mItemsPersistingThread = new Thread(PersistNewItemsThreadFunc);
				mItemsPersistingThread.Start();
			}
		}

        /// <summary>
        ///     Gets the version info. Getter only.
        /// </summary>
        public AuthorInfo VersionContentProvider => documentContent.VersionInfo;

        /// <summary>
        ///     Get the database path.
        /// </summary>
        public string DataBasePath => mDatabasePath;

        /// <summary>
        ///     Gets a value indicating whether upgraded.
        /// </summary>
        public bool Upgraded => dbCommands.Upgraded;

        /// <summary>
        ///     Gets a value indicating whether is read only.
        /// </summary>
        public bool IsReadOnly { get; protected set; }

        /// <summary>
        ///     The side car table of the document's database.
        /// </summary>
        internal ISideCarStore SideCarStore => dbCommands;

        /// <summary>
        ///     Persist all known equipments to database.
        /// </summary>
        public abstract DbResult Persist(bool argCommitAsync);

        /// <summary>
        ///     Load the document. Get all the document contents.
        /// </summary>
        public abstract DbResult Load();

        /// <summary>
        ///     The create database.
        /// </summary>
        /// <param name="argDatabasePath">
        ///     The path to the database to create.
        /// </param>
        /// <returns>
        ///     A database result.
        /// </returns>
        protected abstract DbResult CreateDatabase(string argDatabasePath);

        /// <summary>
        ///     The save template.
        /// </summary>
        /// <param name="argTemplatePath">
        ///     The path to the template to save.
        /// </param>
        /// <returns>
        ///     True if the operation succeeds, false otherwise.
        /// </returns>
        public abstract bool SaveTemplate(string argTemplatePath);

        /// <summary>
        ///     The upgrade database.
        /// </summary>
        /// <param name="argDatabasePath">
        ///     The path to the database to migrate.
        /// </param>
        /// <param name="argDocumentMigrationExtraData">
        ///     The document migration extra data.
        /// </param>
        /// <returns>
        ///     A database result.
        /// </returns>
        protected abstract DbResult UpgradeDatabase(string argDatabasePath, DocumentMigrationExtraData argDocumentMigrationExtraData, bool argSkipValidation = false);

        /// <summary>
        ///     Get the last error as a string.
        /// </summary>
        /// <returns>
        ///     The last error.
        /// </returns>
        public abstract string GetLastErrorString();

        public abstract DatabaseSideCarsDataStore FetchSideCars();

        public abstract DbResult LoadFullContentForCollection(ICollection argCollection, IEnumerable<long> argPrioritizedVariantIds, CancellationToken abort);
        protected abstract void FolderCollectionChanged(object argSender, EventArgs argEventArgs);
        protected abstract void ImageFileChanged(object argSender, EventArgs argEventArgs);
        internal abstract DatabasePathLocationDataStore GetPathLocationsStore();
        public abstract DatabasePathLocationDataStore FetchPathLocations();

        /// <summary>
        ///     Opens a database.
        /// </summary>
        /// <param name="databasePath">
        ///     Full path to database to open.
        /// </param>
        /// <param name="createIfNotExisting">
        ///     <b>true</b> to create a new database file at the specified location.
        ///     <b>false</b> to return an error.
        /// </param>
        /// <param name="argDocumentMigrationExtraData">
        ///     The document migration extra data.
        /// </param>
        /// <returns>
        ///     A <see cref="DbResult" />.
        /// </returns>
        public virtual DbResult OpenDatabase(string databasePath, bool createIfNotExisting, DocumentMigrationExtraData argDocumentMigrationExtraData, bool argSkipValidation = false)
        {
            // The whole open, including creation and upgrade, runs under the command lock, so no
            // persistence work can interleave with it.
            lock (dbCommands.SyncObject)
            {
                // Records whether the file was created in this call. That decides further down
                // whether the state becomes Loaded or only Opened.
                bool createDatabase = false;

                // Create the database if it did not already exist:
                if (!fileSystemService.Exists(databasePath))
                {
                    // If the file is missing and creation is not allowed, the method returns
                    // DatabaseNotFound without touching the connection.
                    if (!(createIfNotExisting))
                    {
                        return DbResult.DatabaseNotFound;
                    }
                    else
                    {
                        // database did not exist - create it.
                        DbResult ret = CreateDatabase(databasePath);

                        if (ret == DbResult.Ok)
                        {
                            createDatabase = true;

                            // database created successfully, proceed with normal procedure.
                        }
                        else
                        {
                            // an error occurred while creating the database, return result as is.
                            return ret;
                        }
                    }
                }

                try
                {
                    // Check if we can open it
                    if (dbCommands.IsConnectionOpen())
                    {
                        // An already open connection takes precedence even over a file created
                        // just above. The call returns DataBaseAlreadyOpen and the state is left
                        // unchanged.
                        return DbResult.DataBaseAlreadyOpen;
                    }

                    // Update the Database if it has already existed.
                    DbResult r = UpgradeDatabase(databasePath, argDocumentMigrationExtraData, argSkipValidation);
                    // UpgradeDatabase also runs on a freshly created file. Any result other than
                    // Ok is returned as it is, before any state change.
                    if (r != DbResult.Ok)
                    {
                        return r;
                    }

                    // A new database has nothing to load, so it goes straight to Loaded, which
                    // starts the persistence thread. The document is marked as loaded and dirty,
                    // so document must already be set. An existing database stays at Opened.
                    if (createDatabase)
                    {
                        State = PersistencyState.Loaded;
                        document.IsLoadedFromDatabase = true;
                        ((IPersistencyDataProvider)document).IsDirty = true;
                    }
                    else
                    {
                        State = PersistencyState.Opened;
                    }
                    // The cache size and SelectEntities run for both new and existing files, after
                    // the state has changed.
                    dbCommands.SetupMaxCacheSize(800);

                    dbCommands.SelectEntities();

                    return DbResult.Ok;
                }
                catch (SQLiteException ex)
                {
                    // IoErr is logged with the localized missing-file message and other SQLite
                    // errors with their stack trace. Every SQLite error is rethrown to the caller
                    // after logging.
                    if (ex.ErrorCode == (int)SQLiteErrorCode.IoErr)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, String.Format(I18N.SESSION_CANNOT_SAVE_FILE_MISSING, mDatabasePath) + ex.Message);
                    }
                    else
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, ex.Message + ex.StackTrace);
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure is recorded as the last error, with its stack trace, and
                    // rethrown.
                    SetLastErrorString(ex.Message + ", " + ex.StackTrace);
                    throw;
                }
            }
        }

        /// <summary>
        ///     Kinds of collection rows the commands write; every collection of this version is a regular one.
        /// </summary>
        public enum CollectionType
        {
            Regular
        }

        /// <summary>
        ///     Reopens the connection with or without the read-only flag. A closed database only
        ///     takes the new state; on failure the old connection is opened again.
        /// </summary>
        public bool ChangeReadOnlyState(bool readOnly)
        {
            // Runs under the command lock, so no write is in progress while the connection is
            // closed and reopened.
            lock (dbCommands.SyncObject)
            {
                if (IsReadOnly == readOnly)
                {
                    return true;
                }

                if (!dbCommands.IsConnectionOpen())
                {
                    IsReadOnly = readOnly;
                    return true;
                }

                try
                {
                    // IsReadOnly is updated only after the new connection opens. On failure it
                    // still holds the old flag, which the catch block uses to reopen the previous
                    // connection.
                    dbCommands.CloseConnection();
                    dbCommands.SetConnectionStringAndOpenConnection(ConnectionStringBuilder.BuildConnectionString(mDatabasePath, readOnly));
                    IsReadOnly = readOnly;
                    return true;
                }
                catch (Exception ex)
                {
                    SetLastErrorString(ex.Message);
                    // Reopens only if the failure left the connection closed. If this reopen also
                    // throws, that exception leaves the method.
                    if (!dbCommands.IsConnectionOpen())
                    {
                        dbCommands.SetConnectionStringAndOpenConnection(ConnectionStringBuilder.BuildConnectionString(mDatabasePath, IsReadOnly));
                    }
                    return false;
                }
            }
        }

        /// <summary>
        ///     Close the database
        /// </summary>
        /// <returns>
        ///     A <see cref = "DbResult"/>.
        /// </returns>
        public virtual DbResult CloseDatabase()
        {
            // Closing under the command lock waits for any write in progress. Initializd is below
            // Loaded, so from here on DeleteCollections and PersistCollections return without
            // doing any work.
            lock (dbCommands.SyncObject)
            {
                dbCommands.CloseConnection();
                State = PersistencyState.Initializd;
            }
            return DbResult.Ok;
        }

        /// <summary>
        ///     The clear sqlite command cache.
        /// </summary>
        /// <remarks>
        ///     Note: only usefull for unit testing.
        /// </remarks>
        public void ClearSQLiteCommandsCache()
        {
            dbCommands.ClearSQLiteCommandsCache();
        }

        #region work thread nor SQLite commons

        /// <summary>
        ///     Backgroundworker handler used to allow asynchronous commit
        /// </summary>
        /// <param name="argSender">
        ///     The worker that raised the event.
        /// </param>
        /// <param name="argEventArgs">
        ///     the event information, <see cref="DoWorkEventArgs"/>.
        /// </param>
        protected void BackgroundWorkerDoWork(object argSender, DoWorkEventArgs argEventArgs)
        {
            // Takes the same lock that Commit holds while it calls RunWorkerAsync. This commit
            // therefore cannot start until that call has returned, and it never overlaps a
            // synchronous commit made through Commit.
            lock (mBackgroundWorker)
            {
                try
                {
                    dbCommands.Commit();
                }
                catch (Exception ex)
                {
                    // Failures are reported through OnCommitError instead of being thrown on the
                    // worker thread. With no subscriber, they are dropped.
                    OnCommitError?.Invoke(ex.Message);
                }
            }
        }

        #endregion

        #region Error handling

        /// <summary>
        ///     Emit a log message about the error passed to the method.
        /// </summary>
        /// <param name="argError">
        ///     The error to log.
        /// </param>
        protected void LogError(string argError)
        {
            // For an input of "disk full", the logged line is this prefix followed by "Error:
            // [disk full]".
            string prefix = "ERROR: An error occured in the persistency layer. ";
            string error = "Error: [" + argError + "]";
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, prefix + error);
        }

        /// <summary>
        ///     Sets the last error string.
        /// </summary>
        /// <param name="argMsg">
        ///     The latest errror message.
        /// </param>
        protected void SetLastErrorString(string argMsg)
        {
            // Only the latest message is kept. Each message is also logged at Error level.
            mLastError = argMsg;
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, argMsg);
        }
        #endregion

        #region Protected Abstract functions for the document persistency classes

        /// <summary>
        ///     Load the brivivel related data for the document. The capture pilot properties, served collection.
        /// </summary>

        protected void LoadCapturePilotProperties()
        {
            // Reads the stored settings under the command lock and copies each one onto the
            // document, which must implement IBriviVelDocument.
            lock (dbCommands.SyncObject)
            {
                ICapturePilotServerSettingsProvider cpData = dbCommands.GetCapturePilotData();
                // A session document with no served collection gets its capture folder collection.
                // Other documents keep whatever served collection they already have, including
                // null.
                if (((IBriviVelDocument)document).ServedCollection == null && document is ISessionDocument)
                {
                    ((IBriviVelDocument)document).ServedCollection = ((ISessionDocument)document).CaptureFolderCollection;
                }
                ICapturePilotServerSettingsProvider capturePilotDocument = document;

                // A null or empty stored name falls back to the document's name. For example, a
                // blank stored name on a document named Studio gives Studio.
                capturePilotDocument.CapturePilotName = string.IsNullOrEmpty(cpData.CapturePilotName)
                    ? documentContent.DocumentName
                    : cpData.CapturePilotName;
                capturePilotDocument.CapturePilotPassword = cpData.CapturePilotPassword;
                capturePilotDocument.CapturePilotPortSetByUser = cpData.CapturePilotPortSetByUser;
                capturePilotDocument.CapturePilotPort = cpData.CapturePilotPort;
                capturePilotDocument.CapturePilotCanSetRating = cpData.CapturePilotCanSetRating;
                capturePilotDocument.CapturePilotCanSetColorTagging = cpData.CapturePilotCanSetColorTagging;
                capturePilotDocument.CapturePilotCanCapture = cpData.CapturePilotCanCapture;
                capturePilotDocument.CapturePilotCanAdjustImages = cpData.CapturePilotCanAdjustImages;
                capturePilotDocument.CapturePilotCanSetRatingWeb = cpData.CapturePilotCanSetRatingWeb;
                capturePilotDocument.CapturePilotCanSetColorTaggingWeb = cpData.CapturePilotCanSetColorTaggingWeb;
                capturePilotDocument.CapturePilotCanPublishApps = cpData.CapturePilotCanPublishApps;
                capturePilotDocument.CapturePilotCanPublishWeb = cpData.CapturePilotCanPublishWeb;
                // Having both publish flags false is not kept: both are set to true, so at least
                // one publishing route is enabled after loading.
                if (!capturePilotDocument.CapturePilotCanPublishApps && !capturePilotDocument.CapturePilotCanPublishWeb)
                {
                    capturePilotDocument.CapturePilotCanPublishApps = capturePilotDocument.CapturePilotCanPublishWeb = true;
                }

                capturePilotDocument.CapturePilotWebServerTheme = cpData.CapturePilotWebServerTheme;
                capturePilotDocument.CapturePilotWebPortSetByUser = cpData.CapturePilotWebPortSetByUser;
                capturePilotDocument.CapturePilotWebPort = cpData.CapturePilotWebPort;
            }
        }
        #endregion

		#region Filesystem

        /// <summary>
        ///     Opens a transaction (if one is not already open, and the commit of the transaction. Used for the freqeunt accessed file
        ///     system
        ///     services calls in  <see cref="CollectionFilesystem" />
        /// </summary>
        public bool FileSystemRequestTTSBegin()
        {
            // BeginTransaction returns Ok on both of its paths, so this returns true whenever it
            // returns. Each call must be matched by FileSystemRequestTTSEnd to keep the nesting
            // count balanced.
            return BeginTransaction() == DbResult.Ok;
        }

        public void FileSystemRequestTTSEnd()
        {
            // Commits synchronously, and only when this call closes the outermost transaction.
            Commit(false);
        }

        protected DbResult BeginTransaction()
        {
            // Only the call that takes the count from 0 to 1 opens a database transaction; nested
            // calls only raise the count. For example, two calls leave the count at 2 with one
            // open transaction.
            if (Interlocked.Increment(ref TTSCounter) == 1)
            {
                dbCommands.BeginTransaction();
                // Starts an empty rename list for the new outermost transaction.
                RenameList.Clear();
                return DbResult.Ok;
            }
            else
            {
                return DbResult.Ok;
            }
        }

        protected void Commit(bool commitAsync)
        {
            // Only the call that brings the count back to 0 commits. Continuing the example above,
            // the first Commit leaves the count at 1 and does nothing; the second reaches 0 and
            // commits.
            if (Interlocked.Decrement(ref TTSCounter) == 0)
            {
                lock (mBackgroundWorker)
                {
                    if (commitAsync)
                    {
                        // logging of  error messages thrown in another thread is important - otherwise the client app will crash without notice,
                        // and it can be very tricky to understand the reason. 
                        mBackgroundWorker.RunWorkerAsync();
                        // On the asynchronous path the rename list is cleared as soon as the
                        // worker is started, before its commit has run.
                        RenameList.Clear();
                    }
                    else
                    {
                        // The synchronous commit happens under the worker lock, so it cannot
                        // overlap a commit running on the worker.
                        dbCommands.Commit();
                        RenameList.Clear();
                    }
                }
            }
        }

        protected DbResult Rollback()
        {
            // As with Commit, only the outermost call rolls back. An inner Rollback returns Ok
            // without undoing anything, and the counter is decremented even when the rollback
            // itself fails.
            if (Interlocked.Decrement(ref TTSCounter) == 0)
            {
                try
                {
                    dbCommands.Rollback();
                    RenameList.Clear();
                    return DbResult.Ok;
                }
                catch (Exception ex)
                {
                    SetLastErrorString(ex.Message + ", " + ex.StackTrace);
                    return DbResult.Error;
                }
            }
            else
            {
                return DbResult.Ok;
            }
        }

		protected DbResult DeleteVariant(IPersistencyVariant v)
		{
			// A null variant counts as already deleted and returns Ok.
			if (v == null)
			{
				return DbResult.Ok;
			}
			return dbCommands.DeleteVariant(v.DatabaseId);
		}

        /// <summary>
        /// Writes only the index and selected-in values. AddCollectionToDB uses it for collections
        /// that are neither dirty nor under a dirty ancestor.
        /// </summary>
        private void UpdateCollectionIndexAndSelected(IPersistencyCollection c)
		{
			dbCommands.UpdateCollectionIndexAndSelectedIn(c);
		}

		/// <summary>
		/// A collection id of -1 was never stored, so nothing is deleted and Ok is returned.
		/// Otherwise the delete runs in its own transaction, nested inside any outer one.
		/// </summary>
		protected DbResult DeleteCollection(long collectionId)
        {
            DbResult ret = DbResult.Ok;

            lock (dbCommands.SyncObject)
            {
                // Set just before Commit because Commit decrements the counter first. After that
                // point, a Rollback would decrement the counter a second time.
                bool commitReached = false;
                try
                {
                    if (collectionId != -1l)
                    {
                        BeginTransaction();
                        dbCommands.DeleteCollection(collectionId);
                        commitReached = true;
                        Commit(false);
                    }
                }
                catch (SQLiteException ex)
                {
                    // On IoErr the BeginTransaction above is also undone by Rollback, unless
                    // Commit has been reached and has already decremented the counter.
                    if (ex.ErrorCode == (int)SQLiteErrorCode.IoErr)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, String.Format(I18N.SESSION_CANNOT_SAVE_FILE_MISSING, mDatabasePath) + ex.Message);
                        ret = DbResult.DatabaseNotFound;
                        if (!commitReached)
                        {
                            Rollback();
                        }
                    }
                    else
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, ex.Message + ex.StackTrace);
                        ret = DbResult.Error;
                        if (!commitReached)
                        {
                            Rollback();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions are recorded as the last error and reported as Error. No
                    // exception leaves this method.
                    SetLastErrorString(ex.Message + ", " + ex.StackTrace);
                    ret = DbResult.Error;
                    if (!commitReached)
                    {
                        Rollback();
                    }
                }
            }

            return ret;
        }

        protected void InsertOrUpdateStack(IPersistencyStack stack, out IEnumerable<IPersistencyImage> insertedImages)
        {
            // Passes the document and its version info along with the stack. insertedImages
            // receives the images that this call newly inserted.
            dbCommands.InsertOrUpdateStack(document, documentContent.VersionInfo, stack, out insertedImages);
        }

		protected void InsertOrUpdateImage(IPersistencyImage image, out bool imageInserted)
		{
            // imageInserted tells the caller whether a new row was created. The callers in this
            // class use it to decide whether to mark the image as persisted.
            dbCommands.InsertOrUpdateImage(document, documentContent.VersionInfo, image, 0, out imageInserted);
		}

		protected DbResult DeleteStack(IPersistencyStack s)
        {
            return dbCommands.DeleteStack(s);
        }

        protected RecipeIdentifier SelectSelectedRecipe(long collectionPk)
        {
            return dbCommands.GetSelectedRecipe(collectionPk);
        }
        #endregion

        internal bool UpdateRawFileHashes([NotNull] IDuplicatesCheckerDBModel argImage)
        {
            return dbCommands.UpdateRawFileHashes(argImage);
        }

        /// <summary>
        /// Checks for potential duplicate
        /// 
        /// 
        /// </summary>
        /// <param name="argFileSize">raw file size</param>
        /// <returns>List of imageids with the given file size</returns>
        internal List<long> CheckAndFetchPotentialDuplicatesFromDB(long argFileSize)
        {
            return dbCommands.GetListOfDuplicateImagesFromDB(argFileSize);
        }

		/// <summary>
		/// Anything that is not an IPersistencyCollection, or is not persistable, is skipped
		/// silently. No transaction is opened here, so callers that want one must open it
		/// themselves.
		/// </summary>
		protected void AddCollectionToDB(ICollection argCollection, bool argSkipStacksUpdateOrInsert = false)
		{
			var collection = argCollection as IPersistencyCollection;

			// Defensive null test
			if (collection == null)
			{
				return;
			}

			if (!collection.IsPersistable)
			{
				return;
			}

			// Read before any insert and passed to InsertCollection.
			var persistedCollectionEntity = dbCommands.GetCollectionEntity(argCollection);

			// A clean collection is still written in full when any ancestor is dirty. For example,
			// a dirty parent and a clean child with DatabaseID 7 give no insert, the stacks
			// written, then UpdateCollection.
			bool amIPersistable = IsAncestorDirty(argCollection);

			// Check if collection is dirty
			if ((argCollection.IsDirty || amIPersistable) && collection.DatabaseID == -1l)
			{
				//only insert when this is not yet the case and ignore.
				dbCommands.InsertCollection(argCollection, persistedCollectionEntity, document);
			}

			// Stacking
			if (collection.ShouldPersistStacks && !argSkipStacksUpdateOrInsert)
			{
				// The stacks are copied with ToArray before the loop, so the loop walks a fixed
				// snapshot. The inserted images are discarded here, so this path does not mark
				// them as persisted.
				foreach (var stack in collection.Stacks.ToArray())
				{
					InsertOrUpdateStack(stack, out _);
				}
			}

			// Finally update.
			if (argCollection.IsDirty || amIPersistable)
			{
                // The full update also receives the document and the database path.
                dbCommands.UpdateCollection(document, argCollection, mDatabasePath);
			}
			else
			{
				// If not dirty simply update the index and 
				// Selected In property.
				UpdateCollectionIndexAndSelected(collection);
			}

            // When argSkipStacksUpdateOrInsert is true the collection stays dirty, so the next
            // call through here writes it in full again.
            if (!argSkipStacksUpdateOrInsert)
            {
                argCollection.IsDirty = false;
            }
        }

		/// <summary>
		/// Walks the ParentCollection links up to the root, which gives false. For example, a clean
		/// parent with a dirty grandparent returns true on the second step.
		/// </summary>
		private static bool IsAncestorDirty(ICollection argCollection)
		{
			ICollection parent = argCollection.ParentCollection;
			return parent != null && (parent.IsDirty || IsAncestorDirty(parent));
		}

		/// <summary>
		/// A key of 0 is ignored, and for a repeated key the first image stays. Exceptions from the
		/// dictionary are swallowed. Entries last only until the current outermost transaction
		/// ends.
		/// </summary>
		protected void AddToRenameDictionary(long key, IImage value)
        {
            if (key != 0)
            {
                try
                {
                    IImage img = null;
                    if (!RenameList.TryGetValue(key, out img))
                    {
                        RenameList.Add(key, value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public ILoadImageSettings GetImageDataIfExists(string absoluteDirectoryPath, string fileName)
        {
            // A result of -1 from the resolver means there is no matching row, which is reported
            // as null.
            long db_id = ResolveImageDatabaseId(absoluteDirectoryPath, fileName);
            if (db_id == -1) return null;
            return dbCommands.GetImageAndVariants(db_id);
        }

        public bool ImageExists(string absoluteDirectoryPath, string fileName)
        {
            return ResolveImageDatabaseId(absoluteDirectoryPath, fileName) != -1;
        }

        /// <summary>
        /// Matches on file name, file size and date taken rather than on location. Returns the row
        /// id, or -1 for a null image or a blank file name.
        /// </summary>
        public long GetImageDataIfSimilarImageExists(IImage img)
        {
            if (img == null)
            {
                return -1;
            }
            return ResolveImageDatabaseId(((ICoreImage)img).FileName, ((ICoreImage)img).FileSize, ((ICoreImage)img).DateTaken);
        }

        public ILoadImageSettings GetImageDataIfExists(long imageDatabaseId)
        {
            return dbCommands.GetImageAndVariants(imageDatabaseId);
        }

        public ILoadImageSettings GetImageDataForVariantIdIfExists(long variantDatabaseId)
        {
            return dbCommands.GetImageForVariantId(documentContent, variantDatabaseId, document);
        }

        /// <summary>
        /// Each image is trashed in turn, with no transaction opened here. A null entry throws
        /// ArgumentNullException and stops the remaining images.
        /// </summary>
        public void TrashImages(IEnumerable<IPersistencyImage> images)
        {
            foreach (IPersistencyImage image in images)
            {
                TrashImage(image);
            }
        }

        /// <summary>
        /// Only schedules the images; the persistence thread deletes them on its next pass.
        /// </summary>
        public void DeleteImagesAsync(IEnumerable<IPersistencyImage> images)
        {
            ScheduleImagesToBeDeleted(images);
        }

        /// <summary>
        /// Deletes on the caller's thread. Failures that escape the inner handler are logged and
        /// tracked, never thrown.
        /// </summary>
        public void DeleteImagesSynchronously(IEnumerable<IPersistencyImage> argImages)
        {
            try
            {
                DeleteImagesInternal(argImages);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to delete images synchronously: {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "DELETION : Delete New Items Task : Image");
            }
        }

        /// <summary>
        /// All deletions share one transaction. An exception stops the loop, but Commit still runs,
        /// so images deleted before the failure stay deleted.
        /// </summary>
        private void DeleteImagesInternal(IEnumerable<IPersistencyImage> argImages)
        {
            lock (dbCommands.SyncObject)
            {
                BeginTransaction();
                try
                {
                    foreach (var image in argImages)
                    {
                        // The id is read before the row is deleted and is then used to clear the
                        // scheduler's pending-removal entry for that image.
                        var dbImageId = ((IImage)image).DataBaseId;
                        dbCommands.DeleteImage(image);

                        m_scheduler.RemoveImageFromBeingToRemove(dbImageId);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, ex, "Failed to delete images");
                }
                Commit(false);
            }
        }

        private void ScheduleImagesToBeDeleted(IEnumerable<IPersistencyImage> argImages)
        {
            m_scheduler.ScheduleImagesToBeDeleted(argImages);

            // Wakes the persistence thread once the images have been handed to the scheduler.
            mWakeUpPersistNewItemsEvent.Set();
        }

        public void DeleteVariantsAsync(IEnumerable<IPersistencyVariant> argVariants)
        {
            ScheduleVariantsToBeDeleted(argVariants);
        }

        private void ScheduleVariantsToBeDeleted(IEnumerable<IPersistencyVariant> argVariants)
        {
            // Hands the variants to the scheduler and then wakes the persistence thread; nothing
            // is deleted on the caller's thread.
            m_scheduler.ScheduleVariantsToBeDeleted(argVariants);

            mWakeUpPersistNewItemsEvent.Set();
        }

        /// <summary>
        /// Follows the image deletion pattern: one transaction, the loop stops at the first
        /// exception, and the deletions made so far are committed.
        /// </summary>
        private void DeleteVariantsInternal(IEnumerable<IPersistencyVariant> argVariants)
        {
            lock (dbCommands.SyncObject)
            {
                BeginTransaction();
                try
                {
                    foreach (var variant in argVariants)
                    {
                        DeleteVariant(variant);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, ex, "Failed to delete variant");
                }
                Commit(false);
            }
        }

        protected long ResolveImageDatabaseId(string argFileName, long argFileSize, DateTime? argDateTaken)
        {
            // A null, empty or whitespace name returns -1 without a query.
            if (string.IsNullOrWhiteSpace(argFileName))
            {
                return -1;
            }
            return dbCommands.GetImageRowIDFromFileNameAndDateTaken(argFileName, argFileSize, argDateTaken);
        }

        /// <summary>
        /// Looks the directory up as given first. If that misses and the path can be made relative
        /// to the document's folder, it looks up the relative form. Two misses give -1. The
        /// document must implement IBriviVelDocument for the second step.
        /// </summary>
        protected long ResolveImageDatabaseId(string absoluteDirectoryPath, string fileName)
        {
            if (absoluteDirectoryPath == null) throw new ArgumentNullException(nameof(absoluteDirectoryPath));
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            var path = new CrossPlatformPath(absoluteDirectoryPath, false);

            DatabasePathLocationDataStore store = GetPathLocationsStore();
            var loc = store.FromCrossPlatformPath(path);

            if (loc != null)
            {
                //path was in the database -> location found
                return dbCommands.GetImageRowIDFromLocationAndFileName(loc.PK, fileName);
            }

            //the path was not in the database -> we try to make it relative
            if (path.MakeRelativeIfPossible(((IBriviVelDocument)document).FolderPath))
            {
                loc = store.FromCrossPlatformPath(path);
            }

            if (loc != null)
            {
                //the relative path was in the database -> location found
                return dbCommands.GetImageRowIDFromLocationAndFileName(loc.PK, fileName);
            }

            return -1;
        }

        /// <summary>
        /// Sets the trash flag first, then deletes every stack the image holds. The result of each
        /// DeleteStack is ignored.
        /// </summary>
        private void TrashImage(IPersistencyImage argImage)
        {
            if (argImage == null)
            {
                throw new ArgumentNullException(nameof(argImage));
            }

            // Marking the image as trashed
            UpdateImageTrashFlag(argImage);

            // Remove all stacks that this image holds.
            foreach (var stack in ((IImage)argImage).Stacks)
            {
                DeleteStack(stack as IPersistencyStack);
            }
        }

        private void ScheduleStacksToBeAdded(IEnumerable<IPersistencyStack> argStacks)
        {
            // Reuses the input when it is already an array; otherwise the sequence is copied once.
            var stacks = argStacks as IPersistencyStack[] ?? argStacks?.ToArray();

            // A null or empty input schedules nothing and does not wake the thread.
            if (stacks != null && stacks.Any())
            {
                m_scheduler.ScheduleStacksToBePersisted(stacks);

                mWakeUpPersistNewItemsEvent.Set();
            }
        }
        
        private void ScheduleVariantLinkToBeAdded(IVariantInCollectionLink argVariantLink)
		{
			// A null link is ignored. Otherwise the link is queued under its lock, and the thread
			// is woken after the lock is released.
			if (argVariantLink != null)
			{
				lock (mPersistVariantLinksQueueLockObject)
				{
					mPersistVariantLinksQueue.Enqueue(argVariantLink);
				}
				mWakeUpPersistNewItemsEvent.Set();
			}
		}

        /// <summary>
        /// Virtual and empty here. An override receives each collection together with the result of
        /// its deletion.
        /// </summary>
        protected virtual void CollectionRemovedFromDbStatus([NotNull] DbResult argDbTransactionResult, [NotNull] IPersistencyCollection argRemovedCollection)
        {
        }

        /// <summary>
        /// Ignored before Loaded. Null entries are skipped. Each collection is deleted in its own
        /// transaction, its unwritten links are then dropped from the insert queue, and the hook is
        /// called. An exception is logged with a debug failure and skips the remaining collections.
        /// </summary>
        public void DeleteCollections(IEnumerable<IPersistencyCollection> argCollections)
        {
            try
            {
                //Ignore if not loaded
                if (State < PersistencyState.Loaded)
                {
                    return;
                }

                foreach (var coll in argCollections.NoNulls())
                {
                    var result = DeleteCollection(coll.DatabaseID);

                    RemoveNotPersistedVariantLinksFromPersistQueue(coll);

                    CollectionRemovedFromDbStatus(result, coll);
                }
            }
            catch (Exception ex)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "Can't remove collection. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the queue, keeping the order of every link that belongs to another collection.
        /// The comparison is by reference.
        /// </summary>
        private void RemoveNotPersistedVariantLinksFromPersistQueue(IPersistencyCollection argCollectionAlreadyRemoved)
        {
            lock (mPersistVariantLinksQueueLockObject)
            {
                var allLeftToPersists = mPersistVariantLinksQueue.ToArray();
                mPersistVariantLinksQueue.Clear();
                foreach(var link in allLeftToPersists.Where(l => l.Collection != argCollectionAlreadyRemoved))
                {
                    mPersistVariantLinksQueue.Enqueue(link);
                }
            }
        }

        /// <summary>
        /// Ignored before Loaded. Each collection is written with its stacks through
        /// AddCollectionToDB, with no transaction opened here. An exception is logged with a debug
        /// failure and skips the rest.
        /// </summary>
        public void PersistCollections(IEnumerable<IPersistencyCollection> argCollections)
        {
            try
            {
                //Ignore if not loaded
                if (State < PersistencyState.Loaded)
                {
                    return;
                }

				foreach (IPersistencyCollection coll in argCollections)
				{
					var addedCollectionToBePersisted = coll as ICollection;
					AddCollectionToDB(addedCollectionToBePersisted, false);
				}
			}
            catch (Exception ex)
            {
                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "Can't add collection. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Throws on a null image. An image with no database id yet (-1) has no stored stack and
        /// yields null. argCollection must not be null.
        /// </summary>
        [CanBeNull]
        public IStackDatabaseData FetchStackForImage(IPersistencyImage argImage, ICollection argCollection)
        {
            if (argImage == null)
            {
                throw new ArgumentNullException(nameof(argImage));
            }

            var imageDbId = ((IImage)argImage).DataBaseId;
            if (imageDbId == -1)
            {
                return null;
            }

            return dbCommands.GetStack(imageDbId, argCollection.DatabaseID);
        }

        /// <summary>
        /// Queues the properties for the persistence thread and wakes it; nothing is written on the
        /// caller's thread.
        /// </summary>
        public void SaveImageCollectionProperties(ImageCollectionProperties argProperties)
        {
            lock (mPersistImageCollectionPropertiesQueueLockObject)
            {
                mPersistImageCollectionPropertiesQueue.Enqueue(argProperties);
            }

            mWakeUpPersistNewItemsEvent.Set();
        }

        /// <summary>
        /// A deletion is written as an update: the object returned by Copy is reset to not expanded
        /// with sorting index -1, then queued like a save.
        /// </summary>
        public void DeleteImageCollectionProperties(ImageCollectionProperties argProperties)
        {
            var propertiesCopy = argProperties.Copy();
            propertiesCopy.IsExpanded = false;
            propertiesCopy.ManualSortingIndex = -1;

            lock (mPersistImageCollectionPropertiesQueueLockObject)
            {
                mPersistImageCollectionPropertiesQueue.Enqueue(propertiesCopy);
            }

            mWakeUpPersistNewItemsEvent.Set();
        }

        [NotNull]
        public ImageCollectionPropertiesData FetchImageCollectionProperties(long argCollectionId, long argImageId)
        {
            return dbCommands.GetImageCollectionProperties(argCollectionId, argImageId);
        }

        public void DeleteStacksAsync(IEnumerable<IPersistencyStack> argStacks)
        {
            ScheduleStackToBeDeleted(argStacks);
        }

        /// <summary>
        /// Same handling as ScheduleStacksToBeAdded: a null or empty input schedules nothing and
        /// does not wake the thread.
        /// </summary>
        private void ScheduleStackToBeDeleted(IEnumerable<IPersistencyStack> argStacks)
        {
            var stacks = argStacks as IPersistencyStack[] ?? argStacks?.ToArray();

            if (stacks != null && stacks.Any())
            {
                m_scheduler.ScheduleStacksToBeDeleted(stacks);

                mWakeUpPersistNewItemsEvent.Set();
            }
        }

        /// <summary>
        /// Mirrors ScheduleVariantLinkToBeAdded, using the delete queue and its own lock.
        /// </summary>
        private void ScheduleVariantLinkToBeDeleted(IVariantInCollectionLink argVariantLink)
        {
            if (argVariantLink != null)
            {
                lock(mDeleteVariantLinksQueueLockObject)
                {
                    mDeleteVariantLinksQueue.Enqueue(argVariantLink);
                }

                mWakeUpPersistNewItemsEvent.Set();
            }
        }

        /// <summary>
        /// Uses one transaction. The first exception stops the loop, and Commit still keeps the
        /// stacks already deleted.
        /// </summary>
        private void DeleteStacksInternal(IEnumerable<IPersistencyStack> argStacks)
        {
            lock (dbCommands.SyncObject)
            {
                BeginTransaction();
                try
                {
                    foreach (var stack in argStacks)
                    {
                        // The id is read before the delete. A stack without database data gives
                        // -1, and its scheduler entry is then left alone.
                        var dbID = stack.DatabaseData?.DatabaseId ?? -1;
                        DeleteStack(stack);

                        if (dbID != -1)
                        {
                            m_scheduler.RemoveStackFromBeingToRemove(dbID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, ex, "Failed to delete stacks");
                }
                Commit(false);
            }
        }

        public void PersistStacksAsync(IEnumerable<IPersistencyStack> argStacks)
        {
            ScheduleStacksToBeAdded(argStacks);
        }

        public void PersistVariantLinkAsync(IVariantInCollectionLink argVariantLink)
        {
            ScheduleVariantLinkToBeAdded(argVariantLink);
        }

        public void DeleteVariantLinkAsync(IVariantInCollectionLink argVariantLink)
        {
            ScheduleVariantLinkToBeDeleted(argVariantLink);
        }

        /// <summary>
        /// All stacks share one transaction. A failing stack is logged and the loop continues with
        /// the next one.
        /// </summary>
        private void PersistStacksInternal(IEnumerable<IPersistencyStack> argStacks)
        {
            lock (dbCommands.SyncObject)
            {
                using (new StopwatchTimerWithLog("Database images persistency.", Log.TraceTag.ModelEntities))
                {
                    List<IPersistencyImage> images = new List<IPersistencyImage>();
                    BeginTransaction();

                    foreach (var stack in argStacks)
                    {
                        try
                        {
                            IEnumerable<IPersistencyImage> insertedImages = null;
                            InsertOrUpdateStack(stack, out insertedImages);
                            if (insertedImages != null && insertedImages.Any())
                            {
                                images.AddRange(insertedImages);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "Can't persist stack. Exception: " + ex.Message);
                        }
                    }

                    Commit(false);

                    //at this moment all images were correctly persisted in the database, so we can set the persited info in the image objects
                    images.ForEach(i => i.SetImageIsPersistedToDb());
                }
            }
        }

        /// <summary>
        /// Each loop first waits up to the interval on the disposing event, then waits until it is
        /// woken or disposal begins, then runs one pass. For example, with an interval of 5 and an
        /// item scheduled at second 1, the pass runs at second 5, because the wake signal is
        /// already set by then.
        /// </summary>
        private void PersistNewItemsThreadFunc()
        {
            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, "Persistence thread started for " + (this.DataBasePath ?? "null"));
            try
            {
                // Checked once per loop. After disposal sets the event both waits return at once,
                // so a thread that was waiting still runs one more pass before this check ends the
                // loop.
                while (!this.Disposing)
                {
                    // wait for the persist interval unless we are signalled to stop
                    m_isDisposingEvent.WaitOne(TimeSpan.FromSeconds(m_persistIntervalInSeconds));

                    // wait until someone wakes us up or we are signalled to stop
                    WaitHandle.WaitAny(new WaitHandle[] { mWakeUpPersistNewItemsEvent, m_isDisposingEvent });

                    // Any exception within a pass is logged and tracked here, so the thread keeps
                    // running. Each step also catches its own failures.
                    try
                    {
                        PersistingNewItemsEvent?.Invoke(this, null);

                        // Takes everything scheduled so far in one call. Items that fail later in
                        // this pass are not handed back to the scheduler.
                        var (itemsToPersist, itemsToDelete) = m_scheduler.GetItemsToPersistAndDelete();

                        // Stacks, images, variant links and image-collection properties are all
                        // written before any deletion. Links and properties still waiting for ids
                        // are retried on a later pass.
                        PersistStacks(itemsToPersist.Stacks);
                        PersistImages(itemsToPersist.Images);
                        PersistVariantLinks();
                        PersistImageCollectionPropertiesInQueue();

                        DeleteVariantLinks();
                        DeleteImages(itemsToDelete.Images);
                        DeleteStacks(itemsToDelete.Stacks);
                        DeleteVariants(itemsToDelete.Variants);

                        PersistedNewItemsEvent?.Invoke(this, null);
                    }
                    catch (Exception ex)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Unexpected exception in PersistNewItemsTask : {ex} - {ex.Message}");
                        UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Unexpected Exception");
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside the per-pass handler reach this point. They are
                // logged and rethrown, which ends the thread, and the finally block logs the stop
                // in every case.
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, ex, "Error: Persistence thread stopped unexpectedly for " + (DataBasePath ?? "null"));
                throw;
            }
            finally
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, "Persistence thread stopped for " + (DataBasePath ?? "null"));
            }
        }

        /// <summary>
        /// An empty batch returns early. A failure is logged and tracked, and the batch is not
        /// retried.
        /// </summary>
        private void PersistStacks(IEnumerable<IPersistencyStack> stacks)
        {
            if(!stacks.Any())
            {
                return;
            }

            try
            {
                PersistStacksInternal(stacks);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to add STACKS in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Stack");
            }
        }

        /// <summary>
        /// Same handling as PersistStacks, applied to images.
        /// </summary>
        private void PersistImages(IEnumerable<IPersistencyImage> images)
        {
            if (!images.Any())
            {
                return;
            }

            try
            {
                PersistImagesInternal(images);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to add IMAGES in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Image");
            }
        }

        private void PersistImageCollectionPropertiesInQueue()
        {
            // The count is read without the lock only as a quick exit; the real draining happens
            // under the lock below.
            if(mPersistImageCollectionPropertiesQueue.Count <= 0)
            {
                return;
            }

            List<ImageCollectionProperties> itemsToPersist = new List<ImageCollectionProperties>();
            List<ImageCollectionProperties> itemsToPutBackInQueue = new List<ImageCollectionProperties>();

            lock(mPersistImageCollectionPropertiesQueueLockObject)
            {
                while(mPersistImageCollectionPropertiesQueue.Count > 0)
                {
                    var properties = mPersistImageCollectionPropertiesQueue.Dequeue();

                    // An entry whose image or collection has no database id yet (-1) cannot be
                    // written and goes back in the queue for a later pass. The rest form this
                    // pass's batch.
                    if(properties.Image.DataBaseId == -1 || properties.Collection.DatabaseID == -1)
                    {
                        itemsToPutBackInQueue.Add(properties);
                    }
                    else
                    {
                        itemsToPersist.Add(properties);
                    }
                }

                foreach (var p in itemsToPutBackInQueue)
                {
                    // we may want to put these objects back in the queue.
                    // I.E: if the image is still being persisted. - This is unlikley to occour, but might happen.
                    // I.E: The parent collection is still being persisted (ID will be -1) - This is a lot more likely to occur
                    mPersistImageCollectionPropertiesQueue.Enqueue(p);
                }
            }

            try
            {
                if(!itemsToPersist.Any())
                {
                    return;
                }

                lock (dbCommands.SyncObject)
                {
                    // The batch is written in one transaction. Commit runs in the finally block,
                    // so the counter stays balanced even when a write throws.
                    BeginTransaction();

                    try
                    {
                        foreach (var p in itemsToPersist)
                        {
                            dbCommands.InsertOrUpdateImageCollectionProperties(p.GetData());
                        }
                    }
                    finally
                    {
                        Commit(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler,
                            $"Exception while trying to add ImageCollectionProperties in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex,
                                                    "PERSISTENCE : Persist New Items Task : ImageCollectionProperties");

                // On failure the whole batch is queued again, including entries written before the
                // exception, so those are written once more on a later pass.
                lock (mPersistImageCollectionPropertiesQueueLockObject)
                {
                    foreach (var imgCollectionProperty in itemsToPersist)
                    {
                        mPersistImageCollectionPropertiesQueue.Enqueue(imgCollectionProperty);
                    }
                }
            }
        }

        private void PersistVariantLinks()
        {
            // The count is read without the lock only as a quick exit.
            if (mPersistVariantLinksQueue.Count <= 0)
            {
                return;
            }

            // Returns only the links that are ready to write. Links still waiting for ids were put
            // back, and links also queued for deletion were dropped.
            var itemsToPersist = ConstructVariantLinksToBePeristed();
            try
            {
                if (!itemsToPersist.Any())
                {
                    return;
                }

                lock (dbCommands.SyncObject)
                {
                    BeginTransaction();

                    // Each link is dequeued only after its insert succeeds. On an exception, the
                    // unwritten remainder is requeued and the written ones are not repeated. On
                    // that path Commit still runs, so the written ones are kept.
                    try
                    {
                        while (itemsToPersist.Count > 0)
                        {
                            var link = itemsToPersist.Peek();

                            var collectionId = link.Collection.DatabaseID;
                            var variantId = link.Variant.PersistentId;
                            dbCommands.InsertVariantCollectionLink(collectionId, variantId);

                            itemsToPersist.Dequeue();
                        }
                    }
                    finally
                    {
                        Commit(false);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to add VariantInCollection links in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : VariantInCollection");

                // By this point itemsToPersist holds only the links not yet written, so only those
                // are queued again.
                lock(mPersistVariantLinksQueueLockObject)
                {
                    foreach (var variantInCollectionLink in itemsToPersist)
                    {
                        mPersistVariantLinksQueue.Enqueue(variantInCollectionLink);
                    }
                }
            }
        }

        /// <summary>
        /// Drains the whole insert queue under its lock. A link that is also waiting for deletion
        /// is dropped and not queued again, so a pending delete cancels a pending insert. A link
        /// whose variant PersistentId or collection DatabaseID is still -1 goes back in the queue.
        /// </summary>
        private QueueSet<IVariantInCollectionLink> ConstructVariantLinksToBePeristed()
        {
            var itemsToPersist = new QueueSet<IVariantInCollectionLink>();
            var itemsToPutBackInQueue = new List<IVariantInCollectionLink>(mPersistVariantLinksQueue.Count);

            lock (mPersistVariantLinksQueueLockObject)
            {
                while (mPersistVariantLinksQueue.Count > 0)
                {
                    var link = mPersistVariantLinksQueue.Dequeue();

                    if (mDeleteVariantLinksQueue.Contains(link) == false)
                    {
                        if(link.Variant.PersistentId == -1 || link.Collection.DatabaseID == -1)
                        {
                            itemsToPutBackInQueue.Add(link);
                        }
                        else
                        {
                            itemsToPersist.Enqueue(link);
                        }
                    }
                }

                foreach (var p in itemsToPutBackInQueue)
                {
                    // we may want to put these objects back in the queue.
                    // I.E: if the image is still being persisted. - This is unlikley to occour, but might happen.
                    // I.E: The parent collection is still being persisted (ID will be -1) - This is a lot more likely to occur
                    mPersistVariantLinksQueue.Enqueue(p);
                }
            }
            return itemsToPersist;
        }

        private void DeleteImages(IEnumerable<IPersistencyImage> images)
        {
            // An empty batch returns before the performance event is recorded.
            if (!images.Any())
            {
                return;
            }

            try
            {
                DeleteImagesInternal(images);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to delete images in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Image");
            }

            // Recorded for every non-empty batch, even when the deletion failed.
            PerformanceLogger.DefaultInstance.AddEvent(PerformanceLogger.EventTypes.DeleteImageExecuted);
        }

        /// <summary>
        /// An empty batch returns early. A failure is logged and tracked, and the batch is not
        /// rescheduled.
        /// </summary>
        private void DeleteStacks(IEnumerable<IPersistencyStack> stacks)
        {
            if (!stacks.Any())
            {
                return;
            }

            try
            {
                DeleteStacksInternal(stacks);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to delete stacks in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Stack");
            }
        }

        /// <summary>
        /// Same handling as DeleteStacks, applied to variants.
        /// </summary>
        private void DeleteVariants(IEnumerable<IPersistencyVariant> variants)
        {
            if (!variants.Any())
            {
                return;
            }

            try
            {
                DeleteVariantsInternal(variants);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to delete variants in PersistNewItemsTask : {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Variants");
            }
        }

        private void DeleteVariantLinks()
        {
            // The count is read without the lock only as a quick exit.
            if(mDeleteVariantLinksQueue.Count <= 0)
            {
                return;
            }

            // Holds the delete-queue lock and then the command lock for the whole drain, so no
            // link can be added to the delete queue in the meantime.
            lock (mDeleteVariantLinksQueueLockObject)
            {
                lock (dbCommands.SyncObject)
                {
                    BeginTransaction();

                    try
                    {
                        while (mDeleteVariantLinksQueue.Count > 0)
                        {
                            var link = mDeleteVariantLinksQueue.Peek();
                            // Only links whose collection and variant both have positive ids exist
                            // in the database; other links are dequeued without a delete. For
                            // example, collection 12 with variant 0 is simply removed from the
                            // queue.
                            if (link.Collection.DatabaseID > 0 && link.Variant.PersistentId > 0)
                            {
                                dbCommands.DeleteVariantCollectionLink(link.Collection.DatabaseID, link.Variant.PersistentId);
                            }

                            // A link is dequeued only after its delete. On an exception, the
                            // failing link and all links after it stay queued for the next pass,
                            // and the Commit below still keeps the deletions already made.
                            mDeleteVariantLinksQueue.Dequeue();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to remove VariantInCollection link in PersistNewItemsTask : {ex} - {ex.Message}");
                        UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Delete Items Task : VariantInCollection");
                    }

                    Commit(false);
                }
            }
        }

        /// <summary>
        /// Writes one image in its own transaction on the caller's thread and rethrows failures
        /// after logging them.
        /// </summary>
        public void PersistImage(IPersistencyImage image)
        {
            lock (dbCommands.SyncObject)
            {
                bool commitReached = false;
                try
                {
                    BeginTransaction();
                    bool imageInserted;
                    InsertOrUpdateImage(image, out imageInserted);
                    commitReached = true;
                    Commit(false);
                    // The image is marked as persisted only when a new row was inserted and the
                    // commit has returned.
                    if (imageInserted)
                    {
                        image.SetImageIsPersistedToDb();
                    }
                }
                catch (Exception ex)
                {
                    Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "Can't persist stack/image/variant  " + ((ICoreImage)image).FullpathFilename + ". Exception: " + ex.Message);
                    // Rollback balances the BeginTransaction. Once Commit has been reached, the
                    // counter has already been decremented, so Rollback is skipped.
                    if (!commitReached)
                    {
                        Rollback();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same transaction and rollback pattern as PersistImage, but writes only the
        /// trash flag.
        /// </summary>
        public void UpdateTrashFlag(IPersistencyImage image)
        {
            lock (dbCommands.SyncObject)
            {
                bool commitReached = false;
                try
                {
                    BeginTransaction();
                    UpdateImageTrashFlag(image);
                    commitReached = true;
                    Commit(false);
                }
                catch (Exception ex)
                {
                    Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "Can't persist stack/image/variant  " + ((ICoreImage)image).FullpathFilename + ". Exception: " + ex.Message);
                    if (!commitReached)
                    {
                        Rollback();
                    }
                    throw;
                }
            }
        }

        private void UpdateImageTrashFlag(IPersistencyImage image)
        {
            dbCommands.UpdateImageTrashFlag(image);            
        }

        /// <summary>
        /// Hands the images to the scheduler for the persistence thread; a null or empty input
        /// schedules nothing.
        /// </summary>
        public void PersistImagesAsync(IEnumerable<IPersistencyImage> argImages)
        {
            ScheduleImagesToBePersisted(argImages);
        }

        /// <summary>
        /// Writes on the caller's thread. Failures are logged and tracked rather than thrown.
        /// </summary>
        public void PersistImagesSynchronously(IEnumerable<IPersistencyImage> argImages)
        {
            try
            {
                PersistImagesInternal(argImages);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, $"Exception while trying to persist images synchronously: {ex} - {ex.Message}");
                UserAnalyticsMonitor.TrackException(false, ex, "PERSISTENCY : Persist New Items Task : Image");
            }
        }

        public IEnumerable<long> GetAllImageIdsForPath(CrossPlatformPath argPath)
        {
            return dbCommands.GetImagesInCollection(argPath);
        }

		/// <summary>
		/// A null folder throws. Every other failure is logged and returns false. A new handler is
		/// created from the database path for each call.
		/// </summary>
		public bool BackupDatabase(string backupFolder, bool checkIntegrityBeforeBackup, bool optimizeBeforeBackup, ICatalogBackupProgressSink progressSink)
        {
            if (backupFolder == null)
            {
                throw new ArgumentNullException(nameof(backupFolder));
            }

			// Create a system-like anonymouse function to handle progress events
	        Action<object, DataCoreProgressEventArgs> progressHandlingFunction = 
		        (sender, args) =>
		        {
			        // Forwards each progress event to progressSink, which may be null.
			        RespondeToDatabaseHandlerBackupProgress(sender, args, progressSink);
		        };

	        BriviVelDatabaseHandler databaseHandler = null;
            try
            {
                // The backup keeps the database's file name. For example, a database file named
                // Doc.db is backed up as Doc.db inside backupFolder.
                string dbPath = Path.Combine(backupFolder, Path.GetFileName(mDatabasePath));

				// Creates the database handler.
				databaseHandler = DatabaseHandlerFactory.CreateDatabaseHandler(mDatabasePath);
				// Toss in our progress handler.
				databaseHandler.ProgressEventWithSource += progressHandlingFunction;

				// Do the backup
				return databaseHandler.BackupDatabase(dbPath, checkIntegrityBeforeBackup, optimizeBeforeBackup);
            }
            catch (Exception ex)
            {
                Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "An Exception was caught when trying to backup the database: Message: " + ex.Message + "Error Stack Trace:" + ex.StackTrace);
                return false;
            }
			finally
			{
				// The handler is unsubscribed in every outcome, including a failed backup.
				if (databaseHandler != null)
				{
					databaseHandler.ProgressEventWithSource -= progressHandlingFunction;
				}
			}
        }

        public void PersistBackupInfo(DateTime backupDateTime, string backupRootPath, string backupDocumentFolderPath)
        {
            dbCommands.UpdateBackupInfo(backupDateTime, backupRootPath, backupDocumentFolderPath);
        }

        public bool CanGetFastSearchStatsForCategoryForCollection(Collection argCollection, FilterCategoryType argCategory)
        {
            return dbCommands.CanGetFastSearchStatsForCategoryForCollection(argCollection, argCategory);
        }

	    public IDictionary<FilterCategoryType, IEnumerable<BaseFilterCategoryMetadataSlim>> GetFastStatsForCategoriesForCollection(
		    Collection argCollection, 
			IEnumerable<FilterCategoryType> argCategories,
			System.Threading.CancellationToken argCancellationToken,
            IEnumerable<long> argVariantIds)
	    {
		    return dbCommands.GetFastStatsForCategoriesForCollection(argCollection, argCategories, argCancellationToken, argVariantIds);
	    }

	    public IEnumerable<BaseFilterCategoryMetadataSlim> GetFastStatsForCategoryForCollection(Collection argCollection, FilterCategoryType argCategory, System.Threading.CancellationToken argCancellationToken)
        {
            return dbCommands.GetFastStatsForCategoryForCollection(argCollection, argCategory, argCancellationToken, null);
        }

		private void RespondeToDatabaseHandlerBackupProgress(object sender, DataCoreProgressEventArgs args,
                                                             ICatalogBackupProgressSink progressSink)
        {
			// A null sink ignores progress. Otherwise each event is wrapped as
			// database-backup-stage progress.
			if (progressSink != null)
			{
				var backupProgressData = new CatalogBackupProgressDataDatabaseBackupStage(args);

				progressSink.BackupProgressChanged(backupProgressData);
			}
		}

        private void ScheduleImagesToBePersisted(IEnumerable<IPersistencyImage> argImages)
        {
            // Reuses the input when it is already an array. A null or empty input schedules
            // nothing and does not wake the thread.
            var images = argImages as IPersistencyImage[] ?? argImages?.ToArray();

            if (images != null && images.Any())
            {
                m_scheduler.ScheduleImagesToBePersisted(images);

                mWakeUpPersistNewItemsEvent.Set();
            }
        }

        /// <summary>
        /// A null or empty input returns without taking the lock. All images share one transaction.
        /// A null entry is skipped with a warning, and a failing image is logged while the others
        /// continue.
        /// </summary>
        private void PersistImagesInternal(IEnumerable<IPersistencyImage> argImages)
        {
            if (argImages == null || !argImages.Any())
            {
                return;
            }
            Log.LogLine(Log.TraceLevel.Verbose, Log.TraceTag.ModelEntities, "PersistImagesInternal before lock");
            lock (dbCommands.SyncObject)
            {
                Log.LogLine(Log.TraceLevel.Verbose, Log.TraceTag.ModelEntities, "PersistImagesInternal after lock");
                using (new StopwatchTimerWithLog("Database images persistency.", Log.TraceTag.ModelEntities))
                {
                    BeginTransaction();
                    List<IPersistencyImage> imagesToSetPersisted = new List<IPersistencyImage>();
                    foreach (var image in argImages)
                    {
                        if (image == null)
                        {
                            Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "WARNING : Can't save file to database, reference is null");
                            continue;
                        }

                        // Only images with loaded, non-null settings whose dirty flags include
                        // DBDirty are written. The bit test ignores other flags, so DBDirty
                        // combined with any other flag still qualifies, while an image dirty only
                        // in other ways is skipped.
                        if (((ICoreImage)image).SettingsLoaded && ((ICoreImage)image).Settings != null && (((IImage)image).IsDirty & ImageSettings.DirtyEnum.DBDirty) == ImageSettings.DirtyEnum.DBDirty)
                        {
                            // Get all settings before inserting it.
                            try
                            {
                                // Metadata is synced onto the image before it is inserted or
                                // updated.
                                documentContent.SyncMetadataHandler.SyncMetadataIfNeeded(image);
                                bool imageInserted;
                                InsertOrUpdateImage(image, out imageInserted);
                                if (imageInserted)
                                {
                                    imagesToSetPersisted.Add(image);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.ModelEntities, "Can't save image settings for " + ((ICoreImage)image).FullpathFilename + ". Exception: " + ex.Message);
                            }
                        }
                    }
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, "PersistImagesInternal before commit");
                    Commit(false);
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, "PersistImagesInternal SetImageIsPersistedToDb");
                    
                    // Marking happens after Commit, so an image is marked as persisted only once
                    // its row is committed.
                    imagesToSetPersisted.ForEach(i => i.SetImageIsPersistedToDb());
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.PersistencyScheduler, "PersistImagesInternal done");
                }
            }
        }

        public IEnumerable<string> GetImageFileNamesForFolderLocation(FolderLocation argFolderLocation)
        {
            return dbCommands.GetImageFileNamesForFolderLocation(argFolderLocation.PersistencyLocationDataProxy);
        }

        #region Dispose
        protected override void ReleaseManagedResources()
        {
            // Disposing is set before the thread is signalled, so the thread's loop ends after its
            // waits return.
            Disposing = true;
            base.ReleaseManagedResources();

            // The thread is joined before the connection is closed, so no pass runs against a
            // closed or disposed command object. A thread that never started is skipped.
            if (mItemsPersistingThread != null && mItemsPersistingThread.IsAlive)
            {
                try
                {
                    m_isDisposingEvent.Set();
                    mItemsPersistingThread.Join();
                }
                catch (SecurityException)
                {
                    // shutting down
                }
            }

            // The scheduler's queues are cleaned and the wake event is disposed only after the
            // thread has stopped.
            m_scheduler.CleanQueues();
            mWakeUpPersistNewItemsEvent.Dispose();

            // Cancels the shared token, which also reaches the collections-adding handler, before
            // that handler is disposed.
            CancelAllPendingRequestedDatabaseQueries();
            mCollectionsAddingHandler?.Dispose();

            // Waits at most 10 rounds of 500 ms, 5 seconds in all, for an asynchronous commit to
            // finish. The close below goes ahead either way.
            if (mBackgroundWorker.IsBusy)
            {
                // Hack. We need some time for stuff to finish. But how long?
                // Maybe we should break out of writing to indicate that we are closing down?
                // but 5 seconds to finish any hanging writing :
                for (int i = 0; (i < 10) && (mBackgroundWorker.IsBusy); i++)
                {
                    Thread.Sleep(500);
                }
            }

            // CloseDatabase sets the state back to Initializd and uses dbCommands, so it runs
            // before the command object is disposed.
            CloseDatabase();

            if (dbCommands != null)
            {
                dbCommands.Dispose();
                dbCommands = null;
            }

            documentContent = null;

            if (mBackgroundWorker != null)
            {
                mBackgroundWorker.DoWork -= BackgroundWorkerDoWork;
                mBackgroundWorker.Dispose();
            }

            // Detaches from the static events, so their handler lists no longer reference this
            // object.
            FolderCollectionBase.FolderCollectionPathChanged -= FolderCollectionChanged;
            EventsIImage.ImageFilenameChanged -= ImageFileChanged;

            GC.Collect();
        }

        private void CancelAllPendingRequestedDatabaseQueries()
        {
            // Cancelling reaches every holder of the token. The pending query queue is then
            // completed for adding.
            mPersistencyLayerCancelAllPendingRequests.Cancel();
            mPendingRequestedDatabaseQueries.CompleteAdding();
        }

        public bool DatabaseQueriesArePending
        {
            // True while the pending query queue holds at least one task.
            get { return this.mPendingRequestedDatabaseQueries.Count > 0; }
        }

		#endregion
	}
}
