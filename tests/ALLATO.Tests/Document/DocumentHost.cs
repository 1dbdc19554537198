using System.Collections.Specialized;
using System.Data.SQLite;
using ALLATO.Core;
using ALLATO.Core.Components.Library;
using ALLATO.Core.Filters;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.Utilities;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Tests.Document;

/// <summary>
/// The host program's pieces a document is opened with (as the window program hands them in), and a
/// test folder that goes away with the test.
/// </summary>
public abstract class DocumentHost : IDisposable
{
    protected readonly string m_folder = Path.Combine(Path.GetTempPath(), "docjobs-" + Guid.NewGuid().ToString("N"));

    protected DocumentHost() => Directory.CreateDirectory(m_folder);

    // A document runs its loading and saving queues on pool threads that wait for work; with the
    // pool's default minimum, the timed tests running beside these wait for a pool thread.
    static DocumentHost()
    {
        ThreadPool.GetMinThreads(out int workers, out int ports);
        ThreadPool.SetMinThreads(Math.Max(workers, 32), ports);
    }

    public virtual void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        try { Directory.Delete(m_folder, true); } catch (IOException) { }
    }

    protected static readonly AuthorInfo s_author = new AuthorInfo("tests", "Tests");

    private static readonly object s_fileSystemLock = new object();

    /// <summary>The program's file system, set up once as the host does at start.</summary>
    protected static IFileSystem ProgramFileSystem()
    {
        lock (s_fileSystemLock)
        {
            if (FileSystemProvider.FileSystem == null)
            {
                FileSystemProvider.Initialize(new IntPtr(1), 0x8000);
            }
            return FileSystemProvider.FileSystem;
        }
    }

    /// <summary>Creates or opens the session (a .cosessiondb path) or catalog at <paramref name="argPath"/>, whose search
    /// statistics count the host's prioritized categories; the program's file system unless another is given.</summary>
    protected static IBriviVelDocument CreateDocument(string argPath, BriviVelDocumentType argType,
        Func<IBriviVelDocument, ALLATO.Core.Sync.Interfaces.ISyncCoreDocumentManager> argSyncManagerFactory = null,
        FilterCategoryType[] argPrioritizedCategories = null, IFileSystem argFileSystem = null) =>
        DocumentFactory.CreateDocument(argPath, new ContentProvider(Path.GetFileNameWithoutExtension(argPath)), argType,
            new Operations(), argFileSystem ?? ProgramFileSystem(), DocumentFactory.CreationFlags.None, false,
            new AppSettings { PrioritizedCategories = argPrioritizedCategories ?? new FilterCategoryType[0] }, new MetadataHandler(), s_author,
            new CreateVariantParameters(() => CoProcessingEngine.current, () => false, (v, p) => { }, () => new Dictionary<string, float>()),
            new Progress(), argSyncManagerFactory ?? (d => null), new PersistenceService(s_author), new NoSortError(),
            new DocumentMigrationExtraData(new Dictionary<string, float>()), new FoldersBridge());

    /// <summary>
    /// A favourite folder of the test folder holding one image named after it, added to the document and filled
    /// (one image per folder: the folder fill's workers race on the database with several).
    /// </summary>
    protected IFolderCollection AddFavouriteWithOneImage(IBriviVelDocument argDocument, string argName, string argExtension = ".jpg")
    {
        string folder = Path.Combine(m_folder, argName);
        Directory.CreateDirectory(folder);
        using (var bitmap = new System.Drawing.Bitmap(40, 30))
        {
            bitmap.Save(Path.Combine(folder, argName + argExtension), argExtension == ".png" ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
        }
        var favourite = argDocument.CreateCollection<IFolderCollection>(CollectionCreationArgumentsFactory.GetParamsForIFolderCollection(folder));
        argDocument.AddCollection(favourite);
        using (favourite.RequestPopulateContents())
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (favourite.GetAllVariants().Count < 1 && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
        }
        return favourite;
    }

    private sealed class ContentProvider : IDocumentContentProvider
    {
        public ContentProvider(string argName) => DocumentName = argName;
        public IDestinationDocumentManager DestinationDocumentManager => null;
        public string DocumentName { get; }
        public AuthorInfo VersionInfo => s_author;
        public IImageMetadataHandler SyncMetadataHandler { get; } = new MetadataHandler();
    }

    private sealed class Operations : IImageFileSystemOperationsProvider
    {
        public void DeleteImages(IBriviVelDocument argDocument, IEnumerable<IImage> argImage, PostImageOperationCallback argOperationCallback, SilentModeOptions argSilentModeOptions, bool argChangeSelection) { }
        public void MoveImages(IBriviVelDocument argDocument, IEnumerable<IImage> argImages, SilentModeOptions argSilentModeOptions, PostImageOperationCallback postImageOperationCallback, string destinationDirectoryAbsolutePath, bool argLabelAsTrashing, bool argChangeSelection, Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnMoveCompleted = null) { }
    }

    private sealed class AppSettings : IAppSettingsProvider, IDefaultSortSettingsProvider, IPrioritizedCategoriesProvider
    {
        public IDefaultSortSettingsProvider DefaultSortSettingsProvider => this;
        public IPrioritizedCategoriesProvider PrioritizedCategoriesProvider => this;
        public SortedOrder DefaultSortOrder => SortedOrder.filename;
        public bool DefaultSortOrderAscending => true;
        public event NotifyCollectionChangedEventHandler PrioritizedCategoriesChanged { add { } remove { } }
        public IEnumerable<FilterCategoryType> PrioritizedCategories { get; set; }
    }

    private sealed class MetadataHandler : IImageMetadataHandler
    {
        public void ReloadMetadataWithActivity(IBriviVelDocument argDocument, ICollection argCollection, IImage argImage) { }
        public void ReloadMetadataSilent(IImage argImage) { }
        public void SetTotalNumberOfItemsToReloadMetadata(IBriviVelDocument argSource, long argTotal) { }
        public void NotifyReloadMetadataDone(IBriviVelDocument argSource) { }
        public void SyncMetadataIfNeeded(IImage image) { }
    }

    private sealed class Progress : IProgressUpdate
    {
        public void UpdateTrashImagesProgress(ALLATO.Core.UndoSupport.IAsyncOperationProgressHandlerArgs argArgs, bool argRestoring) { }
        public void UpdateRemoveReferencedImagesProgress(ALLATO.Core.UndoSupport.IAsyncOperationProgressHandlerArgs argProgress) { }
    }

    private sealed class NoSortError : IErrorWhenManuallySorting
    {
        public void Show() { }
    }

    private sealed class FoldersBridge : ISessionFoldersAppSettingsBridge
    {
        public bool SessionFoldersEnabled { get; set; } = true;
        public bool SessionOutputHierarchyEnabled { get; set; }
    }
}
