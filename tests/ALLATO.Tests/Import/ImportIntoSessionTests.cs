/*
 * Copies generated JPEG, TIFF and XMP files from a folder into a session or catalog through
 * headless importers, as the host's silent import does, then checks names, counts, backups and
 * erasing. The shared Import helper builds a Settings object, lets a test change it, creates the
 * importer from it, starts the import and blocks on the ImportCompleted event until the
 * ImportResults arrive. Nested classes supply the host behaviour the importers call back into:
 * naming, picks, the target album and folder, and file services. Other tests reuse the same pieces
 * for the importer's saved picks and ratings, the duplicate check against the database, and the
 * naming of an HDR merge.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Components.Library;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Core.Utilities;
using ALLATO.Core.Filters;
using ALLATO.Core.Import;
using ALLATO.Core.Import.DuplicatesChecking;
using ALLATO.Core.Import.Persistence;
using ALLATO.Core.Import.Statistics;
using ALLATO.Core.Interfaces;
using ALLATO.Core.MultiImaging;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Package;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.Common.ImageCore;
using ALLATO.FileSystem;
using ALLATO.Framework.IO;
using ALLATO.ImageCoreWrapper.MultiImaging;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Import;

/// <summary>
/// Images imported from a folder (as a card would be) into a session or a catalog, as the host's silent import does,
/// and what is done with them next (duplicate check, HDR merge).
/// </summary>
public class ImportIntoSessionTests : DocumentHost
{
    /// <summary>
    /// Every call uses the same Session folder under m_folder, so a test opens at most one session
    /// at a time.
    /// </summary>
    private ISessionDocument OpenSession(IFileSystem argFileSystem) =>
        (ISessionDocument)CreateDocument(Path.Combine(Directory.CreateDirectory(Path.Combine(m_folder, "Session")).FullName, "Session.cosessiondb"), BriviVelDocumentType.Session, argFileSystem: argFileSystem);

    /// <summary>
    /// Creates an album named "Imported" and adds it to the document; the same album is later cast
    /// and handed to Prepare as the collection imported images go to.
    /// </summary>
    internal static IAlbumCollection Album(ISessionDocument argDocument)
    {
        var album = argDocument.CreateCollection<IAlbumCollection>(CollectionCreationArgumentsFactory.GetParamsForIAlbumCollection("Imported"));
        argDocument.AddCollection(album);
        return album;
    }

    /// <summary>
    /// Writes one blank 30-pixel-high JPEG per name, 40 plus the first character's code wide:
    /// "a.jpg" gives 137 pixels and "b.jpg" 138, while two names starting with the same character
    /// would give the same size. The folder is returned so calls can sit inside path expressions.
    /// </summary>
    private static string Card(string argFolder, params string[] argNames)
    {
        Directory.CreateDirectory(argFolder);
        // Each image of its own size, so no two files are alike.
        foreach (var name in argNames)
            using (var bitmap = new Bitmap(40 + name[0], 30)) bitmap.Save(Path.Combine(argFolder, name), ImageFormat.Jpeg);
        return argFolder;
    }

    [Fact]
    public void PicksAndRatingsOfTheImporterAreSavedAndRestored()
    {
        string card = Card(Path.Combine(m_folder, "card"), "a.jpg", "b.jpg");
        string stateFile = Path.Combine(m_folder, "importer.json");
        // The program's file system, which the host starts with its window (images find their file nodes through it).
        if (FileSystemProvider.FileSystem == null)
            FileSystemProvider.Initialize(new IntPtr(1), 0x0400);
        // Read after the check, so the first test in the process and any later one both use the
        // one shared instance.
        IFileSystem fs = FileSystemProvider.FileSystem;
        var document = OpenSession(fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            // Builds the importer's candidate list from the card's files in sorted order; a null
            // snapshot means a first showing, and each file must be accepted.
            IImporterTempCollection Show(LoadedImporterViewModelStateSnapshot argLastState)
            {
                var candidates = document.CreateImporterTempCollection(new MetadataProvider(argLastState));
                foreach (var file in Directory.GetFiles(card).OrderBy(f => f))
                    Assert.True(candidates.AddFileIfCanHandle(file, CoProcessingEngine.current, null, false, false, fs));
                return candidates;
            }

            // The user rates a.jpg and unpicks b.jpg; the importer saves its state.
            var shown = Show(null);
            // Single fails the test when no variant, or more than one, has that file name.
            var a = shown.GetAllVariants().Single(v => v.Image.FileName == "a.jpg");
            a.Rating = 4;
            var picks = new Picks();
            // Picks starts in exclude mode with no marks, so unpicking b.jpg marks it and leaves
            // every other image picked.
            picks.TogglePick(shown.GetAllVariants().Single(v => v.Image.FileName == "b.jpg").Image, false);
            // Saves the card folder, the picks and the collection's ratings to the JSON file; the
            // first argument is left null.
            ImporterViewModelStateSerializer.Save(null, card, picks, shown, stateFile);

            // Shown again, the card's images get their rating back and the picks are as they were.
            var last = new LoadedImporterViewModelStateSnapshot(card, stateFile);
            var again = Show(last);
            Assert.Equal(4, again.GetAllVariants().Single(v => v.Image.FileName == "a.jpg").Rating);
            // b.jpg was never rated, so its rating is expected to come back as 0.
            Assert.Equal(0, again.GetAllVariants().Single(v => v.Image.FileName == "b.jpg").Rating);
            var restored = new Picks();
            // The saved picks are loaded into a fresh Picks; the asserts then expect a.jpg picked
            // and b.jpg not.
            last.LoadLastPickedState(restored);
            Assert.True(restored.IsPicked(again.GetAllVariants().Single(v => v.Image.FileName == "a.jpg").Image));
            Assert.False(restored.IsPicked(again.GetAllVariants().Single(v => v.Image.FileName == "b.jpg").Image));
            // State saved for another folder is not used.
            var elsewhere = new Picks();
            new LoadedImporterViewModelStateSnapshot(m_folder, stateFile).LoadLastPickedState(elsewhere);
            // IsEverythingPicked holds only for exclude mode with no marks, so the fresh Picks was
            // left untouched.
            Assert.True(elsewhere.IsEverythingPicked());
        }
        finally
        {
            // Disposed in finally so the session's database is released even when an assert fails.
            document.Dispose();
        }
    }

    /// <summary>
    /// Session form of Import: it appends a separator to the destination folder and binds Prepare
    /// to that folder and album. The cast throws if the album is not an
    /// IImportedImageConsumerCollection.
    /// </summary>
    internal static ImportResults Import(ISessionDocument argDocument, IFileSystem argFileSystem, string argFrom, string argTo, IAlbumCollection argAlbum, Action<Settings> argSettings = null) =>
        Import(argDocument, argFrom, argTo + Path.DirectorySeparatorChar, s => new HeadlessImportIntoSession(argDocument, argFileSystem, s, new Functions(), new Prepare(argTo, (IImportedImageConsumerCollection)argAlbum)), argSettings);

    /// <summary>
    /// Runs one import and waits for its result. The files are passed in ordinal name order, so
    /// "a.jpg", "a.tif" and "a.xmp" come in that sequence. The call fails if the importer does not
    /// start, if completion takes more than 30 seconds, or if the completion carries an error.
    /// </summary>
    internal static ImportResults Import(IBriviVelDocument argDocument, string argFrom, string argToFolder, Func<Settings, IHeadlessImporter> argImporter, Action<Settings> argSettings = null)
    {
        var settings = new Settings { FromFolder = argFrom, ToFolder = argToFolder };
        // The tweak runs before the document is set and before the importer is built, so the
        // importer sees the changed values.
        argSettings?.Invoke(settings);
        settings.SetDocument(argDocument);
        var importer = argImporter(settings);
        var done = new ManualResetEventSlim();
        RunWorkerCompletedEventArgs completed = null;
        // Stores the completion arguments before signalling, so whoever wakes from the wait finds
        // them set; it runs on whichever thread raises the event.
        RunWorkerCompletedEventHandler handler = (s, e) => { completed = e; done.Set(); };
        // Subscribed before the import starts, so a completion that comes quickly is not missed.
        argDocument.ImageImportManager.ImportCompleted += handler;
        try
        {
            Assert.True(importer.PerformSilentImport(Directory.GetFiles(argFrom).OrderBy(f => f, StringComparer.Ordinal).ToList(), false, null));
            // A timed-out wait returns false and fails the test instead of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            // Detached even on failure, so a later Import on the same document does not also fire
            // this closure.
            argDocument.ImageImportManager.ImportCompleted -= handler;
        }
        // completed is not null here, because the wait only succeeds after the handler has
        // assigned it.
        Assert.Null(completed.Error);
        return (ImportResults)completed.Result;
    }

    [Fact]
    public void CandidatesAlreadyInTheSessionAreFoundAsDuplicates()
    {
        string card = Card(Path.Combine(m_folder, "card"), "a.jpg", "b.jpg");
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Session", "Capture")).FullName;
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var document = OpenSession(fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            Assert.Equal(2, Import(document, fs, card, capture, Album(document)).ImagesCopied);
            // The session writes its imported images' records (with their file sizes) on its saving thread.
            document.WaitForDirtyImageSaving();
            // The records are persisted so the duplicate check's database query sees both imported
            // images.
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.PersistDocument(false));

            // A second card: a copy of a.jpg under another name, and a new image.
            string second = Card(Path.Combine(m_folder, "second"), "d.jpg");
            File.Copy(Path.Combine(card, "a.jpg"), Path.Combine(second, "a-copy.jpg"));
            // The manager asks the document's database, through the passed method, which of the
            // given files it already holds.
            var check = new DuplicatesCheckManager(document.CheckAndFetchDuplicatesFromDB);
            var fresh = check.CheckIfNoDuplicateExists(Directory.GetFiles(second).OrderBy(f => f).ToList(), CancellationToken.None);

            // a-copy.jpg has the same bytes as the imported a.jpg, so it is dropped despite its
            // new name; d.jpg, 140 pixels wide (40 plus 100), matches nothing and is the only file
            // left.
            Assert.Equal(new[] { Path.Combine(second, "d.jpg") }, fresh);
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ImagesOfAFolderAreCopiedIntoTheSession()
    {
        string card = Card(Path.Combine(m_folder, "card"), "a.jpg", "b.jpg", "c.jpg");
        string capture = Path.Combine(m_folder, "Session", "Capture");
        Directory.CreateDirectory(capture);

        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var document = OpenSession(fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = Album(document);
            // With a backup copy of each image.
            string backup = Path.Combine(m_folder, "backup");
            // The backup folder is not created beforehand, so the import makes it.
            Assert.Equal(3, Import(document, fs, card, capture, album, s => { s.BackUpEnabled = true; s.BackupFolder = backup; }).ImagesCopied);
            // Functions keeps each source name, so the first import writes the card's names
            // unchanged.
            Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, Directory.GetFiles(capture).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(3, album.TotalNumberOfImages);

            // The same card again: the copies take free names beside the first ones.
            Assert.Equal(3, Import(document, fs, card, capture, album).ImagesCopied);
            // Ordinal order puts "a.jpg" before "a_1.jpg" because '.' (46) sorts before '_' (95),
            // and "a_1.jpg" before "b.jpg" because 'a' sorts before 'b'.
            Assert.Equal(new[] { "a.jpg", "a_1.jpg", "b.jpg", "b_1.jpg", "c.jpg", "c_1.jpg" }, Directory.GetFiles(capture).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));

            // A folder with no image in it imports nothing.
            string notes = Path.Combine(m_folder, "notes");
            Directory.CreateDirectory(notes);
            File.WriteAllText(Path.Combine(notes, "readme.txt"), "no image");
            // readme.txt is not an image, so nothing is copied and the capture folder and album
            // keep their six images each.
            Assert.Equal(0, Import(document, fs, notes, capture, album).ImagesCopied);
            Assert.Equal(6, Directory.GetFiles(capture).Length);
            Assert.Equal(6, album.TotalNumberOfImages);
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ARawAndItsJpegAreImportedTogetherWithTheRawsSidecar()
    {
        // A card with a "raw" (a TIFF: the stand-in engine reads no raw format), its JPEG and the raw's XMP side car;
        // in name order the two images are next to each other and go as one pair.
        string card = Card(Path.Combine(m_folder, "card"), "a.jpg");
        // The TIFF has the same base name as the JPEG, so both sort next to each other and are
        // imported as a pair.
        using (var bitmap = new Bitmap(50, 20)) bitmap.Save(Path.Combine(card, "a.tif"), ImageFormat.Tiff);
        // A minimal empty XMP packet is enough to count as the raw's side car.
        File.WriteAllText(Path.Combine(card, "a.xmp"), "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"/>");
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Session", "Capture")).FullName;
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var document = OpenSession(fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = Album(document);
            // Only the two images count as copied; the XMP is copied too, as the next line shows,
            // but it is not counted.
            Assert.Equal(2, Import(document, fs, card, capture, album).ImagesCopied);
            Assert.Equal(new[] { "a.jpg", "a.tif", "a.xmp" }, Directory.GetFiles(capture).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(2, album.TotalNumberOfImages);

            // Imported again, the raw takes a free name and its side car follows that name.
            Assert.Equal(2, Import(document, fs, card, capture, album).ImagesCopied);
            // Both images of the pair and the side car take the same "_1" suffix, so the XMP still
            // matches its raw.
            Assert.Equal(new[] { "a.jpg", "a.tif", "a.xmp", "a_1.jpg", "a_1.tif", "a_1.xmp" }, Directory.GetFiles(capture).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ImagesCopiedFromACardAreErasedFromItWhenAsked()
    {
        // A card holds its images under DCIM at the root of its drive; the test makes only what is not there yet.
        string dcim = Path.Combine(Directory.GetDirectoryRoot(m_folder), "DCIM");
        // Records whether DCIM was missing, so the cleanup deletes it only if this test made it
        // and leaves an existing one alone.
        bool madeDcim = !Directory.Exists(dcim);
        // A unique subfolder, so files already under an existing DCIM are never touched.
        string card = Path.Combine(dcim, "import-" + Guid.NewGuid().ToString("N"));
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Session", "Capture")).FullName;
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var document = OpenSession(fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = Album(document);
            // The factory ignores the destination passed to Import; the files go to capture
            // through Prepare.
            Func<Settings, IHeadlessImporter> erasing = s => new ImportAndErase(document, fs, s, new Prepare(capture, (IImportedImageConsumerCollection)album));
            // From a folder of a drive with no DCIM at its root nothing is erased.
            if (madeDcim)
            {
                // DCIM is still missing at this point, because the Card call below is what creates
                // it.
                string folder = Card(Path.Combine(m_folder, "folder"), "c.jpg");
                // This import uses the same erasing importer, and the check below expects the
                // source file to still be there.
                Assert.Equal(1, Import(document, folder, capture + Path.DirectorySeparatorChar, erasing).ImagesCopied);
                Assert.True(File.Exists(Path.Combine(folder, "c.jpg")));
            }

            // A raw (a TIFF for the stand-in engine) with its JPEG and XMP side car, and one more JPEG.
            Card(card, "a.jpg", "b.jpg");
            using (var bitmap = new Bitmap(50, 20)) bitmap.Save(Path.Combine(card, "a.tif"), ImageFormat.Tiff);
            File.WriteAllText(Path.Combine(card, "a.xmp"), "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"/>");
            // The card holds four files: a.jpg, a.tif, a.xmp and b.jpg.
            var results = Import(document, card, capture + Path.DirectorySeparatorChar, erasing);
            // The three images count as copied; the side car does not.
            Assert.Equal(3, results.ImagesCopied);
            Assert.Equal(0, results.DeletesFailed);
            // Superset is used because capture may also hold c.jpg from the branch above.
            Assert.Superset(new HashSet<string> { "a.jpg", "a.tif", "a.xmp", "b.jpg" }, new HashSet<string>(Directory.GetFiles(capture).Select(Path.GetFileName)));
            // The card is left empty, so the side car was erased along with the images.
            Assert.Empty(Directory.GetFiles(card));
        }
        finally
        {
            document.Dispose();
            // Removes the card folder even after a failed assert.
            if (Directory.Exists(card)) Directory.Delete(card, true);
            // A non-recursive delete, so it succeeds only once the card folder above has been
            // removed.
            if (madeDcim && Directory.Exists(dcim)) Directory.Delete(dcim);
        }
    }

    /// <summary>The host's import by copy with "erase the images from the card" chosen.</summary>
    private sealed class ImportAndErase : HeadlessImportIntoSession
    {
        /// <summary>
        /// Passes a fresh Functions and the given Prepare to the session importer.
        /// </summary>
        public ImportAndErase(ISessionDocument argDocument, IFileSystem argFileSystem, Settings argSettings, IImportPrepareSessionHelper argPrepare)
            : base(argDocument, argFileSystem, argSettings, new Functions(), argPrepare) { }

        /// <summary>
        /// Rebuilds the base arguments, keeping their settings, file system, functions provider and
        /// recent-import collection. It uses the given file list, an ImportByCopySettings built
        /// with true, and null for the other slots.
        /// </summary>
        public override ImportArgs CreateImportArgsForDocument(IList<string> argFiles, string argImportToPath = "")
        {
            var args = base.CreateImportArgsForDocument(argFiles, argImportToPath);
            return new ImportArgs(null, args.Settings, argFiles, args.FileSystem, args.FunctionsProvider, new ImportByCopySettings(true), null, null, null, args.RecentImportCollection);
        }
    }

    [Fact]
    public void SettingsOfTheImagesComeAlongWhenImportedWithTheirAdjustments()
    {
        // A session's images, one of them rated, are imported into another session with their adjustments.
        string card = Card(Path.Combine(m_folder, "card"), "a.jpg", "b.jpg");
        string capture = Path.Combine(m_folder, "Session", "Capture");
        Directory.CreateDirectory(capture);
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var document = OpenSession(fs);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
        Import(document, fs, card, capture, Album(document));
        var image = document.GetImage(Path.Combine(capture, "a.jpg"));
        // Only a.jpg is rated, so b.jpg shows whether an unrated image stays at 0.
        image.Variants.First().Rating = 3;
        // Saved before dispose, so the rating is in the first session's database when the second
        // session reads it.
        document.SaveDirtyImages(new[] { image });
        document.Dispose();
        // Closes pooled SQLite connections, so the first session's file is no longer held open
        // when the next document opens.
        SQLiteConnection.ClearAllPools();

        string other = Directory.CreateDirectory(Path.Combine(m_folder, "Other", "Capture")).FullName;
        document = (ISessionDocument)CreateDocument(Path.Combine(m_folder, "Other", "Other.cosessiondb"), BriviVelDocumentType.Session, argFileSystem: fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            // The first session's capture folder is the source, and IncludeAdjustments asks for
            // the images' settings to come along.
            Assert.Equal(2, Import(document, fs, capture, other, Album(document), s => s.IncludeAdjustments = true).ImagesCopied);
            // The rating of 3 set in the first session arrives with the copy.
            Assert.Equal(3, document.GetImage(Path.Combine(other, "a.jpg")).Variants.First().Rating);
            Assert.Equal(0, document.GetImage(Path.Combine(other, "b.jpg")).Variants.First().Rating);
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void ImagesOfAFolderAreCopiedOrReferencedIntoTheCatalog()
    {
        string card = Card(Path.Combine(m_folder, "card"), "a.jpg", "b.jpg", "c.jpg");
        string second = Card(Path.Combine(m_folder, "second"), "d.jpg");
        string path = Path.Combine(m_folder, "Catalog", "Catalog.cocatalogdb");
        // The originals folder is created up front, and its full path is used below to tell copies
        // from references.
        string originals = Directory.CreateDirectory(CatalogFolderPaths.OriginalsDirectory(Path.GetDirectoryName(path))).FullName;
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();

        var document = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog, argFileSystem: fs);
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
        // Into the catalog's own folder, as the host's import into the catalog asks for it.
        Assert.Equal(3, Import(document, card, CatalogFileLocationsProvider.InternalCatalogRootPath, s => new HeadlessImportIntoCatalog(document, fs, s, new Functions())).ImagesCopied);
        // By reference the image stays where it is.
        Import(document, second, ImportProcess.ExternalCatalogReference, s => new HeadlessImportIntoCatalog(document, fs, s, new Functions()));
        // Persisted before dispose, so reopening the catalog reads both imports from its file.
        Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.PersistDocument(false));
        document.Dispose();
        // Closes pooled connections, so the reopened catalog starts from the file alone.
        SQLiteConnection.ClearAllPools();

        // Reopened, the catalog holds the three copies (in its originals folder) and the referenced image.
        document = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog, argFileSystem: fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            // Run on a pool thread so that a load that never finishes is cut off by the 30-second
            // wait.
            Assert.True(Task.Run(() => document.WaitForDocumentToCompleteCollectionLoading()).Wait(TimeSpan.FromSeconds(30)));
            // The images are counted while the populate request is held, and the loop waits until
            // all four are listed: three copies and one reference.
            using (document.AllImagesCollection.RequestPopulateContents())
                Assert.True(SpinWait.SpinUntil(() => document.AllImagesCollection.Images.Count() == 4, TimeSpan.FromSeconds(30)));
            var paths = document.AllImagesCollection.Images.Select(i => i.AbsoluteFileSystemPath).ToList();
            // The prefix includes the separator, so a sibling folder whose name merely starts the
            // same is not matched; File.Exists confirms each copy is on disk.
            Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" },
                paths.Where(p => p.StartsWith(originals + Path.DirectorySeparatorChar) && File.Exists(p)).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains(Path.Combine(second, "d.jpg"), paths);
            // A reference import leaves the source folder with its single file and writes nothing
            // into it.
            Assert.Single(Directory.GetFiles(second));
        }
        finally
        {
            document.Dispose();
        }
    }

    [Fact]
    public void AnHdrMergeOfImportedImagesIsNamedPastTheExistingMergesAndLeavesNoPartialFile()
    {
        string card = Card(Path.Combine(m_folder, "card"), "IMG_1.jpg", "IMG_2.jpg");
        string capture = Path.Combine(m_folder, "Session", "Capture");
        Directory.CreateDirectory(capture);
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var document = OpenSession(fs);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            Import(document, fs, card, capture, Album(document));
            // Empty files stand for earlier merges; the numbered one, HDR3, is the highest number
            // already used.
            File.WriteAllText(Path.Combine(capture, "IMG_2_HDR.dng"), "");
            // With HDR3 taken, the next merge is expected to be numbered 4.
            File.WriteAllText(Path.Combine(capture, "IMG_2_HDR3.dng"), "");
            var variants = new[] { "IMG_1.jpg", "IMG_2.jpg" }.Select(n => document.GetImage(Path.Combine(capture, n)).Variants.First()).ToList();
            var files = new OutputFiles();
            var errors = new List<string>();

            // The engine's stand-in merges nothing, so the merger removes what it may have begun to write.
            ImageCore.StaticInit();
            // Each error is collected as "file message"; IMG_1's variant goes first and both
            // variants form the set.
            new HdrMerger(files, (f, e) => errors.Add(f + " " + e), n => true, v => { })
                .MergeHdr(variants[0], variants, document, new HdrMergeSettings(), () => { }, (d, c, i) => { });

            // Deleting the unfinished output is not reported as an error.
            Assert.Empty(errors);
            // The merge is named from IMG_2 and numbered one past the highest existing merge, 3,
            // so it becomes IMG_2_HDR4.dng.
            Assert.Equal(new[] { Path.Combine(capture, "IMG_2_HDR4.dng") }, files.Deleted);
        }
        finally
        {
            document.Dispose();
        }
    }

    /// <summary>The host's file services, which see a partly written merge output.</summary>
    private sealed class OutputFiles : IFileServices
    {
        /// <summary>
        /// Records each path passed to Delete instead of deleting anything.
        /// </summary>
        public readonly List<string> Deleted = new List<string>();
        public void Copy(string argSourceFileName, string argDestFileName) { }
        public void Move(string argSourceFileName, string argDestFileName) { }
        public void Delete(string argPath) => Deleted.Add(argPath);
        /// <summary>
        /// Reports every path as existing, which is how the merge output looks partly written;
        /// Copy, Move and WriteAllLines do nothing.
        /// </summary>
        public bool Exists(string argPath) => true;
        public void WriteAllLines(string argPath, IEnumerable<string> argContents) { }
    }

    /// <summary>The import dialog's settings as the host keeps them (also the folder synchronisation test's).</summary>
    internal sealed class Settings : IImportSettings
    {
        /// <summary>
        /// Set by Import through SetDocument before the importer is built.
        /// </summary>
        private IBriviVelDocument m_document;
        /// <summary>
        /// The accessors are empty, so no property change is ever raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public string FromFolder { get; set; }
        public bool IncludeSubFolders { get; set; }
        public string ToFolder { get; set; }
        /// <summary>
        /// Imports go into a regular folder unless a test says otherwise.
        /// </summary>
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
        /// <summary>
        /// The engine, the packaging option and the lens-correction flag are fixed and cannot be
        /// changed by a test.
        /// </summary>
        public CoProcessingEngine ProcessingEngineToUse => CoProcessingEngine.current;
        public PackagingOption ImportToPackage => PackagingOption.Never;
        public bool DisableDefaultLensCorrection => false;
        public SerializableDictionary<string, float> CropAspectRatios { get; } = new SerializableDictionary<string, float>();
        public bool IncludeAdjustments { get; set; }
        public string StyleUUIDs { get; set; }
        public IStyleInLibrary[] Styles { get; set; } = new IStyleInLibrary[0];
        public IBriviVelDocument GetDocument() => m_document;
        public void SetDocument(IBriviVelDocument argDocument) => m_document = argDocument;
        /// <summary>
        /// Defaults to the time the settings object is created.
        /// </summary>
        public DateTime ImportTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Always returns the same value as BackupFolder.
        /// </summary>
        public string BackupPath => BackupFolder;
        /// <summary>
        /// Duplicates are ignored by default.
        /// </summary>
        public bool IgnoreDuplicates { get; set; } = true;
    }

    /// <summary>
    /// Keeps every name as it is: there is no naming token and no subfolder, and it never asks to
    /// overwrite.
    /// </summary>
    internal sealed class Functions : IImportHelperFunctionsProvider
    {
        /// <summary>
        /// The source's name without its extension, so "a.jpg" is written as "a" plus its
        /// extension, and a clash makes the importer pick a free name.
        /// </summary>
        public string RetrieveNameForImportImage(string argDestinationPath, IImage argSourceVariant, string argClipboardData) => argSourceVariant.FileNameWithoutExtension;
        /// <summary>
        /// An empty subfolder path puts files directly in the destination folder.
        /// </summary>
        public string RetrieveSubfolderPathForImportImage(IImage argSourceVariant, string argClipboardData) => string.Empty;
        public string RetrieveClipBoardDataForNamingToken() => string.Empty;
        public void SetStyle(IStyle argStyle, IVariant argVariant) { }
        public void OverrideVariantDefaults(ICoreVariant argV, IPropertySet argTarget) { }
        public void ApplyStylesOnProxyReady(IVariant argVariant, string argImageFullPath, IReadOnlyCollection<IStyleInLibrary> argStyles) { }
        /// <summary>
        /// Returning false declines every overwrite prompt.
        /// </summary>
        public bool OverwriteWarning(string argPath) => false;
        public void AutoAdjustOnProxyReady(string argImageFullPath, AutoAdjustParameters argSettings) { }
    }

    /// <summary>
    /// The importer screen's picks, as the host keeps them: every image picked but the marked ones, or only them.
    /// </summary>
    private sealed class Picks : IPickedImages
    {
        /// <summary>
        /// Starts in exclude mode with no marks, which means every image is picked.
        /// </summary>
        private IncludeExcludeSet<string> m_state = new IncludeExcludeSet<string> { ExcludeMarkedItems = true };
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public event EventHandler<PickedImagesChangedEventArgs> PickedImagesChanged { add { } remove { } }
        /// <summary>
        /// Counts marked ids, which are the unpicked images in exclude mode and the picked ones in
        /// include mode.
        /// </summary>
        public int Count => m_state.MarkedItems.Count;
        public bool PickAll { get => m_state.ExcludeMarkedItems; set => m_state.ExcludeMarkedItems = value; }
        public bool IsEverythingPicked() => m_state.ExcludeMarkedItems && m_state.MarkedItems.Count == 0;
        /// <summary>
        /// In exclude mode something counts as picked even when every image is marked.
        /// </summary>
        public bool IsAnythingPicked() => m_state.ExcludeMarkedItems || m_state.MarkedItems.Count > 0;
        public ISimpleCollection ActiveCollection { get; set; }
        /// <summary>
        /// Images are keyed by the serializer's id string, the same key used in the saved state.
        /// </summary>
        public bool IsPicked(IImage argImage) => m_state.IsIncluded(ImporterViewModelStateSerializer.CreateImageIdString((ICoreImage)argImage));
        public void TogglePick(IImage argImage, bool argPick, bool argLoadedState = false)
        {
            string id = ImporterViewModelStateSerializer.CreateImageIdString((ICoreImage)argImage);
            // In exclude mode (true), picking (true) removes the mark and unpicking adds it; in
            // include mode (false) the reverse happens, so picking adds the id.
            if (argPick == m_state.ExcludeMarkedItems) m_state.MarkedItems.Remove(id); else m_state.MarkedItems.Add(id);
        }
        public void TogglePicks(IReadOnlyCollection<IImage> argImages, bool argPick, bool argLoadedState = false)
        {
            foreach (var image in argImages) TogglePick(image, argPick, argLoadedState);
        }
        /// <summary>
        /// Returns the same copied state as DumpState.
        /// </summary>
        public IncludeExcludeSet<string> CreatePickedFilesList() => DumpState();
        /// <summary>
        /// The marks are copied into a new set, so later toggles do not change a state that was
        /// already dumped.
        /// </summary>
        public IncludeExcludeSet<string> DumpState() => new IncludeExcludeSet<string> { ExcludeMarkedItems = m_state.ExcludeMarkedItems, MarkedItems = new HashSet<string>(m_state.MarkedItems) };
        /// <summary>
        /// Stores the given set itself, so later toggles change the caller's object.
        /// </summary>
        public void ReplaceState(IncludeExcludeSet<string> argState) => m_state = argState;
    }

    /// <summary>
    /// The host's preparation of a session import: the album the images go to and their folder.
    /// </summary>
    private sealed class Prepare : IImportPrepareSessionHelper
    {
        private readonly string m_dir;
        private readonly IImportedImageConsumerCollection m_album;
        /// <summary>
        /// Holds the folder and album chosen by the test for every session import made through it.
        /// </summary>
        public Prepare(string argDir, IImportedImageConsumerCollection argAlbum) { m_dir = argDir; m_album = argAlbum; }
        /// <summary>
        /// Returns the same album and folder whatever the settings say.
        /// </summary>
        public (IImportedImageConsumerCollection, string) PrepareForSessionImport(IImportSettings argImporterSettings) => (m_album, m_dir);
    }
}
