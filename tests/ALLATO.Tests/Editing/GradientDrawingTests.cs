/*
 * Draws a linear and a radial gradient into the masks of new adjustment layers and reads them back
 * from the engine. Each drawing call only queues work. The mask's engine type changes when
 * PerformBufferedDrawingOperations runs the queue against default process settings, and here each
 * draw action is called directly through the callback. Each test builds its own temp folder, JPEG,
 * image, variant and layer, and deletes the folder in finally.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class GradientDrawingTests
{
    [Fact]
    public void ALinearGradientDrawnOnALayerIsMadeWhenItsBufferedDrawingRuns()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Gradient." + Guid.NewGuid().ToString("N"));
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

            var failures = new List<IC_Result>();
            // Runs from (200,0) to (200,150) in raw coordinates, 150 pixels straight down the
            // middle of the 400 by 300 image, with midpoint 0.25; failures go to the list.
            layer.Mask.DrawLinearGradient(new RawCoordinate(200f, 0f), new RawCoordinate(200f, 150f), failures.Add, 0.25f);
            // Drawing is buffered until it is run on process settings (as the variant does before processing).
            Assert.True(layer.HasBufferedDrawingOperations());
            // Before the queue runs, the mask is not yet of the linear gradient type.
            Assert.NotEqual(IC_MaskType.LinearGradient, layer.Mask.GetHandle().GetImageCoreMaskType());

            IC_ProcessSettings settings = IC_ProcessSettings.CreateDefault();
            // The image handle and index 0 are passed along; the lambda runs each draw at once and
            // ignores its parameters.
            layer.PerformBufferedDrawingOperations(image.Handle.Handle, 0, (draw, parameters) => draw(), ref settings);

            Assert.Empty(failures);
            Assert.False(layer.HasBufferedDrawingOperations());
            Assert.Equal(IC_MaskType.LinearGradient, layer.Mask.GetHandle().GetImageCoreMaskType());
            // Reading the parameters straight from the engine shows that the stop point and
            // midpoint came through the queue as given.
            Assert.Equal(IC_Result.resOK, ImgCoreDll.IC_MaskLinearGradientGet(layer.Mask.GetHandle(), out IC_LinearGradientParameters gradient));
            Assert.Equal(150f, gradient.stop.y);
            Assert.Equal(0.25f, gradient.midpoint);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ARadialGradientDrawnOnALayerIsReadBackWithItsCentreAndRadii()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Radial." + Guid.NewGuid().ToString("N"));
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

            var failures = new List<IC_Result>();
            // Centred at (200,150), the middle of the image, with a horizontal radius of 80 and a
            // vertical radius of 40; the fill runs from none at the centre to full.
            var radial = new CoreRadialGradientMask(new System.Windows.Point(200, 150), 80, 40, CoreParametricMaskFillOptions.CenterFromNoneToFull, 0.5f, default);
            // Like the linear call, this only queues the drawing until the buffered operations run
            // below.
            layer.Mask.DrawRadialMask(radial, failures.Add);
            IC_ProcessSettings settings = IC_ProcessSettings.CreateDefault();
            layer.PerformBufferedDrawingOperations(image.Handle.Handle, 0, (draw, parameters) => draw(), ref settings);

            Assert.Empty(failures);
            Assert.Equal(IC_MaskType.RadialGradient, layer.Mask.GetHandle().GetImageCoreMaskType());
            // The radial parameters are read back from the layer's mask after the queue has run.
            var back = layer.Mask.GetRadialMask();
            // The centre and radii are compared to 3 decimal places against the drawn 200, 150, 80
            // and 40.
            Assert.Equal(200, back.CenterPointRaw.X, 3);
            Assert.Equal(150, back.CenterPointRaw.Y, 3);
            Assert.Equal(80, back.RadiusHorizontalRaw, 3);
            Assert.Equal(40, back.RadiusVerticalRaw, 3);
            // The fill option comes back unchanged.
            Assert.Equal(CoreParametricMaskFillOptions.CenterFromNoneToFull, back.FillOptions);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
