/*
 * Builds a temporary image from a blank JPEG, takes its first variant or makes one, and adds a
 * heal repair layer to it. A manual stroke is started with a new arrow from a source point to a
 * target point, given points, ended, and its buffered drawing run. The test then expects no
 * failures and exactly one arrow with those ends, the same arrow the creation callback reported. A
 * stroke that is missing its source is expected to throw.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class HealArrowTests
{
    [Fact]
    public void AManualHealStrokeMakesAnArrowFromItsSourceToItsTarget()
    {
        // The Guid in "N" form gives each run its own folder, which the finally block deletes with
        // everything in it.
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Heal." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            var layer = v.LocalAdjustmentsLayers.AddNewRepairLayer(v, CoreCloneMethod.Heal);
            Assert.NotNull(layer);
            Assert.Equal(CoreCloneMethod.Heal, layer.Method);
            // A fresh heal layer starts with no arrows, so the single arrow found later comes from
            // this stroke.
            Assert.Equal(0, layer.GetMaskArrowsCount());

            var failures = new List<IC_Result>();
            var created = new List<MaskArrow>();
            var source = new RawCoordinate(300f, 200f);
            var target = new RawCoordinate(100f, 100f);
            // The two list Add methods are the callbacks that collect the created arrow and any
            // failure results.
            layer.Mask.StartManualPathDrawingUsingNewArrow(image, ManualRepairMode.Heal, source, target, false, false, created.Add, failures.Add);
            var brush = new IC_Brush { size = 10f, hardness = 0.5f, opacity = 1f, flow = 1f };
            // Each of the two points pairs with one brush sample, so both arrays have the same
            // length; the first point is the arrow's target.
            layer.Mask.AddPointsToDrawPath(new[] { brush, brush }, new[] { new RawCoordinateWithTimeStamp(target, 0), new RawCoordinateWithTimeStamp(new RawCoordinate(110f, 105f), 10) }, true, false);
            layer.Mask.EndPathDrawing();
            IC_ProcessSettings settings = IC_ProcessSettings.CreateDefault();
            // The delegate runs each buffered draw step at once, in place.
            layer.PerformBufferedDrawingOperations(image.Handle.Handle, 0, (draw, parameters) => draw(), ref settings);

            Assert.Empty(failures);
            var arrow = Assert.Single(layer.GetMaskArrows());
            Assert.Equal(source, arrow.SourceCoordinate);
            Assert.Equal(target, arrow.DestinationCoordinate);
            Assert.Equal(arrow.Id, Assert.Single(created).Id);
            Assert.Equal(target, layer.GetMaskArrow(arrow.Id).DestinationCoordinate);

            // A repair stroke needs both ends.
            Assert.Throws<ArgumentException>(() => layer.Mask.StartManualPathDrawingUsingNewArrow(image, ManualRepairMode.Clone, RawCoordinate.Empty, target, false, false));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
