using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ALLATO.Core.Capture;
using ALLATO.Core.ICC;
using ALLATO.Core.Import;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.DataCore;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.Messaging;
using ALLATO.Core.Sync;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Core.Sync.Relays;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.Threading;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;
using ALLATO.ModelEntities.FeatureSpecific;
using ALLATO.Core.Filters;
using GARTARO.ResharperAnnotations;
using ImgCore;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Lens;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.Selection;
using ALLATO.Core.Utilities;
using ALLATO.Core.ModelEntities;
using FilterCategoryMetadataSlim = ALLATO.Core.ModelEntities.Persistency.BaseFilterCategoryMetadataSlim;
using IDuplicatesCheckerDBModel = ALLATO.Core.Import.IDuplicatesCheckerDBModel;
using IUndo = ALLATO.Core.UndoSupport.IUndo;
using IUndoableAction = ALLATO.Core.UndoSupport.IUndoableAction;
using UndoManager = ALLATO.Core.UndoSupport.UndoManager;
using IAsyncOperationProgressHandlerArgs = ALLATO.Core.UndoSupport.IAsyncOperationProgressHandlerArgs;
using ALLATO.Common.ImageCore;
using ALLATO.Common;
using ALLATO.ModelEntities.Filters;

namespace ALLATO.Core.ModelEntities.Internals.Document;

/// <summary>
/// An in memory represntation of a brivivel document
/// </summary>
internal abstract class BriviVelDocument : UndoPropertySet, IPersistentDocument,
                                             IBriviVelDocument, IFileLocationProvider, IUndo,
                                             IOutputRecipeProvider, ISelectedCollectionsProvider,
                                             IStandardLocationsProvider, ICollectionsCollection,
                                             ICollectionsProvider, IDocumentProvider, IDisposableEx,
                                             ICollectionFactory, ICaptureSettingsProvider,
                                             IImportSettingsProvider, ICapturePilotServerSettingsProvider,
                                             IBarcodeProvider, IBarcodeProperty, IBarcodeSetter,
                                             ICoreImageAvailabilityChecker, ISyncCoreDocumentInstance,
                                             IPersistencyDocument, IPersistencyDataProvider,
                                             IImageCollectionPropertiesPersistence, IImageRelatedDataProvider,
                                             IImageObjectSource, IInternalDocument,
                                             IHandleMessage<SyncEligibilityCheckPassedMessage>, IIdentifiable
{
    /// <summary>
    /// Maximum number of entries in the recent collections list
    /// </summary>
    public const int RecentCollectionsListMaxLength = 10;

    public static readonly TimeSpan SideCarLifeSpan = TimeSpan.FromSeconds(100);

    /// <summary>
    /// The default value used for <see cref="CaptureNamingCounter"/> and <see cref="OutputCounter"/>
    /// </summary>
    public const int DEFAULT_COUNTER_VALUE = 1;

    [NotNull]
    private readonly DocumentImageCache m_imageCache;

    [CanBeNull]
    protected DocumentPersistency documentPersistency;

    private readonly BriviVelDocumentSearchStatsEngine m_documentSearchStatsEngine;
    private readonly IMessageBusRegistry m_messageBusRegistry;
    protected readonly IProgressUpdate m_trashingActivity;
    private PersistencyLayerCollectionFillingThread m_collectionFillingThread;

    private readonly Func<IBriviVelDocument, ISyncCoreDocumentManager> m_syncCoreDocumentManagerFactory;

    private ISyncCoreDocumentManager m_syncCoreDocumentManager;
    private readonly object m_boundWindowHandleLock = new object();

    private readonly IImageMetadataHandler m_metadataHandler;
    private readonly DocumentSelectedCollectionsManager m_selectedCollectionsManager;
    private IDocumentObserver m_documentObserver;
    private readonly IPropertySet m_nonUndoableProperties = new PropertySet();
    private readonly DocumentImageImportManager m_documentImageImportManager;
    private IntPtr m_boundWindowHandle;
    [NotNull]
    private readonly CreateVariantParameters m_createVariantParameters;
    private IImage m_lastCapturedImage;

    protected BriviVelDocument(string argName,
                                 IFileSystem argFileSystem,
                                 IImageFileSystemOperationsProvider argOperationsProvider,
                                 IAppSettingsProvider argAppSettingsProvider,
                                 IMessageBusRegistry argMessageBusRegistry,
                                 IImageMetadataHandler argMetadataHandler,
                                 AuthorInfo argAuthor,
                                 CreateVariantParameters argCreateVariantParameters,
                                 IProgressUpdate argTrashingActivity,
                                 Func<IBriviVelDocument, ISyncCoreDocumentManager> argSyncCoreDocumentManagerFactory)
        : base(new UndoManager(argMessageBusRegistry.GlobalBus))
    {
        FileSystem = argFileSystem;
        m_metadataHandler = argMetadataHandler;
        m_createVariantParameters = argCreateVariantParameters;
        m_trashingActivity = argTrashingActivity;
        m_syncCoreDocumentManagerFactory = argSyncCoreDocumentManagerFactory;

        AuthorInfo = argAuthor;
        OperationsProvider = argOperationsProvider ?? throw new ArgumentNullException(nameof(argOperationsProvider));
        MessageBus = argMessageBusRegistry.CreateForDocument(this);
        m_messageBusRegistry = argMessageBusRegistry;
        m_messageBusRegistry.GlobalBus.Subscribe<SyncEligibilityCheckPassedMessage>(this);
        MessageBus.Subscribe<SyncEligibilityCheckPassedMessage>(this);


        // The constructor sets UUID to a new value; loaded persistency data overwrites it later.
        UUID = Guid.NewGuid();
        m_selectedCollectionsManager = new DocumentSelectedCollectionsManager(this, true);
        m_selectedCollectionsManager.PrimarySelectedCollectionChanged += OnSelectedCollectionsManagerPrimaryCollectionChanged;
        m_selectedCollectionsManager.CollectionsSelectionChanged += OnSelectedCollectionsManagerCollectionsSelectionChanged;
        m_documentImageImportManager = new DocumentImageImportManager(m_messageBusRegistry.GlobalBus);
        Name = argName ?? string.Empty;
        m_documentSearchStatsEngine = new BriviVelDocumentSearchStatsEngine(Name);
        PartialVariantLoadingQueue = new PartialVariantLoaderThread(this);
        LocationsCache = new DocumentLocationsCache(this);

        // Non-undoable changes are forwarded so listeners see them on this document like any other
        // property.
        m_nonUndoableProperties.PropertyChanged += (sender, e) => OnPropertyChanged(e);
        m_imageCache = new DocumentImageCache(this);

        // Runs after Name is set, because the remote viewer name defaults to it.
        InitializeCapturePilotServerSettings();

        PrioritizedCatagoriesProvider = argAppSettingsProvider.PrioritizedCategoriesProvider;
        DefaultSortSettingsProvider = argAppSettingsProvider.DefaultSortSettingsProvider;

        SyncCoreStateProvider = new SyncCoreStateRelay(this);
    }

    public virtual void Initialize()
    {
        // The sync manager is created here, not in the constructor, so derived constructors have
        // finished first; the factory may give null, in which case a later
        // SyncEligibilityCheckPassedMessage retries.
        CreateSyncCoreDocumentManager();

        // The filling thread only starts in StartCollectionFillingThread, once the persistency
        // layer exists.
        m_collectionFillingThread = new PersistencyLayerCollectionFillingThread(Name);
    }

    #region abstract document API

    public abstract bool IsImageTrashed([NotNull] ICoreImage argImage);

    protected abstract void VerifyMandatoryCollections();

    public abstract BriviVelDocumentType DocumentType { get; }

    public abstract void MoveImagesToSelectsCollection(IEnumerable<IImage> argImages);

    public abstract void MoveSelectedImagesToSelectsCollection(bool argEditMultiple, Action argSelectNextCallback);

    protected abstract bool IsKnownCollection(ICollection argCollection);

    public abstract bool CanGetLocations(IImage argImage);

    public abstract ALLATO.Core.IFileLocationInfo LocationsFromRawFile(IImage argImage);

    public abstract IImage CreateIImage(string argFilename, bool argIsCaptured);

    public abstract ImageDeletionOptions GetDeletionOptions(IImage argImg, [CanBeNull] ICollection argCollection);

    protected abstract void TrashImages([NotNull] List<BriviVelImage> argImages, bool argChangeSelection, SilentModeOptions argSilentModeOptions,
                                        [CanBeNull] Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null);

    public abstract void SaveDirtyImages(IEnumerable<IImage> images);

    public abstract SafeLCCSideCarHandle GetLccHandle(ICoreVariant argVariant);

    public abstract Utf8Marshaled_IC_MAX_PATH GetIccDescriptor(ICoreVariant argVariant);

    public abstract ICollection RootCollection { get; }

    public abstract IEnumerable<ICollection> GetCollectionsToPersist();

    protected abstract bool CanInsertLoadedCollection<T>(IPersistencyCollectionData collectionData) where T : class, ICollection;

    protected abstract T InsertLoadedCollection<T>(IPersistencyCollectionData collectionData) where T : class, ICollection;

    protected abstract BriviVelImage.ImageConstructFlags ImageConstructFlags { get; }

    protected abstract bool IsImageInPathDocumentManaged(string imageAbsoluteFileSystemPath);

    public abstract IKeywordLibrary KeywordLibrary { get; protected set; }

    public abstract Tuple<BulkOperationResult, StringBuilder> RemoveKeywordsFromAllLoadedVariants(IEnumerable<string> argKeywords, [NotNull] Func<IVariant, bool> argIsVariantEditable);

    public abstract Tuple<BulkOperationResult, StringBuilder> RenameKeywordInAllLoadedVariants(string argOldPath, string argNewValue, [NotNull] Func<IVariant, bool> argIsVariantEditable);

    public abstract Tuple<BulkOperationResult, StringBuilder> MoveKeywordsInAllLoadedVariants(IEnumerable<string> argKeywords, string argNewParentPath, [NotNull] Func<IVariant, bool> argIsVariantEditable);

    public abstract void GetSearchStatsAsync(ICollection argCollection);

    internal abstract long GetCollectionIndex(Collection collection);

    public abstract void LoadAllVariants();

    public abstract void LoadAllVariantsCancellable(Func<bool> argIsCancellationPending);

    public abstract void LoadAllVariantsWithKeywords(IEnumerable<string> argKeywords);

    public abstract void ImportSession(DocumentMigrationExtraData argDocumentMigrationExtraData, string argSessionDatabasePath,
                                       IProjectCollection argDestinationProject = null,
                                       SessionImportLocalizer? argLocalizer = default,
                                       SessionImportFlags argFlags = SessionImportFlags.None,
                                       ISessionImportProgressSink argProgressSink = null,
                                       ISessionImportConflictResolver argConflictResolver = null,
                                       ISessionImportImageProcessor argImageProcessor = null,
                                       CancellationToken argCancellationToken = default);

    public abstract bool IsImageAvailable(ICoreImage argImage);

    public abstract bool IsImageOffline(ICoreImage argImage);

    public abstract bool IsImagePackageProcessable(ICoreImage argImage);

    public abstract bool IsImageEditable(ICoreImage argImage, FilteredFileTypes argFilter);

    public abstract bool IsImageProcessableToDisk(ICoreImage argImage, FilteredFileTypes argFilter, DeveloperQuality argRequiredQuality = DeveloperQuality.High);

    public abstract bool IsImageWritable(ICoreImage argImage);

    #endregion

    public long DatabaseID { get; set; } = -1;
    public Guid Id { get; } = Guid.NewGuid();
    public ISyncCoreStateProvider SyncCoreStateProvider { get; }
    public ISyncCoreDocumentManager SyncCoreDocumentManager
    {
        get => m_syncCoreDocumentManager;
    }

    public IMessageBus MessageBus { get; }

    public IMessageBusProvider MessageBusProvider => m_messageBusRegistry;

    public IImageFileSystemOperationsProvider OperationsProvider { get; }

    public IBriviVelDocumentSearchStatsEngine SearchEngine => m_documentSearchStatsEngine;

    public IFileSystem FileSystem { get; }

    [NotNull]
    protected DocumentImageCache ImageCache => m_imageCache;

    private DocumentLocationsCache LocationsCache { get; }

    public IDocumentImageImportManager ImageImportManager => m_documentImageImportManager;

    public IPrioritizedCategoriesProvider PrioritizedCatagoriesProvider { get; private set; }

    [NotNull]
    public IDefaultSortSettingsProvider DefaultSortSettingsProvider { get; private set; }

    public string GetBarcodeValue()
    {
        // Without the persist-barcode feature the getter always gives an empty string and the
        // setter does nothing.
        if (!Caps.Has(Feature.CapturePilotPersistBarcode)) return string.Empty;
        return m_nonUndoableProperties.GetValue<string>("Barcode");
    }

    public void SetBarcodeValue(string argBarcode)
    {
        if (!Caps.Has(Feature.CapturePilotPersistBarcode)) return;
        m_nonUndoableProperties.SetValue("Barcode", argBarcode);
        OnPropertyChanged("Barcode", true);
    }

    private void OnSelectedCollectionsManagerCollectionsSelectionChanged(object sender, CollectionsSelectionChangedEventArgs e)
    {
        CollectionsSelectionChanged.RaiseEvent(this, e);

        // Every collection whose selection state changed, including ones removed from the
        // selection, is marked dirty so the selection is persisted.
        if (e.CurrentPrimary?.Collection != null)
            e.CurrentPrimary.Collection.IsDirty = true;

        foreach (var selection in e.CurrentSideSelection)
        {
            if (selection?.Collection != null)
                selection.Collection.IsDirty = true;
        }

        foreach (var selection in e.RemovedFromSelection)
        {
            if (selection?.Collection != null)
                selection.Collection.IsDirty = true;
        }
    }

    private void OnSelectedCollectionsManagerPrimaryCollectionChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(PrimarySelectedCollection), true);
    }

    public bool IsCollectionSourceSortable()
    {
        return Collections != null && Collections.Count > 1 && RootCollection != null;
    }

    public bool IsLoadedFromDatabase { get; set; }

    public bool ImagesMoveOrCopyInProgress { get; set; }

    public bool SelectionHasBeenMade => m_selectedCollectionsManager.SelectionHasBeenMade;

    public bool IsSyncCoreApplyingChange()
    {
        var handle = SyncCoreHandle;
        // With no sync manager the handle is zero and no sync change can be in progress.
        if (handle == IntPtr.Zero)
            return false;

        return SyncCore.SyncCoreIsApplyingSyncChange(handle);
    }

    /// <summary>
    /// Raised when <see cref="Document"/> is about to raise <see cref="CollectionsSelectionChanged"/>.
    /// </summary>
    public event EventHandler<CollectionSelectionValidateEventArgs> ValiadateCollectionsSelectionChange
    {
        add => m_selectedCollectionsManager.ValiadateCollectionsSelectionChange += value;
        remove => m_selectedCollectionsManager.ValiadateCollectionsSelectionChange -= value;
    }

    /// <summary>
    /// Raised before <see cref="PrimarySelectedCollection"/> is about to change.
    /// </summary>
    public event EventHandler BeforePrimarySelectedCollectionChanged
    {
        add => m_selectedCollectionsManager.BeforePrimarySelectedCollectionChanged += value;
        remove => m_selectedCollectionsManager.BeforePrimarySelectedCollectionChanged -= value;
    }

    /// <inheritdoc cref="IDocumentObserver"/>>
    public IDocumentObserver DocumentObserver => m_documentObserver ??= new global::ALLATO.Core.DocumentObserver.DocumentObserver(this);

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public IEnumerable<ISelectedCollection> SelectedCollections => m_selectedCollectionsManager.SelectedCollections;

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public ISelectedCollection PrimaryICollectionSelection => m_selectedCollectionsManager.PrimarySelectedCollection;

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public ICollection PrimarySelectedCollection => m_selectedCollectionsManager.PrimaryCollection;

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public bool IsValidServedCollection(ICollection argCollection)
    {
        // Null is valid and means that no collection is served.
        return argCollection == null || (argCollection.Document == this && !argCollection.IsContainerOnly);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    [CanBeNull]
    public ICollection ServedCollection
    {
        // Stored with the non-undoable properties, so changing the served collection is never
        // itself undone.
        get => m_nonUndoableProperties.GetValue<ICollection>(nameof(ServedCollection));
        set
        {
            // Values from another document or container-only collections are ignored silently,
            // without any exception.
            if(!IsValidServedCollection(value))
                return;

            // Assigned even when the value is unchanged, so the collection always shares this
            // document's undo history.
            if (value != null)
                value.UndoManager = UndoManager;

            var oldCollection = ServedCollection;
            m_nonUndoableProperties.SetValue(nameof(ServedCollection), value);

            if (oldCollection == value)
                return;

            // Undo steps recorded against the old collection no longer apply once a different
            // collection is served.
            UndoManager?.Reset();

            if (DocumentType == BriviVelDocumentType.Session && oldCollection != null)
            {
                // In a session a served collection that the document does not know is owned here
                // and disposed when replaced; a catalog never disposes it.
                if (!IsKnownCollection(oldCollection))
                    oldCollection.Dispose();
            }
        }
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public ISelection PrimarySelectedCollectionSelection => m_selectedCollectionsManager.PrimarySelectedCollectionSelection;

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public virtual bool CanAddToSelection(ISelectedCollection collection, bool asPrimary = true)
    {
        return m_selectedCollectionsManager.CanAddToSelection(collection, asPrimary);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public bool CanSelectOnly(ISelectedCollection primarySelection, params ISelectedCollection[] selections)
    {
        return m_selectedCollectionsManager.CanSelectOnly(primarySelection, selections);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public bool CanSelectAsPrimary(ISelectedCollection selection) => m_selectedCollectionsManager.CanSetIsPrimary(selection, true);

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void SelectOnly(ISelectedCollection primarySelection, bool argUndoable = true, params ISelectedCollection[] selections) =>
        m_selectedCollectionsManager.SelectOnly(primarySelection, selections, argUndoable);

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void SelectOnly([CanBeNull] ICollection argCollection)
    {
        var selection = CollectionSelectionFactory.CreateCollectionSelection(argCollection);

        if (CanSelectOnly(selection))
            SelectOnly(selection);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void AddToSelection(ISelectedCollection selection, bool asPrimary = true, bool argUndoable = true)
    {
        m_selectedCollectionsManager.AddToSelection(selection, asPrimary, argUndoable);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void SelectAsPrimary(ISelectedCollection selection, bool argUndoable = true) =>
        m_selectedCollectionsManager.SetIsPrimary(selection, true, argUndoable);

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void SetIsSelected(ISelectedCollection selection, bool value)
    {
        m_selectedCollectionsManager.SetIsSelected(selection, value);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void SetIsPrimary(ISelectedCollection selection, bool value)
    {
        m_selectedCollectionsManager.SetIsPrimary(selection, value);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public bool CanSetIsSelected(ISelectedCollection selection, bool value)
    {
        return m_selectedCollectionsManager.CanSetIsSelected(selection, value);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public bool CanSetIsPrimary(ISelectedCollection selection, bool value)
    {
        return m_selectedCollectionsManager.CanSetIsPrimary(selection, value);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void RemoveFromSelectionRecursively(ICollection collection)
    {
        m_selectedCollectionsManager.RemoveFromSelection(collection, true);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public void ClearSelection(bool argUndoable = true)
    {
        m_selectedCollectionsManager.ClearSelection(argUndoable);
    }

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    /// <remarks>
    /// Fires <see cref="CollectionsSelectionChanged"/>.
    /// </remarks>
    public event EventHandler<CollectionsSelectionChangedEventArgs> CollectionsSelectionChanged;

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public IReadWriteSynchronizationObject CollectionSelectionSynchronizationObject => m_selectedCollectionsManager;

    /// <inheritdoc cref="ISelectedCollectionsProvider"/>>
    public bool TryGetSelectedCollection(ICollection argCollection, out ISelectedCollection argSelectedCollection)
    {
        argSelectedCollection = m_selectedCollectionsManager.IsSelected(argCollection);
        return argSelectedCollection != null;
    }

    #region document specific API
    /// <summary>
    /// Gets the PK for the where the images underneath the argument collection are retrieved from
    /// </summary>
    public virtual ICollection GetFolderCollectionForImage(IImage argImage)
    {
        return null;
    }

    /// <summary>
    /// Gets the existing folder location for a fileSystemPath  
    /// </summary>
    public FolderLocation GetExisitingFolderLocation(ILocationIdentificationData data)
    {
        return LocationsCache.GetFolderLocation(data);
    }

    /// <summary>
    /// Gets the existing folder location for a fileSystemPath  
    /// </summary>
    internal FolderLocation GetExisitingFolderLocation(string argAbsolutePath, PathType argType)
    {
        return LocationsCache.GetFolderLocation(argAbsolutePath, argType);
    }

    /// <summary>
    /// Gets existing or a new folder location for a file system path  
    /// </summary>
    internal FolderLocation GetOrCreateFolderLocation(ILocationIdentificationData data)
    {
        return LocationsCache.GetOrCreateFolderLocation(data);
    }

    /// <summary>
    /// Gets existing or a new folder location for a file system path  
    /// In the case of a <see cref="PathType.FileSystemPath"/> the path will search both for HDFileSystem and DatabaseFileSystem.  
    /// </summary>
    internal FolderLocation GetOrCreateFolderLocation(string absoluteFileSystemPath, PathType? pathType = null)
    {
        FolderLocation folderLoc = null;

        PathType type = default;
        if (pathType == null)
        {
            // With no path type given, an existing location of either file system kind is reused
            // before a new one is created with the default type.
            folderLoc = LocationsCache.GetFolderLocation(absoluteFileSystemPath, ALLATO.Core.PathType.FileSystemPath);
        }
        else
        {
            type = pathType.Value;
        }
        return folderLoc ?? LocationsCache.GetOrCreateFolderLocation(absoluteFileSystemPath, type);
    }

    /// <summary>
    /// Gets existing or a new folder location for a file system path loaded from a database with a location ID.
    /// </summary>
    internal FolderLocation GetOrCreateFolderLocation(long locationdatabaseId, CrossPlatformPath path)
    {
        return LocationsCache.GetOrCreateFolderLocation(locationdatabaseId, path);
    }

    /// <summary>
    /// Gets folder location for argument directory info. Searches for both for HDFileSystem and DatabaseFileSystem.
    /// </summary>
    [CanBeNull]
    internal FolderLocation GetOrCreateFolderLocation(IDirectoryInfo argDirectoryInfo)
    {
        if (argDirectoryInfo is { IsFileSystemDirectory: true })
        {
            return GetOrCreateFolderLocation(argDirectoryInfo.FileSystemPath);
        }

        return null;
    }

    /// <summary>
    /// gets the folderlocation from the persistant layer for given collection identifier.
    /// in case of a project folder. it returns the root collection children. for non project collection it returns the collection itself. 
    /// </summary>
    /// <param name="argCaptureCollectionId"></param>
    /// <returns></returns>
    internal FolderLocation GetFolderLocationFromCollectionId(long argCaptureCollectionId)
    {
        // A missing persistency layer and an unknown collection both give -1, and so null.
        var folderLocationId = documentPersistency?.SelectFolderLocationFromCollectionPk(argCaptureCollectionId)??-1;
        if(folderLocationId < 0) return null;
        return LocationsCache.GetFolderLocation(folderLocationId);
    }

    /// <summary>
    /// Gets the current path of the images linked in this document
    /// </summary>
    public string Path { get => m_nonUndoableProperties.GetValue<string>(nameof(Path)); protected set => m_nonUndoableProperties.SetValue(nameof(Path), value); }

    /// <summary>
    /// Gets the path of the associated session/catalog database  
    /// </summary>
    public string FolderPath { get => m_nonUndoableProperties.GetValue<string>(nameof(FolderPath)); set => m_nonUndoableProperties.SetValue(nameof(FolderPath), value); }

    /// <summary>
    /// Gets the Universally unique identifier of the associated session/catalogue  
    /// </summary>
    public Guid UUID { get => m_nonUndoableProperties.GetValue<Guid>(nameof(UUID)); set => m_nonUndoableProperties.SetValue(nameof(UUID), value); }

    /// <summary>
    /// Set to true when document is considered a readonly document , no read or edit of any data model related with it. Default value is false.
    /// </summary>
    public virtual bool IsReadonly { get; protected set; }

    /// <summary>
    /// Interface to this document's partial variant loading queue
    /// </summary>
    public PartialVariantLoaderThread PartialVariantLoadingQueue { get; }

    /// <summary>
    /// Gets the collections inside the document. Will be null until all container only collections have been loaded properly.
    /// </summary>
    public abstract IP1ReadOnlyObservableCollection<Collection> Collections { get; }

    IP1ReadOnlyObservableCollection<ICollection> ICollectionsProvider.Collections => Collections;

    /// <summary>
    /// Gets a value indicating whether collection modification is enabled in this document
    /// </summary>
    public abstract bool CanModifyCollections { get; }

    /// <summary>
    /// Requests if the document can have the given collection added as a child
    /// </summary>
    public abstract bool CanAddCollection(ICollection argItem);

    /// <summary>
    /// Requests if the document can have the known collection removed
    /// </summary>
    public abstract bool CanDeleteCollection(ICollection argItem);

    /// <summary>
    /// Add the given collection to the document
    /// </summary>
    public abstract void AddCollection(ICollection argCollection, ICollection argReferencePoint = null, bool argInsertBeforeReference = true);

    /// <summary>
    /// Deletes collection from collection list
    /// </summary>
    public abstract void DeleteCollection(ICollection argCollection);

    /// <summary>
    /// Returns true if the document can create and insert a collection of type T as a child of this collection
    /// </summary>
    /// <typeparam name="T">Can be one of <see cref="IMetadataCollection"/>, <see cref="IAlbumCollection"/> or <see cref="ICapturedCollection"/></typeparam>
    /// <param name="args">Parameters for the collection creation. Can be extended with derived classes if more information is needed to 
    /// create the requested collection.</param>
    public abstract bool CanInsertNewCollection<T>(ICollectionCreationParameters args) where T : class, ICollection;

    /// <summary>
    /// Inserts a new collection of requested type as a child of this collection,
    /// throws InvalidOperationException if parameters are invalid, or isn't allowed for the type requested
    /// </summary>
    /// <typeparam name="T">Can be one of <see cref="IMetadataCollection"/>, <see cref="IAlbumCollection"/> or <see cref="ICapturedCollection"/></typeparam>
    /// <param name="args">Parameters for the collection creation. Can be extended with derived classes if more information is needed to 
    /// create the requested collection</param>
    /// <param name="argReferencePoint">When given, the method will attempt to insert the new collection in relation to the reference point argument.</param>
    /// <param name="argInsertBeforeReference">When argReferencePoint is non-null, it defines where to insert the new collection in relation to argReferencePoint.
    /// true = just before reference point, false = just after.</param>
    /// <returns></returns>
    public abstract T InsertNewCollection<T>(ICollectionCreationParameters args, ICollection argReferencePoint = null, bool argInsertBeforeReference = true) where T : class, ICollection;

    /// <summary>
    /// Returns true if the document can insert a collection as a child of this collection
    /// </summary>
    public abstract bool CanContainCollection(Type argCollectionType);

    #region hierarchy conversions

    /// <summary>
    /// Gets all the collections in the document
    /// </summary>
    /// <param name="argIncludeTrash">Pass false to exclude the document trash collection</param>
    /// <param name="argFlattenCollections">Pass true to give a flat list of collections even if the underlying model uses a hierarchy</param>
    public abstract IEnumerable<ICollection> GetAllCollections(bool argIncludeTrash, bool argFlattenCollections);

    #endregion

    #region abstract location resolvers

    /// <summary>
    /// Sets the NamingCounter for the document capture for session
    /// </summary>
    public abstract int CaptureNamingCounter { get; set; }

    /// <summary>
    /// Sets the naming for using for capture.<br/>
    /// The naming currently suppoted - Name001.ext, Name002.ext, ...
    /// </summary>
    public abstract string CaptureNamingName { get; set; }

    /// <summary>
    /// Sets the format for using for capture naming
    /// </summary>
    public abstract string CaptureNamingFormat { get; set; }

    /// <summary>
    /// Sets the token format for using for capture naming
    /// </summary>
    public abstract string CaptureNamingTokenBasedFormat { get; set; }

    /// <summary>
    /// Sets the NamingCounterIncrement for the document capture for session
    /// </summary>
    public abstract int CaptureNamingCounterIncrement { get; set; }

    /// <summary>
    /// Sets the collection where the image will be saved for session
    /// </summary>
    public abstract ImportToWhichAlbum CaptureDestinationCollectionOption { get; set; }


    /// <summary>
    /// Sets the collection where the image output will be saved for session
    /// </summary>
    public abstract ImportToWhichAlbum OutputDestinationCollectionOption { get; set; }

    /// <inheritdoc cref="IStandardLocationsProvider"/>>
    public abstract bool SetStandardLocation(IPathProvider argNewLocation, StandardLocationType argLocation);

    /// <inheritdoc cref="IStandardLocationsProvider"/>>
    public abstract IEditablePathProvider GetStandardLocation(StandardLocationType argLocation);
    #endregion
    #region abstract import naming

    /// <summary>
    /// Sets the NamingCounter for the document import for session
    /// </summary>
    public abstract int ImportNamingCounter { get; set; }

    /// <summary>
    /// Sets the NamingCounterIncrement for the document import for catalog
    /// </summary>
    public abstract int ImportNamingCounterIncrement { get; set; }
    #endregion

    #region NewLocation

    /// <summary>
    /// Trash location provider
    /// </summary>
    public abstract IEditablePathProvider TrashLocationProvider { get; }

    /// <summary>
    /// Selects location provider
    /// </summary>
    public abstract IEditablePathProvider SelectsLocationProvider { get; }

    /// <summary>
    /// Output location provider
    /// </summary>
    public abstract IEditablePathProvider OutputLocationProvider { get; }

    /// <summary>
    /// Import location provider
    /// </summary>
    public abstract IEditablePathProvider CaptureLocationProvider { get; }
    #endregion

    #endregion
    
    /// <inheritdoc cref="IOutputRecipeProvider"/>>
    /// <remarks>
    /// Raises <see cref="IPropertySet.PropertyChanged"/> for the property called `OutputRecipes`
    /// </remarks>
    public abstract IReadOnlyList<RecipeIdentifier> OutputRecipes { get; }

    /// <inheritdoc cref="IOutputRecipeProvider"/>>
    public abstract bool IsOutputRecipesDirty { get; set; }

    /// <inheritdoc cref="IOutputRecipeProvider"/>
    public abstract void ResetOutputRecipes(IEnumerable<RecipeIdentifier> argRecipes);

    /// <inheritdoc cref="IOutputRecipeProvider"/>
    public abstract void RemoveOutputRecipe(RecipeIdentifier argRecipe);

    /// <inheritdoc cref="IOutputRecipeProvider"/>
    public abstract void AddOutputRecipe(RecipeIdentifier argRecipe);    
    #region next capture data

    /// <summary>
    /// Get/set the OutputCounter
    /// </summary>
    public int OutputCounter
    {
        // A counter that was never stored reads as 1; a stored 0 is returned as 0.
        get => m_nonUndoableProperties.TryGetValue(nameof(DatabaseDocumentData.OutputCounter), out int counter) ? counter : DEFAULT_COUNTER_VALUE;
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.OutputCounter), value);
    }

    /// <summary>
    /// Get/set the OutputCounterIncrement
    /// </summary>
    public int OutputCounterIncrement
    {
        get
        {
            var val = m_nonUndoableProperties.GetValue<int>(nameof(DatabaseDocumentData.OutputCounterIncrement));
            // Unlike OutputCounter, a stored 0 here also reads as 1, so the increment can never be
            // zero.
            return val != 0 ? val : DEFAULT_COUNTER_VALUE;
        }
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.OutputCounterIncrement), value);
    }
    
    /// <summary>
    /// Get/set whether output back images should be created
    /// </summary>
    public bool NextCaptureBackupEnabled
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(DatabaseDocumentData.NextCaptureBackupEnabled));
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.NextCaptureBackupEnabled), value);
    }

    /// <summary>
    /// Get/set the destination of output backup location
    /// </summary>
    public string NextCaptureBackupDestination
    {
        get => m_nonUndoableProperties.GetValue<string>(nameof(DatabaseDocumentData.NextCaptureBackupDestination));
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.NextCaptureBackupDestination), value);
    }

    /// <summary>
    /// Get/set the metadata applied to captured images
    /// </summary>
    public VariantSettings NextCaptureMetadata
    {
        get => m_nonUndoableProperties.GetValue<VariantSettings>(nameof(DatabaseDocumentData.NextCaptureMetadata));
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.NextCaptureMetadata), value);
    }

    /// <summary>
    /// Get/set the keywords applied to captured images
    /// </summary>
    public VariantSettings NextCaptureKeywords
    {
        get => m_nonUndoableProperties.GetValue<VariantSettings>(nameof(DatabaseDocumentData.NextCaptureKeywords));
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.NextCaptureKeywords), value);
    }

    /// <summary>
    /// Gets/sets the session guides settings xml
    /// </summary>
    public string GuidesSettings
    {
        get => m_nonUndoableProperties.GetValue<string>(nameof(DatabaseDocumentData.GuidesSettings));
        set => m_nonUndoableProperties.SetValue(nameof(DatabaseDocumentData.GuidesSettings), value);
    }



    #endregion

    #region persistency and loading stuff

    /// <inheritdoc cref="IPersistentDocument.BoundWindowHandle"/>>
    public IntPtr BoundWindowHandle
    {
        get
        {
            lock (m_boundWindowHandleLock)
            {
                return m_boundWindowHandle;
            }
        }
    }

    /// <inheritdoc cref="IPersistentDocument"/>
    public void BindWindowHandle(IntPtr handle)
    {
        lock (m_boundWindowHandleLock)
        {
            m_boundWindowHandle = handle;
        }
    }

    /// <summary>
    /// This method is called after every image is imported to a session document from pp/finder/ dnd.
    /// It will insert one variant to the document if for any reason an image is inserted without any variant. 
    /// Passing this image to variant mapper resposible for current opened tool tab, will cause a crash.
    /// </summary>
    public void CreateVariantForImageIfNoVariantsInserted(IImage argImg)
    {
        if (argImg == null)
        {
            return;
        }

        // Locking the image keeps concurrent imports from adding two default variants to it.
        lock (argImg)
        {
            var coreVariants = argImg.Variants;
            argImg.LoadSettings();
            if (coreVariants != null && coreVariants.Count == 0)
            {
                // Only add variant to the session and not catalog! As catalog image will already have a variant,
                // otherwise it would crash with session and catalog.  
                if (argImg.Settings?.Variants?.Count == 0)
                {
                    argImg.CreateVariant(
                        m_createVariantParameters.GetDefaultProcessingEngineToUse(),
                        m_createVariantParameters.OverrideVariantDefaults,
                        m_createVariantParameters
                            .DisableDefaultLensCorrection(), m_createVariantParameters.CropAspectRatios());
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the LastCapturedImage.
    /// </summary>
    public IImage LastCapturedImage
    {
        get
        {
            // An image with no variants yet is not returned while a previous capture with variants
            // is still available, so fast consecutive captures still yield a usable image.
            if (m_lastCapturedImage?.CoreVariants != null
                && m_lastCapturedImage.CoreVariants.Count > 0)
            {
                return m_lastCapturedImage;
            }

            if (SecondToLastCapturedImage?.CoreVariants != null
                && SecondToLastCapturedImage.CoreVariants.Count > 0)
            {
                // The fallback is returned without replacing the latest capture, so later reads go
                // back to the latest capture once it has variants.
                return SecondToLastCapturedImage;
            }

            return m_lastCapturedImage;
        }
        set
        {
            // Each assignment shifts the previous value into the fallback slot, so only the two
            // most recent captures are kept.
            SecondToLastCapturedImage = m_lastCapturedImage;
            m_lastCapturedImage = value;
        }
    }

    /// <summary>
    /// Used as a fall off value, so we can load when capture is too fast
    /// If LastCapturedImage does not have a variant
    /// </summary>
    public IImage SecondToLastCapturedImage { get; set; }

    /// <summary>
    /// Raised after the collections have been loaded
    /// </summary>
    public event EventHandler CollectionsLoadedEvent;

    protected override void ReleaseManagedResources()
    {
        LocationsCache?.ClearEventSubscriptions();
        m_documentSearchStatsEngine?.Dispose();
        m_selectedCollectionsManager.PrimarySelectedCollectionChanged -= OnSelectedCollectionsManagerPrimaryCollectionChanged;
        m_selectedCollectionsManager.CollectionsSelectionChanged -= OnSelectedCollectionsManagerCollectionsSelectionChanged;
        m_selectedCollectionsManager.Dispose();
        // Stop is called without a null check, so disposing before Initialize fails here.
        m_collectionFillingThread.Stop();
        PartialVariantLoadingQueue.Dispose();

        if (documentPersistency != null)
        {
            documentPersistency.Dispose();
            documentPersistency = null;
        }

        m_selectedCollectionsManager.Dispose();
        ImageCache.Dispose();
        m_messageBusRegistry.GlobalBus.Unsubscribe<SyncEligibilityCheckPassedMessage>(this);
        m_messageBusRegistry.RemoveForDocument(this);
        m_documentObserver?.Dispose();
        m_documentObserver = null;
        (m_syncCoreDocumentManager as IDisposable)?.Dispose();

        base.ReleaseManagedResources();
    }

    public virtual ModelEntitiesErrors.DbResult LoadDocument()
    {
        // With no persistency layer, loading and saving report OperationCanceled rather than
        // failing.
        return documentPersistency?.Load() ?? ModelEntitiesErrors.DbResult.OperationCanceled;
    }

    public virtual ModelEntitiesErrors.DbResult PersistDocument(bool argAsync)
    {
        return documentPersistency?.Persist(argAsync) ?? ModelEntitiesErrors.DbResult.OperationCanceled;
    }

    public void Optimize()
    {
        documentPersistency?.Optimize();
    }

    public void InsertCollection([NotNull] ICollection argCollection)
    {
        if (!(argCollection is IPersistencyCollection persistencyCollection))
            return;

        if (!persistencyCollection.IsPersistable)
            return;

        // Collections that already have a database ID are not inserted again.
        if (argCollection.DatabaseID != -1)
            return;

        argCollection.IsDirty = true;
        documentPersistency?.InsertCollectionToDBInstant(argCollection, false);
    }

    public bool SaveTemplate(string argTemplatePath)
    {
        return documentPersistency?.SaveTemplate(argTemplatePath) ?? false;
    }

    public ICollection CreateTempCullingCollection()
    {
        return new TemporaryCullingCollection(this, null, null, SearchEngine);
    }

    public IImporterTempCollection CreateImporterTempCollection(MetadataProvider argMetadataProvider)
    {
        return new ImporterTemporaryCollection(this, null, null, SearchEngine, new TemporaryImageProvider(), argMetadataProvider);
    }

    public ISimpleCollection CreateExporterTempCollection(IEnumerable<IVariant> argVariants, string argName)
    {
        return new SimpleCollection(this, argVariants, argName);
    }

    public ISimpleCollection CreateMultiImageTempCollection(IEnumerable<IVariant> argVariants, string argName)
    {
        return new SimpleCollection(this, argVariants, argName);
    }

    IImage IBriviVelDocument.CreateImageForPath(string absolutePath, ImageSettingsLoaderCallback settingsLoaderCallback, bool isCapturedImage,
                                                  DateTime? creationDate, string sidecarPath)
    {
        return GetOrCreateImageForPath(absolutePath, false, settingsLoaderCallback, isCapturedImage, creationDate, sidecarPath, null);
    }

    IImage IBriviVelDocument.GetOrCreateImageForPath(string absolutePath, ImageSettingsLoaderCallback settingsLoaderCallback, bool isCapturedImage,
                                                       DateTime? creationDate, string sidecarPath, GPSCoordinates argGpsLocation)
    {
        return GetOrCreateImageForPath(absolutePath, true, settingsLoaderCallback, isCapturedImage, creationDate, sidecarPath, argGpsLocation);
    }

    IImage IBriviVelDocument.GetOrCreateImageForPath(string absolutePath, ImageSettingsLoaderCallback settingsLoaderCallback, CanHandle argHandlingEvaluator,
                                                       bool isCapturedImage, DateTime? creationDate, string sidecarPath, GPSCoordinates argGpsLocation)
    {
        return GetOrCreateImageForPath(absolutePath, true, settingsLoaderCallback, argHandlingEvaluator, isCapturedImage, creationDate, sidecarPath, argGpsLocation);
    }

    public BriviVelImage GetOrCreateImageForPath(string absolutePath, bool attemptToQueryPersistencyData, ImageSettingsLoaderCallback settingsLoaderCallback,
                                                   bool isCapturedImage = false, DateTime? creationDate = null, string sidecarPath = null,
                                                   GPSCoordinates argGpsLocation = null)
    {
        return GetOrCreateImageForPath(absolutePath, attemptToQueryPersistencyData, settingsLoaderCallback, ImageCoreImage.CanHandle,
                                       isCapturedImage, creationDate, sidecarPath, argGpsLocation);
    }

    public BriviVelImage GetOrCreateImageForPath(string absolutePath, bool attemptToQueryPersistencyData, ImageSettingsLoaderCallback settingsLoaderCallback,
                                                   CanHandle argHandlingEvaluator, bool isCapturedImage = false, DateTime? creationDate = null,
                                                   string sidecarPath = null, GPSCoordinates argGpsLocation = null)
    {
        var flags = ImageConstructFlags;
        if (isCapturedImage)
            flags |= BriviVelImage.ImageConstructFlags.IsCapture;

        // The managed flag is decided per path by the derived document, on top of the
        // document-wide construction flags.
        if (IsImageInPathDocumentManaged(absolutePath))
            flags |= BriviVelImage.ImageConstructFlags.InitializeAsDocumentManaged;

        return ImageCache.GetImageOrCreate(absolutePath, creationDate, sidecarPath, settingsLoaderCallback, argHandlingEvaluator,
                                           flags, attemptToQueryPersistencyData, argGpsLocation);
    }

    IImage IBriviVelDocument.GetExistingLoadedImageForPath(string absolutePath)
    {
        return GetExistingImageForPath(absolutePath);
    }

    public IImage GetImage(string absolutePath)
    {
        var cachedImage = ImageCache.GetImage(absolutePath);
        if (cachedImage != null)
            return cachedImage;

        // On a cache miss the database is queried by directory and file name; with no persistency
        // layer the result is null.
        var imageData = GetImageDataFromPath(System.IO.Path.GetDirectoryName(absolutePath), System.IO.Path.GetFileName(absolutePath));
        if (imageData == null)
            return null;

        // A cached image for that database ID means the path maps to an image already loaded under
        // another path, so null is returned rather than a second instance.
        if (ImageCache.GetImage(imageData.ImageDatabaseID) != null)
            return null;

        return GetOrCreateImage(imageData);
    }

    public BriviVelImage GetExistingImageForPath(string absolutePath)
    {
        return ImageCache.GetImage(absolutePath);
    }

    public void DeleteImagesFromDiskAsync(IEnumerable<IImage> argImages, SilentModeOptions argSilentMode, bool argUnselectImages,
                                          PostImageOperationCallback argCallback = null)
    {
        OperationsProvider.DeleteImages(this, argImages, argCallback, argSilentMode, argUnselectImages);
    }

    internal void MoveImages(IEnumerable<IImage> argImages, string argDestinationDirectory, SilentModeOptions argSilentMode, bool argLabelAsTrashing,
                             bool argUnselectImages,
                             [CanBeNull] Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnMoveCompleted = null)
    {
        OperationsProvider.MoveImages(this, argImages, argSilentMode, null, argDestinationDirectory, argLabelAsTrashing, argUnselectImages, argOnMoveCompleted);
    }

    protected void TrashImagesProgressUpdate(IAsyncOperationProgressHandlerArgs args, bool argRestoring)
    {
        m_trashingActivity.UpdateTrashImagesProgress(args, argRestoring);
    }

    protected void RemoveReferencedImageProgressUpdate(IAsyncOperationProgressHandlerArgs argProgress)
    {
        m_trashingActivity.UpdateRemoveReferencedImagesProgress(argProgress);
    }

    /// <summary>
    /// Groups the images by their deletion option, asks for confirmation when a message handler is given and deletes them.
    /// </summary>
    public void DeleteImages(IReadOnlyCollection<IImage> images, [CanBeNull] ICollection argCollection, [CanBeNull] IImageDeletionMessageHandler messageHandler,
                             object handlerToken, bool forceSkipTrashing, bool argUnselectImages,
                             SelectionAdjuster selectionAdjusterBeforeConfirmation = null,
                             SilentModeOptions argSilentMode = SilentModeOptions.None,
                             [CanBeNull] Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null)
    {
        if (IsReadonly)
        {
            messageHandler?.ImagesDeletionFailed(images, ImageDeletionOptions.None, handlerToken);
            return;
        }

        var imagesByOption = new Dictionary<ImageDeletionOptions, List<BriviVelImage>>();
        var undeletableImages = new List<IImage>();

        foreach (var image in images)
        {
            var documentImage = image as BriviVelImage;
            // Images that are not BriviVelImage, or that belong to another document, cannot be
            // deleted through this document and are reported as failed; null entries are skipped
            // silently.
            if (documentImage == null || documentImage.Document_dontUseMe != this)
            {
                if (image != null)
                    undeletableImages.Add(image);
                continue;
            }

            var option = GetDeletionOptions(documentImage, argCollection);
            // Clearing the Trash flag forces one of the remaining deletion options; if Trash was
            // the only one, the option becomes None and the image is reported as undeletable.
            if (forceSkipTrashing)
                option &= ~ImageDeletionOptions.Trash;

            if (option == ImageDeletionOptions.None)
            {
                undeletableImages.Add(image);
                continue;
            }

            if (!imagesByOption.ContainsKey(option))
                imagesByOption[option] = new List<BriviVelImage>();

            imagesByOption[option].Add(documentImage);
        }

        if (messageHandler != null && undeletableImages.Count > 0)
            messageHandler.ImagesDeletionFailed(undeletableImages, ImageDeletionOptions.None, handlerToken);

        // Each distinct option set gets its own confirmation and deletion pass, so one call can
        // show several prompts.
        foreach (var option in imagesByOption.Keys)
        {
            var silentMode = argSilentMode;
            var optionImages = imagesByOption[option];

            selectionAdjusterBeforeConfirmation?.Adjust(optionImages.Cast<IImage>().ToList());

            ImageDeletionOptions chosenOption;
            if (messageHandler != null)
            {
                // The handler may narrow the offered options and overrides the silent mode for
                // this group only.
                chosenOption = messageHandler.ConfirmImagesDeletion(optionImages, option, handlerToken, out silentMode);
                chosenOption = ImageDeletionOptionsExtensions.GetPrioritizedDeletionOption(chosenOption);
            }
            else
            {
                chosenOption = ImageDeletionOptionsExtensions.GetPrioritizedDeletionOption(option);
            }

            // A declined confirmation cancels this group and every group not yet handled, and
            // restores the selection changed before the prompt.
            if (chosenOption == ImageDeletionOptions.None)
            {
                selectionAdjusterBeforeConfirmation?.Revert();
                return;
            }

            DeleteImagesCore(optionImages, chosenOption, silentMode, argUnselectImages, argCollection, messageHandler, argOnDeletionCompleted);

            // DeleteImagesCore clears the list for every option it handles except Trash, where
            // TrashImages may leave entries behind; whatever remains in the list is reported as
            // failed.
            if (messageHandler != null && optionImages.Count > 0)
                messageHandler.ImagesDeletionFailed(optionImages, chosenOption, handlerToken);
        }
    }

    private void DeleteImagesCore([CanBeNull] List<BriviVelImage> argImages, ImageDeletionOptions argOption, SilentModeOptions argSilentModeOptions,
                                  bool argUnselectImages, [CanBeNull] ICollection argCollection, IImageDeletionMessageHandler argMessageHandler = null,
                                  [CanBeNull] Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnDeletionCompleted = null)
    {
        if (argImages == null)
            return;

        // The array is taken before any branch clears argImages, because the handlers below still
        // need the images after the list is emptied.
        var images = argImages.ToArray();

        switch (argOption)
        {
            case ImageDeletionOptions.None:
                return;

            case ImageDeletionOptions.RemoveFromCollectionOnly:
                var album = argCollection as IAlbumCollection;
                if (album == null)
                {
                    Log.LogLineAndDebugFail(Log.TraceLevel.TRC_0, Log.TraceTag.DOCUMENT,
                                            "You can't use RemoveFromCollectionOnly on anything but IAlbumCollections");
                    return;
                }

                // Clearing the caller's list tells DeleteImages that none of these images failed.
                argImages.Clear();
                if (argUnselectImages)
                    CollectionExtensions.UnselectImagesThatWillBeDeleted(PrimarySelectedCollection, images, false);

                (Document as IUndo)?.UndoManager?.Do(new RemoveImagesFromAlbumAction(images, TrashImagesProgressUpdate, album, true));
                return;

            case ImageDeletionOptions.RemoveFromProject:
                var project = argCollection?.Project;
                if (project == null)
                    return;

                (Document as IUndo)?.UndoManager?.Do(new RemoveImagesFromProjectAction(images, TrashImagesProgressUpdate, project));
                // Cleared only after the project action is queued; with no project the list stays
                // full and every image is reported as failed.
                argImages.Clear();
                return;

            case ImageDeletionOptions.RemoveReference:
            case ImageDeletionOptions.RemoveOfflineReference:
                argImages.Clear();
                DeleteReferencedImagesAsync(images, argSilentModeOptions, argUnselectImages);
                return;

            case ImageDeletionOptions.DeleteFromDisk:
                argImages.Clear();
                DeleteImagesFromDiskAsync(images, argSilentModeOptions, argUnselectImages);
                return;

            case ImageDeletionOptions.Trash:
                // The list is passed as it is, not the copy, so entries TrashImages leaves in it
                // are reported as failed by the caller.
                TrashImages(argImages, argUnselectImages, argSilentModeOptions, argOnDeletionCompleted);
                return;

            default:
                throw new ArgumentOutOfRangeException(nameof(argOption));
        }
    }

    protected virtual void DeleteReferencedImagesAsync(IEnumerable<IImage> argImages, SilentModeOptions argSilentModeOptions, bool argChangeSelection)
    {
    }

    public virtual void WaitForDirtyImageSaving(bool argCompleteAddingOnBlockingCollection = false)
    {
    }

    public SafeLCCSideCarHandle GetLccHandle<TKey>(ICoreVariant argVariant, TKey key, TimedCache<TKey, SafeLCCSideCarHandle> argCache)
    {
        // A null key bypasses the cache and gives an empty handle, never loading the sidecar.
        if (key == null)
            return SafeLCCSideCarHandle.Empty;

        if (argCache.TryGet(key, out var handle))
            return handle;

        // Loaded results are cached under the key, so later calls with that key reuse the handle
        // until the cache expires it.
        handle = LccLoader.LoadFullLCC(argVariant.LCCSideCar, argVariant.CoreImage);
        argCache.Add(key, handle);
        return handle;
    }

    public Utf8Marshaled_IC_MAX_PATH GetIccDescriptor<TKey>(ICoreVariant argVariant, TKey argKey, TimedCache<TKey, Utf8Marshaled_IC_MAX_PATH> argCache)
    {
        // Without a key the embedded profile is returned and nothing is cached.
        if (argKey == null)
        {
            Log.LogLineApplication("Warning GetIccDescriptor called with no key - returning embedded");
            return ColorProfileLoader.EmbeddedICC;
        }

        if (argCache.TryGet(argKey, out var descriptor))
            return descriptor;

        descriptor = ColorProfileLoader.LoadICC(argVariant);
        argCache.Add(argKey, descriptor);
        return descriptor;
    }

    public void SaveDirtyImages()
    {
        var images = GetImagesKnownToDocument();
        SaveDirtyImages(images);
    }

    protected virtual IEnumerable<IImage> GetImagesKnownToDocument()
    {
        var images = new List<IImage>();
        var primaryCollection = PrimarySelectedCollection;
        IEnumerable<ICollection> allCollections = GetAllCollections(false, true) ?? new List<Collection>();
        ICollection[] collections = allCollections as Collection[] ?? allCollections.ToArray();

        // The primary collection may be a temporary one outside the document's list; its images
        // are added so they are saved too.
        if (primaryCollection != null && !collections.Contains(primaryCollection))
            images.AddRange(primaryCollection.GetAllImages());

        foreach (var collection in collections.NoNulls())
            images.AddRange(collection.GetAllImages());

        return images;
    }

    public void LoadContentForCollection(ICollection collection, List<long> prioritizedVariants, CancellationToken abort)
    {
        // Loading is skipped once disposal has started, since the persistency layer may already be
        // released.
        if (IsDisposing || IsDisposed)
            return;

        documentPersistency?.LoadFullContentForCollection(collection, prioritizedVariants, abort);
    }

    public string Name { get; }

    public DateTime? DateCreated { get; set; }

    public DateTime? DateModified { get; set; }

    #region ICollection API

    /// <summary>
    /// Returns true if the document can create and insert a collection of type T as a child of the served collection,
    /// or of this document if no collection is served
    /// </summary>
    /// <typeparam name="T">Can be one of <see cref="IMetadataCollection"/>, <see cref="IAlbumCollection"/> or <see cref="ICapturedCollection"/></typeparam>
    /// <param name="arg">Parameters for the collection creation. Can be extended with derived classes if more information is needed to 
    /// create the requested collection</param>
    public bool CanCreateCollection<T>(ICollectionCreationParameters arg) where T : class, ICollection
    {
        Type type = typeof(T);
        return CanCreateCollectionInternal(type, arg);
    }

    /// <summary>
    /// This crates a collection of the specified type <typeparamref name="T"/> at the root level. The client can use this and 
    /// provide a refercence point, or add it directly into the <see cref="Collection.Collections"/> collection.
    /// </summary>
    /// <typeparam name="T">Can be one of <see cref="IMetadataCollection"/>, <see cref="IAlbumCollection"/> or <see cref="ICapturedCollection"/></typeparam>
    /// <param name="arg">Parameters for the collection creation. Can be extended with derived classes if more information is needed to 
    /// create the requested collection</param>
    /// <exception cref="InvalidOperationException"><see cref="CanCreateCollection{T}"/> is false for <typeparamref name="T"/>.</exception>
    /// <exception cref="ArgumentNullException"> <see cref="arg"/> is null</exception>
    public T CreateCollection<T>(ICollectionCreationParameters arg) where T : class, ICollection
    {
        if (!CanCreateCollection<T>(arg)) throw new InvalidOperationException();

        Type type = typeof(T);
        var col = CreateCollectionInternal(type, arg);
        if (col == null) throw new InvalidOperationException();

        return col as T;
    }

    /// <summary>
    /// Returns true if the document can create and insert a collection of type T as a child of the served collection,
    /// or of this document if no collection is served
    /// </summary>
    /// <typeparam name="T">Can be one of <see cref="IMetadataCollection"/>, <see cref="IAlbumCollection"/> or <see cref="ICapturedCollection"/></typeparam>
    /// <param name="arg">Parameters for the collection creation. Can be extended with derived classes if more information is needed to 
    /// create the requested collection</param>
    protected virtual bool CanCreateCollectionInternal(Type argRequestedType, ICollectionCreationParameters arg)
    {
        // Album and cloud collections need a non-blank name; imported and captured ones only need
        // parameters. Every other type is refused.
        return ((argRequestedType == typeof(IAlbumCollection) || argRequestedType == typeof(ICloudCollection)) && arg != null && !string.IsNullOrWhiteSpace(arg.Name)) ||
               ((argRequestedType == typeof(IImportedCollection) || argRequestedType == typeof(ICapturedCollection)) && arg != null);
    }

    /// <summary>
    /// This crates a collection of the specified type <typeparamref name="T"/> at the root level. The client can use this and 
    /// provide a refercence point, or add it directly into the <see cref="Collection.Collections"/> collection.
    /// </summary>
    /// <param name="argRequestedType">One of <see cref="IMetadataCollection"/>, <see cref="IAlbumCollection"/> or <see cref="ICapturedCollection"/></param>
    /// <param name="arg">Parameters for the collection creation. Can be extended with derived classes if more information is needed to 
    /// create the requested collection</param>
    /// <exception cref="ArgumentNullException"><see cref="arg"/> is null.</exception>
    /// <exception cref="ArgumentException">The name is not correct</exception>
    protected virtual ICollection CreateCollectionInternal(Type argRequestedType, ICollectionCreationParameters arg)
    {
        if (argRequestedType == typeof(IAlbumCollection) || argRequestedType == typeof(ICloudCollection))
        {
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            if (string.IsNullOrWhiteSpace(arg.Name))
            {
                throw new ArgumentException("arg.Name");
            }
            if (argRequestedType == typeof(ICloudCollection))
            {
                return new CloudCollection(arg.Name, this, arg.InitialSearchCriteria,
                                           arg.InitialFilterCriteria, SearchEngine, arg.UUID);
            }
            if (argRequestedType == typeof(IAlbumCollection))
            {
                return new AlbumCollection(arg.Name, this, arg.InitialSearchCriteria,
                                           arg.InitialFilterCriteria, SearchEngine, arg.UUID);
            }
            
        }
        // Imported and captured types pass the check but are not built here, so CreateCollection
        // throws for them unless a derived class creates them.
        return null;
    }


    #endregion

    IPersistencyImage IPersistencyDocument.GetOrCreateImage(ILoadImageSettings data)
    {
        return GetOrCreateImage(data);
    }

    /// <summary>
    /// More ore less a type caster for <see cref="GetOrCreateImage(ILoadImageSettings)"/>
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public BriviVelImage GetOrCreateImage(ILoadImageSettings data)
    {
        var image = ImageCache.GetImageOrCreate(data, ImagePersistency.DefaultImageSettingsLoaderCallback,
                                           ImageConstructFlags);
        // An image stored as trashed (ZISTRASHED) comes back in the trash of a catalog.
        if (image != null && data != null && data.IsImageTrashed && this is ICatalogDocument)
        {
            image.HasTrashedFlag = true;
        }
        return image;
    }

    /// <summary>
    /// Used to try to find an image where if it's copied from another album to the selected location  without changing the variant
    /// </summary>
    /// <param name="argImage"></param>
    /// <returns></returns>
    public IImage GetImageFromDBIfASimilarImgAlreadyExists(IImage argImage)
    {
        var imagePk = documentPersistency?.GetImageDataIfSimilarImageExists(argImage) ?? -1;

        // A negative key means no similar image was found.
        if (imagePk < 0) return null;

        var image = GetImage(imagePk);
        if (image != null) return image;

        var imgData = documentPersistency?.GetImageDataIfExists(imagePk);
        return imgData == null ? null : GetOrCreateImage(imgData);
    }

    /// <inheritdoc cref="IPersistencyDocument.GetImage"/>
    public IPersistencyImage GetImage(long databaseId)
    {
        return ImageCache.GetImage(databaseId);
    }

    /// <inheritdoc cref="IPersistencyDocument.SetDocumentPersistencyData"/>
    public virtual bool SetDocumentPersistencyData(IPersistencyDocumentData data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));

        // Loading catalog data into a session or the reverse is refused before any field is
        // changed.
        if (this.DocumentType != (BriviVelDocumentType)data.DocumentType) throw new ArgumentException($"While settings document data, the document type does not match the source type. Cannot continue");

        this.DateCreated = data.DocumentDateCreated;
        this.DateModified = data.DocumentDateModified;
        this.DatabaseID = data.DocumentPK;
        this.UUID = data.DocumentUUID;

        if (this.RootCollection is IPersistencyCollection persistentRootCollection)
        {
            persistentRootCollection.DatabaseID = data.DocumentRootCollectionPK;
        }

        // The counters are assigned twice with the same values; the order of the other properties
        // does not depend on it.
        OutputCounter = (int)data.OutputCounter;
        OutputCounterIncrement = (int)data.OutputCounterIncrement;
        NextCaptureMetadata = NextCaptureMetadataXmlConverter.FromXml(data.NextCaptureMetadata, UndoManager);
        NextCaptureKeywords = NextCaptureMetadataXmlConverter.FromXml(data.NextCaptureKeywords, UndoManager);
        NextCaptureBackupEnabled = data.NextCaptureBackupEnabled;
        NextCaptureBackupDestination = data.NextCaptureBackupDestination;
        OutputCounter = (int)data.OutputCounter;
        OutputCounterIncrement = (int)data.OutputCounterIncrement;
        GuidesSettings = data.GuidesSettings;
        // Dropped silently when barcode persistence is not enabled.
        SetBarcodeValue(data.BarcodeValue);

        return true;
    }

    /// <inheritdoc cref="IPersistencyDocument.GetDocumentPersistencyData"/>
    public virtual IPersistencyDocumentData GetDocumentPersistencyData()
    {
        var data = new DatabaseDocumentData();

        data.DocumentDateCreated = DateCreated;
        data.DocumentDateModified = DateModified;
        data.DocumentPK = DatabaseID;
        data.DocumentUUID = UUID;

        if (RootCollection is IPersistencyCollection persistentRootCollection)
        {
            data.DocumentRootCollectionPK = persistentRootCollection.DatabaseID;
        }

        if (PrimarySelectedCollection != null)
        {
            var primaryPersistentColl = PrimarySelectedCollection as IPersistencyCollection;
            if (primaryPersistentColl != null)
            {
                data.SelectedCollectionPK = primaryPersistentColl.DatabaseID;
            }
        }

        data.OutputCounter = OutputCounter;
        data.OutputCounterIncrement = OutputCounterIncrement;
        data.BarcodeValue = GetBarcodeValue();
        data.NextCaptureKeywords = PersistKeywords(NextCaptureKeywords);
        data.NextCaptureMetadata = NextCaptureMetadataXmlConverter.ToXml(NextCaptureMetadata);
        data.NextCaptureBackupEnabled = NextCaptureBackupEnabled;
        data.NextCaptureBackupDestination = NextCaptureBackupDestination;
        data.GuidesSettings = GuidesSettings;

        return data;
    }

    [CanBeNull]
    private string PersistKeywords([CanBeNull] VariantSettings argVariantSettings)
    {
        // A deep copy is serialised so that writing keywords never touches the live settings; no
        // settings give null.
        McVariantManagedHandle mcVariant = argVariantSettings?.GetMcVariantDeepCopy(true);
        if (mcVariant == null)
        {
            return null;
        }
        McSettingsPersistency.WriteToString(out var variantSettingsAsString, new McImage(), new []{mcVariant}, "BriviVel");
        return variantSettingsAsString;
    }

    protected internal IEnumerable<ICollection> GetAllCollectionsWIthChildrenRecursive(ICollection seed)
    {
        return seed.GetAllCollectionsWithChildrenRecursive();
    }

    bool IPersistencyDocument.CanInsertLoadedCollection<T>(IPersistencyCollectionData collectionData)
    {
        return CanInsertLoadedCollection<T>(collectionData);
    }

    T IPersistencyDocument.InsertLoadedCollection<T>(IPersistencyCollectionData collectionData) =>
        InsertLoadedCollection<T>(collectionData);

    public IBriviVelDocument Document => this;

    BriviVelImage IImageObjectSource.CreateImage(string fileSystemPath, DateTime importDate, string sidecarPath,
                                                   ImageSettingsLoaderCallback callback,
                                                   CanHandle argHandlingEvaluator,
                                                   BriviVelImage.ImageConstructFlags flags,
                                                   bool attemptToRetrievePersistencyData, GPSCoordinates argGpsLocation)
    {
        // Persisted data, when found, wins over the file on disk, so an image already in the
        // database keeps its stored settings.
        if (attemptToRetrievePersistencyData)
        {
            var imgData = documentPersistency?.GetImageDataIfExists(System.IO.Path.GetDirectoryName(fileSystemPath),
                System.IO.Path.GetFileName(fileSystemPath));
            if (imgData != null)
            {
                return ((IImageObjectSource)this).CreateImage(imgData, callback, flags);
            }
        }

        // The evaluator also yields the pixel format mask for the file; files it rejects produce
        // no image.
        if (!argHandlingEvaluator(fileSystemPath, out var supportedPixelTypeFormatsMask)) return null;

        try
        {
            var result = BriviVelImageFactory.Create(new ImageDBCachedProperties(argGpsLocation), this, callback,
                                                       fileSystemPath, sidecarPath, importDate, flags, false,
                                                       supportedPixelTypeFormatsMask);
            // Hash-update wiring happens only for images that were actually created, never for the
            // null returned on failure.
            OnImageCreated(result);
            return result;
        }
        catch (Exception e)
        {
            // Creation failures are logged and reported as null so one bad file does not stop a
            // bulk load.
            Log.LogLineAndDebugFail(Log.TraceLevel.TRC_0, Log.TraceTag.IMGDATA,
                                    $"ERROR : Create Image object failed for \"{fileSystemPath}\" ({e} - {e.Message})");
            return null;
        }
    }

    BriviVelImage IImageObjectSource.CreateImage(ILoadImageSettings imagedata, ImageSettingsLoaderCallback callback,
                                                   BriviVelImage.ImageConstructFlags flags)
    {
        try
        {
            var result = BriviVelImageFactory.Create(this, callback, imagedata, flags);
            OnImageCreated(result);
            return result;
        }
        catch (Exception e)
        {
            var displayPath = NullHelper.SafeGetChild(imagedata, d => d.ImageCrossPlatformPath, cpp => cpp.DisplayPath);
            var fileName = NullHelper.SafeGetChild(imagedata, d => d.ImageFileName);
            Log.LogLineAndDebugFail(Log.TraceLevel.TRC_0, Log.TraceTag.IMGDATA,
                                    $"ERROR : Create Image object failed for \"{displayPath}\\{fileName}\" ({e} - {e.Message})");
            return null;
        }
    }

    public bool CapturePilotPortSetByUser
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotPortSetByUser));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotPortSetByUser), value);
    }

    public string CapturePilotPassword
    {
        get => m_nonUndoableProperties.GetValue<string>(nameof(CapturePilotPassword));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotPassword), value);
    }

    public ushort CapturePilotPort
    {
        get => m_nonUndoableProperties.GetValue<ushort>(nameof(CapturePilotPort));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotPort), value);
    }

    public ushort CapturePilotWebPort
    {
        get => m_nonUndoableProperties.GetValue<ushort>(nameof(CapturePilotWebPort));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotWebPort), value);
    }

    public string CapturePilotName
    {
        get => m_nonUndoableProperties.GetValue<string>(nameof(CapturePilotName));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotName), value);
    }

    public bool CapturePilotCanSetColorTagging
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanSetColorTagging));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanSetColorTagging), value);
    }

    public bool CapturePilotCanSetRatingWeb
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanSetRatingWeb));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanSetRatingWeb), value);
    }

    public bool CapturePilotCanSetColorTaggingWeb
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanSetColorTaggingWeb));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanSetColorTaggingWeb), value);
    }

    public bool CapturePilotCanPublishApps
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanPublishApps));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanPublishApps), value);
    }

    public bool CapturePilotCanPublishWeb
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanPublishWeb));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanPublishWeb), value);
    }

    public bool CapturePilotWebPortSetByUser
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotWebPortSetByUser));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotWebPortSetByUser), value);
    }

    public bool CapturePilotCanSetRating
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanSetRating));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanSetRating), value);
    }

    public bool CapturePilotCanCapture
    {
        // Without the explicit capture switch feature this always reads false, even after a true
        // value has been stored.
        get => Caps.Has(Feature.AllowExplicitCaptureSwitch) ? 
                   m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanCapture)) : 
                   false;
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanCapture), value);
    }

    public bool CapturePilotCanAdjustImages
    {
        get => m_nonUndoableProperties.GetValue<bool>(nameof(CapturePilotCanAdjustImages));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotCanAdjustImages), value);
    }

    public string CapturePilotWebServerTheme
    {
        get => m_nonUndoableProperties.GetValue<string>(nameof(CapturePilotWebServerTheme));
        set => m_nonUndoableProperties.SetValue(nameof(CapturePilotWebServerTheme), value);
    }
    /// <summary>
    /// Fetches images related to argument folder location with handling duplicate of cross platform paths
    /// </summary>
    /// <param name="argFolderLocation"></param>
    /// <returns></returns>
    [NotNull]
    internal IEnumerable<string> GetImageFileNamesForFolderLocation(FolderLocation argFolderLocation) => documentPersistency?.GetImageFileNamesForFolderLocation(argFolderLocation) ?? Array.Empty<string>();

    /// <summary>
    /// Returns a full pathfilename that does not exist in the FS and that does not exist in the DB, if such a filename exist.
    /// (session support only)
    /// </summary>
    /// <param name="argFullpathfilename"></param>
    /// <returns>Full pathfilename that does not exist in the FS and that does not exist in the DB, if such a filename exist.</returns>
    public string FindFreeFilename(string argFullpathfilename)
    {
        bool fileExists = FileSystem.GetFile(argFullpathfilename, BoundWindowHandle).Exist;
        if (!fileExists)
        {
            // A missing file is enough for a session; a catalog must also not already hold an
            // image at that path in its database, since catalog images can be referenced there
            // without the file being present.
            if (this is ISessionDocument || !(this as ICatalogDocument).ImageAlreadyExistsInDatabaseBasedOnPath(argFullpathfilename, false))
            {
                return argFullpathfilename;
            }
        }

        // File already exist
        // directory + filename + _<incrementingnumber> + extension

        string directory = System.IO.Path.GetDirectoryName(argFullpathfilename);
        string fileName = System.IO.Path.GetFileNameWithoutExtension(argFullpathfilename);
        string extension = System.IO.Path.GetExtension(argFullpathfilename);

        // The first candidate repeats the original name with an empty suffix, then "_1", "_2" and
        // so on. For "C:\\Shots\\A.iif" taken in both places, the candidates are "A.iif",
        // "A_1.iif", "A_2.iif" until one is free on disk and, for a catalog, in the database.
        var suffixes = new[] { string.Empty }.Concat(Enumerable.Range(1, int.MaxValue).Select(i => $"_{i}"));

        foreach (var suffix in suffixes)
        {
            string newFullpath = System.IO.Path.Combine(directory, $"{fileName}{suffix}{extension}");

            fileExists = FileSystem.GetFile(newFullpath, BoundWindowHandle).Exist;

            if (!fileExists)
            {
                if (this is ISessionDocument || !(this as ICatalogDocument).ImageAlreadyExistsInDatabaseBasedOnPath(newFullpath, false))
                {
                    return newFullpath;
                }
            }
        }

        // Reached only if every suffix up to int.MaxValue is taken; callers get an empty string
        // rather than a path in that case.
        return string.Empty;
    }

    #region Internals

    /// <summary>
    /// Fetches images ids loosely associated with folder location represented by the argument cross platform path 
    /// </summary>
    /// <param name="argPath"></param>
    internal IEnumerable<string> GetImageFileNamesForCrossplatformPath(CrossPlatformPath argPath)
    {
        var folderLocation = LocationsCache.GetFolderLocation(argPath.AbsoluteFileSystemPath, argPath.PathType);
        return folderLocation == null ? null : documentPersistency?.GetImageFileNamesForFolderLocation(folderLocation);
    }

    [CanBeNull]
    internal ILoadImageSettings GetImageDataFromDb(long imgDatabaseId) => documentPersistency?.GetImageDataIfExists(imgDatabaseId);

    [CanBeNull]
    internal ILoadImageSettings GetImageDataFromPath(string absoluteDirectoryPath, string fileName) => documentPersistency?.GetImageDataIfExists(absoluteDirectoryPath, fileName);

    /// <summary>
    /// Gets image data for a given var
    /// </summary>
    /// <param name="variantId"></param>
    /// <returns></returns>
    [CanBeNull]
    internal ILoadImageSettings GetImageDataFromDbForVariantId(long variantId) => documentPersistency?.GetImageDataForVariantIdIfExists(variantId);


    public void OnStackRemoved(IPersistencyStack stack)
    {
        // Stacks that were never persisted have database ID -1 and need no delete.
        if (stack == null || stack.DatabaseData == null)
            return;

        if (stack.DatabaseData.DatabaseId == -1)
            return;

        documentPersistency?.DeleteStacksAsync(new[] { stack });
    }

    public virtual void InsertLoadedImageIntoCollection(ICollection argCollectionToAddImageTo, IPersistencyImage argImage, IStackDatabaseData argStack, ImageCollectionProperties argImageCollectionProperties)
    {
        AutoLoadImageMetadataIfNeededWithActivity(argCollectionToAddImageTo, argImage);
    }

    public void PersistVariantLinkAsync(IVariantInCollectionLink argVariantLink)
    {
        documentPersistency?.PersistVariantLinkAsync(argVariantLink);
    }

    public void DeleteVariantLinkAsync(IVariantInCollectionLink argVariantLink)
    {
        documentPersistency?.DeleteVariantLinkAsync(argVariantLink);
    }

    public IEnumerable<IVariantInCollectionLinkDatabaseData> GetVariantInCollectionLinks(ICollection argCollection)
    {
        return documentPersistency?.GetVariantInCollectionLinks(argCollection);
    }

    public void OnStackAdded(IPersistencyStack argStack)
    {
        // Only stacks not yet stored (ID -1) are written; a null stack or null data also gives
        // null here, which is not -1, so it is skipped.
        if (argStack?.DatabaseData?.DatabaseId != -1)
            return;

        documentPersistency?.PersistStacksAsync(new[] { argStack });
    }

    /// <summary>
    /// Called whenever an image is deleted from disk.
    /// </summary>
    internal virtual void OnImageDeleted(BriviVelImage img)
    {
        if (img == null) return;
        // Listeners are told first, then the image leaves the cache so it cannot be handed out
        // again, and it is disposed only after the database delete has been queued.
        img.NotifyDeleted();

        ImageCache.RemoveCachedImage(img);

        documentPersistency?.DeleteImagesAsync(new[] { img });

        img.Dispose();
    }

    /// <summary>
    /// Deletes images from persistent region synchronously.
    /// </summary>
    /// <remarks>Used for merging images from another session or catalog database.</remarks>
    public virtual void DeleteImagesSynchronously(IEnumerable<IPersistencyImage> argImages)
    {
        // Entries that are not BriviVelImage are skipped; the rest are removed from the cache
        // before the synchronous delete and disposed after it.
        var removedImages = argImages.Select(a => a as BriviVelImage).Where(a => a != null).ToList();
        foreach (var img in removedImages)
        {
            img.NotifyDeleted();
            ImageCache.RemoveCachedImage(img);
        }
        documentPersistency?.DeleteImagesSynchronously(removedImages);
        foreach (var img in removedImages)
        {
            img?.Dispose();
        }
    }

    /// <summary>
    /// Called whenever an image is created.
    /// </summary>
    protected virtual void OnImageCreated(BriviVelImage img)
    {
        img.UpdateHashesForImage += RawFileHashesUpdate;
    }

    internal virtual void OnImageCleanup(BriviVelImage img)
    {

    }

    protected void RawFileHashesUpdate(IDuplicatesCheckerDBModel argUpdateModel)
    {
        argUpdateModel.Success = documentPersistency?.UpdateRawFileHashes(argUpdateModel) ?? false;
    }

    /// <inheritdoc cref="IImageCacheManagement.PersistImageAfterImport(IImage)"/>
    public void PersistImageAfterImport([NotNull] IImage argImage)
    {
        if (argImage is IPersistencyImage persistentImg)
        {
            documentPersistency?.PersistImage(persistentImg);
        }
    }

    /// <summary>
    /// Creates the Image Collection Properties object for the pair of image and collection.
    /// </summary>
    /// <param name="argImage"></param>
    /// <param name="argCollection"></param>
    /// <returns></returns>
    [NotNull]
    public ImageCollectionProperties GetImageCollectionProperties(IPersistencyImage argImage, ICollection argCollection)
    {
        var image = (IImage)argImage;
        // With no persistency layer, fresh properties are built without stored values.
        if (documentPersistency == null)
            return new ImageCollectionProperties(argCollection, image, this);
        return
            new ImageCollectionProperties(
            documentPersistency.FetchImageCollectionProperties(argCollection.DatabaseID, image.DataBaseId),
            argCollection, image, this);
    }

    public virtual void RemoveVariant(IPersistencyVariant briviVelVariant)
    {
        documentPersistency?.DeleteVariantsAsync(new[] { briviVelVariant });
    }

    #endregion

    public void RemoveCollections(IEnumerable<IPersistencyCollection> removedCollecions)
    {
        documentPersistency?.DeleteCollections(removedCollecions);
    }

    public void AddCollections(IEnumerable<IPersistencyCollection> addedCollections)
    {
        documentPersistency?.PersistCollections(addedCollections);
    }
    #endregion

    public override bool IsDirty
    {
        get => base.IsDirty;
        set
        {
            // Dirty changes are ignored until the document has been loaded from its database, so
            // building the document does not mark it dirty.
            if (IsLoadedFromDatabase)
                base.IsDirty = value;
        }
    }

    private void InitializeCapturePilotServerSettings()
    {
        CapturePilotPortSetByUser = false;

        CapturePilotPassword = null;

        // default CP port, but we know this will be adjusted at some point, very appropriate for session and catalog, less matching for spot
        CapturePilotPort = 0;

        // default CP web port
        CapturePilotWebPort = 80;
        CapturePilotName = Name;
        CapturePilotCanSetColorTagging = true;
        CapturePilotCanSetRatingWeb = true;
        CapturePilotCanSetColorTaggingWeb = true;
        CapturePilotCanPublishApps = true;
        CapturePilotCanPublishWeb = true;
        // Unlike the main port, the web port starts as if the user had set it.
        CapturePilotWebPortSetByUser = true;
        CapturePilotCanSetRating = true;
        CapturePilotCanCapture = true;
        CapturePilotCanAdjustImages = true;
        CapturePilotWebServerTheme = null;
    }

    public IAsyncResult ScheduleCollectionFill(Collection collection, CancellationToken cancellationToken)
    {
        return m_collectionFillingThread.ScheduleCollectionFill(collection, cancellationToken);
    }

    /// <summary>
    /// Trigger the start point for the <see cref="m_collectionFillingThread"/>
    /// </summary>
    internal void StartCollectionFillingThread()
    {
        m_collectionFillingThread.Start(documentPersistency);
    }

    public ICollection GetCollection(string argCollectionUUID)
    {
        // Matches on the UUID's string form across the flattened tree; the first match wins.
        return this.Collections.FlattenAllCollections().FirstOrDefault(c => c.UUID.ToString() == argCollectionUUID);
    }

    public IImage GetImageInCollection(string argUUID, string argCollectionUUID)
    {
        var collection = GetCollection(argCollectionUUID);
        return collection?.GetImage(argUUID);
    }

    public void AutoLoadImageMetadataIfNeededWithActivity(ICollection argCollection, IImage argImage)
    {
        if (IsDisposed || IsDisposing)
            return;
        try
        {
            m_metadataHandler.ReloadMetadataWithActivity(this, argCollection, argImage);
        }
        catch (Exception ex)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.TRC_0, Log.TraceTag.IMGDATA, $"ERROR : Reloading metadata with activity for {argImage?.FullpathFilename} failed ({ex} - {ex.Message})");
        }
    }


    public void AutoLoadImageMetadataIfNeededSilent(IImage argImage)
    {
        if (IsDisposed || IsDisposing)
            return;
        try
        {
            m_metadataHandler.ReloadMetadataSilent(argImage);
        }
        catch (Exception ex)
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.TRC_0, Log.TraceTag.IMGDATA, $"ERROR : Reloading metadata for {argImage?.FullpathFilename} failed ({ex} - {ex.Message})");
        }
    }

    public void NotifyReloadMetadataDone()
    {
        if (IsDisposed || IsDisposing)
            return;
        try
        {
            m_metadataHandler.NotifyReloadMetadataDone(this);
        }
        catch (Exception)
        {
        }
    }

    protected void SyncImageMetadataIfNeeded(IImage argImg)
    {
        if (argImg == null)
            return;

        if (IsDisposed || IsDisposing)
            return;
        try
        {
            m_metadataHandler.SyncMetadataIfNeeded(argImg);
        }
        catch (Exception)
        {
        }
    }

    public AuthorInfo AuthorInfo { get; private set; }

    [CanBeNull]
    public IStackDatabaseData FetchDatabaseStackForImage(IPersistencyImage argImage, ICollection argCollection)
    {
        return documentPersistency?.FetchStackForImage(argImage, argCollection);
    }

    /// <summary>
    /// Saves the door keeper structure to the persistency layer.
    /// </summary>
    public void SaveImageCollectionProperties(ImageCollectionProperties argProperties)
    {
        documentPersistency?.SaveImageCollectionProperties(argProperties);
    }

    /// <summary>
    /// Delete door <see cref="ImageCollectionProperties"/> instance from persistency.
    /// </summary>
    public void DeleteImageCollectionProperties(ImageCollectionProperties argProperties)
    {
        documentPersistency?.DeleteImageCollectionProperties(argProperties);
    }

    public bool CollectionsLoaded { get=>m_nonUndoableProperties.GetValue<bool>(nameof(CollectionsLoaded)); private set=>m_nonUndoableProperties.SetValue(nameof(CollectionsLoaded), value); }

    public IntPtr SyncCoreHandle => SyncCoreDocumentManager?.SyncCoreDocumentInstance.SyncCoreHandle ?? IntPtr.Zero;

    internal virtual void MarkAsHavingLoadedCollections()
    {
        VerifyMandatoryCollections();
        CollectionsLoaded = true;
        CollectionsLoadedEvent?.RaiseEvent(this);
    }

    /// <summary>
    /// Check if search stats query fast data is implemented for given category
    /// </summary>
    public bool CanGetFastSearchStatsForCategoryForCollection(Collection argCollection, FilterCategoryType argCategory)
    {
        return documentPersistency?.CanGetFastSearchStatsForCategoryForCollection(argCollection, argCategory)??false;
    }

    /// <summary>
    /// Gets the filter stats for fast filter categories 
    /// </summary>
    public IEnumerable<FilterCategoryMetadataSlim> GetFastStatsForCategoryForCollection(Collection argCollection, FilterCategoryType argCategory, CancellationToken argCancellationToken)
    {
        return documentPersistency?.GetFastStatsForCategoryForCollection(argCollection, argCategory, argCancellationToken);
    }

    /// <summary>
    /// Gets the filter stats for fast filter categories 
    /// </summary>
    public IDictionary<FilterCategoryType, IEnumerable<FilterCategoryMetadataSlim>> GetFastStatsForCategoriesForCollection(Collection argCollection, IEnumerable<FilterCategoryType> argCategories, CancellationToken argCancellationToken,IEnumerable<long> argVariantIds)
    {
        return documentPersistency?.GetFastStatsForCategoriesForCollection(argCollection, argCategories, argCancellationToken,argVariantIds);
    }

    /// <summary>
    /// This method will check for duplicate rawfile lengths and than fetch hash for images from that filesize result
    /// An using the image will compare the hash and if image already exists next capture with marked resolution will be cancelled based on back setting.
    /// Return images if match found, else return false  
    /// </summary>
    /// <param name="argFileLength"></param>
    /// <returns></returns>
    public List<IImage> CheckAndFetchDuplicatesFromDB(long argFileLength)
    {
        List<IImage> matchingDuplicatesImages = new List<IImage>();
        var listOfPossibleDuplicateVariantPKbasedOnLength =
            documentPersistency?.CheckAndFetchPotentialDuplicatesFromDB(argFileLength);

        // This throws when no persistency layer exists, since the list is then null.
        if (listOfPossibleDuplicateVariantPKbasedOnLength.Any())
        {
            var imageList = FetchAndCreateImageForDuplicateCheck(listOfPossibleDuplicateVariantPKbasedOnLength);

            if (!imageList.Any())
                return matchingDuplicatesImages;

            foreach (var tempImage in imageList)
            {
                // Trashed images are left out and each absolute path is added once, so duplicate
                // database entries for one file are compared once.
                if (DocumentType == BriviVelDocumentType.Catalog)
                {
                    // in catalog if image is trashed it should have came in the first place. but comparing will not do any harm.
                    if (!tempImage.IsImageTrashed) //exclude image if it belongs to trash
                    {
                        // second check for same absolute path for same file existing multiple times in database.
                        // in that case we dont need to comapare them
                        if (!matchingDuplicatesImages.Where(i =>
                                i.AbsoluteFileSystemPath == tempImage.AbsoluteFileSystemPath).Any())
                            matchingDuplicatesImages.Add(tempImage);
                    }
                }
                else if (DocumentType == BriviVelDocumentType.Session)
                {
                    if (!tempImage.IsSessionImageTrashed) //exclude image if it belongs to trash
                    {
                        // second check for same absolute path for same file existing multiple times in database.
                        // in that case we dont need to comapare them
                        if (!matchingDuplicatesImages.Where(i =>
                                i.AbsoluteFileSystemPath == tempImage.AbsoluteFileSystemPath).Any())
                            matchingDuplicatesImages.Add(tempImage);
                    }
                }
            }

            return matchingDuplicatesImages;
        }

        return matchingDuplicatesImages;
    }

    /// <summary>
    /// This method will fetch images from the varaint id passed in allImgDbVariantIdDuplicateHAshList variable and using that
    /// id will load images without the rawpipeline complexity and fetch similar hash and return to th e calling function, and compare the hash with
    /// the current incoming image
    /// </summary>
    /// <param name="argVariantsPKlist"></param>
    /// <returns></returns>
    public List<IImage> FetchAndCreateImageForDuplicateCheck([NotNull] List<long> argVariantsPKlist)
    {
        List<IImage> matchingDuplicatesImages = new List<IImage>();

        if (!argVariantsPKlist.Any())
            return matchingDuplicatesImages;

        matchingDuplicatesImages.AddRange(documentPersistency?.LoadPartialContentForDuplicateCheck(argVariantsPKlist));

        return matchingDuplicatesImages;
    }

    public void UpdateImagePathWhenMovedToDifferentLocation(long argImageDBID, string argOldDestination,
                                                            string argNewDestination)
    {
        if (string.IsNullOrEmpty(argOldDestination) || string.IsNullOrEmpty(argOldDestination) || argImageDBID < 0)
            return;
        // Only the name of the parent folder is compared. For "D:\\S\\Capture\\a.iiq" moved to
        // "D:\\S\\Selects\\a.iiq" the names are "Capture" and "Selects".
        var oldPathRelative = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(argOldDestination));
        var newRelativePath = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(argNewDestination));

        if (string.IsNullOrEmpty(oldPathRelative) || string.IsNullOrEmpty(newRelativePath) || string.Equals(newRelativePath,oldPathRelative))
            return;

        if (documentPersistency == null) return;
        var dataStoreLocations = documentPersistency.FetchPathLocations();
        var fromCollectionId =
            dataStoreLocations.Locations.Where(l => l.RelativePath == oldPathRelative).Select(p => p.PK)
                .SingleOrDefault();
        var toCollectionId =
            dataStoreLocations.Locations.Where(l => l.RelativePath == newRelativePath).Select(p => p.PK)
                .SingleOrDefault();

        if (fromCollectionId > 0 && toCollectionId > 0)
        {
            documentPersistency.UpdateImagePathWhenImageMoved(argImageDBID, fromCollectionId, toCollectionId);
        }

    }

    internal void LoadImagesForCollection(IEnumerable<long> argImageIds, Collection argCollection)
    {
        // An already loaded collection is not reloaded, since that would overwrite its in-memory
        // data.
        if(!argCollection.Loaded)
            documentPersistency?.LoadImagesForCollection(argCollection, argImageIds);
    }

    /// <summary>
    /// First attempts to load data specified in the passed in parameters for all collections in this document. Will attempt to load metadata
    /// for the image, that is tags and markers. Even if a variant only needs setting info for, those won't be loaded, since there is no
    /// base settings so those settings must be present on the image.
    /// </summary>
    /// <param name="argVariantIdList"></param>
    internal void LoadPartialContentForAllCollections(List<long> argVariantIdList)
    {
        foreach (var collection in GetAllCollections(false, true))
        {
            LoadPartialContentForCollection(collection, argVariantIdList);
        }
    }

    /// <summary>
    /// First attempts to load data specified in the passed in parameters for the specified collection. 
    /// Will attempt to load metadata for the image, that is tags and markers. Even if a variant only nee
    /// ds setting info for, those won't be loaded,
    /// since there is no base settings so those settings must be present on the image.
    /// </summary>
    /// <param name="argCollection"></param>
    /// <param name="argVariantIdList"></param>
    protected void LoadPartialContentForCollection(ICollection argCollection, List<long> argVariantIdList)
    {
        // Children are handled before their parent, depth first.
        foreach (var child in argCollection.Collections.NoNulls())
        {
            LoadPartialContentForCollection(child, argVariantIdList);
        }
        // If a collection exists only in memory, we should not attempt load - that will just slow down the load
        // If it has been loaded already, certain data is already loaded an would be overwritten, and the loaded variants in the loaded collection 
        // would not be updated with the new variants into the collection, and although the stacks would in most cases be correct, it would give 
         // incorrect info when eg. determineing stack count.
        if (!argCollection.LoadedFromDatabase)
        {
            documentPersistency?.LoadPartialContentForCollection(argCollection as Collection, argVariantIdList, CancellationToken.None);
        }
    }


    /// <summary>
    /// Gets the list of ImageIds for the to be created project collection for the image dataload for PP. 
    /// </summary>
    /// <param name="argProjectId">The project collection id</param>
    [NotNull]
    public IList<long> GetImagesIdsForProjectCollection(long argProjectId)
    {
        return documentPersistency?.FetchImagesIdsForProjectCollection(argProjectId) ?? new List<long>();
    }

    public void InsertOrUpdateCollectionToDBWithoutInsertingStacks(ICollection argCollection)
    {
        documentPersistency?.InsertCollectionToDBInstant(argCollection, true);
    }

    public void Handle(SyncEligibilityCheckPassedMessage _)
    {
        // Only the first passing check creates a manager; later messages are ignored.
        if (m_syncCoreDocumentManager != null)
            return;

        CreateSyncCoreDocumentManager();
    }

    private void CreateSyncCoreDocumentManager()
    {
        m_syncCoreDocumentManager = m_syncCoreDocumentManagerFactory(this);

        // Creation is announced only when the factory actually returned a manager.
        if (m_syncCoreDocumentManager is null)
            return;

        MessageBus.Post(new SyncCoreDocumentManagerCreatedMessage());
    }
}
