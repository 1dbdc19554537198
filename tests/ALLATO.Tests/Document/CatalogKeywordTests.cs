/*
 * Creates a catalog on disk through DocumentFactory, adds an image whose variant gets keywords,
 * persists the catalog and reopens it. The keywords must survive, and the persistence service's
 * keyword search must match each level of a keyword path. A removed keyword must stay gone through
 * repeated persist and reopen cycles. One Host object fills every provider slot DocumentFactory
 * asks for, with empty methods and null providers.
 */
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
using ALLATO.Core.Utilities;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;
using IAsyncOperationProgressHandlerArgs = ALLATO.Core.UndoSupport.IAsyncOperationProgressHandlerArgs;

namespace ALLATO.Tests.Document;

/// <summary>
/// Keywords stored per variant: a catalog variant's keywords come back after the catalog is
/// persisted and reopened. The host's parts are the small stand-ins below.
/// </summary>
public class CatalogKeywordTests : IDisposable
{
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "document4-" + Guid.NewGuid().ToString("N"));
    private readonly Host m_host = new Host();

    public CatalogKeywordTests() => Directory.CreateDirectory(m_folder);

    public void Dispose()
    {
        SQLiteConnection.ClearAllPools();
        // The delete is best effort: an IOException from a file still held open is ignored.
        try { Directory.Delete(m_folder, true); } catch (IOException) { }
    }

    private sealed class Host : IDocumentContentProvider, IImageFileSystemOperationsProvider, IAppSettingsProvider, IImageMetadataHandler,
        IProgressUpdate, IErrorWhenManuallySorting, ISessionFoldersAppSettingsBridge
    {
        public IDestinationDocumentManager DestinationDocumentManager => null;
        public string DocumentName => "Tests";
        public AuthorInfo VersionInfo { get; } = new AuthorInfo("tests", "Tests");
        /// <summary>
        /// Returns itself, so metadata sync calls land on the empty methods below.
        /// </summary>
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

    /// <summary>
    /// Replaced on each Open, so searches after a reopen query the service of the newest document.
    /// </summary>
    private PersistenceService m_service;

    /// <summary>
    /// Builds a fresh PersistenceService and creates the catalog with Host in every provider slot,
    /// engine9 for new variants and empty value dictionaries. It then loads the catalog and waits
    /// up to 30 seconds for collections to load.
    /// </summary>
    private ICatalogDocument Open(string argPath)
    {
        m_service = new PersistenceService(m_host.VersionInfo);
        var catalog = (ICatalogDocument)DocumentFactory.CreateDocument(argPath, m_host, BriviVelDocumentType.Catalog, m_host, FileSystemFactory.CreateWithoutNotifications(),
            DocumentFactory.CreationFlags.None, false, m_host, m_host, m_host.VersionInfo,
            new CreateVariantParameters(() => CoProcessingEngine.engine9, () => false, (v, p) => { }, () => new Dictionary<string, float>()),
            m_host, d => null, m_service, m_host, new DocumentMigrationExtraData(new Dictionary<string, float>()), m_host);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        // SpinUntil returns false on timeout, and the assert turns that into a test failure.
        Assert.True(SpinWait.SpinUntil(() => catalog.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        return catalog;
    }

    [Fact]
    public void ACatalogVariantKeepsItsKeywordsAfterReopening()
    {
        string path = Path.Combine(m_folder, "Keywords.cocatalogdb");
        string file = Path.Combine(m_folder, "k.png");
        using (var bitmap = new Bitmap(30, 20))
            bitmap.Save(file, ImageFormat.Png);

        var catalog = Open(path);
        var image = catalog.CreateIImage(file, false);
        catalog.CreateVariantForImageIfNoVariantsInserted(image);
        Assert.True(catalog.InjectImage(image));
        // The pipe separates levels of a keyword path.
        Assert.True(image.Variants.Single().AddKeywords(new[] { "Paris", "places|Europe" }));
        catalog.SaveDirtyImages(new[] { image });
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        // Clearing the pools after Dispose keeps the reopen from reusing a connection of the
        // disposed catalog.
        SQLiteConnection.ClearAllPools();

        var reopened = Open(path);
        // Sorted ordinally because the order of stored keywords is not asserted.
        Assert.Equal(new[] { "Paris", "places|Europe" }, reopened.GetImage(file).Variants.Single().Keywords.OrderBy(k => k, StringComparer.Ordinal));
        // The keyword search finds the variant by each level of a keyword path.
        Assert.Single(m_service.GetIdsForVariantsWithKeywords(new[] { "Europe" }));
        Assert.Single(m_service.GetIdsForVariantsWithKeywords(new[] { "places" }));

        // A keyword removed after reopening stays removed through the next two reopenings.
        var variant = reopened.GetImage(file).Variants.Single();
        Assert.True(variant.RemoveKeyword("Paris"));
        reopened.SaveDirtyImages(new[] { variant.Image });
        // The first pass persists the removal. The second persists with no change, so it checks
        // that the removed keyword does not come back.
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.PersistDocument(false));
            reopened.Dispose();
            SQLiteConnection.ClearAllPools();
            reopened = Open(path);
            Assert.Equal(new[] { "places|Europe" }, reopened.GetImage(file).Variants.Single().Keywords);
        }
        // Paris is removed from the search index too, as queried through the service of the last
        // Open.
        Assert.Empty(m_service.GetIdsForVariantsWithKeywords(new[] { "Paris" }));
        reopened.Dispose();
    }
}
