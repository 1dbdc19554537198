/*
 * Checks how FocusAreaCalculator picks a focus point from the injected faces. It skips faces below
 * the confidence cut, takes the largest remaining face, and aims at the eye farther from the nose.
 * It needs a proxy from the IVariantProcessHelper: without one it returns null without running
 * detection. Once it has a result it keeps it per image, so later calls return the same object
 * without detecting. Errors logged through ILog are collected so the test can require that there
 * were none.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ImageCore;
using ALLATO.Core;
using ALLATO.Core.Focus;
using ALLATO.Core.Interfaces;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class FocusAreaTests
{
    private sealed class Proxies : IVariantProcessHelper
    {
        /// <summary>
        /// The test switches proxy availability between calls to drive both paths.
        /// </summary>
        public bool Available = true;
        public bool CreateProxyForVariantIfNeeded(ICoreVariant argVariant) => Available;
    }

    /// <summary>
    /// Only calls that carry an error or failure text are recorded; plain log and debug lines are
    /// dropped.
    /// </summary>
    private sealed class Errors : ILog
    {
        public readonly List<string> Lines = new List<string>();
        public void DebugLine(bool argAssert, Log.TraceLevel argCategory, Log.TraceTag argTag, string argText) { }
        public void LogLine(Log.TraceLevel argCategory, Log.TraceTag argTag, string argText) { }
        public void LogLineApplication(string argText) { }
        public void LogLineAndDebugFail(string argText) => Lines.Add(argText);
        public void LogException(Log.TraceLevel argTraceLevel, Log.TraceTag argTraceTag, Exception argEx, string argLogMessage) => Lines.Add(argLogMessage);
        public void LogException(Log.TraceLevel argTraceLevel, Log.TraceTag argTraceTag, Exception argEx, string argUserAnalyticsContextMessage, bool argIsCrash, string argLogMessage) => Lines.Add(argLogMessage);
        public void LogLineAndDebugFail(Log.TraceLevel argCategory, Log.TraceTag argTag, string argText) => Lines.Add(argText);
        public void LogExceptionAndDebugFailApplication(Exception argException, string argTextBeforeException = "Unexpected error. ") => Lines.Add(argTextBeforeException);
    }

    /// <summary>
    /// Builds a square face centred on (cx, cy) with both eyes 5 above the centre at the given x
    /// values and the nose 2 left of the centre; the other landmarks are default.
    /// </summary>
    private static McFace Face(float cx, float cy, float size, float confidence, float eye1X, float eye2X) =>
        new McFace(new CropRectangle(cx, cy, size, size), new ImmutablePoint(eye1X, cy - 5), new ImmutablePoint(eye2X, cy - 5),
            new ImmutablePoint(cx - 2, cy), default, default, default, confidence, 1f, 0.1f);

    [Fact]
    public void TheFocusIsOnTheLargestConfidentFaceAndItsFartherEyeAndIsKeptPerImage()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Focus." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            int detections = 0;
            // Confidence 0.5 fails and 0.8 passes, so the cut lies between them.
            var faces = new[]
            {
                Face(300, 100, 80, 0.5f, 290, 310),  // the largest, but not confident enough
                Face(100, 150, 40, 0.9f, 90, 110),   // the largest confident one
                Face(200, 200, 20, 0.8f, 195, 205),  // confident (0.8 passes) but smaller
            };
            var proxies = new Proxies { Available = false };
            var log = new Errors();
            // The detection delegate counts its calls and returns the fixed faces, so the test can
            // see when detection runs.
            var calculator = new FocusAreaCalculator(proxies, i => { detections++; return faces; }, log);

            // No proxy to look at: no focus area, and nothing kept, so the next call looks again.
            Assert.Null(calculator.CalculateAsync(v).Result);
            // Zero detections shows that the proxy is checked before any faces are asked for.
            Assert.Equal(0, detections);

            proxies.Available = true;
            var focus = calculator.CalculateAsync(v).Result;
            Assert.NotNull(focus);
            // Centre (100,150) is the size-40 face at 0.9 confidence, chosen over the size-80 face
            // at 0.5.
            Assert.Equal(100, focus.FaceCenter.X);
            Assert.Equal(150, focus.FaceCenter.Y);
            // The nose (x 98) is nearer the left eye (90), so the focus goes to the other, farther one (110).
            Assert.Equal(110, focus.NearestEyeCenter.X);

            // Kept per image: asked again, no detection runs.
            Assert.Same(focus, calculator.CalculateAsync(v).Result);
            // One detection after three calls: the null result was not kept, the second call
            // computed a result, and the third reused it.
            Assert.Equal(1, detections);
            // No error was logged on any of these paths.
            Assert.Empty(log.Lines);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
