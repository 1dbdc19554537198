/*
 * Presents an ImageCoreBitmap as a WPF bitmap source: size comes from the wrapped bitmap and pixel
 * requests are served by copying straight from its data buffer. A null bitmap reports 0 by 0 and
 * copies nothing.
 */
using System.Windows;
using System.Windows.Media;
using ALLATO.Framework.Drawing;

namespace ALLATO.Common.ImageCore
{
    public class ImageCoreBitmapSource : CustomBitmapSource
    {
        private readonly ImageCoreBitmap m_icBitmap;

        public ImageCoreBitmapSource(ImageCoreBitmap argIcb) {
            m_icBitmap = argIcb;
            // Freezing makes the source immutable, so WPF can use it from other threads.
            Freeze();
        }

        public override PixelFormat Format { get { return PixelFormats.Pbgra32; } }

        public override int PixelWidth {
            get {
                if (m_icBitmap != null) {
                    return m_icBitmap.Width;
                }
                return 0;
            }
        }

        public override int PixelHeight {
            get {
                if (m_icBitmap != null) {
                    return m_icBitmap.Height;
                }
                return 0;
            }
        }

        protected override void CopyPixelsCore(Int32Rect argSourceRect, int argDstStride, int argDstBufferSize, System.IntPtr argDstData) {
            if (m_icBitmap == null) {
                return;
            }
            // The wrapped data is passed unconverted, so its rows must already be laid out as the
            // reported Pbgra32 format.
            CopyPixelsRaw(m_icBitmap.Data, m_icBitmap.Stride, argSourceRect, argDstStride, argDstBufferSize, argDstData);
        }
    }
}
