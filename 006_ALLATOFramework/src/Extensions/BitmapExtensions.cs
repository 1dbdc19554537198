/*
 * Converts a GDI+ Bitmap into a WPF BitmapSource through a native GDI bitmap handle.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace ALLATO.Framework.Extensions
{
  public static class BitmapExtensions
  {
    public static BitmapSource ToBitmapSource(this Bitmap argBmp)
    {
      IntPtr hBitmap = argBmp.GetHbitmap();
      try
      {
        return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(argBmp.Width, argBmp.Height));
      }
      finally
      {
        // GetHbitmap allocates a GDI object the garbage collector does not free, so it is deleted
        // here even when the conversion throws, or each call would leak one handle.
        DeleteObject(hBitmap);
      }
    }

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DeleteObject(IntPtr hObject);
  }
}
