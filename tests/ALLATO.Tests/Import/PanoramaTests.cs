/*
 * Builds a session in which two solid-colour JPEGs are imported from a card folder into the
 * capture folder and an album, then runs the panorama executer's asynchronous stitch over their
 * variants. The completion callback stores the new image and a success flag, then sets a reset
 * event. The assertions therefore run only after the stitch thread signals, or after the 30-second
 * wait fails. A placeholder file already holding the first panorama name checks that the output is
 * numbered past it. The pixel checks confirm that the red and blue images sit side by side in the
 * result.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.ImageCore;
using ALLATO.Core;
using ALLATO.Core.Adjustments;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.MultiImaging;
using ALLATO.Core.Utilities;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.MultiImaging;
using ALLATO.Tests.Document;
using Xunit;

namespace ALLATO.Tests.Import;

/// <summary>
/// Images imported into a session are stitched into a panorama: the file is written beside them under a
/// name past the earlier panoramas, and its image is added to the album selected when the stitch began.
/// </summary>
public class PanoramaTests : DocumentHost
{
    [Fact]
    public void ImportedImagesAreStitchedIntoAPanoramaFileAddedToTheSelectedAlbum()
    {
        // The card folder is the import source, so the images are written there first to give the
        // import files to bring into the session.
        string card = Directory.CreateDirectory(Path.Combine(m_folder, "card")).FullName;
        // Widths of 40 and 50 at height 30 give a 90 by 30 result when the two are laid edge to
        // edge, which is the size checked further down.
        foreach (var (name, colour, width) in new[] { ("IMG_1.jpg", Color.Red, 40), ("IMG_2.jpg", Color.Blue, 50) })
            using (var bitmap = new Bitmap(width, 30))
            {
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(colour);
                bitmap.Save(Path.Combine(card, name), ImageFormat.Jpeg);
            }
        string capture = Directory.CreateDirectory(Path.Combine(m_folder, "Session", "Capture")).FullName;
        var document = (ISessionDocument)CreateDocument(Path.Combine(m_folder, "Session", "Session.cosessiondb"), BriviVelDocumentType.Session);
        try
        {
            Assert.Equal(ModelEntitiesErrors.DbResult.Ok, document.LoadDocument());
            var album = ImportIntoSessionTests.Album(document);
            ImportIntoSessionTests.Import(document, ProgramFileSystem(), card, capture, album);
            document.SelectOnly(CollectionSelectionFactory.CreateCollectionSelection(album));
            // An empty file under the first panorama name makes that name taken, so the stitch has
            // to choose IMG_2_Panorama1.dng, as asserted below.
            File.WriteAllText(Path.Combine(capture, "IMG_2_Panorama.dng"), "");
            // The stitch works on each image's first variant; GetImage finds the imported images
            // by their path in the capture folder.
            var variants = new[] { "IMG_1.jpg", "IMG_2.jpg" }.Select(n => document.GetImage(Path.Combine(capture, n)).Variants.First()).ToList();

            // The engine and the colour profile library, as the host sets them at start (here an empty one).
            ImageCore.StaticInit();
            EnvironmentCommon.Default.Initialize(new ColorProfileLibrary(card, card, card));
            var done = new ManualResetEventSlim();
            IImage panorama = null;
            bool stitched = false;
            PanoramaExecuter.Instance.AddImages(variants);
            // The activity factory gives the stitch's activity an id and a display name, and the
            // callback ignores its first two arguments.
            PanoramaExecuter.Instance.StitchPanoramaAsync(variants, WarpType.Cylindrical, System.Windows.Size.Empty, () => new CatalogImportPluginTests.Activity { Id = "panorama", DisplayNames = new[] { "Panorama" } },
                (d, c, i, ok) => { panorama = i; stitched = ok; done.Set(); }, document, new MaskRegenerationManagers(null, null));
            // The 30-second wait bounds the background stitch; without it the checks could read
            // panorama while it is still null.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));

            Assert.True(stitched);
            string file = Path.Combine(capture, "IMG_2_Panorama1.dng");
            Assert.Equal(file, panorama.AbsoluteFileSystemPath);
            using (var image = new Bitmap(file))
            {
                Assert.Equal(new Size(90, 30), image.Size);
                // At x 20 the pixel lies in the left 40 columns, which come from the red image,
                // and at x 65 it lies in the right 50, which come from the blue one. Thresholds
                // are used instead of exact values because JPEG compression is lossy.
                Assert.True(image.GetPixel(20, 15).R > 200 && image.GetPixel(20, 15).B < 50);
                Assert.True(image.GetPixel(65, 15).B > 200 && image.GetPixel(65, 15).R < 50);
            }
            Assert.Contains(panorama.Variants.First(), album.GetAllVariants());
        }
        finally
        {
            // Disposing in finally releases the document even when an assertion throws.
            document.Dispose();
        }
    }
}
