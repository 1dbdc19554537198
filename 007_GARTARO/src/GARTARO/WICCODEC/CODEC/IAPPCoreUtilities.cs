using System;
using System.Runtime.InteropServices;

namespace GARTARO.WICCODEC.CODEC {
	/// <summary>
	/// Utilities the codec offers its hosts through COM: the sidecar files that travel with an image.
	/// </summary>
	[ComVisible(true), Guid("9B0C3E2A-5D47-4F18-A6C1-2E8D7F0B4C93")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAPPCoreUtilities {
		void GetSideCars(string srcFile, string dstFile, out string[] sideCarSrcPaths, out string[] sideCarDestPaths);
	}
}
