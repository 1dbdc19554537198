using ALLATO.Common.ColorProfiles;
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
        string empty = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Profiles." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(empty);
        try
        {
            var library = new ColorProfileLibrary(empty, empty, empty);
            var source = new PropertySet();
            source.SetValue("Exposure", 1.5f);
            source.SetValue("Contrast", 20f);

            var entries = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(source, CoProcessingEngine.current, false, true, false, true, library);

            // Only entries whose keys the settings hold are offered, checked because they are set.
            Assert.Equal(new[] { "Contrast", "Exposure" }, entries.Select(e => e.Name).OrderBy(n => n));
            Assert.All(entries, e => Assert.True(e.IsChecked));

            entries["Contrast"].IsChecked = false;
            var style = new PropertySet();
            foreach (var entry in entries.Where(e => e.IsChecked))
            {
                entry.PasteToStyleLayer(null, style, AdjustmentsClipboard.PasteOperation.Clone);
            }

            Assert.Equal(1.5f, style.GetValue<float>("Exposure"));
            Assert.False(style.Contains("Contrast"));
        }
        finally
        {
            Directory.Delete(empty, true);
        }
    }
}
