/*
 * Checks which value ColorProfileLoader.LoadICC hands the engine for a variant's colour profile.
 * It returns the text EMBEDDED for a null variant or a variant with no profile, and the profile's
 * path when the profile is not marked local. When the profile is marked local, it returns a key
 * made from the bytes. The key checks change one thing at a time: the same bytes under another
 * name give the same key, and one changed byte gives a different key, so the key follows the bytes
 * and not the name.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Core;
using ALLATO.Core.ICC;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class ColorProfileLoaderTests
{
    [Fact]
    public void TheEngineGetsTheEmbeddedProfileALibraryPathOrTheKeyOfLocalBytes()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Icc." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);
            ICoreVariant v = image.CoreVariants.FirstOrDefault() ?? image.CreateCoreVariant(CoProcessingEngine.current);

            // A null variant is accepted and treated like a variant without a profile.
            Assert.Equal("EMBEDDED", ColorProfileLoader.LoadICC(null).Value);
            v.ColorProfile = null;
            Assert.Equal("EMBEDDED", ColorProfileLoader.LoadICC(v).Value);

            string libraryPath = Path.Combine(dir, "Portrait.icc");
            // With the third argument false, the path itself comes back, even though no file is
            // written there.
            v.ColorProfile = new McICCProfile(new byte[] { 1, 2 }, libraryPath, false);
            Assert.Equal(libraryPath, ColorProfileLoader.LoadICC(v).Value);

            // Local bytes are handed over under a key made from them: the same bytes, the same key.
            v.ColorProfile = new McICCProfile(new byte[] { 7, 8, 9 }, "Camera", true);
            // With the third argument true, the name is not what comes back; comparing with
            // EMBEDDED only proves the key is something else.
            string key = ColorProfileLoader.LoadICC(v).Value;
            Assert.NotEqual("EMBEDDED", key);
            v.ColorProfile = new McICCProfile(new byte[] { 7, 8, 9 }, "Same bytes", true);
            Assert.Equal(key, ColorProfileLoader.LoadICC(v).Value);
            // Only the last byte differs (9 to 10), and that alone changes the key.
            v.ColorProfile = new McICCProfile(new byte[] { 7, 8, 10 }, "Camera", true);
            Assert.NotEqual(key, ColorProfileLoader.LoadICC(v).Value);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
