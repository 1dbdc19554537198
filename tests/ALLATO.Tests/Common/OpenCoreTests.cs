/*
 * Checks colour conversion between RGB and HSV and the text the camera value formatters produce,
 * first through the default path and then through a managed converter passed in explicitly. The
 * values used imply RGB channels on 0 to 255, hue in degrees, and saturation and value on 0 to
 * 100.
 */
using ALLATO.Common.OpenCore;
using ALLATO.Common.OpenCore.PropertyStringFormatters;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class OpenCoreTests
    {
        [Fact]
        public void ColoursAndCameraValuesAreConvertedByTheNativeLibrary()
        {
            var orange = MultiColor.FromRGB(255f, 128f, 0f);
            // The hue is 60 × 128 / 255 ≈ 30.1, so it is compared rounded to a whole number;
            // saturation and value are checked to one decimal.
            Assert.Equal(30f, orange.H, 0);
            Assert.Equal(100f, orange.S, 1);
            Assert.Equal(100f, orange.V, 1);

            var green = MultiColor.FromHSV(120f, 50f, 100f);
            Assert.Equal(new[] { 127.5f, 255f, 127.5f }, new[] { green.R, green.G, green.B });

            // 1 / 0.008 = 125, so the time is shown as a fraction; the bias 0.67 rounds to one
            // decimal with an explicit sign, and 35.6 rounds to a whole millimetre.
            Assert.Equal("1/125", new PropertyExposureTimeFormatter().Format("0.008", null));
            Assert.Equal("+0.7", new PropertyExposureBiasFormatter(true).Format("0.67", null));
            Assert.Equal("5.6", OpenCore.PrettyPrint_FormatFNumber(5.6, false));
            // The boolean adds the "f/" prefix.
            Assert.Equal("f/11", OpenCore.PrettyPrint_FormatFNumber(11.0, true));
            Assert.Equal("36 mm", new PropertyFocalLengthFormatter().Format("35.6", null));
            Assert.Equal("1/125", new PropertyExposureTimeStringFormatter().Format("0.008"));
            Assert.Equal("SHUTTER_TIME_BULB", new PropertyExposureTimeObjectFormatter().Format(double.PositiveInfinity));
            Assert.Equal("APERTURE_FORMAT 5.6", new PropertyApertureStringFormatter().Format("5.6"));
        }

        [Fact]
        public void AnExposureTimeThatIsNoNumberIsShownAsGiven()
        {
            Assert.Equal("n/a", new PropertyExposureTimeFormatter().Format("n/a", null));
        }

        [Fact]
        public void TheManagedConverterUsesTheSameScalesAsTheNativeOne()
        {
            var converter = MultiColor.ColorHelperHsvColorConverter.DefaultInstance;

            // 127.5 / 255 × 60 is exactly 30, so unlike the first test these values are compared
            // without a tolerance.
            var orange = MultiColor.FromRGB(255f, 127.5f, 0f, converter);
            Assert.Equal(new[] { 30f, 100f, 100f }, new[] { orange.H, orange.S, orange.V });

            var green = MultiColor.FromHSV(120f, 50f, 100f, converter);
            Assert.Equal(new[] { 127.5f, 255f, 127.5f }, new[] { green.R, green.G, green.B });
        }
    }
}
