/*
 * The first test adds an adjustment layer to a temporary JPEG's variant, fills and inverts its
 * mask, adds a duplicate, then undoes everything down to no layers. The second checks the next
 * free number for new and duplicated layer names.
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

public class LocalAdjustmentsLayerTests
{
    [Fact]
    public void LayerIsAddedFilledInvertedDuplicatedAndEveryStepUndone()
    {
        // A temporary image of a JPEG file and its variant, as the program edits them.
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Layers." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string jpg = Path.Combine(dir, "a.jpg");
        using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
        var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
        ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

        var layer = CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(image, v);
        v.LocalAdjustmentsLayers.Add(layer, image);
        // The value is set after the layer is in the variant's list, and it reads back through
        // that list.
        layer.SetValue("Exposure", 1f);
        Assert.Equal(1f, v.LocalAdjustmentsLayers[0].GetValue<float>("Exposure"));

        layer.FillMask(v, () => true);
        Assert.True(MaskBasicOperations.IsMaskConstant(layer.Mask.GetHandle(), out float filled));
        Assert.Equal(1f, filled);
        // A mask filled to constant 1 inverts to constant 0.
        layer.InvertMask(v);
        Assert.True(MaskBasicOperations.IsMaskConstant(layer.Mask.GetHandle(), out float inverted));
        Assert.Equal(0f, inverted);

        // The duplicate keeps the exposure of 1, and adding it is its own undo step.
        v.LocalAdjustmentsLayers.Add(layer.DuplicateLayer(undo, "Copy"), image);
        Assert.Equal(2, v.LocalAdjustmentsLayers.Count);
        Assert.Equal(1f, v.LocalAdjustmentsLayers[1].GetValue<float>("Exposure"));

        // The first undo removes only the duplicate; the loop then undoes every earlier step until
        // nothing can be undone, leaving no layer.
        undo.Undo();
        Assert.Equal(1, v.LocalAdjustmentsLayers.Count);
        while (undo.CanUndo)
        {
            undo.Undo();
        }
        Assert.Equal(0, v.LocalAdjustmentsLayers.Count);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void NewLayerNamesSkipANumberTooLargeToCount()
    {
        // Numbers too large to count are skipped, so the highest counted numbers are 2 and the
        // next names take 3.
        var names = new[] { "Layer 2", "Layer 20240612093015", "Sky (2)", "Sky (20240612093015)" };

        Assert.Equal("Layer 3", LayerNaming.NextLayerName(names, "Layer {0}"));
        Assert.Equal("Sky (3)", LayerNaming.NextDuplicateLayerName(names, "Sky ({0})"));
    }
}
