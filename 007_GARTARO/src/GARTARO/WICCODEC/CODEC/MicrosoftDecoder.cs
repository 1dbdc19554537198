using GARTARO.WICCODEC.CODEC;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using WIC;
using System.Diagnostics;
using System.Drawing;

namespace GARTARO.WICCODEC.CODEC {
	/// <summary>
	/// Wrapper for Microsofts WIC Decoder.
	/// Used as a fallback when ImageCore does not know how to decode an image. This uses the imaging factory to create a decoder class and get the largest frame.
	/// Creating a decoder is optimaly a lightweight operation. Actual image data will only be loaded when CopyPixels is called.
	/// CopyPixels will do a decode pixel step by cropping to the requested rect while doing that.
	/// This is a lot faster than any other solution, can be parallelized, does not loose UniversalMetadataReader for Jpg files and can handle very big Tiff files.
	/// The method GetImage() is simply not implemented.
	/// 
	/// For the metadata we use the MetadataBlockReader interface which uses GetCount to return the overall blocks in the file, loops through the blocks and handles them.
	/// Fields using unknown schema are ignored.
	/// The MS Decoder too usually returns incomplete metadata, but for Jpg we use the Universal reader first, which is must faster and has complete metadata.
	/// Only for unsupported image formats we use the MS Decoder fallback for metadata.
	/// </summary>
	class MicrosoftDecoder : IDecoder, IDecoderWithDirectColorContexts {
		private NativeMethods.IWICBitmapDecoder mDecoder;
		private NativeMethods.IWICBitmapFrameDecode mFrame;
		private NativeMethods.IWICMetadataBlockReader mMetadataReader;

		private const uint GENERIC_READ = 0x80000000;

		/// <summary>
		/// Only a stream that resolves to a file path is accepted, because WIC opens the file by
		/// name. The decoder then reads that file, not the stream.
		/// </summary>
		public MicrosoftDecoder (IStream stream, WICDecodeOptions cacheOptions) {
			Trace.WriteLine ("using ms decoder!");

			string path = ImageCoreBasedDecoder.IStreamToValidPath (stream);
			if (String.IsNullOrEmpty (path)) {
				throw new ArgumentException ("The stream must contain a path to a file");
			}
			// This is passed by ref as the preferred vendor when WIC picks among matching
			// decoders.
			Guid thisID = new Guid ("257a30fd-06b6-462b-aea4-63f70b86e533");

			var WICImagingFactory = NativeMethods.GetImagingFactory ();
			// The file is opened for reading only, and all metadata is cached when the decoder is
			// created.
			this.mDecoder = WICImagingFactory.CreateDecoderFromFilename (path, ref thisID, GENERIC_READ, WICDecodeOptions.WICDecodeMetadataCacheOnLoad);
			uint frameCount = 1;
			this.mDecoder.GetFrameCount (out frameCount);
			if (frameCount < 1) {
				throw new ArgumentException ("Not enough frames for ms decoder");
			} else {
				// The frame with the most pixels is kept, and on a tie the earlier frame wins.
				// Example: 6000 x 4000 = 24,000,000 pixels beats a 160 x 120 frame at 19,200.
				for (uint i = 0; i < frameCount; i++) {
					NativeMethods.IWICBitmapFrameDecode frameDecode;
					this.mDecoder.GetFrame (i, out frameDecode);
					
					ulong framePixelSize = FrameSizeInMegaPixel(frameDecode);
					Trace.WriteLine("frame size " + framePixelSize);
					if (mFrame == null || framePixelSize > FrameSizeInMegaPixel(mFrame)) {
						mFrame = frameDecode;
					}
				}
			}
			try {
				// A COM as-cast queries the frame for the interface and yields null if it is
				// missing. The three metadata methods below need it non-null.
				this.mMetadataReader = this.mFrame as NativeMethods.IWICMetadataBlockReader;
			} catch {
				Trace.WriteLine("WARNING: Failed getting IWICMetadataBlockReader");
				//can later-on still get some metadata
			}
			Trace.WriteLine("ms decoder init ok!");
		}

		/// <summary>
		/// Returns width times height in pixels, used only to compare frames.
		/// </summary>
		private static ulong FrameSizeInMegaPixel(NativeMethods.IWICBitmapFrameDecode frame) {
			uint w = 0, h = 0;
			frame.GetSize(ref w, ref h);

			return w*h;
		}

		public Guid GetPixelFormat() {
			Guid guid;
			this.mFrame.GetPixelFormat(out guid);
			
			return guid;
		}

		public int GetBytesPerPixel() {
			return 3;
		}

		/// <summary>
		/// The rect is in frame pixels. destStride is bytes per output row, and cbBufferSize must
		/// cover stride times rect height. Example: 100 x 50 at 3 bytes per pixel needs stride 300
		/// and 15,000 bytes.
		/// </summary>
		public void CopyPixels(ref WICRect sourceRect, uint destStride, uint cbBufferSize, IntPtr pBuffer) {
			this.mFrame.CopyPixels(ref sourceRect, destStride, cbBufferSize, pBuffer);
		}

		/// <summary>
		/// in favor of direct copy
		/// </summary>
		public Bitmap GetImage(int cropLeft, int cropTop, int cropRight, int cropBottom, int variant) {
			throw new NotImplementedException("use CopyPixels(ref WIC.WICRect sourceRect, uint destStride, uint cbBufferSize, IntPtr pBuffer)");
		}

		public void GetPreview(out NativeMethods.IWICBitmapSource ppIBitmapSource) {
			this.mDecoder.GetPreview(out ppIBitmapSource);
		}

		public Bitmap GetPreview(int variant) {
			throw new NotImplementedException("use GetPreview(out NativeMethods.IWICBitmapSource ppIBitmapSource)");
		}

		/// <summary>
		/// Both arguments are ignored, and the size is always that of the chosen frame.
		/// </summary>
		public ImageSize GetSize(int variant, bool unscaledSize) {
			uint w = 0,
				h = 0;
			this.mFrame.GetSize(ref w, ref h);
			return new ImageSize {
				Width = (int) w,
				Height = (int) h,
			};
		}

		public void GetThumbnail(out NativeMethods.IWICBitmapSource ppIBitmapSource) {
			this.mDecoder.GetThumbnail(out ppIBitmapSource);
		}

		public Bitmap GetThumbnail(int variant) {
			throw new NotImplementedException("use GetThumbnail(out NativeMethods.IWICBitmapSource ppIBitmapSource)");
		}

		/// <summary>
		/// Gets the color contexts of the frame, falling back to the decoder itself.
		/// </summary>
		/// <param name="cCount">Maximum number of color contexts it can receive.</param>
		/// <param name="ppIColorContexts">A pointer to an array receiving the color contexts.</param>
		/// <param name="pcActualCount">Actual number of color contexts that were received.</param>
		public void GetColorContexts(uint cCount, IntPtr ppIColorContexts, out uint pcActualCount) {
			// It is zeroed first so the out value is set and the decoder fallback runs when the
			// frame is absent or throws.
			pcActualCount = 0;
			Trace.WriteLine("Trying to GetColorContexts from frame of MS Decoder");
			try {
				if (mFrame != null) {
					mFrame.GetColorContexts(cCount, ppIColorContexts, out pcActualCount);
				}
			} catch (Exception ex) {
				// non fatal, fallback happens
				Trace.WriteLine("Failed to GetColorContexts from frame of MS Decoder: " + ex);
			}
			if (pcActualCount == 0) {
				// fallback...

				Trace.WriteLine("Trying to GetColorContexts from MS Decoder itself");
				// Unlike the frame attempt, a failure here propagates to the caller.
				try {
					if (mDecoder != null) {
						mDecoder.GetColorContexts(cCount, ppIColorContexts, out pcActualCount);
					}
				} catch (Exception ex) {
					Trace.WriteLine("Failed to GetColorContexts from MS Decoder itself: " + ex);
					throw;
				}
			}

			Trace.WriteLine("Got " + pcActualCount + " ColorContexts from MS Decoder");
		}

		public string GetOutputProfile() {
			return null;
		}

		public uint AvailableMetadataBlocksCount(int variant) {
			uint count;
			this.mMetadataReader.GetCount(out count);
			return count;
		}

		/// <summary>
		/// This comes from the frame's metadata block reader, not from mDecoder.
		/// </summary>
		public Guid GetContainerFormat() {
			Guid container;
			this.mMetadataReader.GetContainerFormat(out container);
			return container;

		}

		public NativeMethods.IWICMetadataReader GetBlockReaderByIndex(int variant, int blockIndex) {
			NativeMethods.IWICMetadataReader reader;
			this.mMetadataReader.GetReaderByIndex((uint) blockIndex, out reader);
			return reader;
		}
		#region IDisposable
		/// <summary>
		/// Clean up the mess!
		/// </summary>
		public void Dispose() {
			Trace.WriteLine("MS Decoder - Cleanup started");

			// Objects are released in the order reader, frame, then the decoder that produced
			// them. None of them may be used after Dispose.
			if (this.mMetadataReader != null && Marshal.IsComObject(this.mMetadataReader))
				Marshal.FinalReleaseComObject(this.mMetadataReader);

			if (this.mFrame != null && Marshal.IsComObject(this.mFrame)) {
				Marshal.FinalReleaseComObject(this.mFrame);
			}

			if (this.mDecoder != null && Marshal.IsComObject(this.mDecoder)) {
				Marshal.FinalReleaseComObject(this.mDecoder);
			}
			Trace.WriteLine("MS Decoder - Cleanup done");
		}
		#endregion
	}
}
