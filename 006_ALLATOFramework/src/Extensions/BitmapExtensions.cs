using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ALLATO.Framework.Extensions
{
  public static class BitmapExtensions
  {
    public static BitmapSource ToBitmapSource(this Bitmap argBmp)
    {
      // Converts through a GDI bitmap handle. The result is sized to the source bitmap's pixel
      // width and height.
      return Imaging.CreateBitmapSourceFromHBitmap(argBmp.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(argBmp.Width, argBmp.Height));
    }
  }
}
