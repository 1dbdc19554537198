/*
 * Gives a temporary JPEG's variant a stored lens cast calibration profile named Bench. It then
 * checks that applying another profile throws and leaves Bench in place, and that applying none
 * clears the profile in a step that undo reverts.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.Lens;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class LccApplyTests
{
    [Fact]
    public void AnLccIsRefusedWhereTheImageCannotTakeOneAndClearingItIsUndone()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.LccApply." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);
            // Seeding a profile first makes it visible whether a refused apply leaves the existing
            // one alone.
            v.SetValue("LCCSideCarInMemory", new McLCCProfile(new byte[] { 1, 2, 3 }, "Bench"));

            // A JPEG takes no lens cast calibration: a profile is refused and the one in place stays.
            Assert.False(image.IsLensCastCalibrationPossible);
            // The refusal is an InvalidOperationException thrown before the stored value changes,
            // as the next assertion shows.
            Assert.Throws<InvalidOperationException>(() => LccManager.ApplyLCCToVariant(v, v, new McLCCProfile(new byte[] { 4 }, "Other"), true, false));
            Assert.Equal("Bench", v.GetValue<McLCCProfile>("LCCSideCarInMemory").displayName);

            // No profile clears it, whatever the image; undo brings it back.
            LccManager.ApplyLCCToVariant(v, v, null, false, false);
            Assert.Null(v.GetValue<McLCCProfile>("LCCSideCarInMemory"));
            // One undo reverses the clearing, and the Bench profile reads back.
            undo.Undo();
            Assert.Equal("Bench", v.GetValue<McLCCProfile>("LCCSideCarInMemory").displayName);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
