/*
 * Gives a processor a valid JPEG source, then asks it to process a source with no image, and
 * checks that the call reports an unsupported file rather than reusing the first source.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ALLATO.Common.ImageCore;
using ImgCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    [Collection("Image engine")]
    public class ImageCoreProcessorTests
    {
        [Fact]
        public void ASourceWithoutAnImageIsRefusedInsteadOfProcessingTheOneBefore()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            try
            {
                using (var bitmap = new Bitmap(40, 30))
                    bitmap.Save(path, ImageFormat.Jpeg);
                ImageCore.StaticInit();
                using (var processor = new ImageCoreProcessor())
                using (var target = new ImageCoreBitmap())
                {
                    // The first source must be accepted so the processor holds an image that the
                    // second call could wrongly fall back to.
                    Assert.Equal(IC_Result.resOK, processor.SetSource(new SourceSettings(ImageCoreImage.Create(path, null), null)));
                    var settings = ImageCoreProcessor.GetDefaultProcessSettings();
                    Assert.Equal(IC_Result.resUnsupportedFile, processor.ProcessToBitmap("test", target, new SourceSettings(null, null), ref settings, ProcessQuality.Thumbnail, Size.Empty, false, null, null));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
