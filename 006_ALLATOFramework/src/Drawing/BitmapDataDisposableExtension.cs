/*
 * Lets a bitmap lock sit in a using block, because disposing the returned wrapper releases the
 * lock.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ALLATO.Framework.Drawing
{
    public static class BitmapDataDisposableExtension
    {
        public static DisposableBitmapData LockBitsDisposable(this Bitmap argBitmap, Rectangle argRect, ImageLockMode argFlags, PixelFormat argFormat)
        {
            return new DisposableBitmapData(argBitmap, argRect, argFlags, argFormat);
        }
    }
}
