/*
 * Wraps a native engine bitmap handle and copies pixels between it and GDI+ or WPF images. The
 * constructors either adopt an existing handle or create a new engine bitmap. A new bitmap is
 * filled from a System.Drawing Bitmap byte by byte, following both row strides, or from a WPF
 * BitmapSource converted to Bgra32. The To methods copy the engine pixels back out as new or
 * reused bitmaps, and they turn an empty engine bitmap into a 1x1 Bitmap or a null BitmapSource.
 * Width, Height, Stride and Data query the engine on each access, and Dispose releases the handle
 * only when the wrapper owns it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ALLATO.Framework;

namespace ALLATO.Common.ImageCore
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    public sealed class ImageCoreBitmap : IDisposable
    {
        #region Private

        private readonly ImgCore.ImageCoreBitmapHandle m_handle;
        /// <summary>
        /// When false, the handle belongs to other code and Dispose leaves it open.
        /// </summary>
        private readonly bool m_ownsHandle;

        #endregion

        #region Public

        public ImageCoreBitmap(ImgCore.ImageCoreBitmapHandle argHandle, bool argOwnsHandle = true)
        {
            m_handle = argHandle;
            m_ownsHandle = argOwnsHandle;
            // An invalid handle makes the constructor throw, so no wrapper is ever returned for
            // it.
            if (argHandle.IsInvalid)
            {
                throw new Exception("Could not create ImageCoreBitmap");
            }
        }

        /// <summary>
        /// Delegates to the handle constructor, so an invalid handle from ICB_Create throws there.
        /// </summary>
        public ImageCoreBitmap() : this(ImgCore.ImgCoreDll.ICB_Create(), true)
        {
        }

        public ImageCoreBitmap(Bitmap argBitmap, bool argOwnsHandle = true)
        {
            m_ownsHandle = argOwnsHandle;
            int w = argBitmap.Width;
            int h = argBitmap.Height;
            // The engine bitmap always uses 4 bytes per pixel, whatever the source format.
            m_handle = ImgCore.ImgCoreDll.ICB_CreateARGB8(w, h);
            if (m_handle.IsInvalid)
            {
                throw new Exception("Could not create ImageCoreBitmap");
            }
            IntPtr icBitmap = ImgCore.ImgCoreDll.ICB_GetData(Handle);
            // The engine's row stride can exceed width*4, so the copy below steps rows by stride
            // instead of assuming packed rows.
            Int32 iStride = ImgCore.ImgCoreDll.ICB_GetStride(Handle);

            // Unknown formats are reported and then locked as 32-bit ARGB, so GDI+ converts them
            // to 4 bytes per pixel.
            int nBytesPerPixel = 4;  // 4 => Argb8, icImg stride
            PixelFormat lockFormat = argBitmap.PixelFormat;
            switch (argBitmap.PixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                    nBytesPerPixel = 3;
                    break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    nBytesPerPixel = 4;
                    break;
                default:
                    Log.LogLineAndDebugFail("Unknown pixelformat in ImageCoreBitmap constructor");
                    lockFormat = PixelFormat.Format32bppArgb;
                    nBytesPerPixel = 4;
                    break;
            }

            // For known formats LockBits uses the bitmap's own pixel format so no conversion
            // happens. Bytes are copied in their existing in-memory order.
            BitmapData winformsBm = argBitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, lockFormat);
            unsafe
            {
                byte* icImg = (byte*)icBitmap;
                byte* winformsImg = (byte*)winformsBm.Scan0;
                if (icImg == null)
                {
                    throw new NullReferenceException("Could not allocate icImg (" + w + ", " + h + ")");
                }
                if (winformsImg == null)
                {
                    throw new NullReferenceException("Could not allocate winformsImg");
                }
                // Running byte offsets into the two buffers; both advance per pixel and then skip
                // their own row padding.
                int icStride = 0;
                int imgStride = 0;
                for (int y = 0; y < winformsBm.Height; y++)
                {
                    for (int x = 0; x < winformsBm.Width; x++)
                    {
                        icImg[icStride] = winformsImg[imgStride];
                        icImg[icStride + 1] = winformsImg[imgStride + 1];
                        icImg[icStride + 2] = winformsImg[imgStride + 2];
                        if (nBytesPerPixel > 3)
                        {
                            icImg[icStride + 3] = winformsImg[imgStride + 3];
                        }
                        else
                        {
                            // 24-bit sources have no alpha, so the fourth byte is set fully
                            // opaque.
                            icImg[icStride + 3] = 255;
                        }
                        icStride += 4;
                        imgStride += nBytesPerPixel;
                    }
                    // For example, width 3 at 24 bits gives 9 data bytes per row; with a GDI+
                    // stride of 12 the source offset skips 3 padding bytes to reach 12, and the
                    // engine offset likewise skips iStride minus 12.
                    icStride += (iStride - winformsBm.Width * 4);
                    imgStride += winformsBm.Stride - winformsBm.Width * nBytesPerPixel;
                }
            }
            // Releases the GDI+ lock after copying; the source bitmap's pixels are only read.
            argBitmap.UnlockBits(winformsBm);
        }

        /// <summary>
        /// Copies a WPF image into a new engine bitmap, as 32-bit BGRA.
        /// </summary>
        public ImageCoreBitmap(System.Windows.Media.Imaging.BitmapSource argBitmap)
        {
            m_ownsHandle = true;
            // Bgra32 sources are used as they are; any other format is converted first, so the
            // bytes match the engine's 4 bytes per pixel.
            var source = argBitmap.Format == System.Windows.Media.PixelFormats.Bgra32
                ? argBitmap
                : new System.Windows.Media.Imaging.FormatConvertedBitmap(argBitmap, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            m_handle = ImgCore.ImgCoreDll.ICB_CreateARGB8(source.PixelWidth, source.PixelHeight);
            if (m_handle.IsInvalid)
            {
                throw new Exception("Could not create ImageCoreBitmap");
            }
            // Int32Rect.Empty copies the whole image, and the buffer size and stride are the
            // engine's, so WPF writes each row at the engine's row offsets.
            source.CopyPixels(System.Windows.Int32Rect.Empty, Data, Stride * Height, Stride);
        }

        public ImgCore.ImageCoreBitmapHandle Handle => m_handle;

        public ImgCore.IC_Result DumpToFileAsBmp(string argPath)
        {
            return ImgCore.ImgCoreDll.ICB_DumpToFile(m_handle, argPath);
        }

        /// <summary>
        /// A frozen WPF copy of the pixels (BGRA, premultiplied or not as ToClonedBitmap reads
        /// them); null for an empty bitmap.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource ToBitmapSourceDeepCopy(bool argUsePremultipliedAlpha = true)
        {
            // An empty engine bitmap yields null instead of an invalid BitmapSource.
            if (Width <= 0 || Height <= 0 || Stride <= 0)
            {
                return null;
            }
            var format = argUsePremultipliedAlpha ? System.Windows.Media.PixelFormats.Pbgra32 : System.Windows.Media.PixelFormats.Bgra32;
            // 96 DPI is used on both axes; format decides whether WPF treats the bytes as
            // premultiplied.
            var source = System.Windows.Media.Imaging.BitmapSource.Create(Width, Height, 96, 96, format, null, Data, Stride * Height, Stride);
            // Freezing makes the copy read-only and usable from threads other than the one that
            // created it.
            source.Freeze();
            return source;
        }

        public Bitmap ToClonedBitmap(bool argUsePremultipliedAlpha = true)
        {
            int width = Width;
            int height = Height;
            int stride = Stride;
            if (width <= 0 || height <= 0 || stride <= 0)
            {
                // A 1x1 placeholder is returned instead of null, so callers always get a Bitmap to
                // dispose.
                return new Bitmap(1, 1);
            }
            return BitmapHelper.DeepCopyBitmap(width, height, stride, ImgCore.ImgCoreDll.ICB_GetData(m_handle), argUsePremultipliedAlpha ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppArgb);
        }

        public Bitmap ToClonedBitmapReplaceOriginalContentIfPossible(Bitmap argOriginal)
        {
            int width = Width;
            int height = Height;
            int stride = Stride;
            if (width <= 0 || height <= 0 || stride <= 0)
            {
                argOriginal?.Dispose();
                return new Bitmap(1, 1);
            }
            try
            {
                // The original's buffer is reused only when its size and premultiplied format
                // match exactly; otherwise a new bitmap is made.
                if (argOriginal != null && argOriginal.Width == width && argOriginal.Height == height && argOriginal.PixelFormat == PixelFormat.Format32bppPArgb)
                {
                    BitmapHelper.CopyDataIntoImage(width, height, stride, ImgCore.ImgCoreDll.ICB_GetData(m_handle), PixelFormat.Format32bppPArgb, argOriginal);
                    return argOriginal;
                }
                // A mismatching original is disposed before the new copy is made, so after the
                // call only the returned bitmap should be used.
                argOriginal?.Dispose();
                return BitmapHelper.DeepCopyBitmap(width, height, stride, ImgCore.ImgCoreDll.ICB_GetData(m_handle), PixelFormat.Format32bppPArgb);
            }
            catch
            {
                // Any failure falls back to a fresh premultiplied copy through ToClonedBitmap's
                // default argument.
                return ToClonedBitmap();
            }
        }

        /// <summary>
        /// Each of these properties calls the engine on every access and returns 0, or IntPtr.Zero
        /// for Data, when there is no handle.
        /// </summary>
        public Int32 Width => Handle != null ? ImgCore.ImgCoreDll.ICB_GetWidth(Handle) : 0;

        public Int32 Height => Handle != null ? ImgCore.ImgCoreDll.ICB_GetHeight(Handle) : 0;

        public Int32 Stride => Handle != null ? ImgCore.ImgCoreDll.ICB_GetStride(Handle) : 0;

        public IntPtr Data => Handle != null ? ImgCore.ImgCoreDll.ICB_GetData(Handle) : IntPtr.Zero;

        public void Dispose()
        {
            // A non-owning wrapper leaves the handle open, so the code that supplied it must
            // release it.
            if (m_ownsHandle)
            {
                if (m_handle != null && !m_handle.IsInvalid)
                {
                    m_handle.Dispose();
                }
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
