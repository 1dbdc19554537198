using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ALLATO.Framework.Drawing
{
    /// <summary>
    /// This function makes copied Moll functions:
    /// WriteableBitmap.CopyPixels
    /// BitmapSource.CopyPixels
    /// avaliable where you can implement the actual CopyPixels functionality in a subclass.
    /// </summary>
    public abstract class CustomBitmapSource : BitmapSource
    {
        /// <summary>
        /// Copies the pixels of the given area into the destination buffer.
        /// </summary>
        protected abstract void CopyPixelsCore(Int32Rect argSourceRect, int argDstStride, int argDstBufferSize, IntPtr argDstData);

        #region DLL Import

        /// <summary>
        /// Uses the function RtlMoveMemory to copy memory to the bitmap's backbuffer
        /// </summary>
        /// <param name="argDestination">The destination memory address</param>
        /// <param name="argSource">The source memory address</param>
        /// <param name="argLength">The length of the block of memory to copy (in bytes)</param>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr argDestination, IntPtr argSource, uint argLength);

        #endregion

        #region Properties from WriteableBitmap

        /// <summary>
        /// Gets the horizontal dots per inch (DPI) of the bitmap.
        /// </summary>
        public override double DpiX
        {
            // Every instance reports 96 DPI, so one pixel maps to one device-independent unit
            // regardless of the source data.
            get
            {
                return DPIs.ppi96;
            }
        }

        /// <summary>
        /// Gets the vertical dots per inch (DPI) of the bitmap.
        /// </summary>
        public override double DpiY
        {
            get
            {
                return DPIs.ppi96;
            }
        }

        #endregion

        #region WriteableBitmap

        /// <summary>
        /// Creates a new instance of type BitmapSource.
        /// </summary>
        /// <returns>
        /// When implemented in a derived class, returns a new instance of the
        /// derived class.
        /// </returns>
        protected override Freezable CreateInstanceCore()
        {
            // A Freezable clone needs a new instance of the concrete subclass, so every subclass
            // must have a public parameterless constructor or this call throws.
            return (Freezable)Activator.CreateInstance(GetType());
        }

        #endregion

        #region BitmapSource

        /// <summary>
        /// Copies the pixels to the specified array.
        /// </summary>
        /// <param name="argPixels">The pixel buffer.</param>
        /// <param name="argStride">The stride of the bitmap.</param>
        /// <param name="argOffset">The offset into the buffer.</param>
        public sealed override void CopyPixels(Array argPixels, int argStride, int argOffset)
        {
            // Covers the whole bitmap by passing an explicit full-size rectangle rather than an
            // empty one.
            CopyPixels(new Int32Rect(0, 0, PixelWidth, PixelHeight), argPixels, argStride, argOffset);
        }

        /// <summary>
        /// Copies the pixels to the specified array.
        /// </summary>
        /// <param name="argSourceRect">The area of interest within the bitmap.</param>
        /// <param name="argPixels">The pixel buffer.</param>
        /// <param name="argStride">The stride of the bitmap.</param>
        /// <param name="argOffset">The offset into the buffer.</param>
        public sealed override void CopyPixels(Int32Rect argSourceRect, Array argPixels, int argStride, int argOffset)
        {
            // A negative offset would move the destination pointer in front of the pinned array.
            if (argOffset < 0)
            {
                throw new ArgumentOutOfRangeException("argOffset");
            }

            using (NativeInterop.PinArray pinnedArray = new NativeInterop.PinArray(argPixels))
            {
                // The offset counts array elements, not bytes, so it is scaled by the element
                // size; for example, offset 10 into an int array is 40 bytes.
                int elementOffset = argOffset * pinnedArray.ElementSize;
                // An offset at or past the end of the buffer leaves no room for even one byte.
                if (elementOffset >= pinnedArray.Size)
                {
                    throw new IndexOutOfRangeException();
                }

                IntPtr destinationBuffer = pinnedArray.Data;
                // ToInt64 keeps the pointer arithmetic in 64 bits so large offsets on 64-bit
                // processes do not truncate.
                destinationBuffer = new IntPtr(destinationBuffer.ToInt64() + elementOffset);

                // Only the bytes after the offset are passed on as the usable size, so the size
                // check below measures the space that is really left.
                CopyPixels(argSourceRect, destinationBuffer, pinnedArray.Size - elementOffset, argStride);
            }
        }

        /// <summary>
        /// Copies the pixels to the specified pointer.
        /// </summary>
        /// <param name="argSourceRect">The area of interest within the bitmap.</param>
        /// <param name="argPixels">The pixel buffer pointer.</param>
        /// <param name="argBufferSize">The size of the pixels buffer</param>
        /// <param name="argStride">The stride of the bitmap.</param>
        public sealed override void CopyPixels(Int32Rect argSourceRect, IntPtr argPixels, int argBufferSize, int argStride)
        {
            // An empty rectangle means "the whole bitmap"; X and Y keep their values, which are 0
            // for Int32Rect.Empty.
            if (argSourceRect.IsEmpty)
            {
                argSourceRect.Width = PixelWidth;
                argSourceRect.Height = PixelHeight;
            }

            // The rectangle must have area and lie fully inside the bitmap, or the copy would read
            // outside the source pixels.
            if (!argSourceRect.HasArea ||
                argSourceRect.X < 0 ||
                argSourceRect.Y < 0 ||
                argSourceRect.X + argSourceRect.Width > PixelWidth ||
                argSourceRect.Y + argSourceRect.Height > PixelHeight)
            {
                throw new ArgumentOutOfRangeException("argSourceRect");
            }

            if (argPixels == IntPtr.Zero)
            {
                throw new ArgumentNullException("argPixels");
            }

            if (argStride < 1)
            {
                throw new ArgumentOutOfRangeException("argStride");
            }

            // The destination must hold one full stride for every row; for example, 10 rows at
            // stride 400 need at least 4000 bytes.
            if (argBufferSize < argSourceRect.Height * argStride)
            {
                throw new ArgumentOutOfRangeException("argBufferSize");
            }

            CopyPixelsCore(argSourceRect, argStride, argBufferSize, argPixels);
        }

        /// <summary>
        /// http://www.codeproject.com/Articles/37079/Using-pointers-to-access-pixels-on-WriteableBitmap
        /// This is a 1-to-1 method - it is what it is.
        /// </summary>
        protected void CopyPixelsRaw(IntPtr argPixels, int argSrcStride, Int32Rect argSourceRect, int argDstStride, int argDstBufferSize, IntPtr argDstData)
        {
            int startRow = argSourceRect.Y;
            // The row count is capped by what the destination buffer can hold, so a short buffer
            // copies fewer rows instead of overrunning.
            int endRow = Math.Min(argSourceRect.Y + argSourceRect.Height, startRow + argDstBufferSize / argDstStride);
            IntPtr srcStartPtr = argPixels + startRow * argSrcStride;

            // Integer division assumes a whole number of bytes per pixel; formats below 8 bits per
            // pixel give 0 here.
            int bytesPerPixel = Format.BitsPerPixel / 8;
            uint copyWidth = (uint)(argSourceRect.Width * bytesPerPixel);

            // When both the full width and the strides match, the rows are contiguous in both
            // buffers and one block copy replaces the per-row loop.
            if (argSourceRect.Width == PixelWidth && argSrcStride == argDstStride)
            {
                CopyMemory(argDstData, srcStartPtr, (uint)(argSourceRect.Height * argSrcStride));
            }
            else
            {
                int xOffset = argSourceRect.X * bytesPerPixel;

                for (int row = startRow; row < endRow; row++)
                {
                    // Each row copies only the rectangle's width, starting X pixels into the
                    // source row, and advances each pointer by its own stride.
                    CopyMemory(argDstData, srcStartPtr + xOffset, copyWidth);
                    argDstData += argDstStride;
                    srcStartPtr += argSrcStride;
                }
            }
        }

        #endregion
    }
}
