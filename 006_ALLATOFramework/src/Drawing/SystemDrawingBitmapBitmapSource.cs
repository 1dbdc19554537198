/*
 * Wraps a System.Drawing bitmap as a frozen WPF bitmap source that reports Pbgra32 format and the
 * bitmap's size. Pixels are read only when WPF asks for them, by locking the bitmap and passing
 * its scan buffer to CopyPixelsRaw. A null bitmap gives a 0×0 image.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Imaging;

namespace ALLATO.Framework.Drawing
{
    public class SystemDrawingBitmapBitmapSource : CustomBitmapSource
    {
        private readonly Bitmap m_bitmap;

        public SystemDrawingBitmapBitmapSource(Bitmap argIcb)
        {
            m_bitmap = argIcb;
            // Nearest-neighbour scaling keeps pixels sharp when WPF scales the image; this must
            // come before Freeze, since a frozen object rejects property changes.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            this.Freeze();
        }

        public override System.Windows.Media.PixelFormat Format
        {
            get { return PixelFormats.Pbgra32; }
        }

        public override int PixelWidth
        {
            get
            {
                if (m_bitmap != null)
                {
                    return m_bitmap.Width;
                }
                return 0;
            }
        }

        public override int PixelHeight
        {
            get
            {
                if (m_bitmap != null)
                {
                    return m_bitmap.Height;
                }
                return 0;
            }
        } 

        protected override void CopyPixelsCore(Int32Rect argSourceRect, int argDstStride, int argDstBufferSize, IntPtr argDstData)
        {
            // With no bitmap, the destination buffer is left untouched.
            if (m_bitmap == null)
                return;

            // The whole bitmap is locked as premultiplied 32-bit ARGB to match Pbgra32; CopyPixelsRaw
            // picks out the requested rectangle.
            BitmapData data = m_bitmap.LockBits(new Rectangle(0, 0, m_bitmap.Width, m_bitmap.Height),
                ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            try
            {
                CopyPixelsRaw(data.Scan0, data.Stride, argSourceRect, argDstStride, argDstBufferSize, argDstData);
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable by later LockBits calls even if the
                // copy throws.
                m_bitmap.UnlockBits(data);
            }
        }
    }
}
