/*
 * Checks that spot detection on a variant of a blank 64 by 48 JPEG answers false with a non-null,
 * empty list. The same result is expected both while the detector is live and after it has been
 * disposed. Because the out list is asserted to exist each time, callers can iterate it without a
 * null check.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.AiCore;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class AiSpotDetectorTests
{
    [Fact]
    public void SpotDetectionThatFindsNothingAnswersNoWithAnEmptyList()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.AiSpots." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(64, 48)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // The engine's stand-in has no trained detector: the detector runs and answers no, with an empty list.
            using var detector = new AiSpotDetector();
            // The out list is expected even when the answer is false.
            Assert.False(detector.AutoDetectSpots(v, out var spots));
            Assert.NotNull(spots);
            Assert.Empty(spots);

            // A disposed detector answers no, with an empty list still.
            detector.Dispose();
            // Dispose was called explicitly just above, and the using declaration disposes the
            // detector again when the block ends. A call made in between must still return false
            // with an empty list rather than throw.
            Assert.False(detector.AutoDetectSpots(v, out spots));
            Assert.NotNull(spots);
            Assert.Empty(spots);
        }
        finally
        {
            // The recursive delete removes the folder and the JPEG in it, even when an assertion
            // failed.
            Directory.Delete(dir, true);
        }
    }
}
