/*
 * Checks the adjustments clipboard from both ends. PropertySetToAdjustmentsClipboardEntryList
 * turns a property set into named entries with IsChecked and IsActive flags. Each chosen entry is
 * then pasted on its own: into a style property set through PasteToStyleLayer or
 * PasteToStylePropertySet, or into an image variant through Paste. Single entry classes are also
 * driven directly, with Copy before Paste, and CopyImageSettingsAndVariantSettingsCompletely is
 * checked for the variants it adds. Tests that need files make a unique folder under the temp
 * path, write a small blank JPEG there when an image is needed, load it as a temporary image, and
 * delete the folder in a finally block.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Core.Adjustments;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class AdjustmentsClipboardTests
{
    [Fact]
    public void CopiedSettingsPasteOnlyTheCheckedEntriesIntoAStyle()
    {
        // The unique folder starts empty and serves as all three folders of the colour profile
        // library; the finally block deletes it with anything written into it.
        string empty = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Profiles." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(empty);
        try
        {
            var library = new ColorProfileLibrary(empty, empty, empty);
            var source = new PropertySet();
            source.SetValue("Exposure", 1.5f);
            source.SetValue("Contrast", 20f);
            // A spot-removal value is set here only so that the assertion below can show it is
            // left out of the entries.
            source.SetValue("SpotRemovalList", ImmutableList<SpotRemovalList.Spot>.Create(new[] { new SpotRemovalList.Spot(20f, 100f, 75f, ImgCore.IC_SpotRemovalType.spotRemovalSpot) }));

            var entries = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(source, CoProcessingEngine.current, false, true, false, true, library);

            // Only entries whose keys the settings hold are offered, checked because they are set;
            // spot removal is a licensed feature, and with no licence its entries are not offered.
            Assert.Equal(new[] { "Contrast", "Exposure" }, entries.Select(e => e.Name).OrderBy(n => n));
            Assert.All(entries, e => Assert.True(e.IsChecked));

            entries["Contrast"].IsChecked = false;
            var style = new PropertySet();
            foreach (var entry in entries.Where(e => e.IsChecked))
            {
                // The style starts empty, so any key it holds afterwards came from a pasted entry.
                entry.PasteToStyleLayer(null, style, AdjustmentsClipboard.PasteOperation.Clone);
            }

            Assert.Equal(1.5f, style.GetValue<float>("Exposure"));
            // The unchecked entry leaves no trace: the key is absent rather than set to a default.
            Assert.False(style.Contains("Contrast"));
        }
        finally
        {
            Directory.Delete(empty, true);
        }
    }

    [Fact]
    public void ASetZeroIsCopiedLikeAnyValueAndPastingToAVariantKeepsItsOtherValues()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Paste." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            var library = new ColorProfileLibrary(dir, dir, dir);
            var source = new PropertySet();
            source.SetValue("Exposure", 1.5f);
            source.SetValue("Contrast", 0f);

            var entries = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(source, CoProcessingEngine.current, true, true, false, false, library);
            // "Default" is "not set": a value set to zero is offered checked and stays active even with
            // "do not copy zero values"; a value not set (saturation) is not offered at all.
            Assert.True(entries["Contrast"].IsChecked);
            Assert.True(entries["Contrast"].IsActive);
            Assert.True(entries["Exposure"].IsChecked);
            Assert.DoesNotContain(entries, e => e.Name == "Saturation");

            string jpg = Path.Combine(dir, "a.jpg");
            // A blank 40 by 30 bitmap saved as JPEG is enough to load as a temporary image; the
            // using block disposes the bitmap once it is written.
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            // A loaded image may already have variants; the first is used, and one is created only
            // when there is none.
            ICoreVariant target = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            target.SetValue("Contrast", 30f);
            // The target's own values before pasting: Contrast is to be overwritten, while
            // Saturation has no entry and must survive.
            target.SetValue("Saturation", 12f);

            // Both Contrast and Exposure pass this filter, as the assertions above show.
            foreach (var entry in entries.Where(e => e.IsChecked && e.IsActive))
            {
                entry.Paste(target, AdjustmentsClipboard.PasteOperation.CopyApply);
            }

            Assert.Equal(1.5f, target.GetValue<float>("Exposure"));
            // The source's set zero replaces the target's 30, so a zero is pasted like any other
            // value.
            Assert.Equal(0f, target.GetValue<float>("Contrast"));
            Assert.Equal(12f, target.GetValue<float>("Saturation"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AStyleMadeFromARotatedImageKeepsItsOrientationAndStraightening()
    {
        string empty = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Rotation." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(empty);
        try
        {
            var source = new PropertySet();
            // 93 degrees is a quarter turn of 90 plus 3 degrees of straightening, so both parts
            // must survive the paste.
            source.SetValue("Rotation", 93f);
            var entries = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(source, CoProcessingEngine.current, false, true, false, true, new ColorProfileLibrary(empty, empty, empty));

            var style = new PropertySet();
            foreach (var entry in entries.Where(e => e.Name == "Rotation" || e.Name == "RotationAdjustment"))
            {
                entry.PasteToStyleLayer(null, style, AdjustmentsClipboard.PasteOperation.Clone);
            }

            Assert.Equal(93f, style.GetValue<float>("Rotation"), 3);
        }
        finally
        {
            Directory.Delete(empty, true);
        }
    }

    [Fact]
    public void PastingTheStraighteningReplacesTheTargetsOwnAndKeepsItsQuarterTurns()
    {
        var source = new PropertySet();
        source.SetValue("Rotation", 93f);
        var entry = new ALLATO.Core.Adjustments.Entries.AdjustmentsClipboardRotationEntry();
        // Copy takes the rotation from the given property set; the first argument is null here.
        entry.Copy(null, source);

        var style = new PropertySet();
        style.SetValue("Rotation", 182f);
        // The style holds 182, that is two quarter turns (180) and 2 degrees of straightening; the
        // paste keeps the 180 and replaces the 2 with the source's 3, giving 183.
        entry.PasteToStylePropertySet(style, false);
        // A second paste gives 183 again, so pasting the same entry twice does not add its
        // straightening twice.
        entry.PasteToStylePropertySet(style, false);
        var layer = new PropertySet();
        layer.SetValue("Rotation", 182f);
        // The same 182 in a layer gives the same 183 through PasteToStyleLayer.
        entry.PasteToStyleLayer(null, layer, AdjustmentsClipboard.PasteOperation.Clone);

        Assert.Equal(183f, style.GetValue<float>("Rotation"), 3);
        Assert.Equal(183f, layer.GetValue<float>("Rotation"), 3);
    }

    [Fact]
    public void AValueCopiedFromAVariantIsPastedAfterAnEarlierCopyFoundNone()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Recopy." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            // Writes a blank JPEG under the given name, loads it as a temporary image sharing one
            // file system and undo manager, and returns its first variant, creating one if it has
            // none.
            ICoreVariant Load(string name)
            {
                string jpg = Path.Combine(dir, name);
                using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
                var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
                return image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            }
            var source = Load("a.jpg");
            source.SetValue("Exposure", 1.5f);
            var target = Load("b.jpg");

            var entry = new ALLATO.Core.Adjustments.Entries.AdjustmentsClipboardSimpleEntry<float>("Exposure");
            // The first copy is from an empty property set, so it finds no exposure; the copy from
            // the variant that follows must still take 1.5.
            entry.Copy(null, new PropertySet());
            entry.Copy(source);
            entry.Paste(target, AdjustmentsClipboard.PasteOperation.CopyApply);

            Assert.Equal(1.5f, target.GetValue<float>("Exposure"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void CopyingAnImageCompletelyAddsOneVariantPerSourceVariantWithItsValues()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.CopyAll." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            ALLATO.Core.Image Load(string name)
            {
                string jpg = Path.Combine(dir, name);
                using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
                var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
                // Ensures every loaded image has at least one variant, so CoreVariants.First()
                // below cannot fail.
                if (!image.CoreVariants.Any()) image.CreateCoreVariant(CoProcessingEngine.current);
                return image;
            }
            var source = Load("a.jpg");
            source.CoreVariants.First().SetValue("Exposure", 1f);
            source.CreateCoreVariant(CoProcessingEngine.current).SetValue("Exposure", 2f);
            var destination = Load("b.jpg");
            // The destination's own variant, marked by a contrast of 5, shows whether it is kept.
            destination.CoreVariants.First().SetValue("Contrast", 5f);

            AdjustmentsClipboard.CopyImageSettingsAndVariantSettingsCompletely(source, destination, false, new Dictionary<string, float>());

            var variants = destination.CoreVariants.ToArray();
            // One existing variant plus one per source variant: 1 + 2 = 3.
            Assert.Equal(3, variants.Length);
            Assert.Equal(5f, variants[0].GetValue<float>("Contrast"));
            // The new variants follow the kept one in the source's order, each with its source
            // variant's exposure.
            Assert.Equal(new[] { 1f, 2f }, variants.Skip(1).Select(v => v.GetValue<float>("Exposure")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ACopiedLayerMaskIsPastedIntoAStyle()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.MaskPaste." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            // An adjustment layer made for the variant gives the mask entry something to copy.
            var layer = ALLATO.Core.LocalAdjustments.CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(image, v);

            var entry = new ALLATO.Core.Adjustments.Entries.AdjustmentsClipboardLocalAdjustmentsMaskEntry(null);
            entry.Copy(v, layer);
            // HasMask being true shows the copy took a mask from the new layer before anything is
            // pasted.
            Assert.True(entry.HasMask);
            var style = new PropertySet();
            entry.PasteToStylePropertySet(style, false);

            // The paste writes the mask into the style under the key "Mask", as a
            // LocalAdjustmentsMask.
            Assert.NotNull(style.GetValue<ALLATO.Core.LocalAdjustments.LocalAdjustmentsMask>("Mask"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
