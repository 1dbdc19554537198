/*
 * Paints a three-point brush stroke into the mask of a new adjustment layer and checks that the
 * mask changes only when the layer's buffered drawing operations run. Drawing goes Start,
 * AddPoints, End, which queues the work. PerformBufferedDrawingOperations then executes the queue
 * against default process settings and empties it. Failures are gathered through the callback
 * passed at Start. A second stroke with unequal brush and point counts checks that
 * AddPointsToDrawPath throws ArgumentException.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class BrushStrokeTests
{
    [Fact]
    public void ABrushStrokeIsDrawnIntoTheMaskWhenTheBufferedDrawingRuns()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Brush." + Guid.NewGuid().ToString("N"));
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
            // A new layer's mask reads as one constant value, 0, everywhere before any painting.
            Assert.True(MaskBasicOperations.IsMaskConstant(layer.Mask.GetHandle(), out float empty));
            Assert.Equal(0f, empty);

            var failures = new List<IC_Result>();
            // One brush (size 20, hardness 0.5, full opacity and flow) is reused for every point,
            // because the brush array needs one entry per point.
            var brush = new IC_Brush { size = 20f, hardness = 0.5f, opacity = 1f, flow = 1f };
            // Timestamps 0, 10 and 20 go with the raw coordinates (50,50), (80,60) and (120,70).
            var points = new[] { new RawCoordinateWithTimeStamp(new RawCoordinate(50f, 50f), 0), new RawCoordinateWithTimeStamp(new RawCoordinate(80f, 60f), 10), new RawCoordinateWithTimeStamp(new RawCoordinate(120f, 70f), 20) };
            // Add mode with both flags false; each IC_Result failure reported while drawing is
            // appended to the list.
            layer.Mask.StartAdjustmentPathDrawing(image, CoreBrushMode.Add, false, false, failures.Add);
            layer.Mask.AddPointsToDrawPath(new[] { brush, brush, brush }, points, true, false);
            layer.Mask.EndPathDrawing();
            Assert.True(layer.HasBufferedDrawingOperations());

            IC_ProcessSettings settings = IC_ProcessSettings.CreateDefault();
            // The callback receives each draw action and its parameters; calling draw() runs it at
            // once on this thread, with the default settings passed by ref.
            layer.PerformBufferedDrawingOperations(image.Handle.Handle, 0, (draw, parameters) => draw(), ref settings);

            Assert.Empty(failures);
            Assert.False(layer.HasBufferedDrawingOperations());
            // Painted: the mask is no longer one value all over.
            Assert.False(MaskBasicOperations.IsMaskConstant(layer.Mask.GetHandle(), out _));

            // A point list and brush list of different lengths is refused.
            layer.Mask.StartAdjustmentPathDrawing(image, CoreBrushMode.Erase, false, false, failures.Add);
            // One brush against three points makes the counts differ, so the call throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => layer.Mask.AddPointsToDrawPath(new[] { brush }, points, true, false));
            // EndPathDrawing still follows the Start call after the throw, keeping Start and End
            // paired.
            layer.Mask.EndPathDrawing();
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
