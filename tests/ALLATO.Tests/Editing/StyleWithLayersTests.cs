/*
 * Applies a style carrying one local adjustment layer with a linear gradient mask to a temporary
 * image's variant, then removes the style and undoes twice. Applying it adds the layer with the
 * style's Exposure and a linear gradient mask, and removing the style also removes that layer. The
 * first undo restores both the style and the layer, with the same mask GUID. The second undo
 * reverts the application itself. The temporary file manager is set up before the undo manager and
 * the image are created.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class StyleWithLayersTests
{
    [Fact]
    public void StyleWithALinearGradientLayerAddsThatLayerRemovingTheStyleRemovesItAndUndoBringsItBack()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.StyleLayers." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            // Removed layers are kept for undo in temporary files, as the program sets up at start.
            EnvironmentCommonCore.Default.InitializeTemporaryFileManager(new ALLATO.Framework.TemporaryFileManager("ALLATO.Tests.UndoTemp"));
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // The layer's values are a separate property set; the descriptor holds them, and the
            // style's constructor receives the descriptor inside a list.
            var layerValues = new PropertySet();
            layerValues.SetValue("Exposure", 1f);
            var descriptor = new LocalAdjLayerInStyleDescriptor { LocalAdjLayerPropertySet = layerValues };
            // The gradient runs down the middle of the frame, from the top edge to halfway down,
            // and its submask is named Sky.
            descriptor.CoreMaskDescriptors.Add(CoreMaskDescriptor.CreateLinear(IC_CompositeMaskBlendMode.Normal, "Sky",
                new CoreMaskDescriptor.LinearGradientParameters { StartX = 0.5f, StartY = 0f, StopX = 0.5f, StopY = 0.5f, Midpoint = 0.5f }));
            var style = new StyleInLibrary(new McVariantLayer(), Path.Combine(dir, "Graduated.costyle"), StyleOrigins.UserStyleFolderFromCO5, new string[0],
                new List<LocalAdjLayerInStyleDescriptor> { descriptor }, null, null, null);
            // The layer belongs to the style, as the layers of a style saved from a variant do.
            layerValues.SetValue("UUID", style.UUID);
            var lib = new ColorProfileLibrary(dir, dir, dir);

            StyleSetter.SetStyle(style, false, StyleSetter.SetAction.AddToStack, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });

            var layer = Assert.Single(v.LocalAdjustmentsLayers);
            Assert.Equal(1f, layer.GetValue<float>("Exposure"));
            // The mask type is read from the native handle, which shows that the gradient reached
            // the image core and not only the descriptor.
            Assert.Equal(IC_MaskType.LinearGradient, layer.Mask.GetHandle().GetImageCoreMaskType());

            // The style to remove is the copy read from the variant's stack, and the removal is
            // recorded on the same undo manager as the application.
            StyleSetter.SetStyle(Assert.Single(v.Settings.GetStylesDeepCopy()), false, StyleSetter.SetAction.Remove, undo, "Remove", lib, false, true, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
            Assert.Empty(v.Settings.GetStylesDeepCopy());
            // Taking the style off also took away the layer that it had added.
            Assert.Empty(v.LocalAdjustmentsLayers);

            // The removed layer was kept (on disk) for undo: undo brings the style and its layer back, with its values.
            undo.Undo();
            Assert.Single(v.Settings.GetStylesDeepCopy());
            var back = Assert.Single(v.LocalAdjustmentsLayers);
            Assert.Equal(1f, back.GetValue<float>("Exposure"));
            // Equal mask GUIDs show that the restored layer is the kept one brought back, not a
            // newly built mask.
            Assert.Equal(layer.Mask.GUID, back.Mask.GUID);

            // Undoing the application takes the style and its layer off again.
            undo.Undo();
            Assert.Empty(v.Settings.GetStylesDeepCopy());
            Assert.Empty(v.LocalAdjustmentsLayers);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
