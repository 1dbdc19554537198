/*
 * Command-line front end that starts the image libraries in the order the window program does,
 * runs one verb on the remaining arguments, and shuts everything down again. Main looks up the
 * first argument in s_verbs, sets up temporary files, logging, usage analytics, the file system,
 * the image engines, the colour profile library and the recipe folders, and then calls the verb.
 * Verbs that work on a catalog or session go through WithDocument, which opens or creates the
 * document and always persists and disposes it; the verbs that need imported images also pass
 * through WithImportedImages and FindImage, which wait for the collection to load. Each verb
 * returns the exit code: 0 on success, 1 on any error it reports, and Main returns 2 for an
 * unknown verb.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.Common.ImageCore;
using ALLATO.Common.OpenCore;
using ALLATO.Core;
using ALLATO.Core.Filters;
using ALLATO.Core.Filters.BaseFilters;
using ALLATO.Core.Import;
using ALLATO.Core.Import.Statistics;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Keyword;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.SynchronizeFolder;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.Adjustments;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Video;
using GARTARO.ModelCoreWrapper;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.IO;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Start
{
    /// <summary>
    /// Starts the libraries as the window program would (temporary files, trace log, usage analytics,
    /// file system, image engine), runs the job that the verb names on the files it is given, and shuts down in
    /// reverse order.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Names the temporary-data folder, the log files, the analytics folder and the author
        /// passed at start-up.
        /// </summary>
        private const string c_applicationName = "ALLATO";

        /// <summary>The stand-in for the main window's handle and the message that the file system's notifications arrive as.</summary>
        private static readonly IntPtr s_notificationWindow = new IntPtr(1);
        /// <summary>
        /// Passed with s_notificationWindow to FileSystemProvider.Initialize, the message under
        /// which file-system notifications arrive.
        /// </summary>
        private const uint c_notificationMessage = 0x8001;

        /// <summary>
        /// The first command-line argument picks an entry here; the function receives the other
        /// arguments and returns the process exit code.
        /// </summary>
        private static readonly Dictionary<string, Func<string[], int>> s_verbs = new Dictionary<string, Func<string[], int>>
        {
            ["ls"] = List,
            ["info"] = Info,
            ["keywords"] = Keywords,
            ["open"] = Open,
            ["import"] = Import,
            ["style"] = Style,
            ["search"] = Search,
            ["copy-adjustments"] = CopyAdjustments,
            ["recipe"] = Recipe,
            ["process"] = Process,
            ["sync-folder"] = SyncFolder,
        };

        /// <summary>
        /// Exit codes: 2 for a missing or unknown verb, 1 for argument errors, reported failures
        /// and the I/O or argument exceptions caught below, otherwise whatever the verb returns.
        /// </summary>
        private static int Main(string[] args)
        {
            // The verb is checked before any library is started, so a usage error leaves no log or
            // data folder behind.
            if (args.Length == 0 || !s_verbs.TryGetValue(args[0], out var verb))
            {
                Console.Error.WriteLine("usage: ALLATO.Start <verb> [arguments]; verbs: " + string.Join(", ", s_verbs.Keys));
                return 2;
            }

            // Every per-run file (logs, analytics, profiles, user recipes) lives under the user's
            // temporary folder, in a subfolder named after the application.
            string dataFolder = Path.Combine(Path.GetTempPath(), c_applicationName);
            Directory.CreateDirectory(dataFolder);

            // Temporary files must be set up before logging and the engines start, since they may
            // need scratch space from the first call.
            EnvironmentCommonCore.Default.Initialize(new TemporaryFileManager(c_applicationName + "Temp"));
            Version version = typeof(Program).Assembly.GetName().Version;
            // The assembly version goes into the log header and also into the analytics start
            // below.
            Log.Logging.CreateLogFile(Path.Combine(dataFolder, c_applicationName + ".log"), c_applicationName, version.ToString(), AppDomain.CurrentDomain.BaseDirectory);
            UserAnalyticsMonitor.Start(version, false, Path.Combine(dataFolder, "Analytics"), c_applicationName, string.Empty, null);
            // The file system must be ready before any document is opened, because
            // Host.OpenDocument and the verbs reach files through FileSystemProvider.FileSystem.
            FileSystemProvider.Initialize(s_notificationWindow, c_notificationMessage);
            // The image engine is initialised, then given its own log file, before the second
            // engine starts.
            ImageCore.StaticInit();
            ImageCore.InitializeLogging(Path.Combine(dataFolder, "ImageCore.log"));
            OpenCore.OpenCore_Initialize();
            // The program's colour profile library, over an empty folder of the program's: the engine's profiles are not part of these libraries.
            string profilesFolder = Path.Combine(dataFolder, "Profiles");
            Directory.CreateDirectory(profilesFolder);
            // The three profile folders all point to the same empty directory, so the library
            // begins with no profiles of its own.
            Common.EnvironmentCommon.Default.Initialize(new ColorProfileLibrary(profilesFolder, profilesFolder, profilesFolder));
            // User recipes are written under the data folder, while the recipes shipped with the
            // program are read from the executable's own Recipes folder.
            DestinationSerializer.UserRecipesRootPath = Path.Combine(dataFolder, "Recipes");
            DestinationSerializer.AppRecipesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Recipes");
            DestinationSerializer.LastSettingsRecipesPath = Path.Combine(dataFolder, "Recipes", DestinationSerializer.C_LASTSETTINGSFOLDER);
            try
            {
                // The verb sees the arguments after its own name: "ls C:\x" gives List the array
                // ["C:\x"].
                return verb(args.Skip(1).ToArray());
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
            finally
            {
                // Shutdown runs in roughly the reverse order of start-up, so the engine stops
                // before the file system closes and logging ends last, able to record the others.
                ImageCore.StaticShutdown();
                FileSystemProvider.FileSystem.Dispose();
                UserAnalyticsMonitor.Stop();
                Log.Logging.Terminate();
            }
        }

        /// <summary>
        /// Prints the error itself, so a caller only has to return 1 when this is false.
        /// </summary>
        private static bool Exists(string path, bool folder)
        {
            if (folder ? Directory.Exists(path) : File.Exists(path))
                return true;
            Console.Error.WriteLine("error: no such " + (folder ? "folder" : "file") + ": " + path);
            return false;
        }

        /// <summary>Whether there are <paramref name="argCount"/> arguments; else prints the verb's usage line.</summary>
        private static bool Arguments(string[] args, int argCount, string argUsage)
        {
            // The count must match exactly; extra arguments are refused as firmly as missing ones.
            if (args.Length == argCount)
                return true;
            Console.Error.WriteLine("usage: ALLATO.Start " + argUsage);
            return false;
        }

        /// <summary>ls FOLDER: the folders and files the file system shows in it.</summary>
        private static int List(string[] args)
        {
            // The existence check and the listing both use the full path, so relative folders
            // resolve against the working directory.
            if (!Arguments(args, 1, "ls FOLDER") || !Exists(Path.GetFullPath(args[0]), true))
                return 1;
            // A zero window handle is passed, as there is no window to notify.
            IDirectoryInfo folder = FileSystemProvider.FileSystem.GetDir(Path.GetFullPath(args[0]), IntPtr.Zero);
            foreach (IDirectoryInfo sub in folder.GetDirectories(IntPtr.Zero, false))
                Console.WriteLine(sub.DisplayName + "/");
            // Each file line is its display name and its length in bytes, separated by a tab.
            foreach (IFileInfo file in folder.GetFiles(IntPtr.Zero, false))
                Console.WriteLine(file.DisplayName + "\t" + file.Length);
            return 0;
        }

        /// <summary>info IMAGE: what the image engine reads of an image file.</summary>
        private static int Info(string[] args)
        {
            if (!Arguments(args, 1, "info IMAGE") || !Exists(args[0], false))
                return 1;
            // Checks the file type first, so a file the engine cannot read gives a clean error
            // instead of a failure in Create.
            if (!ImageCoreImage.CanHandle(args[0]))
            {
                Console.Error.WriteLine("error: not an image file: " + args[0]);
                return 1;
            }
            var image = ImageCoreImage.Create(args[0], null);
            // Prints each metadata entry of the info block as name, tab, value.
            foreach (var entry in image.ReadInfoBlock(ImgCore.IC_InfoBlockType.infbMetaData, ProcessingEngine.BriviVel10))
                Console.WriteLine(entry.BlockName + "\t" + entry.BlockValue);
            return 0;
        }

        /// <summary>keywords LIGHTROOM-TEXT-FILE LIBRARY: imports a keyword list into a new keyword library and lists it.</summary>
        private static int Keywords(string[] args)
        {
            // args[0] is the keyword text file, which must exist; args[1] is the path of the
            // library to be created.
            if (!Arguments(args, 2, "keywords LIGHTROOM-TEXT-FILE LIBRARY") || !Exists(args[0], false))
                return 1;
            IKeywordLibrary library;
            try
            {
                // Builds the library at args[1] from the text file at args[0], with the
                // application name given for two of the parameters.
                library = KeywordLibraryFactory.ImportCustomLibrary(args[1], args[0], c_applicationName, c_applicationName, KeywordLibraryImportSource.LightroomTextFile);
            }
            catch (GARTARO.DataCore.DataCoreException)
            {
                // A data-layer failure is treated the same as a null return, so both give the
                // single error message below.
                library = null;
            }
            if (library == null)
            {
                Console.Error.WriteLine("error: the keyword library was not made: " + args[1]);
                return 1;
            }
            // Sorted by ordinal comparison, so the output order does not depend on the machine's
            // culture: "Zoo" comes before "apple".
            foreach (string keyword in library.GetKeywords().OrderBy(k => k, StringComparer.Ordinal))
                Console.WriteLine(keyword);
            return 0;
        }

        /// <summary>Runs <paramref name="argJob"/> on the catalog or session at <paramref name="argPath"/> (created when there is none) and closes it.</summary>
        private static int WithDocument(string argPath, Func<IBriviVelDocument, int> argJob)
        {
            // Opening throws IOException when the document cannot be loaded, and Main turns that
            // into exit code 1.
            IBriviVelDocument document = Host.OpenDocument(Path.GetFullPath(argPath));
            try
            {
                return argJob(document);
            }
            finally
            {
                // Runs even when the job throws or returns an error code, so changes made so far
                // are saved before the document is released.
                document.PersistDocument(false);
                document.Dispose();
            }
        }

        /// <summary>
        /// Runs <paramref name="argJob"/> on the collection that holds the images the import verb brought in, once loaded:
        /// a catalog's "all images", a session's capture folder.
        /// </summary>
        private static int WithImportedImages(IBriviVelDocument argDocument, Func<ICollection, int> argJob)
        {
            // Any document that is not a catalog is taken to be a session; Host.OpenDocument has
            // already given a session its capture collection.
            ICollection collection = argDocument is ICatalogDocument catalog ? catalog.AllImagesCollection : ((ISessionDocument)argDocument).CaptureFolderCollection;
            // The collection's fill ends by filtering what it loaded once it no longer counts as loading; a folder then adds its files' images on its own workers.
            var filled = new ManualResetEventSlim();
            // Subscribed before the fill is requested, so a fill that finishes at once still sets
            // the event.
            collection.PropertyChanged += (s, e) => { if (e.PropertyName == PropertiesICollection.FilteredResultSetProperty && !collection.IsLoading) filled.Set(); };
            // The object returned by the request is kept until the job ends, holding the contents
            // loaded while the job runs.
            using (collection.RequestPopulateContents())
            {
                // After 30 seconds the job runs anyway, on whatever the collection holds by then;
                // a folder must also report its contents fully populated.
                SpinWait.SpinUntil(() => filled.IsSet && (!(collection is IFolderCollectionBase folder) || folder.ContentsFullyPopulated), TimeSpan.FromSeconds(30));
                return argJob(collection);
            }
        }

        /// <summary>The image with this path or file name among <paramref name="argCollection"/>'s, or null after an error message.</summary>
        private static IImage FindImage(ICollection argCollection, string argPath)
        {
            IImage image = null;
            // Polls for up to 10 seconds, since images may still arrive from the folder's workers.
            // A match is either the full path ignoring case or the exact file name, so "a.jpg"
            // matches only that spelling of the name, but any casing of its full path.
            SpinWait.SpinUntil(() => (image = argCollection.GetAllImages().FirstOrDefault(i => string.Equals(i.AbsoluteFileSystemPath, Path.GetFullPath(argPath), StringComparison.OrdinalIgnoreCase) || i.FileName == argPath)) != null, TimeSpan.FromSeconds(10));
            if (image == null)
                Console.Error.WriteLine("error: not in the document: " + argPath);
            return image;
        }

        /// <summary>The program's colour profile library, which the start-up hands to <see cref="Common.EnvironmentCommon"/>.</summary>
        private static ColorProfileLibrary ProfileLibrary() => Common.EnvironmentCommon.Default.ColorProfileLibrary;

        /// <summary>open DOCUMENT: opens the catalog or session (a new one when there is none) and lists its collections.</summary>
        private static int Open(string[] args)
        {
            if (!Arguments(args, 1, "open DOCUMENT"))
                return 1;
            // The document is created when the path does not exist yet, so "open" also serves to
            // make a new catalog or session.
            return WithDocument(args[0], document =>
            {
                Console.WriteLine(document.DocumentType + " " + Path.GetFullPath(args[0]));
                // Lists the names of the collections returned for the arguments (false, true).
                foreach (var collection in document.GetAllCollections(false, true))
                    Console.WriteLine(collection.Name);
                return 0;
            });
        }

        /// <summary>import DOCUMENT FOLDER: copies the images of a folder (as a card would be) into the document and prints the count.</summary>
        private static int Import(string[] args)
        {
            // The source folder must exist; the document is opened or created only after that
            // check passes.
            if (!Arguments(args, 2, "import DOCUMENT FOLDER") || !Exists(Path.GetFullPath(args[1]), true))
                return 1;
            return WithDocument(args[0], document =>
            {
                string documentFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
                // Starts from the import dialog defaults in ImportSettings, so duplicates are
                // skipped and no styles are applied.
                var settings = new ImportSettings { FromFolder = Path.GetFullPath(args[1]) };
                settings.SetDocument(document);
                IHeadlessImporter importer;
                if (document is ISessionDocument session)
                {
                    // A session imports into its capture folder; the trailing separator marks the
                    // path as a folder.
                    settings.ToFolder = session.CaptureFolderCollection.AbsoluteFileSystemPath + Path.DirectorySeparatorChar;
                    importer = new HeadlessImportIntoSession(session, FileSystemProvider.FileSystem, settings, settings, settings);
                }
                else
                {
                    // The host's import into the catalog's own folder names it by its token.
                    settings.ToFolder = CatalogFileLocationsProvider.InternalCatalogRootPath;
                    // The catalog's originals folder beside the document is created before the
                    // importer needs it.
                    Directory.CreateDirectory(CatalogFolderPaths.OriginalsDirectory(documentFolder));
                    importer = new HeadlessImportIntoCatalog((ICatalogDocument)document, FileSystemProvider.FileSystem, settings, settings);
                }
                // The import completes asynchronously; the handler records the result or the error
                // and then releases the wait below.
                var done = new ManualResetEvent(false);
                ImportResults results = default;
                Exception error = null;
                // On error the result is not read and stays at its default, so only the error is
                // reported.
                document.ImageImportManager.ImportCompleted += (s, e) => { results = e.Error == null ? (ImportResults)e.Result : default; error = e.Error; done.Set(); };
                // Only files directly in the folder are taken, not those in subfolders, and every
                // file is offered whatever its type.
                List<string> files = Directory.GetFiles(settings.FromFolder).ToList();
                if (files.Count == 0)
                {
                    Console.Error.WriteLine("error: no files to import in " + settings.FromFolder);
                    return 1;
                }
                // Fails both when the importer refuses to start and when no completion arrives
                // within 10 minutes.
                if (!importer.PerformSilentImport(files, false, null) || !done.WaitOne(TimeSpan.FromMinutes(10)))
                {
                    Console.Error.WriteLine("error: the import did not run");
                    return 1;
                }
                if (error != null)
                {
                    Console.Error.WriteLine("error: " + error.Message);
                    return 1;
                }
                // The count is the number of images the import reports as copied, which can be
                // fewer than the files offered, for example when duplicates are skipped.
                Console.WriteLine("imported " + results.ImagesCopied + " images");
                return 0;
            });
        }

        /// <summary>style DOCUMENT IMAGE STYLEFILE: applies a style file to an image of the document (run import first) and prints the style and its values on each variant.</summary>
        private static int Style(string[] args)
        {
            if (!Arguments(args, 3, "style DOCUMENT IMAGE STYLEFILE") || !Exists(Path.GetFullPath(args[2]), false))
                return 1;
            return WithDocument(args[0], document => WithImportedImages(document, images =>
            {
                string stylePath = Path.GetFullPath(args[2]);
                IStyleInLibrary style;
                try
                {
                    // The style is loaded as if it came from a user style folder, with its own
                    // folder as the base for any relative references.
                    style = new StyleFileLoader().Load(stylePath, StyleOrigins.UserStyleFolderFromCO5, Path.GetDirectoryName(stylePath));
                }
                catch (FormatException)
                {
                    style = null;
                }
                IImage image = FindImage(images, args[1]);
                // A missing image was already reported by FindImage, so only a missing style needs
                // its own message.
                if (style == null || image == null)
                {
                    if (style == null)
                        Console.Error.WriteLine("error: not a style file: " + args[2]);
                    return 1;
                }
                // The style goes onto every variant of the image, not just the first.
                var variants = image.Variants.Cast<ICoreVariant>().ToList();
                // Adds the style to each variant's stack of styles rather than replacing it, using
                // the program's colour profile library.
                StyleSetter.SetStyle(style, true, StyleSetter.SetAction.AddToStack, null, "Apply", ProfileLibrary(), false, false, null,
                    LayerSelectorStyleLayer.Instance, null, null, null, false, variants);
                // Saves only this image's changes, before anything is printed from it.
                document.SaveDirtyImages(new[] { image });
                foreach (ICoreVariant variant in variants)
                {
                    // First prints the names of the styles now on each variant's stack, then each
                    // key the style sets, except its special properties, with the variant's value
                    // for it.
                    Console.WriteLine(string.Join(", ", variant.Settings.GetStylesDeepCopy().Select(s => s.StyleName)));
                    foreach (string key in style.GetSetKeys().Except(StyleBase.SpecialStyleProperties))
                        Console.WriteLine(key + "\t" + variant.Settings.GetValue<object>(key));
                }
                return 0;
            }));
        }

        /// <summary>search DOCUMENT TEXT: the imported images whose file name holds the text, through the collection's search.</summary>
        private static int Search(string[] args)
        {
            if (!Arguments(args, 2, "search DOCUMENT TEXT"))
                return 1;
            return WithDocument(args[0], document => WithImportedImages(document, images =>
            {
                // Holds a single file-name filter that matches names containing the text.
                var criteria = new SearchCriteria(false);
                BaseFilter filter = FilterFactory.CreateEnabledFilter(FilterCategoryType.FileName);
                filter.Attribute = FilterAttributeType.Contains;
                filter.Condition = args[1];
                criteria.AddFilter(filter);
                ((ISearchProvider)images).Search(criteria);
                // Each matching variant prints its image's file name, so an image with several
                // matching variants appears several times.
                foreach (IVariant variant in ((ISimpleCollection)images).GetAllFilteredVariants().OrderBy(v => v.Image.FileName, StringComparer.Ordinal))
                    Console.WriteLine(variant.Image.FileName);
                return 0;
            }));
        }

        /// <summary>copy-adjustments DOCUMENT FROM-IMAGE TO-IMAGE: copies the adjustments set on one image's variant and pastes them to the other's, printing each pasted value.</summary>
        private static int CopyAdjustments(string[] args)
        {
            if (!Arguments(args, 3, "copy-adjustments DOCUMENT FROM-IMAGE TO-IMAGE"))
                return 1;
            return WithDocument(args[0], document => WithImportedImages(document, images =>
            {
                // The second lookup is skipped when the first fails, so only one "not in the
                // document" message is printed.
                IImage from = FindImage(images, args[1]);
                IImage to = from == null ? null : FindImage(images, args[2]);
                // A null target covers both a missing source image and a missing target image.
                if (to == null)
                    return 1;
                // Only the first variant of each image is used.
                var source = (ICoreVariant)from.Variants.First();
                var target = (ICoreVariant)to.Variants.First();
                // Builds the clipboard entries for the source variant's adjustments, with the
                // program's colour profile library.
                var entries = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(source, CoProcessingEngine.current, false, true, false, false, ProfileLibrary());
                // Only the entries that are both checked and active are pasted; the others are
                // left unchanged on the target.
                foreach (var entry in entries.Where(e => e.IsChecked && e.IsActive))
                {
                    // Each entry is pasted and applied, and the properties it touched are then
                    // printed with their new values on the target.
                    entry.Paste(target, AdjustmentsClipboard.PasteOperation.CopyApply);
                    foreach (string key in entry.AffectedProperties)
                        Console.WriteLine(key + "\t" + target.GetValue<object>(key));
                }
                // Only the target image changed, so only it is saved.
                document.SaveDirtyImages(new[] { to });
                return 0;
            }));
        }

        /// <summary>
        /// recipe [FOLDER NAME FILETYPE LONG-EDGE]: saves an output recipe of that file type (jpg, tif, png, psd, ...) and
        /// long edge in pixels into a folder of the user's recipes, then lists the recipes as the program loads them.
        /// </summary>
        private static int Recipe(string[] args)
        {
            // Takes either no arguments (list only) or exactly four (save, then list); any other
            // count prints the usage.
            if (args.Length != 0 && !Arguments(args, 4, "recipe [FOLDER NAME FILETYPE LONG-EDGE]"))
                return 1;
            if (args.Length == 4)
            {
                // The file type is matched to the FileFormat names ignoring case; the long edge
                // must be a plain integer.
                if (!Enum.TryParse(args[2], true, out FileFormat fileType) || !int.TryParse(args[3], out int longEdge))
                {
                    Console.Error.WriteLine("error: not a file type and a size in pixels: " + args[2] + " " + args[3]);
                    return 1;
                }
                // The recipe folder goes under the user recipes root that Main set, so "web"
                // becomes Recipes/web in the data folder.
                string folder = Path.Combine(DestinationSerializer.UserRecipesRootPath, args[0]);
                Directory.CreateDirectory(folder);
                // The file is named after args[1] with the recipe extension, inside that folder.
                var recipe = new DestinationProcessingSettings(new McRecipe(), new CapabilitiesProvider()) { Filename = Path.Combine(folder, args[1] + DestinationSerializer.C_EXTENSION) };
                recipe.FileType = fileType;
                recipe.ScaleUnit = ScalingUnit.Pixels;
                // The size is given as the longest edge in pixels: with 2000, an image of 6000 x
                // 4000 comes out as 2000 x 1333.
                recipe.ScaleType = ScalingMethod.Longest;
                recipe.ScaleLongEdge = longEdge;
                DestinationSerializer.SerializeToXml(recipe);
            }
            // Lists all recipe folders, including a recipe saved just now, as folder/name, the
            // file type, then the scale type and long edge.
            foreach (var folder in DestinationSerializer.LoadRecipeFolders(ProfileLibrary(), null, null))
                foreach (var recipe in folder.RecipeList)
                    Console.WriteLine(folder.Name + "/" + recipe.Name + "\t" + recipe.FileTypeString + "\t" + recipe.ScaleType + " " + recipe.ScaleLongEdge);
            return 0;
        }

        /// <summary>process DOCUMENT IMAGE RECIPEFILE: renders the image's first variant through an output recipe into the document's Output folder.</summary>
        private static int Process(string[] args)
        {
            // The recipe file must exist before the document is opened.
            if (!Arguments(args, 3, "process DOCUMENT IMAGE RECIPEFILE") || !Exists(Path.GetFullPath(args[2]), false))
                return 1;
            return WithDocument(args[0], document => WithImportedImages(document, images =>
            {
                IImage found = FindImage(images, args[1]);
                if (found == null)
                    return 1;
                // The image is used through its core interface for its variants, its proxy and its
                // source settings.
                var image = (ICoreImage)found;
                ICoreVariant variant = image.CoreVariants[0];
                var engine = new ImageCoreProcessor();
                // Processing reads from the image's proxy, so the proxy is made first when it is
                // missing, with no caching.
                if (!image.ProxyExists)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(image.ProxyPath));
                    engine.CreateFileProxy(image.GetSetAsSourceSettings(), image.ProxyPath, ImgCore.IC_CacheFlags.Cache_Nothing, false, false, 0);
                }
                IDestinationProcessingSettings recipe;
                try
                {
                    // A malformed recipe ends with an error message and exit code 1, like a
                    // malformed style.
                    recipe = DestinationSerializer.LoadDestinationProcessingSettings(Path.GetFullPath(args[2]), ProfileLibrary(), null, null);
                }
                catch (FormatException)
                {
                    Console.Error.WriteLine("error: not a recipe file: " + args[2]);
                    return 1;
                }
                // The output takes the image's name and the lowercased name of the recipe's file
                // type: for an image "a.cr2" and a type named Tiff, it is Output/a.tiff beside the
                // document.
                string output = Path.Combine(document.FolderPath, "Output", image.FileNameWithoutExtension + "." + recipe.FileType.ToString().ToLowerInvariant());
                Directory.CreateDirectory(Path.GetDirectoryName(output));
                var destination = new FileDestination { FileName = output };
                // The destination is sized from the variant's crop, rounded to whole pixels,
                // before processing.
                DestinationProcessingSettings.PrepareFileDestination(recipe, destination, System.Drawing.Size.Round(VariantGeometryTransformer.FromVariant(variant).CropCanvasConstrained.Size));
                // The processor is disposed once the file is written, whether or not processing
                // succeeded.
                using (var processor = new ReferenceImageFileProcessor(engine))
                {
                    if (!processor.ProcessToDisk(variant, destination))
                    {
                        Console.Error.WriteLine("error: the image was not processed: " + args[1]);
                        return 1;
                    }
                }
                // The written file is read back only to print its pixel size.
                using (var written = System.Drawing.Image.FromFile(output))
                    Console.WriteLine("processed " + args[1] + " through " + recipe.Name + " into " + output + " (" + written.Width + " x " + written.Height + ")");
                return 0;
            }));
        }

        /// <summary>
        /// sync-folder CATALOG FOLDER: synchronises a folder that the catalog references with the disk: files added on disk
        /// are imported where they are, images whose files are gone lose their reference; prints both
        /// and the folder's images afterwards.
        /// </summary>
        private static int SyncFolder(string[] args)
        {
            if (!Arguments(args, 2, "sync-folder CATALOG FOLDER") || !Exists(Path.GetFullPath(args[1]), true))
                return 1;
            return WithDocument(args[0], document =>
            {
                // Referenced folders exist only in catalogs, so a session gets an error.
                if (!(document is ICatalogDocument catalog))
                {
                    Console.Error.WriteLine("error: folders are synchronised in a catalog: " + args[0]);
                    return 1;
                }
                string folderPath = Path.GetFullPath(args[1]);
                // The folder is added as a referenced folder before the lookup below, so the
                // lookup can find it even on a first run.
                catalog.AddCatalogReferencedFolder(folderPath);
                // Matches on path equality as FileSystemUtilities judges it, not on exact string
                // equality.
                var folder = (ICatalogFolderCollection)catalog.CatalogReferencedFolderCollections.First(c => FileSystemUtilities.ArePathsEqual(c.AbsoluteFileSystemPath, folderPath));
                // Works out what differs between the disk and the catalog without changing
                // anything; a null result means the pre-sync failed, and the verb returns 1.
                var data = SynchronizeFolderCore.PreSynchronizeCatalogFolderCollection(folder, false, false, new Host())?.ToList();
                if (data == null)
                    return 1;
                // Prints the planned imports and then the planned removals, one path per line,
                // before either is carried out.
                foreach (string path in data.SelectMany(d => d.ImagesToBeImported))
                    Console.WriteLine("import\t" + path);
                foreach (string path in data.SelectMany(d => d.ImagesToBeDeleted))
                    Console.WriteLine("remove\t" + path);
                // Removals are done before imports, and each step runs only when it has something
                // to do.
                if (data.Any(d => d.ImagesToBeDeleted.Any()))
                    SynchronizeFolderCore.DeleteImages(() => { }, data);
                if (data.Any(d => d.ImagesToBeImported.Any()))
                {
                    var done = new ManualResetEvent(false);
                    // Subscribed before the import starts, so a quick completion still releases
                    // the wait.
                    catalog.ImageImportManager.ImportCompleted += (s, e) => done.Set();
                    // The files are imported as external references, so they stay where they are
                    // on disk rather than being copied.
                    var settings = new ImportSettings { FromFolder = folderPath, ToFolder = ImportProcess.ExternalCatalogReference };
                    settings.SetDocument(document);
                    SynchronizeFolderCore.ExecuteImportOperations(data, settings, settings, null, FileSystemProvider.FileSystem);
                    // Waits for up to 10 minutes; after that the listing runs with whatever has
                    // been imported by then.
                    done.WaitOne(TimeSpan.FromMinutes(10));
                }
                // Lists the folder's image file names as the database now holds them, in ordinal
                // order.
                foreach (string name in folder.GetImageFileNamesFromDatabase().OrderBy(n => n, StringComparer.Ordinal))
                    Console.WriteLine(name);
                return 0;
            });
        }
    }
}
