/*
 * Checks a scheduler built by DehazeAutoPropertiesSchedulerFactory. On an
 * ImageSettingsLoadedMessage it fills in the haze colour and levels from the injected calculator
 * for a variant with a dehaze amount set. A second load, with those values already present, does
 * not call the calculator again. The work happens off the test thread, so the test polls and
 * sleeps before asserting. The image's undo manager has its own bus, and the scheduler listens on
 * a separate bus that the test posts to.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common;
using ALLATO.Core;
using ALLATO.Core.Dehaze;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.Dehaze;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class DehazeAutoTests
{
    /// <summary>
    /// Returns a fixed colour and fixed levels and counts its calls; the count is raised with
    /// Interlocked because the calculator may run on a thread other than the test's.
    /// </summary>
    private sealed class FixedCalculator : IDehazeAutoPropertiesCalculator
    {
        public int Calls;
        public DehazeAutoProperties Calculate(ICoreVariant argVariant, int argLayerIndexIgnoringDisabledLayers)
        {
            Interlocked.Increment(ref Calls);
            return new DehazeAutoProperties(new ColorRGB(0.2f, 0.3f, 0.4f), new DehazeLevels(new ColorRGB(0.1f, 0.1f, 0.1f), new ColorRGB(0.9f, 0.9f, 0.9f)));
        }
    }

    [Fact]
    public void LoadedSettingsWithDehazeButNoHazeColourGetOneCalculated()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Dehaze." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            // A non-zero dehaze amount with no calculated colour is the case the scheduler fills
            // in.
            v.SetValue(DehazePropertyNames.DehazeAmount, 25f);

            var bus = new StandardMessageBus();
            var calculator = new FixedCalculator();
            // The scheduler lives only inside this using block and is disposed before the folder
            // is deleted in finally.
            using (new DehazeAutoPropertiesSchedulerFactory(calculator).Create(bus))
            {
                bus.Post(new ImageSettingsLoadedMessage(image));
                // The levels are set after the colour.
                for (int i = 0; i < 100 && !DehazePropertiesProvider.ContainsValidDehazeLevels(v); i++)
                    Thread.Sleep(50);

                // The loop ends when the levels are valid or after 100 × 50 ms = 5 seconds; the
                // values must then equal exactly what FixedCalculator returns.
                Assert.Equal(new ColorRGB(0.2f, 0.3f, 0.4f), v.CalculatedDehazeColor);
                Assert.Equal(new ColorRGB(0.1f, 0.1f, 0.1f), v.DehazeLevelLow);
                Assert.Equal(new ColorRGB(0.9f, 0.9f, 0.9f), v.DehazeLevelHigh);
                Assert.True(DehazePropertiesProvider.ContainsValidDehazeLevels(v));

                // Loaded again with a colour and levels in place: nothing is recalculated.
                bus.Post(new ImageSettingsLoadedMessage(image));
                // With no value to poll for when nothing should happen, a fixed 300 ms wait gives
                // the scheduler time to act if it were going to.
                Thread.Sleep(300);
                // Exactly one call in total, the one from the first load.
                Assert.Equal(1, calculator.Calls);
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
