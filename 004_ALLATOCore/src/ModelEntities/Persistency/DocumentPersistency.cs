/*
 * Connects one in-memory document to its SQLite database through the dbCommands service. It saves
 * the document in a single transaction, loads the document row and its collections, and streams
 * image rows into collections as model images. A long-running task started in the constructor
 * pulls prioritized DatabaseQueryTask items from a shared queue, but runs them only while State is
 * Opened or higher. UpgradeDatabase validates the file, opens the connection and sets State to
 * Opened, which loading needs first. Persist and the load methods read the document field set by
 * SetDocument. Saves, loads and template copies lock dbCommands.SyncObject, and Interlocked flags
 * turn away re-entrant calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Resources;
using ALLATO.Core.Utilities;
using ALLATO.Framework;
using ALLATO.Common;
using ALLATO.Framework.DebugHelpers;
using ALLATO.Framework.IO;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using GARTARO.DataCore;
using GARTARO.ResharperAnnotations;
using TraceLevel = ALLATO.Framework.Log.TraceLevel;
using TraceTag = ALLATO.Framework.Log.TraceTag;

namespace ALLATO.Core.ModelEntities.Persistency;

/// <summary>
/// Also serves as the sink that the collections-adding handler calls back through, because
/// LoadInternal passes this instance to its Setup; the explicit interface members at the end answer
/// those calls.
/// </summary>
internal class DocumentPersistency : DocumentPersistencyBase, IDocumentPersistencyCollectionLoadingInternalSink
{
    /// <summary>
    /// Default for argPersistIntervalInSeconds, which the constructor passes to the base class when
    /// the caller gives no interval.
    /// </summary>
    private const int PERSIST_INTERVAL_IN_SECONDS = 5;
    /// <summary>
    /// Database ids of variants whose images were turned into model objects during the current full
    /// load. LoadFullContentForCollection clears it, ConvertDataIntoModelAndAddToCollection fills
    /// it, and LoadPartialContentForCollection uses it to skip variants already loaded. Read and
    /// write it only while holding m_variantDatabaseIdLUTLock, since the loading thread and other
    /// callers share it.
    /// </summary>
    private readonly HashSet<long> m_variantDatabaseIdLUT;
    private readonly object m_variantDatabaseIdLUTLock;
    /// <summary>
    /// Re-entrancy flag for LoadFullContentForCollection: 0 is free, 1 is taken.
    /// Interlocked.Exchange sets it, and a caller that finds 1 returns Ok at once instead of
    /// waiting.
    /// </summary>
    private int m_loadStacksEntranceLocked;
    /// <summary>
    /// Re-entrancy flag for Persist, using the same 0/1 Interlocked scheme. A second save started
    /// during a running save returns Ok without writing anything.
    /// </summary>
    private int m_persitEntranceLocked;
    /// <summary>
    /// Re-entrancy flag for LoadInternal. It is cleared only in the finally of the
    /// collection-loading block.
    /// </summary>
    private int m_loadEntranceLocked;

    /// <summary>
    /// Raised from CollectionRemovedFromDbStatus only when the removal result is Ok. The argument
    /// is the removed collection cast with "as", so it is null for an implementation that is not a
    /// Collection.
    /// </summary>
    public Action<Collection>? CollectionRemovedSuccess;

    /// <summary>
    /// Stores the services, builds the database commands, subscribes to rename events and starts
    /// the background query task. The layer is not usable for saving or loading until SetDocument
    /// and UpgradeDatabase have also run.
    /// </summary>
    internal DocumentPersistency(
        IDocumentContentProvider argDocumentContent,
        IPersistenceService argPersistenceService,
        IFileServices argFileSystemService,
        Func<CancellationToken, ICollectionsAdding> argCollectionsAddingHandlerProvider,
        bool argIsReadOnly,
        int argPersistIntervalInSeconds = PERSIST_INTERVAL_IN_SECONDS
    ) : base(argPersistIntervalInSeconds, argCollectionsAddingHandlerProvider)
    {
        // Only the content provider is null-checked. The other services are stored as given.
        if (argDocumentContent == null)
        {
            throw new ArgumentNullException(nameof(argDocumentContent));
        }

        IsReadOnly = argIsReadOnly;
        dbCommands = argPersistenceService;
        // Commands are built once, before any other method of this class can reach dbCommands.
        dbCommands.BuildCommands();
        documentContent = argDocumentContent;
        fileSystemService = argFileSystemService;

        mBackgroundWorker.DoWork += BackgroundWorkerDoWork;
        // Both events are static, so handlers receive changes from every document in the process.
        // ImageFileChanged discards images of other documents by comparing their Document.
        FolderCollectionBase.FolderCollectionPathChanged += FolderCollectionChanged;
        EventsIImage.ImageFilenameChanged += ImageFileChanged;

        m_variantDatabaseIdLUT = [];
        m_variantDatabaseIdLUTLock = new object();

        // The query task starts right away. Tasks added before UpgradeDatabase sets State to
        // Opened are taken and dropped by PerformDatabaseTaskAction rather than kept for later.
        mPerformeDatabaseQueriesTask = new Task(PerformDatabaseTaskAction,
            mPersistencyLayerCancelAllPendingRequests.Token, TaskCreationOptions.LongRunning);
        mPerformeDatabaseQueriesTask.Start();
    }

    /// <summary>
    /// Forces the root collection's database id to 1 when the root is a persistency collection,
    /// whatever id it had before. Roots of other types are left untouched.
    /// </summary>
    internal void SetDocument([NotNull] IPersistentDocument argDocument)
    {
        document = argDocument;
        if (document.RootCollection is IPersistencyCollection persistentRoot)
        {
            persistentRoot.DatabaseID = 1;
        }
    }

    /// <summary>
    /// Subscribers hear about a successful removal before the base class handles the result. The
    /// base handler runs for every result, Ok or not.
    /// </summary>
    protected override void CollectionRemovedFromDbStatus(ModelEntitiesErrors.DbResult argDbTransactionResult,
        [NotNull] IPersistencyCollection argRemovedCollection)
    {
        if (argDbTransactionResult == ModelEntitiesErrors.DbResult.Ok)
        {
            CollectionRemovedSuccess?.Invoke(argRemovedCollection as Collection);
        }


        base.CollectionRemovedFromDbStatus(argDbTransactionResult, argRemovedCollection);
    }

    /// <summary>
    /// Loop body of the background task. It keeps taking one queued task per pass until the queue
    /// is completed or the layer-wide token is cancelled. A task taken while State is below Opened,
    /// or after cancellation, is dropped without running or being re-queued. Each pass sleeps 10
    /// ms, even right after running a task, so the queue runs at most about 100 tasks per second.
    /// </summary>
    private void PerformDatabaseTaskAction()
    {
        DatabaseQueryTask? databaseTask;
        while (!mPendingRequestedDatabaseQueries.IsCompleted &&
               !mPersistencyLayerCancelAllPendingRequests.IsCancellationRequested)
        {
            try
            {
                if (mPendingRequestedDatabaseQueries.TryTake(out databaseTask))
                {
                    if (State >= PersistencyState.Opened &&
                        !mPersistencyLayerCancelAllPendingRequests.IsCancellationRequested)
                    {
                        databaseTask.Execute();
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                    "Database async task failed, Exception: " + e.Message + ".");
            }

            Thread.Sleep(10);
        }


        // Once the loop ends, any tasks still queued are removed without running. A caller waiting
        // on such a task's handle must also watch the cancellation token, as
        // LoadFullContentForCollection does.
        while (mPendingRequestedDatabaseQueries.TryTake(out databaseTask))
        {
        }
    }

    /// <summary>
    /// Queues a task with the given priority, taken from PriorityLevel. Tasks are silently dropped
    /// once the queue is completed.
    /// </summary>
    public void AddQueryTask(DatabaseQueryTask argTask, int argPriority)
    {
        if (!mPendingRequestedDatabaseQueries.IsCompleted)
        {
            try
            {
                mPendingRequestedDatabaseQueries.TryAdd(argTask, argPriority);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>
    /// Runs Dispose from the finalizer when the object is collected without being disposed.
    /// </summary>
    ~DocumentPersistency() => Dispose();

    /// <summary>
    /// Writes the whole document in one transaction. A read-only document returns Error. A clean
    /// document, or one whose State is below Loaded (for example only Opened), returns Ok without
    /// writing. The steps run in this order: keyword library, collections, cleanup of cached
    /// collections, document row, naming and counters, recipe when that feature is on, then
    /// capture-pilot data.
    /// </summary>
    public override ModelEntitiesErrors.DbResult Persist(bool argCommitAsync)
    {
        if (document.SafeGetChild(d => d.IsReadonly))
        {
            return ModelEntitiesErrors.DbResult.Error;
        }

        if (!document.IsDirty)
        {
            return ModelEntitiesErrors.DbResult.Ok;
        }

        if (State < PersistencyState.Loaded)
        {
            return ModelEntitiesErrors.DbResult.Ok;
        }

        // The timer is disposed at the end of the method, so the logged time includes the wait for
        // the lock and the commit.
        using var timer = new StopwatchTimerWithLog("SAVE DOCUMENT: ", TraceTag.DatabaseLogging, TraceLevel.Info);

        // Exchange returns the previous value. A 1 means another save holds the flag, and this
        // call reports Ok although it saved nothing.
        if (Interlocked.Exchange(ref m_persitEntranceLocked, 1) == 1)
        {
            return ModelEntitiesErrors.DbResult.Ok;
        }

        State = PersistencyState.Persisting;
        var result = ModelEntitiesErrors.DbResult.Ok;
        // The same lock guards loading, SaveTemplate and the root-id lookup in LoadInternal, so
        // their database work never overlaps a save made through this class.
        lock (dbCommands.SyncObject)
        {
            bool commitReached = false;
            try
            {
                BeginTransaction();

                dbCommands.PersistKeywordLibrary(document.KeywordLibrary);

                PersistCollections(document.GetCollectionsToPersist());

                // Runs inside the same transaction, so a rollback also restores the cached
                // collections it deleted.
                RemoveUnusedTempCollections();

                // The document row is written after the collections, so it goes out in the same
                // transaction as them.
                dbCommands.UpdateDocument(document.GetDocumentPersistencyData());
                dbCommands.UpdateDocumentNamingAndCounters(document);

                if (Caps.Has(Feature.ImageMutatingRecipe))
                {
                    dbCommands.UpdateDocumentRecipe(documentContent, document);
                }

                dbCommands.UpdateCapturePilot(document);

                // IsDirty is cleared only after Commit; a Commit that throws has already ended the
                // transaction (so the catch blocks don't roll back) and the document stays dirty,
                // so the next save writes the changes again.
                commitReached = true;
                Commit(argCommitAsync);
                document.IsDirty = false;
            }
            catch (SQLiteException ex) when (ex.ErrorCode == 10)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                    string.Format(I18N.SESSION_CANNOT_SAVE_FILE_MISSING, mDatabasePath) + ex.Message);
                result = ModelEntitiesErrors.DbResult.DatabaseNotFound;
            }
            catch (SQLiteException ex)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging, ex.Message + ex.StackTrace);
                if (!commitReached)
                {
                    Rollback();
                }

                result = ModelEntitiesErrors.DbResult.Error;
            }
            catch (InvalidOperationException)
            {
                result = ModelEntitiesErrors.DbResult.Error;
                if (!commitReached)
                {
                    Rollback();
                }
                throw;
            }
            catch (Exception e)
            {
                SetLastErrorString(e.Message + ", " + e.StackTrace);
                result = ModelEntitiesErrors.DbResult.Error;
                if (!commitReached)
                {
                    Rollback();
                }
            }
            finally
            {
                // Runs on every path, inside the lock. State goes back to Loaded and the flag is
                // freed before another saver can take the lock.
                State = PersistencyState.Loaded;
                Interlocked.Exchange(ref m_persitEntranceLocked, 0);
            }
        }

        return result;
    }

    /// <summary>
    /// Deletes cached collections that no longer appear among the session's recent collections.
    /// Only session documents take part. Worked example: recent collections with database ids 4 and
    /// 7 and cached ids {4, 9} delete collection 9 only. Recent collections whose id is -1 have no
    /// database row, so they are left out of the keep list.
    /// </summary>
    private void RemoveUnusedTempCollections()
    {
        if (document is not IPersistentSession persistentSession)
        {
            return;
        }

        // A List is enough here: Contains is a linear search over the recent collections.
        var recentCollections = new List<long>();
        foreach (var col in persistentSession.RecentCollections)
        {
            if (col is IPersistencyCollection persistencyCollection &&
                persistencyCollection.DatabaseID != -1L)
            {
                recentCollections.Add(persistencyCollection.DatabaseID);
            }
        }

        var cachedCollections = dbCommands.GetCacheCollections();
        using var rrr = new StopwatchTimer("Deleting excessive cached collections");
        foreach (var coll in cachedCollections)
        {
            if (!recentCollections.Contains(coll))
            {
                dbCommands.DeleteCollection(coll);
            }
        }
    }

    /// <summary>
    /// A null sequence means there is nothing to persist. Each collection is added with its stacks
    /// written too (argSkipStacksInsertOrUpdate is false).
    /// </summary>
    private void PersistCollections(IEnumerable<ICollection>? argCollectionsToPersist)
    {
        if (argCollectionsToPersist == null)
        {
            return;
        }

        foreach (var coll in argCollectionsToPersist)
        {
            AddCollectionToDB(coll, false);
        }
    }

    /// <summary>
    /// The same per-collection call that Persist makes, offered for one collection with control
    /// over whether its stacks are written.
    /// </summary>
    public void InsertCollectionToDBInstant(ICollection argCollection, bool argSkipStacksInsertOrUpdate = false) =>
        AddCollectionToDB(argCollection, argSkipStacksInsertOrUpdate);

    /// <summary>
    /// Uses the layer-wide token, so cancelling all pending requests also aborts a running load.
    /// </summary>
    public override ModelEntitiesErrors.DbResult Load() => LoadInternal(mPersistencyLayerCancelAllPendingRequests.Token);

    /// <summary>
    /// Reads the document row and applies it to the document under the database lock. A missing row
    /// gives DatabaseNeedsFixing, cancellation gives OperationCanceled, and exceptions map to
    /// DatabaseNotFound or Error the same way as in Persist. LoadInternal calls it every time, so
    /// document-level data is re-read even when collections are already loaded.
    /// </summary>
    private ModelEntitiesErrors.DbResult LoadAndSetDocumentData(CancellationToken argAbort)
    {
        var result = ModelEntitiesErrors.DbResult.Ok;
        lock (dbCommands.SyncObject)
        {
            try
            {
                if (argAbort.IsCancellationRequested)
                {
                    return ModelEntitiesErrors.DbResult.OperationCanceled;
                }

                if (dbCommands.TryGetDocumentData(out var documentData))
                {
                    document.SetDocumentPersistencyData(documentData);
                }
                else
                {
                    result = ModelEntitiesErrors.DbResult.DatabaseNeedsFixing;
                }
            }
            catch (SQLiteException ex) when (ex.ErrorCode == 10)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                    string.Format(I18N.SESSION_CANNOT_SAVE_FILE_MISSING, mDatabasePath) + ex.Message + ex.StackTrace);
                result = ModelEntitiesErrors.DbResult.DatabaseNotFound;
            }
            catch (SQLiteException ex)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging, ex.Message + ex.StackTrace);
                result = ModelEntitiesErrors.DbResult.Error;
            }
            catch (Exception ex)
            {
                SetLastErrorString(ex.Message + ", " + ex.StackTrace);
                result = ModelEntitiesErrors.DbResult.Error;
            }
        }

        return result;
    }

    /// <summary>
    /// Full load sequence: refuse to load in Error state, guard against re-entry, re-read the
    /// document row, then load collections only once. After that it loads capture-pilot properties
    /// and recipe selection. The first step uses the layer-wide token, and the later steps use
    /// argAbort.
    /// </summary>
    private ModelEntitiesErrors.DbResult LoadInternal(CancellationToken argAbort)
    {
        // Once a load has failed and set State to Error, every later call stops here until
        // something else changes State.
        if (State == PersistencyState.Error)
        {
            LogError("The State of the persistency layer is invalid. cannot load the document");
            return ModelEntitiesErrors.DbResult.Error;
        }

        // A concurrent load returns Ok immediately and does not wait for the first load to finish.
        if (Interlocked.Exchange(ref m_loadEntranceLocked, 1) == 1)
        {
            return ModelEntitiesErrors.DbResult.Ok;
        }

        // On failure the error is returned as is, and State and IsLoadedFromDatabase are not
        // updated.
        var r = LoadAndSetDocumentData(mPersistencyLayerCancelAllPendingRequests.Token);
        if (r != ModelEntitiesErrors.DbResult.Ok)
        {
            return r;
        }

        // Once loaded, collections are not loaded a second time. A database created with the
        // document has none to load: its standard collections are the document's own, which are
        // now complete.
        if (State >= PersistencyState.Loaded)
        {
            if (document is BriviVelDocument createdDocument && !createdDocument.CollectionsLoaded)
            {
                // The root project is the root row the new database has (row 1 unless the
                // document row names another).
                if (document.RootCollection is IPersistencyCollection root && root.DatabaseID <= 0)
                {
                    lock (dbCommands.SyncObject)
                    {
                        // Worked example: if the document row names root key 12, the root gets 12.
                        // If the row cannot be read or names 0 or less, the root gets 1.
                        root.DatabaseID = dbCommands.TryGetDocumentData(out var createdData) && createdData.DocumentRootCollectionPK > 0
                            ? createdData.DocumentRootCollectionPK
                            : 1;
                    }
                }
                createdDocument.MarkAsHavingLoadedCollections();
            }
            return ModelEntitiesErrors.DbResult.Ok;
        }

        // A closed connection gives DatabaseIsNotReady and leaves State unchanged, so the load can
        // be tried again after UpgradeDatabase opens it.
        if (!dbCommands.IsConnectionOpen())
        {
            return ModelEntitiesErrors.DbResult.DatabaseIsNotReady;
        }

        var result = ModelEntitiesErrors.DbResult.Ok;
        lock (dbCommands.SyncObject)
        {
            try
            {
                if (argAbort.IsCancellationRequested)
                {
                    return ModelEntitiesErrors.DbResult.OperationCanceled;
                }

                // The document row is read a second time, now under the lock, and these values
                // drive collection loading.
                if (!dbCommands.TryGetDocumentData(out var documentData))
                {
                    result = ModelEntitiesErrors.DbResult.DatabaseNeedsFixing;
                }
                else
                {
                    if (argAbort.IsCancellationRequested)
                    {
                        return ModelEntitiesErrors.DbResult.OperationCanceled;
                    }

                    // Setup receives this instance as its sink and the freshly read document data
                    // before any collection is added.
                    mCollectionsAddingHandler!.Setup(this, documentData);

                    // A failed collection query returns here directly. The finally frees the
                    // entrance flag, but State and IsLoadedFromDatabase below are skipped.
                    var r1 = LoadCollections(documentData, argAbort);
                    if (r1 != ModelEntitiesErrors.DbResult.Ok)
                    {
                        return r1;
                    }

                    // Failures in capture-pilot or recipe loading are only logged, so the load
                    // still ends as Ok and State becomes Loaded.
                    try
                    {
                        LoadCapturePilotProperties();

                        if (Caps.Has(Feature.ImageMutatingRecipe))
                        {
                            var uniqueRecipes = dbCommands.GetOutputRecipesCollection();
                            document.ResetOutputRecipes(uniqueRecipes);

                            var destinationDocumentManager = documentContent.DestinationDocumentManager;
                            // The recipe to select is looked up from the document's root
                            // collection key.
                            var selectedRecipe = SelectSelectedRecipe(documentData.DocumentRootCollectionPK);

                            destinationDocumentManager?.SetSelectedDestinationOrFolderByIdentifier(selectedRecipe);
                            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                                "Selected recipe loaded from the database: " + selectedRecipe);

                            // Without the product-catalog feature, the manager is asked to make
                            // sure at least one destination stays selected after loading.
                            if (!Caps.Has(Feature.ProductCatalog) && destinationDocumentManager != null)
                            {
                                destinationDocumentManager.EnsureAtLeastOneDestinationIsSelected(true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError("An error occured while trying to load document properties: " + ex.Message + "," +
                                 ex.StackTrace);
                    }
                }
            }
            catch (SQLiteException ex) when (ex.ErrorCode == 10)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                    string.Format(I18N.SESSION_CANNOT_SAVE_FILE_MISSING, mDatabasePath) + ex.Message + ex.StackTrace);
                result = ModelEntitiesErrors.DbResult.DatabaseNotFound;
            }
            catch (SQLiteException ex)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging, ex.Message + ex.StackTrace);
                result = ModelEntitiesErrors.DbResult.Error;
            }
            catch (Exception ex)
            {
                SetLastErrorString(ex.Message + ", " + ex.StackTrace);
                result = ModelEntitiesErrors.DbResult.Error;
            }
            finally
            {
                Interlocked.Exchange(ref m_loadEntranceLocked, 0);
            }
        }

        // Both outcomes come from the single result. Ok gives Loaded and marks the document as
        // loaded from the database. Any other result gives Error, which blocks later calls at the
        // first check.
        document.IsLoadedFromDatabase = result == ModelEntitiesErrors.DbResult.Ok;
        State = result == ModelEntitiesErrors.DbResult.Ok ? PersistencyState.Loaded : PersistencyState.Error;
        return result;
    }

    /// <summary>
    /// Fetches every collection row, then hands them to the adding handler one by one and finally
    /// tells it adding is complete. An exception while adding stops the loop but is only logged,
    /// and the method still returns Ok. Worked example: 10 rows with a failure on the fourth add
    /// three collections, log a count of 10 and return Ok.
    /// </summary>
    private ModelEntitiesErrors.DbResult LoadCollections(IPersistencyDocumentData argDocumentData,
        CancellationToken argAbort)
    {
        var result = dbCommands.TryGetCollections(argDocumentData, argAbort, out var collectionsData);
        if (result != ModelEntitiesErrors.DbResult.Ok)
        {
            return result;
        }

        try
        {
            foreach (var dataBaseCollection in collectionsData)
            {
                mCollectionsAddingHandler!.AddCollectionToModel(dataBaseCollection);
            }
        }
        catch (Exception e)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                "Error while inserting collection into the model Exception: " + e.Message + ", " + e.StackTrace);
        }

        // The count logged is the number of rows fetched, not the number added to the model.
        Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLoading,
            $"Number of collections loaded for the document is: {collectionsData.Count}");
        // Called even after a failed add, so the handler always gets its completion call.
        mCollectionsAddingHandler!.CompleteAddingCollections();
        return ModelEntitiesErrors.DbResult.Ok;
    }

    /// <summary>
    /// Creates a new database file for the document. An existing file gives DatabaseAlreadyExists
    /// and is left untouched. Each new database gets a fresh Guid as its identifier. Exceptions are
    /// logged and sent to user analytics, with the creation details when they were already built,
    /// and the method then returns Error.
    /// </summary>
    protected override ModelEntitiesErrors.DbResult CreateDatabase(string argDatabasePath)
    {
        if (fileSystemService.Exists(argDatabasePath))
        {
            return ModelEntitiesErrors.DbResult.DatabaseAlreadyExists;
        }

        IBriviVelDatabaseCreationInfo? dbCreationInfo = null;
        try
        {
            var authorInfo = VersionContentProvider;
            var versionInfo = DataCoreFactory.CreateDatabaseVersionInfo(authorInfo.EngineeringName,
                "10.0.0 Mac / 10.0.0 Win", authorInfo.EngineeringName);
            dbCreationInfo = DataCoreFactory.CreateDatabaseCreationInfo(argDatabasePath, document.DocumentType,
                Guid.NewGuid().ToString(), versionInfo);
            return
                DataCoreFactory.CreateBriviVelDatabase(dbCreationInfo)
                    ? ModelEntitiesErrors.DbResult.Ok
                    : ModelEntitiesErrors.DbResult.Error;
        }
        catch (Exception e)
        {
            if (dbCreationInfo != null)
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                    $"ERROR : Exception trying to create a database: path: {argDatabasePath} ({e} - {e.Message}) (Document type: {dbCreationInfo.DatabaseType} - document info path: {dbCreationInfo.Path} - Document UUID: {dbCreationInfo.UUID})");
                UserAnalyticsMonitor.TrackException(false, e,
                    "creating database : {0} (Document type: {1} - document info path: {2} - Document UUID: {3})",
                    argDatabasePath, dbCreationInfo.DatabaseType, dbCreationInfo.Path, dbCreationInfo.UUID);
            }
            else
            {
                Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                    $"ERROR : Exception trying to create a database: path: {argDatabasePath} ({e} - {e.Message})");
                UserAnalyticsMonitor.TrackException(false, e, "creating database : {0}", argDatabasePath);
            }

            return ModelEntitiesErrors.DbResult.Error;
        }
    }

    /// <summary>
    /// Copies the document's database at document.Path into a template at the given path, under the
    /// database lock so no save runs at the same time. Any exception gives false.
    /// </summary>
    public override bool SaveTemplate(string argTemplatePath)
    {
        try
        {
            lock (dbCommands.SyncObject)
            {
                return DataCoreFactory.CreateBriviVelTemplate(document.Path, argTemplatePath);
            }
        }
        catch
        {
            return false;
        }
    }

    public override string? GetLastErrorString() => mLastError;

    public override DatabaseSideCarsDataStore? FetchSideCars() => dbCommands.GetSideCars();

    public long SelectFolderLocationFromCollectionPk(long argCaptureCollectionId) =>
        dbCommands.GetFolderLocationFromCollectionPk(argCaptureCollectionId);

    /// <summary>
    /// Asks for path locations relative to the document's folder, while GetPathLocationsStore below
    /// passes no folder.
    /// </summary>
    public override DatabasePathLocationDataStore? FetchPathLocations() =>
        dbCommands.GetPathLocationsStore(document.FolderPath);

    internal override DatabasePathLocationDataStore? GetPathLocationsStore() => dbCommands.GetPathLocationsStore();

    /// <summary>
    /// Handles a folder collection that was renamed on disk. Other senders and argument types are
    /// ignored. The command layer rewrites the folder's stored path and reports the path-location
    /// keys before and after the rename. Each image of the folder that has a database row (id above
    /// -1) is then moved from the old key to the new one. FileSystemRequestTTSBegin and End are
    /// paired in try/finally, so End runs even when an update throws.
    /// </summary>
    protected override void FolderCollectionChanged(object? argSender, EventArgs argEventArgs)
    {
        if (argSender is IFolderCollection renamedFolderCollection &&
            argEventArgs is RenamedEventArgs renameEventArgs)
        {
            FileSystemRequestTTSBegin();
            try
            {
                dbCommands.RenameCollectionFolderPath(renamedFolderCollection, renameEventArgs.OldFullPath,
                    out var oldRelativePathLocationCollectionPK, renameEventArgs.FullPath,
                    out var newRelativePathLocationCollectionPK);

                var modelElements = renamedFolderCollection.GetAllImages().OfType<IPersistencyImage>();

                foreach (var collectionContent in modelElements)
                {
                    var imgDatabaseId = collectionContent.DataBaseId;

                    if (imgDatabaseId > -1)
                    {
                        dbCommands.UpdateImagePath(imgDatabaseId, oldRelativePathLocationCollectionPK,
                            newRelativePathLocationCollectionPK);
                    }
                }
            }
            finally
            {
                FileSystemRequestTTSEnd();
            }

            return;
        }
    }

    /// <summary>
    /// Handles a renamed image file of this document only. An image whose id is already in
    /// RenameList is skipped, so repeated events for the same image are written once. The id is
    /// added to the rename dictionary only after the database rename succeeds, so a failed rename
    /// can be tried again by a later event.
    /// </summary>
    protected override void ImageFileChanged(object? argSender, EventArgs argEventArgs)
    {
        if (argSender is not IPersistencyImage persistencyImage || persistencyImage.Document != document)
        {
            return;
        }

        if (RenameList.TryGetValue(persistencyImage.DataBaseId, out _))
        {
            return;
        }

        FileSystemRequestTTSBegin();
        try
        {
            ImageFileChanged(persistencyImage.DataBaseId, persistencyImage.FileName);
            AddToRenameDictionary(persistencyImage.DataBaseId, persistencyImage);
        }
        finally
        {
            FileSystemRequestTTSEnd();
        }
    }

    /// <summary>
    /// Stores the new file name on the image row with the given database id.
    /// </summary>
    private void ImageFileChanged(long argDatabaseId, string argFileName) =>
        dbCommands.RenameImage(argDatabaseId, argFileName);

    /// <summary>
    /// Loads the given image ids into a collection, choosing the query by the collection's type.
    /// The checks run in a set order: the all-images collection first, then trash, then smart
    /// collections, which also pass their project's id, then projects, then link-based collections.
    /// A type matching several checks gets the first one. Null arguments do nothing. Conversion
    /// runs without a cancellation token, so every returned row is processed.
    /// </summary>
    internal void LoadImagesForCollection(Collection argCollection, IEnumerable<long>? argImageIDs)
    {
        if (argCollection == null || argImageIDs == null)
        {
            return;
        }

        Func<IEnumerable<ImageRelatedData>> dataProviderDependingOnCollectionType;

        if (argCollection is ICatalogAllImagesCollection)
        {
            dataProviderDependingOnCollectionType = () => dbCommands.LoadImagesForAllImagesCollectionInCatalog(
                argImageIDs, argCollection.ShouldPersistStacks, argCollection.DatabaseID);
        }
        else if (argCollection is ITrashCollection)
        {
            dataProviderDependingOnCollectionType = () => dbCommands.LoadImagesFromTrashCollectionInCatalog(argImageIDs,
                argCollection.ShouldPersistStacks, argCollection.DatabaseID);
        }
        else if (argCollection is ISmartCollection)
        {
            dataProviderDependingOnCollectionType = () => dbCommands.LoadGivenImagesFromProject(argImageIDs,
                argCollection.ShouldPersistStacks, argCollection.DatabaseID, argCollection.Project.DatabaseID);
        }
        else if (argCollection is ProjectCollectionBase)
        {
            dataProviderDependingOnCollectionType = () => dbCommands.LoadGivenImagesFromProject(argImageIDs,
                argCollection.ShouldPersistStacks, argCollection.DatabaseID);
        }
        else
        {
            dataProviderDependingOnCollectionType = () => dbCommands.LoadImagesForLinkBasedCollections(argImageIDs,
                argCollection.ShouldPersistStacks, argCollection.DatabaseID);
        }

        var dataForCollection = dataProviderDependingOnCollectionType();

        foreach (var imageData in dataForCollection)
        {
            ConvertDataIntoModelAndAddToCollection(argCollection, imageData, CancellationToken.None);
        }
    }

    /// <summary>
    /// Loads only the requested variants into a collection. Unless forced, ids already in the
    /// loaded-variant table are dropped first. Worked example: ids {3, 5, 8} with 5 already loaded
    /// query {3, 8}; if all three are loaded, no query runs. The collection must be an
    /// IPersistencyCollection, or the cast below throws.
    /// </summary>
    public void LoadPartialContentForCollection(ICollection argCollection, List<long> argVariantIdList,
        CancellationToken argAbort, bool argForceLoad = false)
    {
        if (argCollection == null || argVariantIdList == null)
        {
            return;
        }

        IEnumerable<long> variantsToLoadIds;
        if (argForceLoad == false)
        {
            // Taken once under the lookup table's lock, as the background task may be filling it.
            lock (m_variantDatabaseIdLUTLock)
            {
                variantsToLoadIds = (from x in argVariantIdList
                    where !m_variantDatabaseIdLUT.Contains(x)
                    select x).ToList();
            }
        }
        else
        {
            variantsToLoadIds = argVariantIdList;
        }

        if (!variantsToLoadIds.Any())
        {
            return;
        }

        var dataForCollection = dbCommands.LoadPartialContentForCollection((IPersistencyCollection)argCollection,
            variantsToLoadIds, argAbort);

        foreach (var imageData in dataForCollection)
        {
            ConvertDataIntoModelAndAddToCollection(argCollection, imageData, argAbort);
        }
    }

    /// <summary>
    /// Turns each id into an image with FetchAndCreateImageForDuplicateCheck. Nulls and images
    /// already in the result are skipped, and the first-seen order is kept.
    /// </summary>
    public List<IImage> LoadPartialContentForDuplicateCheck([NotNull] List<long> argVariantIdList)
    {
        var images = new List<IImage>();

        foreach (var variantId in argVariantIdList)
        {
            var image = FetchAndCreateImageForDuplicateCheck(variantId);

            if (image != null && !images.Contains(image))
            {
                images.Add(image);
            }
        }

        return images;
    }

    public void UpdateImagePathWhenImageMoved(long argImageDBpK, long? argOldPathPk, long? argNewPathPk) =>
        dbCommands.UpdateImagePathWhenMoved(argImageDBpK, argOldPathPk, argNewPathPk);

    /// <summary>
    /// Loads every image of a collection once. Collections without a database id give Error, and
    /// collections already loaded give Ok without work. The steps run in order: queue a
    /// high-priority variant-id query, clear the loaded-variant table, stream the content into the
    /// collection, then wait for that query unless it cannot run. Exceptions from streaming map to
    /// DatabaseNotFound or Error as in Persist.
    /// </summary>
    public override ModelEntitiesErrors.DbResult LoadFullContentForCollection(ICollection? argCollection,
        IEnumerable<long>? argPrioritizedVariantIds, CancellationToken abort)
    {
        var result = ModelEntitiesErrors.DbResult.Ok;

        var persistencyCollection = argCollection;
        if (persistencyCollection == null || persistencyCollection.DatabaseID == -1L)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLoading,
                "PERSISTENCY : ERROR : LoadFullContentForCollection: Collection must have a DatabaseID");
            SetLastErrorString("PERSISTENCY : ERROR : LoadFullContentForCollection: Collection must have a DatabaseID");
            return ModelEntitiesErrors.DbResult.Error;
        }

        Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLoading,
            "Loading collection '" + (argCollection.Name ?? "null") + "'");
        if (persistencyCollection.LoadedFromDatabase)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLoading,
                "Stopped Loading collection '" + (argCollection.Name ?? "null") + "' - it was already loaded");
            return result;
        }

        // Only one full load runs at a time across all collections of this instance. A second
        // caller gets Ok without its collection being loaded.
        if (Interlocked.Exchange(ref m_loadStacksEntranceLocked, 1) == 1)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLoading,
                "Stopped Loading collection '" + (argCollection.Name ?? "null") + "' - because of reentrancy");
            return ModelEntitiesErrors.DbResult.Ok;
        }

        // Disposed only when the method returns, which is after the final wait, so the collection
        // keeps its loading state until the variant-id query has finished.
        using var pendingTask = persistencyCollection.GetLoadingStateToken();
        var timer = new Stopwatch();
        timer.Start();
        // While loading, a change of the collection's sorted order queues an idle-priority
        // variant-id query through CollectionPropertyChanged. The handler is removed in the
        // finally.
        persistencyCollection.PropertyChanged += CollectionPropertyChanged;
        // Only the variant-id query gets this handle; the final wait depends on it being
        // signalled. The queue drops the query unexecuted while the layer is not opened.
        var resultWaitHandle = new AutoResetEvent(false);
        var layerOpened = State >= PersistencyState.Opened;
        var queryTaskVariantIds = new DatabaseQueryTaskImpl<IPersistencyCollection,
            CancellationToken, ModelEntitiesErrors.DbResult>(dbCommands.GetCollectionVariantIds,
            (IPersistencyCollection)persistencyCollection,
            mPersistencyLayerCancelAllPendingRequests.Token, resultWaitHandle);
        AddQueryTask(queryTaskVariantIds, (int)PriorityLevel.High);

        // Cleared for each new load so that variants loaded for an earlier collection do not make
        // LoadPartialContentForCollection skip ids in this one.
        lock (m_variantDatabaseIdLUTLock)
        {
            m_variantDatabaseIdLUT.Clear();
        }

        try
        {
            LoadFullContent(argCollection, argPrioritizedVariantIds, abort);
        }
        catch (SQLiteException ex) when (ex.ErrorCode == 10)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                string.Format(I18N.SESSION_CANNOT_SAVE_FILE_MISSING, mDatabasePath) + ex.Message);
            result = ModelEntitiesErrors.DbResult.DatabaseNotFound;
        }
        catch (SQLiteException ex)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging, ex.Message);
            result = ModelEntitiesErrors.DbResult.Error;
        }
        catch (Exception ex)
        {
            SetLastErrorString(ex.Message + ", " + ex.StackTrace);
            Log.LogException(TraceLevel.Error, TraceTag.DatabaseLoading, ex,
                "Failed Loading collection '" + (argCollection.Name ?? "null") + "'");

            result = ModelEntitiesErrors.DbResult.Error;
        }
        finally
        {
            persistencyCollection.PropertyChanged -= CollectionPropertyChanged;

            timer.Stop();

            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                $"Loading collection finished. Document Type: {document.DocumentType.ToString()}. Collection Name: '{argCollection.Name}'. Collection items count = {argCollection.TotalNumberOfVariants}. Time taken: {timer.ElapsedMilliseconds} ms. ");
            // The flag is freed before the wait below, so another collection can start its load
            // while this call is still waiting.
            Interlocked.Exchange(ref m_loadStacksEntranceLocked, 0);
        }

        // Blocks until the background queue has run the high-priority variant-id query queued
        // above, so the caller sees its results, unless the query was dropped unexecuted: the
        // layer was not opened, or its pending requests were cancelled.
        if (layerOpened)
        {
            WaitHandle.WaitAny(new WaitHandle[] { resultWaitHandle, mPersistencyLayerCancelAllPendingRequests.Token.WaitHandle });
        }

        return result;
    }

    /// <summary>
    /// Streams the collection's rows and converts each into a model image. Images already in the
    /// collection are skipped through their database ids. Cancellation is checked before each row
    /// and simply ends the loop, so the caller still gets Ok. After each row, a pending filter
    /// change queues a normal-priority filter query and clears the flag, and any priority variants
    /// the collection now reports are loaded out of turn.
    /// </summary>
    private void LoadFullContent(ICollection argCollection, IEnumerable<long>? argPrioritizedVariantIds,
        CancellationToken argAbortToken)
    {
        var imagesAlreadyContained = argCollection.Images.Select(img => img.DataBaseId).ToHashSet();

        // The enumerator pulls rows one at a time from the command layer and is disposed when the
        // loop ends, including on early return or exception.
        using var loadingContentEnumerator =
            LoadContentBasedOnCollectionType((IPersistencyCollection)argCollection, argPrioritizedVariantIds,
                imagesAlreadyContained).GetEnumerator();

        while (loadingContentEnumerator.MoveNext())
        {
            var imageData = loadingContentEnumerator.Current;
            if (argAbortToken.IsCancellationRequested == true)
            {
                return;
            }

            ConvertDataIntoModelAndAddToCollection(argCollection, imageData, argAbortToken);

            if (argCollection.FilteringChangedFlag)
            {
                var queryFilterTaskVariantIds = new DatabaseQueryTaskImpl<ICollection, CancellationToken,
                    ModelEntitiesErrors.DbResult>(dbCommands.GetVariantIdsWithFilteringInMind,
                    argCollection, mPersistencyLayerCancelAllPendingRequests.Token);
                AddQueryTask(queryFilterTaskVariantIds, (int)PriorityLevel.Normal);
                argCollection.FilteringChangedFlag = false;
            }

            var priorityVariants = argCollection.GetPriorityVariants();
            if (priorityVariants != null && priorityVariants.Length > 0)
            {
                // The table check in LoadPartialContentForCollection keeps variants streamed
                // earlier in this load from being converted again.
                LoadPartialContentForCollection(argCollection, [.. priorityVariants], argAbortToken, false);
            }
        }
    }

    /// <summary>
    /// Chooses the content query by the collection's type, in this order: catalog all-images,
    /// project, internals folder, reference folder, trash, smart album, and plain album last. Only
    /// all-images, smart albums and plain albums use the prioritized ids.
    /// </summary>
    private IEnumerable<ImageRelatedData> LoadContentBasedOnCollectionType(
        IPersistencyCollection argCollection, IEnumerable<long>? argPrioritizedVariantIds,
        HashSet<long> argImagesToSkip)
    {
        if (argCollection is ICatalogAllImagesCollection catalogAllImagesCollection)
        {
            return dbCommands.LoadContentForAllImagesCollectionInCatalog(catalogAllImagesCollection.DatabaseID,
                argPrioritizedVariantIds, argImagesToSkip);
        }

        if (argCollection is ProjectCollectionBase catalogProjectCollection)
        {
            return dbCommands.LoadContentForProjectCollectionInCatalog(catalogProjectCollection, argImagesToSkip);
        }

        if (argCollection is ICatalogInternalsFolderCollection internalsCollection)
        {
            return dbCommands.LoadContentForInternalCollectionInCatalog(internalsCollection, argImagesToSkip);
        }

        if (argCollection is ICatalogReferenceFolderCollection nonProjectReferenceCollection)
        {
            //Note that the subfolder collections are not created until the folder is fully loaded
            //so we need to wait here for completion to continue
            if (nonProjectReferenceCollection.ShouldShowContentsOfSubfolders)
            {
                document.WaitForDocumentToCompleteCollectionLoading();

                // The set holds the database ids of every collection in the flattened list, so the
                // query can cover images of all loaded subfolders.
                var referenceCollectionDatabaseIds = ((Collection)argCollection)
                    .GetFlattenCollectionsList()
                    .Select(coll => coll.DatabaseID).ToHashSet();

                return dbCommands.LoadContentAndSubfoldersForReferencedCollectionInCatalog(
                    argCollection,
                    referenceCollectionDatabaseIds,
                    argImagesToSkip);
            }

            return dbCommands.LoadContentForReferencedCollectionInCatalog(argCollection, argImagesToSkip);
        }

        if (argCollection is ITrashCollection trashCatalog)
        {
            return dbCommands.LoadContentForTrashCatalog(trashCatalog, argImagesToSkip);
        }

        if (argCollection is ISmartCollection)
        {
            // Smart albums get an empty skip set, so images already in the collection are not
            // excluded from this query.
            return dbCommands.LoadContentForSmartAlbum(argCollection, argPrioritizedVariantIds, []);
        }

        // A plain album given no prioritized ids loads its images in their plain order.
        if (argPrioritizedVariantIds?.Any() == true)
        {
            return dbCommands.LoadUntrashedAlbumImagesWithPrioritizedVariants(argCollection, argImagesToSkip,
                argPrioritizedVariantIds);
        }

        return dbCommands.LoadUntrashedImagesForAlbumCollection(argCollection, argImagesToSkip);
    }

    /// <summary>
    /// Asks the command layer to analyze the database indexes.
    /// </summary>
    internal void Optimize() => dbCommands.AnalyzeIndexes();

    /// <summary>
    /// Reacts only to a "SortedOrder" change on a Collection. It queues an idle-priority variant-id
    /// query for that collection, so the re-read waits behind higher-priority work.
    /// </summary>
    private void CollectionPropertyChanged(object? argSender, PropertyChangedEventArgs argEventArgs)
    {
        if (argSender is Collection collection && argEventArgs.PropertyName == "SortedOrder")
        {
            DatabaseQueryTaskImpl<IPersistencyCollection, CancellationToken, ModelEntitiesErrors.DbResult>
                queryTaskVariantIdsWithSortedOrder = new(dbCommands.GetCollectionVariantIds, collection,
                    mPersistencyLayerCancelAllPendingRequests.Token);
            AddQueryTask(queryTaskVariantIdsWithSortedOrder, (int)PriorityLevel.Idle);
        }
    }

    /// <summary>
    /// Builds an image for a duplicate check from its database key, or returns null. It returns
    /// null when a catalog image sits in a temporary location, when no image can be made, or when
    /// its file is missing and no other location works. For a missing file it tries location keys 1
    /// to 5 other than the current one, overwriting ImageLocationPK on the fetched settings each
    /// time. Worked example: current key 3 tries 1, 2, 4, 5 and returns the first image that is not
    /// trashed and whose file exists.
    /// </summary>
    public IImage FetchAndCreateImageForDuplicateCheck(long argImagePk)
    {
        var imgLoadSettings = FetchImage(argImagePk);

        if (document.DocumentType == BriviVelDocumentType.Catalog && imgLoadSettings != null &&
            CheckIfImageIsInTemporaryCollection(imgLoadSettings.ImageLocationPK))
        {
            return null!;
        }

        if (imgLoadSettings != null)
        {
            var image = document.GetOrCreateImage(imgLoadSettings);
            if (image == null)
            {
                Log.LogLineAndDebugFail("ERROR : Persistency : Unable to retrieve image for image data " +
                                        $"Image Extension : {imgLoadSettings?.ImageFileName} , " +
                                        $"Sidecar Path {imgLoadSettings?.SideCarPath}");

                return null!;
            }

            if (!fileSystemService.Exists(image.AbsoluteFileSystemPath))
            {
                for (var i = 1; i <= 5; i++)
                {
                    if (imgLoadSettings.ImageLocationPK != i)
                    {
                        imgLoadSettings.ImageLocationPK = i;

                        var loadSettingsImage = document.GetOrCreateImage(imgLoadSettings);

                        if (loadSettingsImage != null && !loadSettingsImage.IsSessionImageTrashed && !loadSettingsImage.IsImageTrashed &&
                            fileSystemService.Exists(loadSettingsImage.AbsoluteFileSystemPath))
                        {
                            return loadSettingsImage;
                        }
                    }
                }
            }
            else
            {
                return image;
            }
        }

        return null!;
    }

    /// <summary>
    /// Returns the first image whose path is not blank and exists on disk, or null for an empty
    /// list or when none exists.
    /// </summary>
    public IImage? verifyIfImageExistsInProvidedOutputPath(List<IImage> argImages)
    {
        foreach (var image in argImages)
        {
            if (!string.IsNullOrWhiteSpace(image.AbsoluteFileSystemPath) &&
                fileSystemService.Exists(image.AbsoluteFileSystemPath))
            {
                return image;
            }
        }

        return null;
    }

    /// <summary>
    /// Converts one loaded row into a model image and inserts it into the collection. An image
    /// already in the document is reused, and its collection properties are then read from the
    /// database. A new image uses the properties delivered with the row. The method returns false
    /// for rows scheduled for deletion, images that cannot be made, or cancellation. Otherwise it
    /// returns true, even when the image is not inserted.
    /// </summary>
    public bool ConvertDataIntoModelAndAddToCollection(ICollection argCollection,
        ImageRelatedData argImageRelatedData, CancellationToken argAbort)
    {
        if (m_scheduler.IsScheduledForDeletion(argImageRelatedData.Image.ImageDatabaseID, argImageRelatedData.Stack))
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLoading,
                $"Tried to load an image or stack scheduled for deletion. ImgPk={argImageRelatedData.Image.ImageDatabaseID} StackPk={argImageRelatedData.Stack?.DatabaseId.ToString() ?? string.Empty}");
            return false;
        }

        var image = document.GetImage(argImageRelatedData.Image.ImageDatabaseID);

        ImageCollectionPropertiesData? imgCollectionProperties;
        if (image == null)
        {
            var imgLoadSettings = argImageRelatedData.Image;
            imgCollectionProperties = argImageRelatedData.ImageCollectionProperties;
            image = document.GetOrCreateImage(imgLoadSettings);
            if (image == null)
            {
                Log.LogLineAndDebugFail(
                    $"ERROR : Persistency : Unable to retrieve image for image data [Document Type : {argCollection.Document.DocumentType}, " +
                    $"Image Extension : {imgLoadSettings?.ImageFileName} , " +
                    $"Sidecar Path {imgLoadSettings?.SideCarPath}");

                return false;
            }
        }
        else
        {
            imgCollectionProperties = FetchImageCollectionProperties(argCollection.DatabaseID, image.DataBaseId);
        }

        // Variants are recorded as loaded before the cancellation check, so a cancelled conversion
        // still keeps them out of later partial loads.
        foreach (var variant in image.Variants.OfType<IPersistencyVariant>())
        {
            lock (m_variantDatabaseIdLUTLock)
            {
                if (!m_variantDatabaseIdLUT.Contains(variant.DatabaseId))
                {
                    m_variantDatabaseIdLUT.Add(variant.DatabaseId);
                }
            }
        }

        if (argAbort.IsCancellationRequested)
        {
            return false;
        }

        // Settings are loaded before insertion, so the image enters the collection with its
        // settings in place.
        image.LoadSettings();

        // Trashed images are inserted only into trash collections. A non-BriviVelImage is
        // inserted only into trash collections too, but still returns true.
        if (image as BriviVelImage is { HasTrashedFlag: false } || argCollection is ITrashCollection)
        {
            // Collection properties are built with the document as their persistence, so they are
            // stored through the document.
            var imageCollProp =
                new ImageCollectionProperties(imgCollectionProperties, argCollection, image,
                    (IImageCollectionPropertiesPersistence)document);
            document.InsertLoadedImageIntoCollection(argCollection, image, argImageRelatedData.Stack, imageCollProp);
        }

        return true;
    }

    /// <summary>
    /// Validates the database at the path, then opens it and moves State to Opened, which lets
    /// queued tasks run and loads proceed. A layer that is already Loaded returns Ok without
    /// validating or reopening. A validation failure returns the validation result with a
    /// stack-trace log and leaves State and the path unchanged.
    /// </summary>
    protected override ModelEntitiesErrors.DbResult UpgradeDatabase(string argDatabasePath,
        DocumentMigrationExtraData? argDocumentMigrationExtraData, bool argSkipValidation = false)
    {
        if (State == PersistencyState.Loaded)
        {
            return ModelEntitiesErrors.DbResult.Ok;
        }

        var dbStatusFlags = DocumentInfoProvider.ValidateDatabase(argDatabasePath, documentContent.VersionInfo,
            argDocumentMigrationExtraData, true, argSkipValidation);

        if (dbStatusFlags != ModelEntitiesErrors.DbResult.Ok)
        {
            Log.LogLine(TraceLevel.Error, TraceTag.DatabaseLogging,
                $"The database failed validation. Error Code: {dbStatusFlags}. Stack trace: {Environment.StackTrace}");
            return dbStatusFlags;
        }

        // The path is set on this layer and on the command layer before the connection string is
        // built and the connection opened.
        mDatabasePath = argDatabasePath;

        dbCommands.DatabasePath = mDatabasePath;

        var connString = ConnectionStringBuilder.BuildConnectionString(mDatabasePath, false);

        dbCommands.SetConnectionStringAndOpenConnection(connString);

        State = PersistencyState.Opened;
        return ModelEntitiesErrors.DbResult.Ok;
    }

    /// <summary>
    /// Reads an image row and its variants as load settings by image key.
    /// </summary>
    internal ILoadImageSettings FetchImage(long argImgPk) => dbCommands.GetImageAndVariants(argImgPk);


    internal bool CheckIfImageIsInTemporaryCollection([NotNull] long argImageLocationPK) =>
        dbCommands.IsImageTemporary(argImageLocationPK);

    void IDocumentPersistencyCollectionLoadingInternalSink.LogError(string argError) => LogError(argError);

    IPersistentDocument IDocumentPersistencyCollectionLoadingInternalSink.Document => document;

    string IDocumentPersistencyCollectionLoadingInternalSink.GetEntityName(long argCollectionEnt) =>
        dbCommands.GetEntityName(argCollectionEnt);

    /// <summary>
    /// Called by the adding handler when collections have been read, and marks a BriviVelDocument
    /// so LoadInternal will not load them again.
    /// </summary>
    void IDocumentPersistencyCollectionLoadingInternalSink.CollectionsLoadedFromDatabase()
    {
        if (document is BriviVelDocument briviVelDocument)
        {
            briviVelDocument.MarkAsHavingLoadedCollections();
        }
    }

    /// <summary>
    /// Runs per loaded collection. The variant-id query runs right away on the calling thread with
    /// the handler's token, not through the queue. Search statistics are then requested. A
    /// collection marked as selected is added to the selection only if no selection exists yet.
    /// Last, a low-priority filter query is queued, so it runs after higher-priority work already
    /// in the queue.
    /// </summary>
    void IDocumentPersistencyCollectionLoadingInternalSink.NotifyCollectionLoadedFromDatabase(ICollection argCollection,
        bool argSelected, string? argSelectionAttributes, CancellationToken argCancellationToken)
    {
        dbCommands.GetCollectionVariantIds(argCollection as IPersistencyCollection, argCancellationToken);
        document.GetSearchStatsAsync(argCollection);

        if (argSelected)
        {
            var item = CollectionSelectionFactory.CreateCollectionSelection(argCollection, argSelectionAttributes);
            if (!document.SelectionHasBeenMade)
            {
                document.AddToSelection(item, false, false);
            }
        }

        DatabaseQueryTaskImpl<Collection, CancellationToken, ModelEntitiesErrors.DbResult> queryTaskTopFilterVariants =
            new(dbCommands.GetVariantIdsWithFilteringInMind, argCollection as Collection,
                mPersistencyLayerCancelAllPendingRequests.Token);

        AddQueryTask(queryTaskTopFilterVariants, (int)PriorityLevel.Low);
    }

    /// <summary>
    /// Selects the given collection as primary, but only when nothing has been selected yet and the
    /// document accepts it as primary.
    /// </summary>
    void IDocumentPersistencyCollectionLoadingInternalSink.MakePrimarySelection(
        ICollection argPrimaryCollectionToSelect)
    {
        if (document.SelectionHasBeenMade)
        {
            return;
        }

        var item = CollectionSelectionFactory.CreateCollectionSelection(argPrimaryCollectionToSelect);
        if (document.CanSelectAsPrimary(item))
        {
            document.SelectAsPrimary(item);
        }
    }

    internal List<long>? GetIdsForVariantsWithKeywords(IEnumerable<string>? argKeywords) =>
        dbCommands.GetIdsForVariantsWithKeywords(argKeywords);

    internal IList<long>? FetchImagesIdsForProjectCollection(long argProjectId) =>
        dbCommands.GetProjectImagesId(argProjectId);

    /// <summary>
    /// Looks up variant-to-collection links by the collection's database id.
    /// </summary>
    internal IEnumerable<IVariantInCollectionLinkDatabaseData> GetVariantInCollectionLinks(ICollection argCollection) =>
        dbCommands.GetVariantInCollectionLinks(argCollection.DatabaseID);
}
