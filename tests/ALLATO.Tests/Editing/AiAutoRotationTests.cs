using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.AiCore;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class AiAutoRotationTests
{
    [Fact]
    public void AutoRotationOnTheStandInFindsNoAngleAndGivesZero()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.AiRotation." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // The program's colour profile library, as the host sets it at start (here an empty one).
            EnvironmentCommon.Default.Initialize(new ColorProfileLibrary(dir, dir, dir));
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(400, 300)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // The levelling is the AI engine's: its stand-in answers unsupported, so no angle and false.
            using var rotation = new AiAutoRotation();
            Assert.False(rotation.CalculateRotationAdjustment(v, out float angle));
            Assert.Equal(0f, angle);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
