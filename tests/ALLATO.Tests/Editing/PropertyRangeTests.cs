using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Ranges;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class PropertyRangeTests
{
    [Fact]
    public void AnImageWithoutCameraRangesGivesTheDefaultRanges()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Ranges." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // The engine's stand-in has no camera tables: no ranges block for the image, for its engine or the
            // current one, so there is no range source and a variant's ranges are the defaults.
            Assert.Null(image.GetVariantPropertyRangesSource(v.ProcessingEngine));
            Assert.Equal(RangeDefinitions.GetDefaultPropertyRange("Exposure"), v.GetPropertyRange("Exposure"));
            Assert.False(v.GetPropertyRange("Exposure").GlobalRange.IsEmpty);
            Assert.False(v.GetPropertyRange("BandingReductionAmount").GlobalRange.IsEmpty);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
