using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.AiCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class AutoMaskingTests
{
    [Fact]
    public void AnAiMaskingSessionOnTheStandInFindsNothingAndLeavesTheLayerAsItWas()
    {
        // Masks are made at 1024 pixels on the long edge.
        Assert.Equal(0.5, AutoMasking.GetPreviewMaskScaleFactor(new SizeF(2048, 1000)), 6);

        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.AiMask." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            var layer = CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(image, v);
            v.LocalAdjustmentsLayers.Add(layer, image);
            var mask = layer.Mask;

            // The trained segmentation is the engine's: its stand-in makes no session, so there is no AI masking.
            Assert.Null(AutoMasking.CreateSegmentation(v, IC_ProcessSettings.CreateDefault(), false));

            // Adding a mask to a layer that has one needs the engine to combine them: refused, the layer keeps its mask.
            Assert.Equal(IC_Result.resOK, ImgCoreDll.IC_MaskFill(mask.GetHandle(), out LocalAdjustmentsMaskHandle other));
            Assert.False(AutoMasking.AddMaskToExistingLayer(layer, other, false));
            Assert.Same(mask, layer.Mask);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
