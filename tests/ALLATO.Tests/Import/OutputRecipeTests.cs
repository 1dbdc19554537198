/*
 * Saves output recipes as files in folders under a per-test temporary root and loads them back.
 * The checks cover folder and recipe order, the stored settings, the scaled output size and the
 * cached text watermark. Recipes are then applied to images imported into a catalog and a session,
 * producing PNG files whose pixel sizes follow the recipe's long edge. The last two tests check
 * that, with null or fresh capabilities, a recipe shows no watermark and falls back to default
 * destination and metadata settings whatever was saved.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ALLATO.Common.ImageCore;
using ALLATO.Core;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Import;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Video;
using ALLATO.FileSystem;
using ALLATO.Tests.Document;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Import
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so those that use the image engine
    /// run one at a time.
    /// </summary>
    [Collection("Image engine")]
    public class OutputRecipeTests : DocumentHost
    {
        /// <summary>
        /// A unique folder for each test instance keeps the recipe files of separate tests apart.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "recipes-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Removes the recipe root before the base class does its own cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
            base.Dispose();
        }

        /// <summary>
        /// Builds a recipe from a fresh McRecipe with null capabilities and names its file from the
        /// folder, the name and the serializer's extension. The edit runs before the recipe is
        /// written to that file.
        /// </summary>
        private static void Save(string argFolder, string argName, Action<DestinationProcessingSettings> argEdit)
        {
            var recipe = new DestinationProcessingSettings(new McRecipe(), null) { Filename = Path.Combine(argFolder, argName + DestinationSerializer.C_EXTENSION) };
            argEdit(recipe);
            DestinationSerializer.SerializeToXml(recipe);
        }

        [Fact]
        public void RecipesSavedInFoldersLoadBackInTheirOrderWithTheirSettingsAndOutputSize()
        {
            // A static setting read by LoadRecipeFolders; it still points at this test's root
            // after the test ends.
            DestinationSerializer.UserRecipesRootPath = m_root;
            string web = Path.Combine(m_root, "Web"), print = Path.Combine(m_root, "Print");
            Directory.CreateDirectory(web);
            Directory.CreateDirectory(print);
            // Web is created with index 0, Print is set to 0, and Web is then moved to 5, so Print
            // (0) sorts first.
            DestinationSerializer.CreateFolderSettingsJsonFile(web, 0);
            DestinationSerializer.UpdateFolderSettingsJsonFileSortIndex(print, 0);
            DestinationSerializer.UpdateFolderSettingsJsonFileSortIndex(web, 5);

            Save(web, "Web 10", r => r.FileType = FileFormat.Tif);
            Save(web, "Web 2", r =>
            {
                r.FileType = FileFormat.Jpg;
                r.JpegQuality = 80;
                r.ScaleUnit = ScalingUnit.Pixels;
                r.ScaleType = ScalingMethod.Longest;
                r.ScaleLongEdge = 2048;
                r.Folder = "Elsewhere";
            });
            Save(print, "Print", r => r.FileType = FileFormat.Psd);

            var folders = DestinationSerializer.LoadRecipeFolders(null, null, null);

            Assert.Equal(new[] { "Print", "Web" }, folders.Select(f => f.Name));
            // "Web 2" comes before "Web 10": the names are ordered by their numbers, whereas
            // ordinal order would put "Web 10" first because '1' sorts before '2'.
            Assert.Equal(new[] { "Web 2", "Web 10" }, folders[1].RecipeList.Select(r => r.Name));
            var jpeg = folders[1].RecipeList[0];
            // The Folder saved as "Elsewhere" loads as "Web", the name of the folder holding the
            // file; TiffBits, never set, loads as 8.
            Assert.Equal((FileFormat.Jpg, 8, 80, ScalingMethod.Longest, "Web"), (jpeg.FileType, jpeg.TiffBits, jpeg.JpegQuality, jpeg.ScaleType, jpeg.Folder));
            Assert.Equal("jpg", jpeg.FileTypeString);

            var scale = new ScaleCalc(new Size(6000, 4000), jpeg);
            // The long edge of 6000 becomes 2048, and the height is 4000 × 2048 / 6000 = 1365.33,
            // which is kept as 1365.
            Assert.Equal((2048, 1365), (scale.ScaledPixelWidth, scale.ScaledPixelHeight));

            // The recipe's text watermark is drawn once for a text and scale, then taken from the cache.
            var watermark = jpeg.CreateTextWatermarkBitmap("Studio", 1f, null);
            // A width above zero shows the engine drew a bitmap for the text.
            Assert.True(ImgCore.ImgCoreDll.ICB_GetWidth(watermark) > 0);
            // The same text and scale return the very same bitmap object.
            Assert.Same(watermark, jpeg.CreateTextWatermarkBitmap("Studio", 1f, null));
        }

        [Fact]
        public void ImagesOfACatalogAndASessionAreWrittenThroughARecipeAtItsSize()
        {
            string catalogCard = Directory.CreateDirectory(Path.Combine(m_folder, "card")).FullName;
            string sessionCard = Directory.CreateDirectory(Path.Combine(m_folder, "second")).FullName;
            using (var bitmap = new Bitmap(96, 48)) bitmap.Save(Path.Combine(catalogCard, "bridge.jpg"), ImageFormat.Jpeg);
            // A 300 × 200 source, so the Mid recipe's long edge of 150 halves both sides.
            using (var bitmap = new Bitmap(300, 200)) bitmap.Save(Path.Combine(sessionCard, "tower.jpg"), ImageFormat.Jpeg);
            // Both recipes are written straight under the root, where Process loads them by name.
            Save(m_root, "Small", r => { r.FileType = FileFormat.Png; r.ScaleUnit = ScalingUnit.Pixels; r.ScaleType = ScalingMethod.Longest; r.ScaleLongEdge = 32; });
            Save(m_root, "Mid", r => { r.FileType = FileFormat.Png; r.ScaleUnit = ScalingUnit.Pixels; r.ScaleType = ScalingMethod.Longest; r.ScaleLongEdge = 150; });
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            ImageCore.StaticInit();

            // As the process verb does: the image's proxy, the recipe's file destination from the variant's size, the engine.
            Size Process(IBriviVelDocument argDocument, string argImagePath, string argRecipe)
            {
                // The first variant of the imported image is the one processed.
                var variant = (ICoreVariant)argDocument.GetImage(argImagePath).Variants.First();
                var image = variant.CoreImage;
                var engine = new ImageCoreProcessor();
                // The proxy's folder may not exist yet, so it is created before the proxy is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(image.ProxyPath));
                engine.CreateFileProxy(image.GetSetAsSourceSettings(), image.ProxyPath, ImgCore.IC_CacheFlags.Cache_Nothing, false, false, 0);
                // Reloaded from the file written by Save, so the output goes through the
                // serialized settings.
                var recipe = DestinationSerializer.LoadDestinationProcessingSettings(Path.Combine(m_root, argRecipe + DestinationSerializer.C_EXTENSION), null, null, null);
                var destination = new FileDestination { FileName = Path.Combine(m_folder, argRecipe + ".png") };
                // The file destination is sized from the variant's crop canvas, rounded to whole
                // pixels.
                DestinationProcessingSettings.PrepareFileDestination(recipe, destination, Size.Round(VariantGeometryTransformer.FromVariant(variant).CropCanvasConstrained.Size));
                using (var processor = new ReferenceImageFileProcessor(engine))
                    Assert.True(processor.ProcessToDisk(variant, destination));
                // The image is read inside a using block, so the file is released once its size is
                // taken.
                using (var written = System.Drawing.Image.FromFile(destination.FileName))
                    return written.Size;
            }

            string originals = Directory.CreateDirectory(CatalogFolderPaths.OriginalsDirectory(Path.Combine(m_folder, "Catalog"))).FullName;
            var catalog = (ICatalogDocument)CreateDocument(Path.Combine(m_folder, "Catalog", "Catalog.cocatalogdb"), BriviVelDocumentType.Catalog, argFileSystem: fs);
            string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Session", "Capture")).FullName;
            var session = (ISessionDocument)CreateDocument(Path.Combine(m_folder, "Session", "Session.cosessiondb"), BriviVelDocumentType.Session, argFileSystem: fs);
            try
            {
                Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
                // The naming functions of the session tests are reused for the catalog import.
                ImportIntoSessionTests.Import(catalog, catalogCard, CatalogFileLocationsProvider.InternalCatalogRootPath, s => new HeadlessImportIntoCatalog(catalog, fs, s, new ImportIntoSessionTests.Functions()));
                // 96 × 48 with a long edge of 32 becomes 32 × 16.
                Assert.Equal(new Size(32, 16), Process(catalog, Directory.GetFiles(originals, "bridge.jpg", SearchOption.AllDirectories).Single(), "Small"));

                Assert.Equal(ModelEntitiesErrors.DbResult.Ok, session.LoadDocument());
                ImportIntoSessionTests.Import(session, fs, sessionCard, capture, ImportIntoSessionTests.Album(session));
                // 300 × 200 with a long edge of 150 becomes 150 × 100.
                Assert.Equal(new Size(150, 100), Process(session, Path.Combine(capture, "tower.jpg"), "Mid"));
                // The session's proxies are in its folder of proxies, named with the system's separator.
                Assert.True(File.Exists(Path.Combine(capture, "BriviVel", "Cache", "Proxies", "tower.jpg.cop")));
            }
            finally
            {
                // Both documents are disposed even when an assert fails.
                catalog.Dispose();
                session.Dispose();
            }
        }

        [Fact]
        public void WithoutALicenceARecipeShowsNoWatermarkWhateverCapabilitiesItWasGiven()
        {
            // Checks both null and a freshly created capabilities object.
            foreach (var capabilities in new ICapabilities[] { null, new CapabilitiesProvider() })
            {
                var recipe = new DestinationProcessingSettings(new McRecipe(), capabilities) { WatermarkType = WatermarkType.Text };
                // The recipe's McRecipe is written to text so that loading from text can be
                // checked as well.
                McRecipePersistency.WriteToString(out string text, recipe.McRecipeCopy);
                Assert.False(recipe.WatermarkVisible);
                // Loading from the text with the same capabilities also hides the watermark.
                Assert.False(DestinationSerializer.LoadDestinationProcessingSettings(null, text, null, null, capabilities, null).WatermarkVisible);
            }
        }

        [Fact]
        public void WithoutALicenceARecipeShowsNoneOfItsAdvancedSettingsWhateverCapabilitiesItWasGiven()
        {
            // Saves a custom root folder, a subfolder name and GPS metadata turned off.
            Save(m_root, "Custom", r =>
            {
                r.DestinationRootFolder = DestinationRootFolder.CustomPath;
                r.DestinationCustomRootFolder = "/elsewhere";
                r.DestinationSubName = "web";
                r.MetadataIncludeGPS = false;
            });
            string text = File.ReadAllText(Path.Combine(m_root, "Custom" + DestinationSerializer.C_EXTENSION));

            foreach (var capabilities in new ICapabilities[] { null, new CapabilitiesProvider() })
            {
                var recipe = DestinationSerializer.LoadDestinationProcessingSettings(null, text, null, null, capabilities, null);
                // Each saved value comes back as the default: the output folder, two empty strings
                // and GPS included.
                Assert.Equal((DestinationRootFolder.OutputFolder, "", "", true),
                    (recipe.DestinationRootFolder, recipe.DestinationCustomRootFolder, recipe.DestinationSubName, recipe.MetadataIncludeGPS));
            }
        }
    }
}
