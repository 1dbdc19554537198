/*
 * Converts a ColorXRGB into ImgCore's IC_RGBEx32F, passing X, R, G and B in that order.
 */
namespace ALLATO.Common
{
  public static class ColorHelperExtensions
  {
    public static ImgCore.IC_RGBEx32F ToIC_RGBEx32F(this ColorXRGB argClrXrgb)
    {
      return new ImgCore.IC_RGBEx32F(argClrXrgb.X, argClrXrgb.R, argClrXrgb.G, argClrXrgb.B);
    }
  }
}
