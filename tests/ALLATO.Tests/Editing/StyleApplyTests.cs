/*
 * Drives one style through the style setter on the variant of a temporary JPEG image and checks
 * the variant's style stack and its Exposure value after each step. Applying it twice, first by
 * stacking and then by replacing all of the same type, leaves one style on the stack. Removing
 * that style empties the stack and takes Exposure back to 0. One undo on the shared undo manager
 * then restores a style with the same UUID.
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

public class StyleApplyTests
{
    [Fact]
    public void StyleIsAppliedReplacedRemovedAndTheRemovalUndone()
    {
        // A temporary image of a JPEG file and its variant, as the program applies styles to them.
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Styles." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string jpg = Path.Combine(dir, "a.jpg");
        using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
        IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
        var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
        var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
        // A variant is created only when the temporary image comes without one.
        ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
        var style = new StyleInLibrary(new McVariantLayer(), Path.Combine(dir, "Warm.costyle"), StyleOrigins.UserStyleFolderFromCO5, new string[0]);
        style.SetValue("Exposure", 0.5f);
        var lib = new ColorProfileLibrary(dir, dir, dir);
        StyleSetter.SetStyle(style, false, StyleSetter.SetAction.AddToStack, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
        // ReplaceAllOfSameType takes off the copy that the first call stacked before it adds the
        // style again, so the stack below holds a single entry.
        StyleSetter.SetStyle(style, false, StyleSetter.SetAction.ReplaceAllOfSameType, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
        var applied = Assert.Single(v.Settings.GetStylesDeepCopy());
        // The name comes from the file name without its extension: Warm.costyle gives Warm.
        Assert.Equal("Warm", applied.StyleName);
        Assert.Equal(0.5f, applied.GetValue<float>("Exposure"));
        Assert.Equal(0.5f, v.GetValue<float>("Exposure"));
        // The style passed here is the copy read back from the stack, and after undo its UUID is
        // what identifies the restored style.
        StyleSetter.SetStyle(applied, false, StyleSetter.SetAction.Remove, undo, "Remove", lib, false, true, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
        Assert.Empty(v.Settings.GetStylesDeepCopy());
        Assert.Equal(0f, v.GetValue<float>("Exposure"));
        undo.Undo();
        var back = Assert.Single(v.Settings.GetStylesDeepCopy());
        Assert.Equal(applied.UUID, back.UUID);
        Directory.Delete(dir, true);
    }
}
