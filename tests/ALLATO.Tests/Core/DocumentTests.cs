/*
 * Drives catalog and session documents end to end: each test creates a document file under the
 * host's working folder, changes it through the model, saves it, disposes it and opens it again to
 * check what the database kept. SQLiteConnection.ClearAllPools is called between a dispose and the
 * next open, so no pooled connection still holds the file. Loading runs in the background, so the
 * tests wait on CollectionsLoaded or WaitForDocumentToCompleteCollectionLoading. Collection
 * contents are read only while a RequestPopulateContents handle is held, polling with SpinWait for
 * up to 30 seconds.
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
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Core;

/// <summary>
/// Catalogs and sessions made through DocumentFactory as the host program makes them, with the host's parts of
/// the shared test host.
/// </summary>
public class DocumentTests : DocumentHost
{
    /// <summary>
    /// Writes a blank PNG, argWidth by 20 pixels, into the images subfolder of the test folder and
    /// returns its full path; the folder is created first because Bitmap.Save does not create it.
    /// Different widths give each file different content.
    /// </summary>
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

        // CreateDocument makes the database file at once, before any save, as the next assertion
        // shows.
        var catalog = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.True(File.Exists(path));
        var album = catalog.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Picks"));
        catalog.AddCollection(album);
        foreach (var file in files)
        {
            var image = catalog.CreateIImage(file, false);
            // A variant is made before the image is injected, so that image.Variants has something
            // for the album to take.
            catalog.CreateVariantForImageIfNoVariantsInserted(image);
            Assert.True(catalog.InjectImage(image));
            album.AddVariants(image.Variants);
        }
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        // The database decides the type, whatever type the caller asks for.
        var reopened = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Session);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        using (reopened.AllImagesCollection.RequestPopulateContents())
        {
            Assert.True(SpinWait.SpinUntil(() => reopened.AllImagesCollection.Images.Count() == files.Length, TimeSpan.FromSeconds(30)));
        }
        // Names are sorted on both sides because this test does not fix the collection's order.
        Assert.Equal(files.Select(Path.GetFileName).OrderBy(n => n), reopened.AllImagesCollection.Images.Select(i => i.FileName).OrderBy(n => n));
        // GetImage looks an image up by its full path on disk.
        Assert.Equal("a.png", reopened.GetImage(files[0])?.FileName);
        // The album holds both images again.
        var picks = reopened.GetAllCollections(false, true).OfType<IAlbumCollection>().Single(c => c.Name == "Picks");
        using (picks.RequestPopulateContents())
        {
            // This wait's result is not asserted; the assertions below fail instead if the album
            // never fills.
            SpinWait.SpinUntil(() => picks.GetAllImages().Count() == files.Length, TimeSpan.FromSeconds(30));
            Assert.Equal(new[] { "a.png", "b.png" }, picks.GetAllImages().Select(i => i.FileName).OrderBy(n => n));
            // One variant per image, so two in all.
            Assert.Equal(2, picks.TotalNumberOfVariants);
            Assert.Equal(new[] { "a.png", "b.png" }, picks.GetAllVariants().Select(v => v.Image.FileName).OrderBy(n => n));
        }
        reopened.Dispose();
    }

    [Fact]
    public void ASaveThatCannotCommitLeavesTheChangesToTheNextSave()
    {
        string path = Path.Combine(m_folder, "Tests.cocatalogdb");
        var catalog = CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => catalog.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        // 42 is the value the failed save must not lose; the reopen at the end expects it.
        catalog.OutputCounter = 42;
        // Another program reads the file meanwhile, so the save can't commit.
        using (var reader = new SQLiteConnection("Data Source=" + path))
        {
            reader.Open();
            // With a deferred transaction SQLite takes no lock until the first statement, so the
            // SELECT is what places the read lock, and it holds until the transaction is disposed.
            using (var transaction = reader.BeginTransaction(true))
            using (var command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master", reader, transaction))
            {
                command.ExecuteScalar();
                // The save reports Error rather than throwing, and the same document is saved
                // again once the reader has closed.
                Assert.Equal(ModelEntitiesErrors.DbResult.Error, catalog.PersistDocument(false));
            }
        }
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        var reopened = CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        // The counter came through, so the failed save left the change for the second save.
        Assert.Equal(42, reopened.OutputCounter);
        reopened.Dispose();
    }

    [Fact]
    public void ACatalogImageDeletedGoesToTheTrashAndStaysThereAfterReopening()
    {
        string path = Path.Combine(m_folder, "Trash.cocatalogdb");
        var files = new[] { MakeImage("t1.png", 31), MakeImage("t2.png", 41) };
        var catalog = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        // Here the images are injected without variants being created first; trashing is checked
        // per image.
        var images = files.Select(f => catalog.CreateIImage(f, false)).ToList();
        Assert.All(images, i => Assert.True(catalog.InjectImage(i)));
        // Deletes only the first image, taken from the All Images collection; the remaining
        // arguments are left null and false.
        catalog.DeleteImages(new[] { images[0] }, catalog.AllImagesCollection, null, null, false, false);
        Assert.True(catalog.IsImageTrashed(images[0]));
        Assert.False(catalog.IsImageTrashed(images[1]));
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        var reopened = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        // After the reload, images are looked up again by path, since the earlier objects belong
        // to the disposed catalog.
        Assert.True(reopened.IsImageTrashed(reopened.GetImage(files[0])));
        Assert.False(reopened.IsImageTrashed(reopened.GetImage(files[1])));
        reopened.Dispose();
    }

    [Fact]
    public void CatalogKeepsItsImportAlbumAndItsStandardCollectionsOnce()
    {
        string path = Path.Combine(m_folder, "Albums.cocatalogdb");
        var catalog = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => catalog.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        // The imported collection is registered as a recent import, not added with AddCollection.
        // The names are taken before saving and serve as the expected list for each reopen.
        var album = catalog.CreateCollection<IImportedCollection>(CollectionCreationArgumentsFactory.GetParamsForIImportedCollection());
        catalog.RecentImportsCollection.AddRecentCollection(album);
        var names = catalog.GetAllCollections(false, true).Select(c => c.Name).ToList();
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        // Two rounds: the second loads what the first reopened document saved, so a load-and-save
        // that duplicated a standard collection or the import album would show here as extra names
        // or a second recent entry.
        for (int i = 0; i < 2; i++)
        {
            var reopened = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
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
    public void SessionImportedIntoACatalogBringsTheImagesOfItsCaptureFolderAndItsAlbum()
    {
        string sessionPath = Path.Combine(m_folder, "Shoot", "Shoot.cosessiondb");
        string capture = Path.Combine(m_folder, "Shoot", "Capture");
        Directory.CreateDirectory(capture);
        // The images are made in the shared images folder and moved into the session's Capture
        // folder; widths 30 and 31 keep the files distinct.
        var files = new[] { "a.png", "b.png" }.Select((n, i) => MakeImage(n, 30 + i)).Select(f => { string to = Path.Combine(capture, Path.GetFileName(f)); File.Move(f, to); return to; }).ToArray();
        var session = CreateDocument(sessionPath, BriviVelDocumentType.Session);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
        // The session's Capture location points at the folder holding both images;
        // SetStandardLocation reports success with true.
        Assert.True(((ALLATO.Core.ModelEntities.IStandardLocationsProvider)session).SetStandardLocation(new CrossPlatformPath(capture), StandardLocationType.Capture));
        // An album of both captured images.
        var captured = ((ISessionDocument)session).CaptureFolderCollection;
        var album = session.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Picks"));
        session.AddCollection(album);
        using (captured.RequestPopulateContents())
        {
            // The capture folder's variants appear only after population, so the album is filled
            // inside the handle once both exist.
            Assert.True(SpinWait.SpinUntil(() => captured.GetAllVariants().Count == files.Length, TimeSpan.FromSeconds(30)));
            album.AddVariants(captured.GetAllVariants());
        }
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.PersistDocument(false));
        session.Dispose();
        SQLiteConnection.ClearAllPools();

        string catalogPath = Path.Combine(m_folder, "Catalog", "Catalog.cocatalogdb");
        Directory.CreateDirectory(Path.GetDirectoryName(catalogPath));
        var catalog = (ICatalogDocument)CreateDocument(catalogPath, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
        // The extra migration data gets an empty dictionary; the import reads the session from its
        // file, which was saved and released above.
        catalog.ImportSession(new DocumentMigrationExtraData(new Dictionary<string, float>()), sessionPath);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
        catalog.Dispose();
        SQLiteConnection.ClearAllPools();

        var reopened = (ICatalogDocument)CreateDocument(catalogPath, BriviVelDocumentType.Catalog);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        Assert.True(SpinWait.SpinUntil(() => reopened.CollectionsLoaded, TimeSpan.FromSeconds(30)));
        foreach (var file in files)
        {
            // Each imported image must have exactly one variant after the import and the reload.
            Assert.Single(reopened.GetImage(file).Variants);
        }
        // The session's album arrives under its own name, and Single requires exactly one such
        // album.
        var picks = reopened.GetAllCollections(false, true).OfType<IAlbumCollection>().Single(c => c.Name == "Picks");
        using (picks.RequestPopulateContents())
        {
            SpinWait.SpinUntil(() => picks.GetAllImages().Count() == files.Length, TimeSpan.FromSeconds(30));
            Assert.Equal(new[] { "a.png", "b.png" }, picks.GetAllImages().Select(i => i.FileName).OrderBy(n => n));
        }
        reopened.Dispose();
    }

    [Fact]
    public void SessionIsCreatedAndReopenedAsASession()
    {
        string path = Path.Combine(m_folder, "Session", "Tests.cosessiondb");
        var folders = new[] { "Capture", "Selects" }.Select(n => Directory.CreateDirectory(Path.Combine(m_folder, "Session", n)).FullName).ToArray();

        var session = CreateDocument(path, BriviVelDocumentType.Session);
        // The file exists before LoadDocument is ever called.
        Assert.True(File.Exists(path));
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
        var locations = (ALLATO.Core.ModelEntities.IStandardLocationsProvider)session;
        Assert.True(locations.SetStandardLocation(new CrossPlatformPath(folders[0]), StandardLocationType.Capture));
        Assert.True(locations.SetStandardLocation(new CrossPlatformPath(folders[1]), StandardLocationType.Selects));
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.PersistDocument(false));
        session.Dispose();
        SQLiteConnection.ClearAllPools();

        // The cast to ISessionDocument and the next assertion check that the stored type wins over
        // the Catalog requested here.
        var reopened = (ISessionDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
        Assert.Equal(BriviVelDocumentType.Session, reopened.DocumentType);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        reopened.WaitForDocumentToCompleteCollectionLoading();
        // Its capture and selects folders are back, the capture folder listed once.
        Assert.Equal(folders, new[] { reopened.CaptureFolderCollection?.AbsoluteFileSystemPath, reopened.SelectsFolderCollection?.AbsoluteFileSystemPath });
        Assert.Single(reopened.GetAllCollections(false, true), c => c.Name == "Capture");
        // Loading it is no step of the undo history.
        Assert.False(reopened.UndoManager.CanUndo, reopened.UndoManager.TryGetUndoActionName);
        reopened.Dispose();
    }

    [Fact]
    public void ADocumentFileDeletedAfterOpeningIsMadeAnewOfTheAskedType()
    {
        string path = Path.Combine(m_folder, "Gone.cocatalogdb");
        // The document is created and disposed without LoadDocument or a save, and that is enough
        // to leave a catalog file.
        CreateDocument(path, BriviVelDocumentType.Catalog).Dispose();
        // Reopening reads (and keeps) what the file holds: a catalog.
        var reopened = CreateDocument(path, BriviVelDocumentType.Session);
        Assert.Equal(BriviVelDocumentType.Catalog, reopened.DocumentType);
        reopened.Dispose();
        SQLiteConnection.ClearAllPools();

        File.Delete(path);
        var extra = new DocumentMigrationExtraData(new Dictionary<string, float>());
        // The test waits up to 10 seconds until GetDocumentDatabaseInfo returns null for the path,
        // and only then creates the document again; the assertion fails if that never happens.
        Assert.True(SpinWait.SpinUntil(() => DocumentPersistencyHelpers.GetDocumentDatabaseInfo(path, s_author, ProgramFileSystem(), extra) == null, TimeSpan.FromSeconds(10)));
        var created = CreateDocument(path, BriviVelDocumentType.Session);
        // With no file to read, the requested type decides.
        Assert.Equal(BriviVelDocumentType.Session, created.DocumentType);
        created.Dispose();
    }

    [Fact]
    public void SessionOpenedAndClosedThreeTimesInOneRunKeepsOneVariantPerImage()
    {
        string path = Path.Combine(m_folder, "Shoot.cosessiondb");
        var files = new[] { MakeImage("a.png", 30), MakeImage("b.png", 40) };
        // SetStandardLocation is called only when loading did not bring back a capture folder, as
        // on the first run.
        for (int i = 0; i < 3; i++)
        {
            var session = (ISessionDocument)CreateDocument(path, BriviVelDocumentType.Session);
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
            session.WaitForDocumentToCompleteCollectionLoading();
            if (session.CaptureFolderCollection == null)
            {
                // The capture folder is the images folder that MakeImage writes into.
                Assert.True(((ALLATO.Core.ModelEntities.IStandardLocationsProvider)session).SetStandardLocation(new CrossPlatformPath(Path.GetDirectoryName(files[0])), StandardLocationType.Capture));
            }
            using (session.CaptureFolderCollection.RequestPopulateContents())
            {
                Assert.True(SpinWait.SpinUntil(() => session.CaptureFolderCollection.GetAllVariants().Count == files.Length, TimeSpan.FromSeconds(30)));
            }
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.PersistDocument(false));
            session.Dispose();
            SQLiteConnection.ClearAllPools();
        }
        // The variant table is counted in the database itself: two rows for two images after three
        // populate-and-save rounds.
        using (var connection = new SQLiteConnection("Data Source=" + path))
        using (var command = new SQLiteCommand("SELECT COUNT(*) FROM ZVARIANT", connection))
        {
            connection.Open();
            Assert.Equal(2L, (long)command.ExecuteScalar());
        }

        var reopened = CreateDocument(path, BriviVelDocumentType.Session);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, reopened.LoadDocument());
        reopened.WaitForDocumentToCompleteCollectionLoading();
        // The loaded model agrees: each image has a single variant.
        Assert.All(files, f => Assert.Single(reopened.GetImage(f).Variants));
        reopened.Dispose();
    }
}
