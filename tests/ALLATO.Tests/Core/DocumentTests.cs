using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Components.Library;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using IAsyncOperationProgressHandlerArgs = ALLATO.Core.UndoSupport.IAsyncOperationProgressHandlerArgs;
using ALLATO.Core.Utilities;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Core;

/// <summary>
/// Catalogs and sessions made through DocumentFactory as the host program makes them: the host's
/// parts are the small stand-ins below.
/// </summary>
public class DocumentTests : IDisposable
{
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "document-" + Guid.NewGuid().ToString("N"));
    private readonly Host m_host = new Host();
    private static readonly IFileSystem s_fileSystem = FileSystemFactory.CreateWithoutNotifications();

    public DocumentTests() => Directory.CreateDirectory(m_folder);

    // A document runs its loading and saving queues on pool threads that wait for work; with the
    // pool's default minimum, the timed tests running beside these wait for a pool thread.
    static DocumentTests()
    {
        ThreadPool.GetMinThreads(out int workers, out int ports);
        ThreadPool.SetMinThreads(Math.Max(workers, 32), ports);
    }

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        try
        {
            Directory.Delete(m_folder, true);
        }
        catch (IOException)
        {
        }
    }

    private sealed class Host : IDocumentContentProvider, IImageFileSystemOperationsProvider, IAppSettingsProvider, IImageMetadataHandler,
        IProgressUpdate, IErrorWhenManuallySorting, ISessionFoldersAppSettingsBridge
    {
        public IDestinationDocumentManager DestinationDocumentManager => null;
        public string DocumentName => "Tests";
        public AuthorInfo VersionInfo { get; } = new AuthorInfo("tests", "Tests");
        public IImageMetadataHandler SyncMetadataHandler => this;
        public void DeleteImages(IBriviVelDocument argDocument, IEnumerable<IImage> argImage, PostImageOperationCallback argOperationCallback, SilentModeOptions argSilentModeOptions, bool argChangeSelection) { }
        public void MoveImages(IBriviVelDocument argDocument, IEnumerable<IImage> argImages, SilentModeOptions argSilentModeOptions, PostImageOperationCallback postImageOperationCallback,
            string destinationDirectoryAbsolutePath, bool argLabelAsTrashing, bool argChangeSelection,
            Action<IEnumerable<string>, IEnumerable<KeyValuePair<IFileSystemAtomicOperation, bool>>> argOnMoveCompleted = null) { }
        public IDefaultSortSettingsProvider DefaultSortSettingsProvider => null;
        public IPrioritizedCategoriesProvider PrioritizedCategoriesProvider => null;
        public void ReloadMetadataWithActivity(IBriviVelDocument argDocument, ICollection argCollection, IImage argImage) { }
        public void ReloadMetadataSilent(IImage argImage) { }
        public void SetTotalNumberOfItemsToReloadMetadata(IBriviVelDocument argSource, long argTotal) { }
        public void NotifyReloadMetadataDone(IBriviVelDocument argSource) { }
        public void SyncMetadataIfNeeded(IImage image) { }
        public void UpdateTrashImagesProgress(IAsyncOperationProgressHandlerArgs argArgs, bool argRestoring) { }
        public void UpdateRemoveReferencedImagesProgress(IAsyncOperationProgressHandlerArgs argProgress) { }
        public void Show() { }
        public bool SessionFoldersEnabled { get; set; }
        public bool SessionOutputHierarchyEnabled { get; set; }
    }

    private IBriviVelDocument Open(string argPath, BriviVelDocumentType argType)
    {
        return DocumentFactory.CreateDocument(argPath, m_host, argType, m_host, s_fileSystem, DocumentFactory.CreationFlags.None, false, m_host, m_host,
            m_host.VersionInfo, new CreateVariantParameters(() => CoProcessingEngine.engine9, () => false, (v, p) => { }, () => new Dictionary<string, float>()),
            m_host, d => null, new PersistenceService(m_host.VersionInfo), m_host, new DocumentMigrationExtraData(new Dictionary<string, float>()), m_host);
    }

    private string MakeImage(string argName, int argWidth)
    {
        string path = Path.Combine(m_folder, "images", argName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var bitmap = new Bitmap(argWidth, 20))
        {
            bitmap.Save(path, ImageFormat.Png);
        }
        return path;
    }

    [Fact]
    public void CatalogIsCreatedGetsImagesAndHasThemAfterReopening()
    {
        string path = Path.Combine(m_folder, "Tests.cocatalogdb");
        var files = new[] { MakeImage("a.png", 30), MakeImage("b.png", 40) };

        var catalog = (ICatalogDocument)Open(path, BriviVelDocumentType.Catalog);
        Assert.True(File.Exists(path));
        foreach (var file in files)
        {
            Assert.True(catalog.InjectImage(catalog.CreateIImage(file, false)));
        }
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        // The database decides the type, whatever type the caller asks for.
        var reopened = (ICatalogDocument)Open(path, BriviVelDocumentType.Session);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        using (reopened.AllImagesCollection.RequestPopulateContents())
        {
            Assert.True(SpinWait.SpinUntil(() => reopened.AllImagesCollection.Images.Count() == files.Length, TimeSpan.FromSeconds(30)));
        }
        Assert.Equal(files.Select(Path.GetFileName).OrderBy(n => n), reopened.AllImagesCollection.Images.Select(i => i.FileName).OrderBy(n => n));
        Assert.Equal("a.png", reopened.GetImage(files[0])?.FileName);
        reopened.Dispose();
    }

    [Fact]
    public void ACatalogImageDeletedGoesToTheTrashAndStaysThereAfterReopening()
    {
        string path = Path.Combine(m_folder, "Trash.cocatalogdb");
        var files = new[] { MakeImage("t1.png", 31), MakeImage("t2.png", 41) };
        var catalog = (ICatalogDocument)Open(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        var images = files.Select(f => catalog.CreateIImage(f, false)).ToList();
        Assert.All(images, i => Assert.True(catalog.InjectImage(i)));
        catalog.DeleteImages(new[] { images[0] }, catalog.AllImagesCollection, null, null, false, false);
        Assert.True(catalog.IsImageTrashed(images[0]));
        Assert.False(catalog.IsImageTrashed(images[1]));
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        var reopened = (ICatalogDocument)Open(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        Assert.True(reopened.IsImageTrashed(reopened.GetImage(files[0])));
        Assert.False(reopened.IsImageTrashed(reopened.GetImage(files[1])));
        reopened.Dispose();
    }

    [Fact]
    public void CatalogKeepsItsImportAlbumAndItsStandardCollectionsOnce()
    {
        string path = Path.Combine(m_folder, "Albums.cocatalogdb");
        var catalog = (ICatalogDocument)Open(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => catalog.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        var album = catalog.CreateCollection<IImportedCollection>(CollectionCreationArgumentsFactory.GetParamsForIImportedCollection());
        catalog.RecentImportsCollection.AddRecentCollection(album);
        var names = catalog.GetAllCollections(false, true).Select(c => c.Name).ToList();
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        for (int i = 0; i < 2; i++)
        {
            var reopened = (ICatalogDocument)Open(path, BriviVelDocumentType.Catalog);
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
            Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
            Assert.Equal(names, reopened.GetAllCollections(false, true).Select(c => c.Name).ToList());
            Assert.IsAssignableFrom<IImportedCollection>(Assert.Single(reopened.RecentImportsCollection.Collections));
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.PersistDocument(false));
            reopened.Dispose();
            SQLiteConnection.ClearAllPools();
        }
    }

    [Fact]
    public void SessionImportedIntoACatalogBringsTheImagesOfItsCaptureFolder()
    {
        string sessionPath = Path.Combine(m_folder, "Shoot", "Shoot.cosessiondb");
        string capture = Path.Combine(m_folder, "Shoot", "Capture");
        Directory.CreateDirectory(capture);
        var files = new[] { "a.png", "b.png" }.Select((n, i) => MakeImage(n, 30 + i)).Select(f => { string to = Path.Combine(capture, Path.GetFileName(f)); File.Move(f, to); return to; }).ToArray();
        var session = Open(sessionPath, BriviVelDocumentType.Session);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
        Assert.True(((ALLATO.Core.ModelEntities.IStandardLocationsProvider)session).SetStandardLocation(new CrossPlatformPath(capture), StandardLocationType.Capture));
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.PersistDocument(false));
        session.Dispose();
        SQLiteConnection.ClearAllPools();

        string catalogPath = Path.Combine(m_folder, "Catalog", "Catalog.cocatalogdb");
        Directory.CreateDirectory(Path.GetDirectoryName(catalogPath));
        var catalog = (ICatalogDocument)Open(catalogPath, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        catalog.ImportSession(new DocumentMigrationExtraData(new Dictionary<string, float>()), sessionPath);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        var reopened = (ICatalogDocument)Open(catalogPath, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        foreach (var file in files)
        {
            Assert.Single(reopened.GetImage(file).Variants);
        }
        reopened.Dispose();
    }

    [Fact]
    public void SessionIsCreatedAndReopenedAsASession()
    {
        string path = Path.Combine(m_folder, "Session", "Tests.cosessiondb");
        Directory.CreateDirectory(Path.GetDirectoryName(path));

        var session = Open(path, BriviVelDocumentType.Session);
        Assert.True(File.Exists(path));
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.PersistDocument(false));
        session.Dispose();
        SQLiteConnection.ClearAllPools();

        var reopened = Open(path, BriviVelDocumentType.Catalog);
        Assert.Equal(BriviVelDocumentType.Session, reopened.DocumentType);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        reopened.Dispose();
    }
}
