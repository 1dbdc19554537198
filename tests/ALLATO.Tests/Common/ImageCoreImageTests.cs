/*
 * Builds a JPEG with an embedded XMP packet, opens it through ImageCoreImage and checks the size,
 * format and XMP it reports, then runs a readout job through a package. A second test checks how
 * ImageCoreI18N maps English engine labels and multishot types to resource strings, and what it
 * gives back for unknown ones.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using ALLATO.Common.ImageCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    [Collection("Image engine")]
    public class ImageCoreImageTests
    {
        /// <summary>
        /// A 40 x 30 JPEG with an XMP packet in its APP1 segment.
        /// </summary>
        private static byte[] JpegWithXmp(string argXmp)
        {
            byte[] jpeg;
            using (var bitmap = new Bitmap(40, 30))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            // The payload is the 29-byte XMP namespace identifier, ending in a zero byte, followed
            // by the UTF-8 XMP text.
            var payload = Encoding.ASCII.GetBytes("http://ns.adobe.com/xap/1.0/\0").Concat(Encoding.UTF8.GetBytes(argXmp)).ToArray();
            // An APP1 marker, then a big-endian length that counts its own two bytes plus the
            // payload: for 100 bytes of XMP text that is 29 + 100 + 2 = 131.
            var segment = new byte[] { 0xFF, 0xE1, (byte)((payload.Length + 2) >> 8), (byte)(payload.Length + 2) }.Concat(payload);
            // The segment goes right after the two-byte start-of-image marker, ahead of the
            // segments the encoder wrote.
            return jpeg.Take(2).Concat(segment).Concat(jpeg.Skip(2)).ToArray();
        }

        [Fact]
        public void ImageFileInfoAndMetadataAreRead()
        {
            const string xmp = "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"/></x:xmpmeta>";
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            try
            {
                File.WriteAllBytes(path, JpegWithXmp(xmp));

                Assert.True(ImageCoreImage.CanHandle(path));
                // The .txt path was never written, so this checks refusal of a path with the wrong
                // extension and no file.
                Assert.False(ImageCoreImage.CanHandle(Path.ChangeExtension(path, ".txt")));
                var image = ImageCoreImage.Create(path, null);
                // ToDictionary throws if the engine reports a block name twice, which would fail
                // the test.
                var info = image.ReadInfoBlock(ImgCore.IC_InfoBlockType.infbMetaData, ProcessingEngine.BriviVel10).ToDictionary(e => e.BlockName, e => e.BlockValue);

                Assert.Equal("40", info["IB_I_WIDTH"]);
                Assert.Equal("30", info["IB_I_HEIGHT"]);
                Assert.Equal("JPEG", info["IB_S_EXP_FORMAT"]);
                Assert.Equal(xmp, image.GetMetadataInXMPFormat());
                Assert.True(image.IsProcessedFile);

                // The engine stand-in renders nothing: a package's readout job ends without a value.
                ImageCore.StaticInit();
                var settings = ImageCoreProcessor.GetDefaultProcessSettings();
                var readout = new ImageCorePackage.ReadoutJob(new PointF(10, 10), ImgCore.IC_SampleType.stLevels, 1, 0, false, null, ref settings);
                var package = new ImageCorePackage();
                package.AddJob(readout);
                Assert.Equal(ImgCore.IC_Result.resUnsupported, package.Run(image, ref settings));
                Assert.Null(readout.Task.Result);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EngineLabelsAreLookedUpByTheirEnglishName()
        {
            Assert.Equal(ResourceStrings.IC_camera_serial_number, ImageCoreI18N.Translate("Camera Serial-Number"));
            // A label with no entry comes back unchanged.
            Assert.Equal("Not a field", ImageCoreI18N.Translate("Not a field"));
            Assert.Equal(ResourceStrings.MULTISHOT_TYPE_TIMELAPSE, ImageCoreI18N.TranslateMultishotTypeEnumValue(GARTARO.ModelCoreWrapper.McMultiShotType.TimeLapse));
            // A multishot value outside the enum maps to the metadata string for none.
            Assert.Equal(ImageCoreI18NResources.VALUE_METADATA_NONE_FULL, ImageCoreI18N.TranslateMultishotTypeEnumValue((GARTARO.ModelCoreWrapper.McMultiShotType)(-1)));
        }
    }
}
