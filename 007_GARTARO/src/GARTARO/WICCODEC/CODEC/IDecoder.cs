/*
 * Sets out what every decoder offers: cropped images, previews, thumbnails, size, pixel format and
 * metadata blocks, chosen by a variant index. A second interface passes WIC bitmap sources and raw
 * pixel copies directly.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;

namespace GARTARO.WICCODEC.CODEC {
	/// <summary>
	/// Interface for different Decoders.
	/// </summary>
	internal interface IDecoder : IDisposable {
		Bitmap GetImage (int cropLeft, int cropTop, int cropRight, int cropBottom, int variant);
		Bitmap GetPreview (int variant);
		/// <summary>
		/// MicrosoftDecoder ignores both arguments and returns the size of the frame it picked.
		/// </summary>
		ImageSize GetSize (int variant, bool unscaledSize);
		Bitmap GetThumbnail (int variant);
		string GetOutputProfile ();
		uint AvailableMetadataBlocksCount (int variant);
		Guid GetContainerFormat ();
		/// <summary>
		/// Valid indices run from 0 to AvailableMetadataBlocksCount minus one for the same variant.
		/// MicrosoftDecoder casts the index to uint.
		/// </summary>
		NativeMethods.IWICMetadataReader GetBlockReaderByIndex (int variant, int blockIndex);
		Guid GetPixelFormat ();
		int GetBytesPerPixel ();
	}

	/// <summary>
	/// This was created due to the usage of the ms decoder.
	/// </summary>
	interface IDecoderWithDirectColorContexts {
		void GetColorContexts (UInt32 cCount, IntPtr ppIColorContexts, out UInt32 pcActualCount);
		/// <summary>
		/// pBuffer belongs to the caller. It must hold cbBufferSize bytes, with rows destStride
		/// bytes apart, enough to cover sourceRect.
		/// </summary>
		void CopyPixels (ref WIC.WICRect sourceRect, uint destStride, uint cbBufferSize, IntPtr pBuffer);
		void GetPreview (out NativeMethods.IWICBitmapSource ppIBitmapSource);
		void GetThumbnail (out NativeMethods.IWICBitmapSource ppIBitmapSource);
	}

	internal struct ImageSize {
		public int Width;
		public int Height;
	}
}
