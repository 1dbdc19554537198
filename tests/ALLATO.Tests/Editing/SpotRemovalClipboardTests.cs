/*
 * Copies spot removal through the adjustments clipboard entry. The first test copies one spot from
 * a 400 by 300 variant and pastes it onto an 800 by 600 one, expecting the same place relative to
 * the image. The second copies a style with spots and then one without, and expects the paste to
 * leave an empty spot list.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Adjustments;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class SpotRemovalClipboardTests
{
    /// <summary>
    /// Writes a blank JPEG of the given size to the folder and returns the first variant of a
    /// temporary image of it, making one if it has none.
    /// </summary>
    private static ICoreVariant VariantOfJpeg(string argDir, string argName, int argWidth, int argHeight, IFileSystem argFs, IUndoManager argUndo)
    {
        string path = Path.Combine(argDir, argName);
        using (var bitmap = new Bitmap(argWidth, argHeight)) bitmap.Save(path, ImageFormat.Jpeg);
        var image = ALLATO.Core.Image.CreateTemporary(path, f => argFs.GetFile(f, IntPtr.Zero, true), undoManager: argUndo);
        return image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
    }

    [Fact]
    public void SpotsPastedOnAnImageOfAnotherSizeKeepTheirPlaceRelativeToTheImage()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Spots." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            ICoreVariant source = VariantOfJpeg(dir, "small.jpg", 400, 300, fs, undo);
            ICoreVariant target = VariantOfJpeg(dir, "large.jpg", 800, 600, fs, undo);
            // The spot at 100, 75 sits a quarter across and a quarter down the 400 by 300 image.
            source.SpotRemovalList = ImmutableList<SpotRemovalList.Spot>.Create(new[] { new SpotRemovalList.Spot(20f, 100f, 75f, IC_SpotRemovalType.spotRemovalSpot) });

            var entry = new AdjustmentsClipboardSpotRemovalEntry("Spots", IC_SpotRemovalType.spotRemovalSpot, false);
            entry.Copy(source);
            entry.Paste(target, AdjustmentsClipboard.PasteOperation.CopyApply);

            var pasted = Assert.Single(target.SpotRemovalList);
            // A quarter of 800 is 200 and a quarter of 600 is 150, so the spot keeps its place
            // relative to the image.
            Assert.Equal(200f, pasted.Position.X, 3);
            Assert.Equal(150f, pasted.Position.Y, 3);
            Assert.Equal(IC_SpotRemovalType.spotRemovalSpot, pasted.Type);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AStyleWithoutSpotsCopiedAfterOneWithSpotsPastesNoSpots()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Spots." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            ICoreVariant target = VariantOfJpeg(dir, "target.jpg", 400, 300, fs, undo);
            var withSpots = new ALLATO.ModelEntities.PropertySet();
            withSpots.SetValue("SpotRemovalList", ImmutableList<SpotRemovalList.Spot>.Create(new[] { new SpotRemovalList.Spot(20f, 100f, 75f, IC_SpotRemovalType.spotRemovalSpot) }));
            // The style carries both absolute spots and relative ones, here 0.25 of each side,
            // which is 100 of 400 and 75 of 300.
            withSpots.SetValue("RelativeSpots", ImmutableList<SpotRemovalList.Spot>.Create(new[] { new SpotRemovalList.Spot(0.01f, 0.25f, 0.25f, IC_SpotRemovalType.spotRemovalSpot) }));

            var entry = new AdjustmentsClipboardSpotRemovalEntry("Spots", IC_SpotRemovalType.spotRemovalSpot, false);
            entry.Copy(null, withSpots);
            // Copying a second style with no spots replaces the first copy, so nothing of it is
            // left to paste.
            entry.Copy(null, new ALLATO.ModelEntities.PropertySet());
            var layer = new ALLATO.ModelEntities.PropertySet();
            entry.PasteToStyleLayer(target, layer, AdjustmentsClipboard.PasteOperation.CopyApply);

            // The pasted layer holds an empty list rather than none, since Assert.Empty fails on
            // null.
            Assert.Empty(layer.GetValue<ImmutableList<SpotRemovalList.Spot>>("SpotRemovalList"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
