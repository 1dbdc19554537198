/*
 * Presents one image variant of an IDecoder to native callers as a WIC bitmap frame, covering its
 * size, pixel format, pixels, thumbnail, preview, color contexts and metadata block readers. When
 * the decoder implements IDecoderWithDirectColorContexts, pixel copies and color contexts go
 * straight to it. Otherwise the decoder hands back System.Drawing bitmaps, which are either copied
 * row by row into the caller's buffer or wrapped as WIC bitmaps through the imaging factory. The
 * variant index passed to the constructor picks which image every call reads. The static
 * color-context helpers are shared with WICBitmapDecoder.GetColorContexts.
 */
using System;
using System.Runtime.InteropServices;
using WIC;
using System.Linq;

namespace GARTARO.WICCODEC.CODEC
{
    [Guid("057293C4-8473-4226-AD0E-E435887ED4F2")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("IxdeVik.WIC.WICBitmapFrameDecoder")]
    public class WICBitmapFrameDecoder : NativeMethods.IWICBitmapFrameDecode, NativeMethods.IWICBitmapSource, NativeMethods.IWICMetadataBlockReader, IAPPCoreBitmapFrameExtensions
    {
        private readonly IDecoder mDecoder;
        private readonly int mVariant;
        /// <summary>
        /// Set only by the constructor for the 999 variant; GetSize then asks the decoder for
        /// unscaled dimensions even though the thumbnail variant is read.
        /// </summary>
        private bool mAlwaysGiveUnscaledSize = false;

        // The first variant of all WICBitmapFrameDecoders is the thumbnail.
        internal WICBitmapFrameDecoder(IDecoder decoder, uint variant)
        {
            this.mDecoder = decoder;

            // A variant of 999 is not a real index: it maps to variant 0 and switches on unscaled
            // sizes, so a caller passing 999 gets the thumbnail variant reported at unscaled size.
            if (variant == 999)
            {
                mAlwaysGiveUnscaledSize = true;
                mVariant = 0; //Setting to 0 (the thumbnail, to be sure that it doesn't break any messages....)
            }
            else
            {
                mVariant = (int)variant;
            }

            // The null check comes after the fields are assigned, but an exception still leaves no
            // usable object, so every later method can rely on mDecoder being non-null.
            if (mDecoder == null)
                throw new ArgumentNullException(nameof(decoder));
        }

        private static readonly Lazy<string> TraceMessageHeader = new Lazy<string>(GenerateTraceMessageHeader);

        private static string GenerateTraceMessageHeader()
        {
            var bits = IntPtr.Size > 4 ? "64bit" : "32bit";

            var location = typeof(WICBitmapFrameDecoder).Assembly.Location;

            return $"IXDEVIK WICBitmapFrameDecoder {location} - {bits} 0702: ";
        }

        private static void DebugPrint(string s)
        {
            System.Diagnostics.Trace.WriteLine(TraceMessageHeader.Value + s);
        }


        public void GetThumbnail(out NativeMethods.IWICBitmapSource ppIThumbnail)
        {
            ppIThumbnail = null;
            DebugPrint("GetThumbnail");

            // The using disposes the decoder's bitmap once the WIC bitmap has been created from
            // its locked bits.
            using (var thumb = this.mDecoder.GetThumbnail(mVariant))
            {
                if (thumb == null)
                {
                    NativeMethods.ThrowComException("No thumbnail", NativeMethods.WINCODEC_ERR_CODECNOTHUMBNAIL);
                }

                // The factory is fetched on every call rather than cached on the frame.
                var wic = NativeMethods.GetImagingFactory();

                // Reports the decoder's pixel format for the new bitmap, through GetPixelFormat
                // inside BitmapToIWICBitmapSource.
                ppIThumbnail = (NativeMethods.IWICBitmapSource)this.BitmapToIWICBitmapSource(wic, thumb);
            }
        }


        public void GetPreview(out NativeMethods.IWICBitmapSource ppIPreview)
        {
            ppIPreview = null;
            DebugPrint("GetPreview");

            // Same path as GetThumbnail, but asks the decoder for the preview of this variant.
            using (var preview = this.mDecoder.GetPreview(this.mVariant))
            {
                if (preview == null)
                {
                    NativeMethods.ThrowComException("No preview", NativeMethods.WINCODEC_ERR_CODECNOTHUMBNAIL);
                }

                var wic = NativeMethods.GetImagingFactory();

                ppIPreview = (NativeMethods.IWICBitmapSource)this.BitmapToIWICBitmapSource(wic, preview);
            }
        }


        public void GetColorContexts(uint cCount, IntPtr /*IWICColorContext[]*/ ppIColorContexts, out uint pcActualCount)
        {
            DebugPrint("GetColorContexts");
            pcActualCount = ColorContextCreator(this.mDecoder, cCount, ppIColorContexts);
        }

        public void GetMetadataQueryReader(out IWICMetadataQueryReader ppIMetadataQueryReader)
        {
            DebugPrint("GetMetadataQueryReader");
            DebugPrint("Throwing");
            throw new COMException("Not implemented", unchecked((int)0x80004001));
        }


        /// <summary>
        /// Gets the size. The unscaled size is given when the frame was created for the unscaled variant.
        /// </summary>
        public void GetSize(ref uint puiWidth, ref uint puiHeight)
        {
            try
            {
                bool alwaysGiveUnscaledSize = false;

                alwaysGiveUnscaledSize = this.mAlwaysGiveUnscaledSize;

                // mVariant is 0 both for a real variant 0 and for the 999 frame, so only the flag
                // tells them apart.
                var imageSize = this.mDecoder.GetSize(mVariant, alwaysGiveUnscaledSize);
                puiWidth = (uint)imageSize.Width;
                puiHeight = (uint)imageSize.Height;
            }
            catch (Exception ex)
            {
                DebugPrint("Unexpected exception in GetSize(): " + ex.ToString());
                DebugPrint(ex.StackTrace);
                throw;
            }
        }

        // This method gets called when the user wants an unscaled picture
        public void GetSizeUnscaled(ref uint puiWidth, ref uint puiHeight)
        {
            DebugPrint("-");
            DebugPrint("--!GetSizeUnscaled called!!!!!!!!!!!!----------------------------------------");
            DebugPrint("-");

            try
            {
                // Unlike GetSize, this always passes true, whatever the frame was created with.
                var imageSize = this.mDecoder.GetSize(mVariant, true);
                puiWidth = (uint)imageSize.Width;
                puiHeight = (uint)imageSize.Height;
            }
            catch (Exception ex)
            {
                DebugPrint("Unexpected exception in GetSizeUnscaled(): " + ex.ToString());
                DebugPrint(ex.StackTrace);
                throw;
            }
        }


        public void GetPixelFormat(out Guid pPixelFormat)
        {
            pPixelFormat = this.mDecoder.GetPixelFormat();
        }

        public void GetResolution(out double pDpiX, out double pDpiY)
        {
            // The resolution is a fixed 96 by 96 dpi and is never read from the decoder.
            pDpiX = 96;
            pDpiY = 96;
        }


        public void CopyPalette(IWICPalette pIPalette)
        {
            DebugPrint("CopyPalette");
            DebugPrint("Throwing");
            throw new COMException("Not implemented", unchecked((int)0x80004001));
        }

        public void CopyPixels(ref WICRect sourceRect, uint destStride, uint cbBufferSize, IntPtr /*UINT8[]*/ pBuffer)
        {
            // A direct decoder takes the whole request, including rectangle handling and buffer
            // checks, so none of the logic below runs for it.
            if (this.mDecoder is IDecoderWithDirectColorContexts decoderWithDirectColorContexts)
            {
                decoderWithDirectColorContexts.CopyPixels(ref sourceRect, destStride, cbBufferSize, pBuffer);
                return;
            }

            var copyFromRect = new System.Drawing.Rectangle(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height);

            uint SourceWidth = 0;
            uint SourceHeight = 0;
            GetSize(ref SourceWidth, ref SourceHeight);
            var wholeImageRect = new System.Drawing.Rectangle(0, 0, (int)SourceWidth, (int)SourceHeight);

            // Rectangle.IsEmpty is true only when X, Y, width and height are all zero, and that
            // rectangle means the whole image. A zero-size rectangle at another position is kept
            // and leads to the early return below.
            if (copyFromRect.IsEmpty)
                copyFromRect = wholeImageRect;

            //Reset rect to only inside the image
            copyFromRect = System.Drawing.Rectangle.FromLTRB(Clamp(0, wholeImageRect.Width, copyFromRect.Left), Clamp(0, wholeImageRect.Height, copyFromRect.Top), Clamp(0, wholeImageRect.Width, copyFromRect.Right), Clamp(0, wholeImageRect.Height, copyFromRect.Bottom));

            // Check all properties for non valid values
            if (copyFromRect.Width == 0 || copyFromRect.Height == 0) // image is not to be copied
                return;
            // Each of these guards returns without copying and without raising an error, so the
            // caller's buffer is left unchanged.
            if (cbBufferSize == 0) // image is not to be copied
                return;
            if (destStride == 0) // image is not to be copied
                return;
            if (pBuffer == IntPtr.Zero) // image is not to be copied
                return;
            // Every destination row needs a full stride. For example, 20 rows with a stride of 400
            // bytes need at least 8000 bytes of buffer.
            if ((uint)(copyFromRect.Height) * destStride > cbBufferSize)
                return;

            //if we come here, we actually have to do some heavy work
            using (var bitmap = this.mDecoder.GetImage(
                copyFromRect.Left,                //X1
                copyFromRect.Top,                //Y1
                copyFromRect.Right,  //X2
                copyFromRect.Bottom, //Y2
                this.mVariant)
                )
            {

                // The decoder may return a smaller bitmap than requested; only the overlapping
                // rows and columns are copied, and the rest of the buffer is not written.
                if (bitmap.Size.Width < copyFromRect.Size.Width ||
                    bitmap.Size.Height < copyFromRect.Size.Height)
                {
                    DebugPrint("copyFromRect.Size: " + copyFromRect.Size.ToString() + " != bitmap.Size: " + bitmap.Size.ToString());
                    DebugPrint("Error: Output will have black edges");
                }

                // The bits are locked in the bitmap's own format, so the source rows keep the
                // layout the decoder produced.
                var imgData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

                try
                {
                    var outP = pBuffer;
                    var inP = imgData.Scan0;

                    // Taking the minimum of the requested and returned sizes keeps reads inside
                    // the locked bitmap when it came back smaller.
                    int height = Math.Min(copyFromRect.Height, imgData.Height);
                    int width = Math.Min(copyFromRect.Width, imgData.Width);


                    // The bytes per pixel come from the decoder, not from the bitmap's format, so
                    // the two must agree for the row length to be right.
                    uint bytesPerPixel = (uint)mDecoder.GetBytesPerPixel();

                    for (int i = 0; i < height; i++)
                    {
                        // Copies width times bytes per pixel for each row. For example, 10 pixels
                        // at 4 bytes each copy 40 bytes.
                        NativeMethods.CopyMemory(outP, inP, ((uint)width * bytesPerPixel));

                        //move one line forward - stride is number of bytes per line
                        outP = new IntPtr(outP.ToInt64() + destStride);
                        // Source and destination advance by their own strides, because a row's
                        // padding can differ between the bitmap and the caller's buffer.
                        inP = new IntPtr(inP.ToInt64() + imgData.Stride);
                    }
                }
                finally
                {
                    // The bits are unlocked in finally so the bitmap is released even when a copy
                    // throws.
                    bitmap.UnlockBits(imgData);
                }
            }
        }

        /// <summary>
        /// Returns how many color contexts exist. The fallback path always reports 1 and fills the
        /// first slot only when the caller supplied slots.
        /// </summary>
        internal static uint ColorContextCreator(IDecoder decoder, uint cCount, IntPtr pointerToListOfContexts)
        {
            if (decoder is IDecoderWithDirectColorContexts decoderWithDirectColorContexts)
            {
                decoderWithDirectColorContexts.GetColorContexts(cCount, pointerToListOfContexts, out uint actualCount);
                return actualCount;
            }

            // A zero pointer or a zero count is treated as a query for the count only; nothing is
            // marshaled and 1 is still returned.
            NativeMethods.IWICColorContext[] wicColorContexts = null;
            if (pointerToListOfContexts != IntPtr.Zero && cCount > 0)
            {
                wicColorContexts = MarshalIWICColorContextArray(pointerToListOfContexts, cCount);
            }

            DebugPrint("GetColorContexts");

            if (cCount > 0 && wicColorContexts != null)
            {
                // The first caller-supplied context is initialized from the output profile file
                // name returned by the decoder.
                wicColorContexts.First().InitializeFromFilename(decoder.GetOutputProfile());
            }

            return 1;
        }

        /// <summary>
        /// em marshaling - go
        /// Unfortunatelly, unlike ordinary com interfaces you can't use Marshal.GetTypedObjectForIUnknown on it (Can't find that it is registered as a com interface in the runtime, might be too many layers of indirection)
        /// </summary>
        internal static NativeMethods.IWICColorContext[] MarshalIWICColorContextArray(IntPtr unmanagedArray, uint nObjectsInArray)
        {
            // The caller's memory holds raw interface pointers, one after another; each is read
            // and wrapped as a managed IWICColorContext.
            var retArray = new NativeMethods.IWICColorContext[nObjectsInArray];

            if (nObjectsInArray > 0)
            {
                IntPtr offset = unmanagedArray;
                int iptrSize = Marshal.SizeOf<IntPtr>();
                for (uint i = 0; i < nObjectsInArray; i++)
                {
                    retArray[i] = (NativeMethods.IWICColorContext)Marshal.GetObjectForIUnknown(Marshal.ReadIntPtr(offset));
                    // Steps by the native pointer size, which is 8 bytes in a 64-bit process and 4
                    // in a 32-bit one.
                    offset = new IntPtr(offset.ToInt64() + iptrSize);
                }
            }

            return retArray;
        }

        /// <summary>
        /// The argument order is min, max, value. For example, Clamp(0, 100, 110) returns 100 and
        /// Clamp(0, 100, -10) returns 0.
        /// </summary>
        private int Clamp(int min, int max, int value)
        {
            if (value < min)
                value = min;
            if (value > max)
                value = max;
            return value;
        }

        private WIC.IWICBitmap BitmapToIWICBitmapSource(NativeMethods.IWICImagingFactory factory, System.Drawing.Bitmap b)
        {
            // Lock the bitmap's bits.  
            var context = b.LockBits(new System.Drawing.Rectangle(0, 0, b.Width, b.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            try
            {
                Guid clsid;
                GetPixelFormat(out clsid);

                // The buffer size is the row count times the stride of the locked data. For
                // example, 120 rows at a stride of 640 give 76800 bytes.
                factory.CreateBitmapFromMemory((uint)context.Width, (uint)context.Height, ref clsid, (uint)context.Stride, (uint)(context.Height * context.Stride), context.Scan0, out WIC.IWICBitmap myBitmap);
                return myBitmap;
            }
            finally
            {
                // Unlocked in finally so that a failure in the factory call still releases the
                // bitmap's bits.
                b.UnlockBits(context);
            }
        }

        public void GetContainerFormat(out Guid pguidContainerFormat)
        {
            pguidContainerFormat = this.mDecoder.GetContainerFormat();
        }

        public void GetCount(out uint pcCount)
        {
            // Only metadata blocks of index 0 are counted, whatever variant the frame was created
            // for.
            pcCount = mDecoder != null ? this.mDecoder.AvailableMetadataBlocksCount(0) : 0;
        }

        public void GetEnumerator(out IEnumUnknown ppIEnumMetadata)
        {
            throw new COMException("Not implemented", unchecked((int)0x80004001));
        }

        public void GetReaderByIndex(uint nIndex, out NativeMethods.IWICMetadataReader ppIMetadataReader)
        {
            // Block readers are looked up for index 0 as well, matching GetCount; a null reader
            // becomes an exception rather than a null result.
            var reader = this.mDecoder.GetBlockReaderByIndex(0, (int)nIndex);
            if (reader is null)
            {
                throw new Exception("Unable to retrieve reader");
            }

            ppIMetadataReader = reader;
        }
    }
}
