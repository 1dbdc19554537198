/*
 * Creates two pictures in a Shoot folder, references that folder from a catalog kept in a separate
 * folder, and runs folder synchronisation twice. Each run first calls
 * PreSynchronizeCatalogFolderCollection for a plan of files to import and to delete, then
 * ExecuteImportOperations with the import tests' helpers and ExternalCatalogReference as the
 * target, and waits for the import manager's ImportCompleted. Between the runs one file is deleted
 * on disk and one added; the deleted one is gathered into a missing-images album and then dropped
 * from the database by DeleteImages.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.SynchronizeFolder;
using ALLATO.Tests.Import;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// A catalog's referenced folder synchronised with the disk: its images are added in place; then one
/// file added on disk is imported, and one removed from disk is listed for deletion and gathered in the
/// folder's missing-images album.
/// </summary>
public class SynchronizeFolderTests : DocumentHost
{
    /// <summary>
    /// Saves a blank 40 by 30 JPEG at the path.
    /// </summary>
    private static void Picture(string argPath)
    {
        using var bitmap = new Bitmap(40, 30);
        bitmap.Save(argPath, ImageFormat.Jpeg);
    }

    [Fact]
    public void AFileAddedOnDiskIsImportedAndOneRemovedIsListedAsMissing()
    {
        string shoot = Path.Combine(m_folder, "Shoot");
        Directory.CreateDirectory(shoot);
        Picture(Path.Combine(shoot, "a.jpg"));
        Picture(Path.Combine(shoot, "b.jpg"));

        Directory.CreateDirectory(Path.Combine(m_folder, "Catalog"));
        var catalog = (ICatalogDocument)CreateDocument(Path.Combine(m_folder, "Catalog", "Catalog.cocatalogdb"), BriviVelDocumentType.Catalog);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
            catalog.AddCatalogReferencedFolder(shoot);
            var folder = (ICatalogFolderCollection)catalog.CatalogReferencedFolderCollections.Single();
            // AutoResetEvent resets after each successful wait, so the same event serves both
            // imports.
            var done = new AutoResetEvent(false);
            RunWorkerCompletedEventArgs completed = null;
            catalog.ImageImportManager.ImportCompleted += (s, e) => { completed = e; done.Set(); };

            var log = new UserLog();
            var first = SynchronizeFolderCore.PreSynchronizeCatalogFolderCollection(folder, false, false, log).ToList();
            // One referenced folder gives one plan entry; it lists full paths, compared here by
            // file name only.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, first.Single().ImagesToBeImported.Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(first.Single().ImagesToBeDeleted);
            // With ExternalCatalogReference the images stay where they are, so the database
            // afterwards names a.jpg and b.jpg inside Shoot.
            SynchronizeFolderCore.ExecuteImportOperations(first, new ImportIntoSessionTests.Functions(), new ImportIntoSessionTests.Settings { FromFolder = shoot, ToFolder = ImportProcess.ExternalCatalogReference }, null, ProgramFileSystem());
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Null(completed.Error);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, folder.GetImageFileNamesFromDatabase().OrderBy(n => n));

            File.Delete(Path.Combine(shoot, "a.jpg"));
            Picture(Path.Combine(shoot, "c.jpg"));
            var second = SynchronizeFolderCore.PreSynchronizeCatalogFolderCollection(folder, false, false, log).ToList();
            Assert.Equal(new[] { Path.Combine(shoot, "c.jpg") }, second.Single().ImagesToBeImported);
            // The second plan is compared by whole paths: only c.jpg is new and only a.jpg is
            // gone.
            Assert.Equal(new[] { Path.Combine(shoot, "a.jpg") }, second.Single().ImagesToBeDeleted);

            // The images gone from disk are gathered in the folder's missing-images album.
            IAlbumCollection missing = SynchronizeFolderCore.CreateMissingImagesCollection(second, false);
            SynchronizeFolderCore.PopulateMissingImagesCollection(second, missing);
            Assert.Equal(new[] { Path.Combine(shoot, "a.jpg") }, missing.GetAllImages().Select(i => i.AbsoluteFileSystemPath));
            // A second call with the same plan returns the album already made rather than a new
            // one.
            Assert.Same(missing, SynchronizeFolderCore.CreateMissingImagesCollection(second, false));

            SynchronizeFolderCore.ExecuteImportOperations(second, new ImportIntoSessionTests.Functions(), new ImportIntoSessionTests.Settings { FromFolder = shoot, ToFolder = ImportProcess.ExternalCatalogReference }, null, ProgramFileSystem());
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Null(completed.Error);
            // Importing does not remove a.jpg; its record stays until DeleteImages runs.
            Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, folder.GetImageFileNamesFromDatabase().OrderBy(n => n));

            // The image whose file is gone loses its reference.
            SynchronizeFolderCore.DeleteImages(() => { }, second);
            Assert.Equal(new[] { "b.jpg", "c.jpg" }, folder.GetImageFileNamesFromDatabase().OrderBy(n => n));
            Assert.Empty(log.Warnings);
        }
        finally
        {
            catalog.Dispose();
        }
    }

    private sealed class UserLog : IUserLog
    {
        public List<string> Warnings { get; } = new List<string>();
        /// <summary>
        /// Errors and warnings both land in Warnings, so the empty check at the end covers both.
        /// </summary>
        public bool LogError(string argDescription, string argDetails, bool argSilent = false) { Warnings.Add(argDescription); return true; }
        public bool LogInfo(string argDescription, string argDetails = null, bool argSilent = false) => true;
        public bool LogWarning(string argDescription, string argDetails, bool argSilent = false) { Warnings.Add(argDescription); return true; }
    }
}
