/*
 * Writes styles to .costyle files with StylePersistency and reads them back with StyleFileLoader,
 * checking what survives the round trip. The first test shows that the loaded name comes from the
 * file name, not from a StyleName value set on the style. It also shows that the relative source
 * directory is the folder path below the root given to the loader. The second test stores a style
 * with one local adjustment layer carrying a linear gradient mask, then checks the layer's value
 * and the mask's parameters after loading. Each test works in its own GUID-named temporary folder,
 * which is removed in its finally block.
 */
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.StylesSupport;
using ALLATO.ModelEntities;
using ImgCore;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class StyleFileTests
{
    [Fact]
    public void StyleWrittenToAFileLoadsBackWithItsValuesNameAndFolder()
    {
        string root = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Styles." + Guid.NewGuid().ToString("N"));
        string folder = Path.Combine(root, "Portraits");
        Directory.CreateDirectory(folder);
        try
        {
            string path = Path.Combine(folder, "Warm.costyle");
            var style = new StyleInLibrary(new McVariantLayer(), path, StyleOrigins.UserStyleFolderFromCO5, new string[0]);
            style.SetValue("Exposure", 0.5f);
            style.SetValue("Saturation", 12f);
            // The loaded style does not report this value: the assertion below expects the file's
            // base name, Warm.
            style.SetValue("StyleName", "Renamed since");
            StylePersistency.WriteStyleToFile(path, style);

            // The root passed here is one level above the file's folder, so the relative directory
            // comes out as the single entry Portraits.
            IStyleInLibrary loaded = new StyleFileLoader().Load(path, StyleOrigins.UserStyleFolderFromCO5, root);

            Assert.Equal(0.5f, loaded.GetValue<float>("Exposure"));
            Assert.Equal(12f, loaded.GetValue<float>("Saturation"));
            Assert.Equal("Warm", loaded.StyleName);
            Assert.Equal(new[] { "Portraits" }, loaded.RelativeSourceDirectory);
            Assert.True(loaded.IsStyle);
            Assert.Empty(loaded.LocalAdjDescriptors);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void AStyleWithALayerKeepsTheLayerValuesAndItsGradientMaskInItsFile()
    {
        string root = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.StyleLayersFile." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        try
        {
            string path = Path.Combine(root, "Sky.costyle");
            var layerValues = new PropertySet();
            layerValues.SetValue("Exposure", -0.7f);
            var descriptor = new LocalAdjLayerInStyleDescriptor { LocalAdjLayerPropertySet = layerValues };
            descriptor.CoreMaskDescriptors.Add(CoreMaskDescriptor.CreateLinear(IC_CompositeMaskBlendMode.Normal, "Sky",
                new CoreMaskDescriptor.LinearGradientParameters { StartX = 0.5f, StartY = 0f, StopX = 0.5f, StopY = 0.4f, Midpoint = 0.5f }));
            // The trailing nulls leave the constructor's other optional parts unset, so only the
            // layer list is given.
            var style = new StyleInLibrary(new McVariantLayer(), path, StyleOrigins.UserStyleFolderFromCO5, new string[0],
                new List<LocalAdjLayerInStyleDescriptor> { descriptor }, null, null, null);
            style.SetValue("Saturation", 5f);
            StylePersistency.WriteStyleToFile(path, style);

            IStyleInLibrary loaded = new StyleFileLoader().Load(path, StyleOrigins.UserStyleFolderFromCO5, root);

            Assert.Equal(5f, loaded.GetValue<float>("Saturation"));
            // IsStyleWithLayers is true here because the file kept the layer descriptor, unlike
            // the first test where LocalAdjDescriptors loads empty.
            Assert.True(loaded.IsStyleWithLayers());
            var layer = Assert.Single(loaded.LocalAdjDescriptors);
            Assert.Equal(-0.7f, layer.LocalAdjLayerPropertySet.GetValue<float>("Exposure"));
            var mask = Assert.Single(layer.CoreMaskDescriptors);
            Assert.True(mask.HasLinearParameters);
            // StopY is compared to five decimal places, so a small rounding change in the stored
            // float does not fail the test.
            Assert.Equal(0.4f, mask.LinearParameters.Value.StopY, 5);
            Assert.Equal("Sky", mask.SubmaskName);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
