/*
 * Imports a saved session into a catalog or into another session through ImportSession, and checks
 * what arrives. Each test builds the session "Shoot" under the host's m_folder with
 * SavedShootSession, with one small PNG in its Capture folder. It then creates the destination
 * with CreateDocument, loads it, imports, checks the result and disposes the destination. Before a
 * document file is opened again after dispose, SQLiteConnection.ClearAllPools drops the pooled
 * connections to it.
 */
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Utilities;
using ALLATO.Tests.Document;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Import;

/// <summary>
/// A session imported into a catalog with the host's image processor: each new image takes the settings
/// that the session keeps beside its file.
/// </summary>
public class SessionImportProcessorTests : DocumentHost
{
    [Fact]
    public void SessionImportedIntoACatalogGivesItsImagesTheSessionsSettings()
    {
        // The Capture folder of the session to be saved, holding one 30 by 20 PNG.
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Shoot", "Capture")).FullName;
        string file = Path.Combine(capture, "a.png");
        using (var bitmap = new Bitmap(30, 20)) bitmap.Save(file, ImageFormat.Png);
        // The session's settings file beside the image: two variants, the second rated.
        var settings = ALLATO.Core.Image.CreateTemporary(file, null);
        settings.LoadSettings();
        settings.CreateCoreVariant(CoProcessingEngine.current);
        settings.CreateCoreVariant(CoProcessingEngine.current).Rating = 4;
        ImagePersistency.WriteToFile(settings, "test");

        string sessionPath = SavedShootSession(capture);

        string catalogPath = Path.Combine(Directory.CreateDirectory(Path.Combine(m_folder, "Catalog")).FullName, "Catalog.cocatalogdb");
        var catalog = CreateDocument(catalogPath, BriviVelDocumentType.Catalog);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
            catalog.ImportSession(new DocumentMigrationExtraData(new Dictionary<string, float>()), sessionPath,
                argImageProcessor: new SessionImportImageProcessor(new ImportIntoSessionTests.Functions(), CoProcessingEngine.current));
            var image = catalog.GetImage(file);
            // Ratings in variant order: the first variant was left unrated, so 0, and the second
            // carries the 4 set above.
            Assert.Equal(new[] { 0, 4 }, image.Variants.Select(v => v.Rating).ToArray());
            // The source file name is kept without its extension: "a" for a.png.
            Assert.Equal("a", ((ICoreImage)image).SourceFilename);
            // The catalog is persisted before it is disposed, so reopening it shows what reached
            // the file.
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        }
        finally
        {
            catalog.Dispose();
        }
        // Releases the pooled connections to the catalog file before it is opened again.
        SQLiteConnection.ClearAllPools();
        var reopened = CreateDocument(catalogPath, BriviVelDocumentType.Catalog);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
            // The same ratings after reopening show they were written to the catalog, not only
            // held in memory.
            Assert.Equal(new[] { 0, 4 }, reopened.GetImage(file).Variants.Select(v => v.Rating).ToArray());
        }
        finally
        {
            reopened.Dispose();
        }
    }

    [Fact]
    public void SessionImportedIntoASessionIsAskedNothingAboutItsFoldersThatExist()
    {
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Shoot", "Capture")).FullName;
        using (var bitmap = new Bitmap(30, 20)) bitmap.Save(Path.Combine(capture, "a.png"), ImageFormat.Png);
        string sessionPath = SavedShootSession(capture);

        var destination = CreateDocument(Path.Combine(Directory.CreateDirectory(Path.Combine(m_folder, "Other")).FullName, "Other.cosessiondb"), BriviVelDocumentType.Session);
        // The resolver records every folder it is told is missing; since the Capture folder
        // exists, none should be reported.
        var resolver = new MissingFolders();
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, destination.LoadDocument());
            destination.ImportSession(new DocumentMigrationExtraData(new Dictionary<string, float>()), sessionPath, argConflictResolver: resolver);
            // An empty Asked means FolderMissing was never called; the other callbacks answer
            // Ignore without recording anything.
            Assert.Empty(resolver.Asked);
        }
        finally
        {
            destination.Dispose();
        }
    }

    [Fact]
    public void SessionImportedIntoASessionBringsItsAlbumWithItsImages()
    {
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Shoot", "Capture")).FullName;
        using (var bitmap = new Bitmap(30, 20)) bitmap.Save(Path.Combine(capture, "a.png"), ImageFormat.Png);
        string sessionPath = SavedShootSession(capture, "Picks");

        var destination = CreateDocument(Path.Combine(Directory.CreateDirectory(Path.Combine(m_folder, "Other")).FullName, "Other.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, destination.LoadDocument());
            destination.ImportSession(new DocumentMigrationExtraData(new Dictionary<string, float>()), sessionPath);
            // The imported album is found by name among the destination's collections; Single also
            // fails if there are two.
            var picks = destination.GetAllCollections(false, true).OfType<IAlbumCollection>().Single(c => c.Name == "Picks");
            using (picks.RequestPopulateContents())
                Assert.True(SpinWait.SpinUntil(() => picks.GetAllVariants().Count == 1, TimeSpan.FromSeconds(10)));
        }
        finally
        {
            destination.Dispose();
        }
    }

    /// <summary>The session "Shoot" saved with the given folder as its Capture folder (and an album of its images
    /// when named); returns its path.</summary>
    private string SavedShootSession(string capture, string argAlbum = null)
    {
        // The session file sits in Shoot, beside the Capture folder set below.
        string sessionPath = Path.Combine(m_folder, "Shoot", "Shoot.cosessiondb");
        var session = CreateDocument(sessionPath, BriviVelDocumentType.Session);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
        // Sets the given folder as the session's Capture location; the call must report success.
        Assert.True(((ALLATO.Core.ModelEntities.IStandardLocationsProvider)session).SetStandardLocation(new CrossPlatformPath(capture), StandardLocationType.Capture));
        if (argAlbum != null)
        {
            var captured = ((ISessionDocument)session).CaptureFolderCollection;
            // The album is created and added to the session before it is given any images.
            var album = session.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection(argAlbum));
            session.AddCollection(album);
            using (captured.RequestPopulateContents())
            {
                // Waits up to 30 seconds for the Capture folder to list its one image, then puts
                // every listed variant into the album.
                Assert.True(SpinWait.SpinUntil(() => captured.GetAllVariants().Count == 1, TimeSpan.FromSeconds(30)));
                album.AddVariants(captured.GetAllVariants());
            }
        }
        // The session is persisted, disposed and its pooled connections released, so the import
        // can open the file afresh.
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.PersistDocument(false));
        session.Dispose();
        SQLiteConnection.ClearAllPools();
        return sessionPath;
    }

    /// <summary>The user's answers to the import's questions: every folder reported missing is ignored.</summary>
    private sealed class MissingFolders : ISessionImportConflictResolver
    {
        /// <summary>
        /// Paths passed to FolderMissing, in call order.
        /// </summary>
        public readonly List<string> Asked = new List<string>();
        public void FolderPathUnresolved(string displayPath, SessionImportConflictDescriptor descriptor) => descriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore);
        public void FolderMissing(string folderAbsolutePath, SessionImportConflictDescriptor descriptor)
        {
            Asked.Add(folderAbsolutePath);
            descriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore);
        }
        public void ImagePathUnresolved(string imageDisplayPath, SessionImportConflictDescriptor descriptor) => descriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore);
        public void ImageMissing(string imageFileAbsolutePath, SessionImportConflictDescriptor descriptor) => descriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore);
        public void ImageDuplicate(string imagePath, IImage presentImage, SessionImportConflictDescriptor descriptor) => descriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore);
    }
}
