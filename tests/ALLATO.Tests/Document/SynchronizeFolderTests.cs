using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Components.Library;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Package;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.SynchronizeFolder;
using ALLATO.Framework.Collections;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Document;

/// <summary>
/// A catalog's referenced folder synchronised with the disk: its images are added in place; then one
/// file added on disk is imported, and one removed from disk is listed for deletion and gathered in the
/// folder's missing-images album.
/// </summary>
public class SynchronizeFolderTests : DocumentHost
{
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
            var done = new AutoResetEvent(false);
            RunWorkerCompletedEventArgs completed = null;
            catalog.ImageImportManager.ImportCompleted += (s, e) => { completed = e; done.Set(); };

            var log = new UserLog();
            var first = SynchronizeFolderCore.PreSynchronizeCatalogFolderCollection(folder, false, false, log).ToList();
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, first.Single().ImagesToBeImported.Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(first.Single().ImagesToBeDeleted);
            SynchronizeFolderCore.ExecuteImportOperations(first, new Functions(), new Settings(shoot), null, ProgramFileSystem());
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Null(completed.Error);
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, folder.GetImageFileNamesFromDatabase().OrderBy(n => n));

            File.Delete(Path.Combine(shoot, "a.jpg"));
            Picture(Path.Combine(shoot, "c.jpg"));
            var second = SynchronizeFolderCore.PreSynchronizeCatalogFolderCollection(folder, false, false, log).ToList();
            Assert.Equal(new[] { Path.Combine(shoot, "c.jpg") }, second.Single().ImagesToBeImported);
            Assert.Equal(new[] { Path.Combine(shoot, "a.jpg") }, second.Single().ImagesToBeDeleted);

            // The images gone from disk are gathered in the folder's missing-images album.
            IAlbumCollection missing = SynchronizeFolderCore.CreateMissingImagesCollection(second, false);
            SynchronizeFolderCore.PopulateMissingImagesCollection(second, missing);
            Assert.Equal(new[] { Path.Combine(shoot, "a.jpg") }, missing.GetAllImages().Select(i => i.AbsoluteFileSystemPath));
            Assert.Same(missing, SynchronizeFolderCore.CreateMissingImagesCollection(second, false));

            SynchronizeFolderCore.ExecuteImportOperations(second, new Functions(), new Settings(shoot), null, ProgramFileSystem());
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Null(completed.Error);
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
        public bool LogError(string argDescription, string argDetails, bool argSilent = false) { Warnings.Add(argDescription); return true; }
        public bool LogInfo(string argDescription, string argDetails = null, bool argSilent = false) => true;
        public bool LogWarning(string argDescription, string argDetails, bool argSilent = false) { Warnings.Add(argDescription); return true; }
    }

    private sealed class Settings : IImportSettings
    {
        private IBriviVelDocument m_document;
        public Settings(string argFolder) => FromFolder = argFolder;
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public string FromFolder { get; set; }
        public bool IncludeSubFolders { get; set; }
        public string ToFolder { get; set; } = ImportProcess.ExternalCatalogReference;
        public ImportFolderType ToFolderType { get; set; } = ImportFolderType.RegularFolder;
        public ImportToWhichAlbum ToAlbum { get; set; }
        public string BackupFolder { get; set; }
        public SubfolderCreationMethod SubfolderCreation { get; set; }
        public string SubfolderName { get; set; }
        public string TokenBasedSubfolder { get; set; }
        public string Copyright { get; set; }
        public string Caption { get; set; }
        public bool EjectSourceMedia { get; set; }
        public bool BackUpEnabled { get; set; }
        public bool AlwaysShowFromFolder { get; set; }
        public ImportOpenFolderBehaviour OpenFolderBehavior { get; set; }
        public bool AutoAdjust { get; set; }
        public CoProcessingEngine ProcessingEngineToUse => CoProcessingEngine.current;
        public PackagingOption ImportToPackage => PackagingOption.Never;
        public bool DisableDefaultLensCorrection => false;
        public SerializableDictionary<string, float> CropAspectRatios { get; } = new SerializableDictionary<string, float>();
        public bool IncludeAdjustments { get; set; }
        public string StyleUUIDs { get; set; }
        public IStyleInLibrary[] Styles { get; set; } = new IStyleInLibrary[0];
        public IBriviVelDocument GetDocument() => m_document;
        public void SetDocument(IBriviVelDocument argDocument) => m_document = argDocument;
        public DateTime ImportTime { get; set; } = DateTime.Now;
        public string BackupPath => BackupFolder;
        public bool IgnoreDuplicates { get; set; } = true;
    }

    private sealed class Functions : IImportHelperFunctionsProvider
    {
        public string RetrieveNameForImportImage(string argDestinationPath, IImage argSourceVariant, string argClipboardData) => argSourceVariant.FileNameWithoutExtension;
        public string RetrieveSubfolderPathForImportImage(IImage argSourceVariant, string argClipboardData) => string.Empty;
        public string RetrieveClipBoardDataForNamingToken() => string.Empty;
        public void SetStyle(IStyle argStyle, IVariant argVariant) { }
        public void OverrideVariantDefaults(ICoreVariant argV, IPropertySet argTarget) { }
        public void ApplyStylesOnProxyReady(IVariant argVariant, string argImageFullPath, IReadOnlyCollection<IStyleInLibrary> argStyles) { }
        public bool OverwriteWarning(string argPath) => false;
        public void AutoAdjustOnProxyReady(string argImageFullPath, AutoAdjustParameters argSettings) { }
    }
}
