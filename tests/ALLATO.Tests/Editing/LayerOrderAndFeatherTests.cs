/*
 * Two tests run on a small temporary JPEG image and its variant, each with three adjustment layers
 * told apart by exposures 1, 2 and 3. The first moves a layer and feathers a filled mask, undoing
 * each step. The second removes a layer, then undoes and redoes the removal. Each test deletes its
 * folder in a finally block.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class LayerOrderAndFeatherTests
{
    [Fact]
    public void LayersAreMovedAndAMaskFeatheredAndBothUndone()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.LayerOrder." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // Each layer is added before its exposure is set, and the exposure is what Order reads
            // back to show where the layer sits.
            foreach (float exposure in new[] { 1f, 2f, 3f })
            {
                var layer = CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(image, v);
                v.LocalAdjustmentsLayers.Add(layer, image);
                layer.SetValue("Exposure", exposure);
            }
            // Lists the layers' exposures by index, so index 0 is the bottom layer and the last
            // index the top.
            float[] Order() => v.LocalAdjustmentsLayers.Select(l => l.GetValue<float>("Exposure")).ToArray();

            // The bottom layer goes to the top; undo puts it back.
            v.LocalAdjustmentsLayers.Move(0, 2, image);
            // Moving index 0 to index 2 in 1, 2, 3 shifts the other two down, giving 2, 3, 1.
            Assert.Equal(new[] { 2f, 3f, 1f }, Order());
            undo.Undo();
            Assert.Equal(new[] { 1f, 2f, 3f }, Order());

            // A filled mask feathered is a new mask of the same cover; undo gives back (a copy of) the mask before it.
            var top = v.LocalAdjustmentsLayers[2];
            top.FillMask(v, () => true);
            var before = top.Mask.GetHandle();
            // The undo entry is created before the feather is applied, so undo can give back the
            // filled mask; it returns true here.
            Assert.True(top.CreateFeatherMaskUndo(image));
            top.ApplyFeatherMask(image, 10f);
            // Feathering puts a new mask handle in place of the old one.
            Assert.NotSame(before, top.Mask.GetHandle());
            // A mask filled everywhere has no edge to soften, so after a feather of 10 it is still
            // constant at 1.
            Assert.True(MaskBasicOperations.IsMaskConstant(top.Mask.GetHandle(), out float feathered));
            Assert.Equal(1f, feathered);
            var afterFeather = top.Mask.GetHandle();
            undo.Undo();
            // Undo puts a different handle in place of the feathered one, and that handle is again
            // constant at 1.
            Assert.NotSame(afterFeather, top.Mask.GetHandle());
            Assert.True(MaskBasicOperations.IsMaskConstant(top.Mask.GetHandle(), out float restored));
            Assert.Equal(1f, restored);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ARemovedLayerIsKeptForUndoAndComesBackInItsPlace()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.LayerRemove." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            // Removed layers are kept for undo in temporary files, as the program sets up at start.
            EnvironmentCommonCore.Default.InitializeTemporaryFileManager(new ALLATO.Framework.TemporaryFileManager("ALLATO.Tests.UndoTemp"));
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            foreach (float exposure in new[] { 1f, 2f, 3f })
            {
                var layer = CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(image, v);
                v.LocalAdjustmentsLayers.Add(layer, image);
                layer.SetValue("Exposure", exposure);
            }
            float[] Order() => v.LocalAdjustmentsLayers.Select(l => l.GetValue<float>("Exposure")).ToArray();
            // The middle layer, exposure 2, is held so its mask GUID can be compared once undo
            // puts it back.
            var middle = v.LocalAdjustmentsLayers[1];

            Assert.True(v.LocalAdjustmentsLayers.Remove(middle, image));
            Assert.Equal(new[] { 1f, 3f }, Order());
            undo.Undo();
            Assert.Equal(new[] { 1f, 2f, 3f }, Order());
            // The same mask GUID at index 1 shows the restored layer is the removed one, back in
            // its old place.
            Assert.Equal(middle.Mask.GUID, v.LocalAdjustmentsLayers[1].Mask.GUID);
            // Redo removes it again, giving 1, 3 once more.
            undo.Redo();
            Assert.Equal(new[] { 1f, 3f }, Order());
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
