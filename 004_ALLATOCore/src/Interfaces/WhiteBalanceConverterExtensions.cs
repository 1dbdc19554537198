/*
 * Extension methods that let an IWhiteBalanceConverter take and return ColorRGB values instead of
 * separate red, green and blue floats. Each method unpacks or packs the three channels and leaves
 * the temperature and tint conversion itself to the converter.
 */
using ALLATO.Common;

namespace ALLATO.Core.Interfaces
{
    public static class WhiteBalanceConverterExtensions
    {
        public static void ConvertWhiteBalanceToTemperatureAndTint(this IWhiteBalanceConverter argConverter, ColorRGB argWhiteBalance, out float argKelvin, out float argTint)
        {
            argConverter.ConvertRedGreenBlueToTemperatureAndTint(argWhiteBalance.R, argWhiteBalance.G, argWhiteBalance.B, out argKelvin, out argTint);
        }

        public static void ConvertTemperatureAndTintToWhiteBalance(this IWhiteBalanceConverter argConverter, float argTemperature, float argTint, out ColorRGB argWhiteBalance)
        {
            argConverter.ConvertTemperatureAndTintToRedGreenBlue(argTemperature, argTint, out float red, out float green, out float blue);

            argWhiteBalance = new ColorRGB(red, green, blue);
        }
    }
}
