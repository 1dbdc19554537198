/*
 * Applies one style to a temporary image's variant through three layer selectors and checks where
 * its values land. With no local adjustment layer, the top-most selector reports NoLayers for the
 * variant and adds nothing. The new-layer selector adds one selected layer holding the style's
 * Exposure, while the variant's own Exposure stays 0. The top-most selector then updates that
 * layer instead of adding another. The same style object is reused, so changing its Exposure
 * before the third call is what the last assertion sees.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class StyleOnLayerTests
{
    [Fact]
    public void AStyleGoesOnANewLayerOrTheTopLayerAndTheTopLayerMustExist()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.StyleOnLayer." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            // A variant is created only when the temporary image has none.
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            var style = new StyleInLibrary(new McVariantLayer(), Path.Combine(dir, "Bright.costyle"), StyleOrigins.UserStyleFolderFromCO5, new string[0]);
            style.SetValue("Exposure", 0.7f);
            var lib = new ColorProfileLibrary(dir, dir, dir);

            // No layer to tag: the top-most selector reports it and nothing changes.
            var result = StyleSetter.SetStyle(style, false, StyleSetter.SetAction.AddToStack, undo, "Apply", lib, false, false, null, LayerSelectorTopMost.Instance, null, null, null, false, new[] { v });
            // Errors are reported per variant and looked up here by the variant that was passed
            // in.
            Assert.Equal(StyleApplicationResultInfo.StyleSetterError.NoLayers, result.ErrorsPerVariant[v].SetError);
            Assert.Empty(v.LocalAdjustmentsLayers);

            // On a new layer: the layer is added, selected and takes the style's values; the variant's own stay.
            result = StyleSetter.SetStyle(style, false, StyleSetter.SetAction.AddToStack, undo, "Apply", lib, false, false, null, LayerSelectorNewLayer.Instance, null, null, null, false, new[] { v });
            // No entry in ErrorsPerVariant is how a successful application shows.
            Assert.Empty(result.ErrorsPerVariant);
            var layer = Assert.Single(v.LocalAdjustmentsLayers);
            Assert.Equal(0, v.LocalAdjustmentsLayers.SelectedLayerIndex);
            Assert.Equal(0.7f, layer.GetValue<float>("Exposure"));
            // The style's Exposure went only to the layer, so the variant keeps its default of 0.
            Assert.Equal(0f, v.GetValue<float>("Exposure"));

            // Again on the top-most layer, now there is one: still one layer.
            style.SetValue("Exposure", 0.3f);
            result = StyleSetter.SetStyle(style, false, StyleSetter.SetAction.AddToStack, undo, "Apply", lib, false, false, null, LayerSelectorTopMost.Instance, null, null, null, false, new[] { v });
            Assert.Empty(result.ErrorsPerVariant);
            // Assert.Single shows that the top-most selector reused the existing layer rather than
            // adding one.
            Assert.Single(v.LocalAdjustmentsLayers);
            Assert.Equal(0.3f, v.LocalAdjustmentsLayers[0].GetValue<float>("Exposure"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
