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

public class StyleStackingTests
{
    [Fact]
    public void StylesStackWhenAskedAndANewerStyleOfTheSameFileReplacesTheTopOne()
    {
        // Which action the settings give: stacking wins; otherwise a style replaces the top of its kind, a preset all of it.
        Assert.Equal(StyleSetter.SetAction.AddToStack, SetActionLogic.GetStyleSetAction(true));
        Assert.Equal(StyleSetter.SetAction.ReplaceTopIfSameType, SetActionLogic.GetStyleSetAction(false));
        Assert.Equal(StyleSetter.SetAction.ReplaceAllOfSameType, SetActionLogic.GetPresetsSetAction(false));
        Assert.Equal(StyleSetter.SetAction.ReplaceAllOfSameType, SetActionLogic.GetLayersSetAction(false));
        Assert.False(StyleSetter.SetAction.Remove.IsApply());
        Assert.Throws<ArgumentException>(() => StyleSetter.ConvertToApplyOnly(StyleSetter.SetAction.Remove));

        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Stack." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            var lib = new ColorProfileLibrary(dir, dir, dir);
            StyleInLibrary Style(string file, string key, float value)
            {
                var s = new StyleInLibrary(new McVariantLayer(), Path.Combine(dir, file), StyleOrigins.UserStyleFolderFromCO5, new string[0]);
                s.SetValue(key, value);
                return s;
            }
            void Apply(IStyle s, StyleSetter.SetAction action) =>
                StyleSetter.SetStyle(s, false, action, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
            string[] Stack() => v.Settings.GetStylesDeepCopy().Select(s => s.StyleName + "=" + (s.Contains("Contrast") ? s.GetValue<float>("Contrast") : s.GetValue<float>("Exposure"))).ToArray();

            Apply(Style("Warm.costyle", "Exposure", 0.5f), SetActionLogic.GetStyleSetAction(true));
            Apply(Style("Punch.costyle", "Contrast", 10f), SetActionLogic.GetStyleSetAction(true));
            Assert.Equal(new[] { "Warm=0.5", "Punch=10" }, Stack());

            // "Nothing" changes nothing.
            Assert.Empty(StyleSetter.SetStyle(Style("Punch.costyle", "Contrast", 30f), false, StyleSetter.SetAction.Nothing, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v }).ErrorsPerVariant);
            Assert.Equal(new[] { "Warm=0.5", "Punch=10" }, Stack());

            // Not stacking: a newer style from the same file takes the top one's place.
            Apply(Style("Punch.costyle", "Contrast", 20f), SetActionLogic.GetStyleSetAction(false));
            Assert.Equal(new[] { "Warm=0.5", "Punch=20" }, Stack());
            Assert.Equal(20f, v.GetValue<float>("Contrast"));

            // The top is Punch, so a newer Warm does not replace the top: it goes on the stack.
            Apply(Style("Warm.costyle", "Exposure", 0.8f), StyleSetter.SetAction.ReplaceTopIfSameType);
            Assert.Equal(new[] { "Warm=0.5", "Punch=20", "Warm=0.8" }, Stack());

            // Replacing all of the kind takes every Warm off before the new one goes on.
            Apply(Style("Warm.costyle", "Exposure", 0.2f), StyleSetter.SetAction.ReplaceAllOfSameType);
            Assert.Equal(new[] { "Punch=20", "Warm=0.2" }, Stack());
            Assert.Equal(0.2f, v.GetValue<float>("Exposure"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
