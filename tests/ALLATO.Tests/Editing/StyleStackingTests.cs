/*
 * Checks how style set actions build a variant's style stack, first in memory and then across
 * reopenings of a catalog. The first test checks SetActionLogic's mapping from the stacking
 * setting to an action. It then applies styles made from named files to a temporary image and
 * reads the stack as name=value pairs. The second test relies on DocumentHost for its folder and
 * document creation. It runs open, apply, save and close cycles against one catalog file, then
 * reads the saved rows with SQLite directly.
 */
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Tests.Document;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class StyleStackingTests : DocumentHost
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
        // Remove is not an apply action, so converting it to an apply-only action throws
        // ArgumentException instead of returning one.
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
            // These local helpers bind the temporary folder, the library, the undo manager and the
            // variant, so each step below names only the style and the action.
            StyleInLibrary Style(string file, string key, float value) => StyleOfFile(dir, file, key, value);
            void Apply(IStyle s, StyleSetter.SetAction action) =>
                StyleSetter.SetStyle(s, false, action, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
            string[] Stack() => StackOf(v);

            Apply(Style("Warm.costyle", "Exposure", 0.5f), SetActionLogic.GetStyleSetAction(true));
            Apply(Style("Punch.costyle", "Contrast", 10f), SetActionLogic.GetStyleSetAction(true));
            // AddToStack appends, so the stack lists styles in the order they were applied.
            Assert.Equal(new[] { "Warm=0.5", "Punch=10" }, Stack());

            // "Nothing" changes nothing.
            Assert.Empty(StyleSetter.SetStyle(Style("Punch.costyle", "Contrast", 30f), false, StyleSetter.SetAction.Nothing, undo, "Apply", lib, false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v }).ErrorsPerVariant);
            Assert.Equal(new[] { "Warm=0.5", "Punch=10" }, Stack());

            // Not stacking: a newer style from the same file takes the top one's place.
            Apply(Style("Punch.costyle", "Contrast", 20f), SetActionLogic.GetStyleSetAction(false));
            Assert.Equal(new[] { "Warm=0.5", "Punch=20" }, Stack());
            // The variant's Contrast follows the replacing style's 20, not the 10 it replaced.
            Assert.Equal(20f, v.GetValue<float>("Contrast"));

            // The top is Punch, so a newer Warm does not replace the top: it goes on the stack.
            Apply(Style("Warm.costyle", "Exposure", 0.8f), StyleSetter.SetAction.ReplaceTopIfSameType);
            Assert.Equal(new[] { "Warm=0.5", "Punch=20", "Warm=0.8" }, Stack());

            // Replacing all of the kind takes every Warm off before the new one goes on.
            Apply(Style("Warm.costyle", "Exposure", 0.2f), StyleSetter.SetAction.ReplaceAllOfSameType);
            // Both earlier Warm entries, 0.5 and 0.8, are gone, and the new Warm is appended after
            // Punch.
            Assert.Equal(new[] { "Punch=20", "Warm=0.2" }, Stack());
            Assert.Equal(0.2f, v.GetValue<float>("Exposure"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void StylesAppliedInTurnAreTheStyleStackAfterReopeningAndEachSaveKeepsOneRowPerStyle()
    {
        // The catalog file stays between runs, so each run sees the stack that the previous run
        // saved.
        string path = Path.Combine(m_folder, "Styles.cocatalogdb");
        var lib = new ColorProfileLibrary(m_folder, m_folder, m_folder);
        string file = Path.Combine(m_folder, "a.jpg");
        using (var bitmap = new Bitmap(40, 30)) bitmap.Save(file, ImageFormat.Jpeg);
        // Each run opens the catalog, applies a style to the image's variant as the start's style verb does, or
        // takes it off (nothing when no style is given), saves, closes and gives the style stack the run saw.
        string[] Run(IStyle argStyle, StyleSetter.SetAction argAction = StyleSetter.SetAction.AddToStack)
        {
            var catalog = (ICatalogDocument)CreateDocument(path, BriviVelDocumentType.Catalog);
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.LoadDocument());
            // The wait lets the collection finish loading before the image is looked up; the first
            // run finds no image and injects one with a variant.
            catalog.WaitForDocumentToCompleteCollectionLoading();
            var image = catalog.GetImage(file);
            if (image == null)
            {
                image = catalog.CreateIImage(file, false);
                catalog.CreateVariantForImageIfNoVariantsInserted(image);
                Assert.True(catalog.InjectImage(image));
            }
            // Single asserts that the image keeps one variant across runs, so the styles land on
            // the same variant each time.
            var v = (ICoreVariant)image.Variants.Single();
            if (argStyle != null)
            {
                // Unlike the in-memory test, no undo manager is passed and the second argument is
                // true; SaveDirtyImages then writes the changed image before the document is
                // persisted.
                StyleSetter.SetStyle(argStyle, true, argAction, null, "Apply", lib, false, false, null,
                    LayerSelectorStyleLayer.Instance, null, null, null, false, new[] { v });
                catalog.SaveDirtyImages(new[] { image });
            }
            string[] stack = StackOf(v);
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, catalog.PersistDocument(false));
            catalog.Dispose();
            // Clearing SQLite's connection pools closes the pooled connections to the file, so the
            // next run and the direct query below open it afresh.
            SQLiteConnection.ClearAllPools();
            return stack;
        }

        var warm = StyleOfFile(m_folder, "Warm.costyle", "Exposure", 0.5f);
        Assert.Equal(new[] { "Warm=0.5" }, Run(warm));
        Assert.Equal(new[] { "Warm=0.5", "Punch=10" }, Run(StyleOfFile(m_folder, "Punch.costyle", "Contrast", 10f)));
        // A run with no style only reopens and saves the catalog, and the stack comes back
        // unchanged.
        Assert.Equal(new[] { "Warm=0.5", "Punch=10" }, Run(null));
        Assert.Equal(new[] { "Warm=0.5", "Punch=10", "Matte=7" }, Run(StyleOfFile(m_folder, "Matte.costyle", "Saturation", 7f)));
        // Removing Warm takes out the bottom entry, and the remaining styles keep their order.
        Assert.Equal(new[] { "Punch=10", "Matte=7" }, Run(warm, StyleSetter.SetAction.Remove));
        Assert.Equal(new[] { "Punch=10", "Matte=7" }, Run(null));

        // One style row per style on the stack, in its order.
        var rows = new List<string>();
        using (var connection = new SQLiteConnection("Data Source=" + path))
        using (var select = new SQLiteCommand("SELECT ZNAME || '@' || ZINDEX FROM ZVARIANTLAYER WHERE Z_ENT = 21 ORDER BY ZINDEX", connection))
        {
            connection.Open();
            using (var reader = select.ExecuteReader())
                while (reader.Read())
                    rows.Add(reader.GetString(0));
        }
        // Punch, second before Warm was removed, is saved at index 0: the indexes follow the
        // current stack, and no row for Warm remains.
        Assert.Equal(new[] { "Punch@0", "Matte@1" }, rows);
    }

    /// <summary>
    /// Builds a library style from the user folder whose file path gives its name, with one float
    /// value set.
    /// </summary>
    private static StyleInLibrary StyleOfFile(string argFolder, string argFile, string argKey, float argValue)
    {
        var style = new StyleInLibrary(new McVariantLayer(), Path.Combine(argFolder, argFile), StyleOrigins.UserStyleFolderFromCO5, new string[0]);
        style.SetValue(argKey, argValue);
        return style;
    }

    /// <summary>The variant's style stack, each style with the value it sets.</summary>
    private static string[] StackOf(ICoreVariant argVariant) =>
        argVariant.Settings.GetStylesDeepCopy().Select(s => s.StyleName + "=" + s.GetValue<float>(new[] { "Contrast", "Saturation", "Exposure" }.First(s.Contains))).ToArray();
}
