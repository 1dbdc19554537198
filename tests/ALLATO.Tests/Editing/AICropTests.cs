/*
 * Builds a temporary image from a blank 400 by 300 JPEG in a fresh temp folder and takes its first
 * core variant. It then checks that an AI crop preset asking for a faces composition leaves the
 * variant's unconstrained raw crop unchanged when no composition is found, and still returns the
 * preset's ratio name. The manager gets the preset as its reference before the crop is asked for.
 * The folder is deleted in the finally block whatever the assertions do.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.AICrop;
using ALLATO.Core.Presets;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class AICropTests
{
    [Fact]
    public void APresetWhoseCompositionIsNotFoundKeepsTheVariantsCropAndNamesItsRatio()
    {
        // A GUID in N format (32 hex digits, no dashes) makes the folder name unique, so repeated
        // or parallel runs never share files.
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.AICrop." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            // A newly created image may already carry a variant; a new one is made on the current
            // processing engine only when it has none.
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            var preset = new AICropPresetModel
            {
                AutoCropCompositionType = ImgCore.IC_AutoCropCompositionType.Faces,
                SizePriority = ImgCore.IC_AutoCropSizePriority.AutoFit,
                AnchorPoint = ImgCore.IC_AnchorPoint.apCenter,
                RatioName = "4:5",
            };
            var manager = new AICropManager();
            manager.SetAdvancedCropReferenceFromPreset(preset);
            // Assert.Same checks that the manager keeps the very preset object it was given, not
            // an equal copy.
            Assert.Same(preset, manager.ReferencePreset);

            // The engine's stand-in finds no faces in the image, so the crop stays as it is.
            var (crop, ratio) = manager.GetCropRectangleAndAspectRatioNameForVariantFromPreset(v, preset);
            // The returned crop must equal the variant's unconstrained raw crop.
            Assert.Equal(v.CropRawUnconstrained, crop);
            // The ratio name comes from the preset's RatioName even though the crop itself was not
            // changed.
            Assert.Equal("4:5", ratio);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
