/*
 * Checks that wrapping an 8-bit indexed GDI+ bitmap in ImageCoreBitmap and cloning it out gives
 * pixels in their palette colours rather than raw index values.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Common.ImageCore;
using Xunit;

namespace ALLATO.Tests.Common
{
    [Collection("Image engine")]
    public class ImageCoreBitmapTests
    {
        [Fact]
        public void AnIndexedBitmapIsCopiedInItsPaletteColours()
        {
            var colour = Color.FromArgb(255, 200, 100, 50);
            using (var indexed = new Bitmap(3, 2, PixelFormat.Format8bppIndexed))
            {
                // Bitmap.Palette returns a copy, so the edited palette must be assigned back to
                // take effect.
                var palette = indexed.Palette;
                palette.Entries[0] = colour;
                indexed.Palette = palette;
                using (var engineBitmap = new ImageCoreBitmap(indexed, true))
                using (var copy = engineBitmap.ToClonedBitmap(false))
                {
                    Assert.Equal(colour.ToArgb(), copy.GetPixel(0, 0).ToArgb());
                    Assert.Equal(colour.ToArgb(), copy.GetPixel(2, 1).ToArgb());
                }
            }
        }
    }
}
