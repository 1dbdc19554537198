/*
 * Declares a COM-visible dual interface with a fixed IID that reports a frame's unscaled width and
 * height.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GARTARO.WICCODEC.CODEC {
	[ComVisible(true), Guid("EDBB990E-2814-4FFD-86BF-B8C3C3372EBB")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAPPCoreBitmapFrameExtensions {
		/// <summary>
		/// Both sizes are passed by reference, so the caller's values go in and come back out.
		/// </summary>
		void GetSizeUnscaled(ref UInt32 puiWidth, ref UInt32 puiHeight);
	}
}
