using ALLATO.Core.DestinationProcessing;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class FileDestinationTests
    {
        /// <summary>
        /// The output's TIFF compression reaches the image engine as its own compression value.
        /// </summary>
        [Fact]
        public void TiffCompressionReachesTheEngineAsChosen()
        {
            var destination = new FileDestination { FileName = "out.tif", TiffCompression = TiffCompressionMethod.LZW };
            Assert.Equal(ImgCore.IC_TiffCompression.tcLZW, destination.GetICFileDestination(null).tiffCompression);

            destination.TiffCompression = TiffCompressionMethod.Zip;
            Assert.Equal(ImgCore.IC_TiffCompression.tcZip, destination.GetICFileDestination(null).tiffCompression);
        }
    }
}
