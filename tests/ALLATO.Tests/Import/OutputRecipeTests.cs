using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ALLATO.Core;
using ALLATO.Core.DestinationProcessing;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class OutputRecipeTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "recipes-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        private static void Save(string argFolder, string argName, Action<DestinationProcessingSettings> argEdit)
        {
            var recipe = new DestinationProcessingSettings(new McRecipe(), null) { Filename = Path.Combine(argFolder, argName + DestinationSerializer.C_EXTENSION) };
            argEdit(recipe);
            DestinationSerializer.SerializeToXml(recipe);
        }

        [Fact]
        public void RecipesSavedInFoldersLoadBackInTheirOrderWithTheirSettingsAndOutputSize()
        {
            DestinationSerializer.UserRecipesRootPath = m_root;
            string web = Path.Combine(m_root, "Web"), print = Path.Combine(m_root, "Print");
            Directory.CreateDirectory(web);
            Directory.CreateDirectory(print);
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
            Assert.Equal(new[] { "Web 2", "Web 10" }, folders[1].RecipeList.Select(r => r.Name));
            var jpeg = folders[1].RecipeList[0];
            Assert.Equal((FileFormat.Jpg, 8, 80, ScalingMethod.Longest, "Web"), (jpeg.FileType, jpeg.TiffBits, jpeg.JpegQuality, jpeg.ScaleType, jpeg.Folder));
            Assert.Equal("jpg", jpeg.FileTypeString);

            var scale = new ScaleCalc(new Size(6000, 4000), jpeg);
            Assert.Equal((2048, 1365), (scale.ScaledPixelWidth, scale.ScaledPixelHeight));

            // The recipe's text watermark is drawn once for a text and scale, then taken from the cache.
            var watermark = jpeg.CreateTextWatermarkBitmap("Studio", 1f, null);
            Assert.True(ImgCore.ImgCoreDll.ICB_GetWidth(watermark) > 0);
            Assert.Same(watermark, jpeg.CreateTextWatermarkBitmap("Studio", 1f, null));
        }

        [Fact]
        public void WithoutALicenceARecipeShowsNoWatermarkWhateverCapabilitiesItWasGiven()
        {
            foreach (var capabilities in new ICapabilities[] { null, new CapabilitiesProvider() })
            {
                var recipe = new DestinationProcessingSettings(new McRecipe(), capabilities) { WatermarkType = WatermarkType.Text };
                McRecipePersistency.WriteToString(out string text, recipe.McRecipeCopy);
                Assert.False(recipe.WatermarkVisible);
                Assert.False(DestinationSerializer.LoadDestinationProcessingSettings(null, text, null, null, capabilities, null).WatermarkVisible);
            }
        }

        [Fact]
        public void WithoutALicenceARecipeShowsNoneOfItsAdvancedSettingsWhateverCapabilitiesItWasGiven()
        {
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
                Assert.Equal((DestinationRootFolder.OutputFolder, "", "", true),
                    (recipe.DestinationRootFolder, recipe.DestinationCustomRootFolder, recipe.DestinationSubName, recipe.MetadataIncludeGPS));
            }
        }
    }
}
