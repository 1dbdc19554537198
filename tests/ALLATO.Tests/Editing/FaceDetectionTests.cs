/*
 * Checks how FaceDetectionExecutor caches faces on an image. The first GetOrDetectFaces runs
 * detection, stores the result and sets FacesCalculated, and later calls return that same list. A
 * list assigned to Faces is returned as it is. A null image passed to GetFaces and a blank bitmap
 * both yield empty results.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ImageCore;
using ALLATO.Core;
using ALLATO.Core.FaceDetection;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class FaceDetectionTests
{
    [Fact]
    public void FacesAreDetectedOncePerImageAndKeptOnIt()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ALLATO.Tests.Faces." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string jpg = Path.Combine(dir, "a.jpg");
            using (var bitmap = new Bitmap(64, 48)) bitmap.Save(jpg, ImageFormat.Jpeg);
            IFileSystem fs = FileSystemFactory.CreateWithoutNotifications();
            var undo = new UndoManager(new ALLATO.Framework.Messaging.StandardMessageBus());
            var image = ALLATO.Core.Image.CreateTemporary(jpg, f => fs.GetFile(f, IntPtr.Zero, true), undoManager: undo);

            // The engine's stand-in has no trained detector: it finds no face, and the image remembers that.
            Assert.False(image.FacesCalculated);
            // Detection on this blank image finds nothing, yet the empty result still counts as
            // calculated.
            var faces = FaceDetectionExecutor.GetOrDetectFaces(image);
            Assert.Empty(faces);
            Assert.True(image.FacesCalculated);
            // Assert.Same checks reference identity, so the second call must return the stored
            // list rather than a newly detected one.
            Assert.Same(faces, FaceDetectionExecutor.GetOrDetectFaces(image));

            // Faces the image already holds (as read from its settings) are handed out without detecting again.
            var kept = new List<McFace> { new McFace(new CropRectangle(10, 10, 8, 8), default, default, default, default, default, default, 0.9f, 1f, 0.1f) };
            // Assigning Faces replaces the stored list; this face's box is centred on (10,10) and
            // is 8 by 8.
            image.Faces = kept;
            Assert.Same(kept, FaceDetectionExecutor.GetOrDetectFaces(image));

            Assert.Empty(FaceDetectionExecutor.GetFaces(null));
            // A bitmap can be searched directly, without an image object.
            using (var bitmap = new Bitmap(64, 48)) Assert.Empty(FaceDetectionExecutor.GetFacesInBitmap(bitmap));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
