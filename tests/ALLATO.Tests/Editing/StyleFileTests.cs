using ALLATO.Core;
using ALLATO.Core.StylesSupport;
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
            style.SetValue("StyleName", "Renamed since");
            StylePersistency.WriteStyleToFile(path, style);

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
}
