/*
 * Mirrors WIC's native enums and structs as managed types with fixed memory layouts, so they can
 * be passed directly to WIC COM calls. TypeIdentifier marks each type as an embedded interop type,
 * matched by scope and name.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WIC {
	#region enums
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.WICBitmapAlphaChannelOption")]
	public enum WICBitmapAlphaChannelOption {
		WICBitmapUseAlpha,
		WICBitmapUsePremultipliedAlpha,
		WICBitmapIgnoreAlpha,
		/// <summary>
		/// The 0x7fffffff member forces the enum to 32 bits. It is not a usable option.
		/// </summary>
		WICBITMAPALPHACHANNELOPTIONS_FORCE_DWORD = 0x7fffffff,
	}

	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.WICBitmapCreateCacheOption")]
	public enum WICBitmapCreateCacheOption {
		WICBitmapNoCache,
		WICBitmapCacheOnDemand,
		WICBitmapCacheOnLoad,
		WICBITMAPCREATECACHEOPTION_FORCE_DWORD = 0x7fffffff,
	}

	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.WICColorContextType")]
	public enum WICColorContextType {
		WICColorContextUninitialized,
		WICColorContextProfile,
		WICColorContextExifColorSpace,
	}

	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.WICDecodeOptions")]
	public enum WICDecodeOptions {
		WICDecodeMetadataCacheOnDemand,
		/// <summary>
		/// CacheOnLoad (value 1) reads metadata when the decoder is created. MicrosoftDecoder
		/// always passes it, whatever its cacheOptions argument says.
		/// </summary>
		WICDecodeMetadataCacheOnLoad,
		WICMETADATACACHEOPTION_FORCE_DWORD = 0x7fffffff
	}
	#endregion

	#region Structs
	/// <summary>
	/// The sequential fields take 4, 2 and 2 bytes, then an 8-byte array, giving 16 bytes like a
	/// native GUID.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.WICPixelFormatGUID")]
	public struct WICPixelFormatGUID {
		public uint Data1;
		public ushort Data2;
		public ushort Data3;

		/// <summary>
		/// SizeConst 8 places Data4 inline as exactly eight bytes instead of as a pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public Byte[] Data4;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.WICRect")]
	public struct WICRect {
		/// <summary>
		/// X and Y are the top-left corner in pixels. MicrosoftDecoder passes the rect unchanged to
		/// the frame's CopyPixels.
		/// </summary>
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC._RemotableHandle")]
	public struct _RemotableHandle {
		/// <summary>
		/// With Pack 4, the 4-byte union sits at offset 4, so the struct is 8 bytes.
		/// </summary>
		public int fContext;
		public __MIDL_IWinTypes_0009 u;
	}

	/// <summary>
	/// Both fields start at offset 0, so they overlap like a union. Size 8 leaves room for the
	/// 64-bit member.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8, Pack = 8)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.__MIDL_IWinTypes_0007")]
	public struct __MIDL_IWinTypes_0007 {
		[FieldOffset(0)]
		public int hInproc;
		[FieldOffset(0)]
		public long hInproc64;
	}

	[StructLayout(LayoutKind.Explicit, Size = 8, Pack = 8)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.__MIDL_IWinTypes_0008")]
	public struct __MIDL_IWinTypes_0008 {
		[FieldOffset(0)]
		public int hInproc;
		[FieldOffset(0)]
		public long hInproc64;
	}
	/// <summary>
	/// Both 4-byte members share offset 0, so this union is only 4 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4, Pack = 4)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC.__MIDL_IWinTypes_0009")]
	public struct __MIDL_IWinTypes_0009 {
		[FieldOffset(0)]
		public int hInproc;
		[FieldOffset(0)]
		public int hRemote;
	}


	/// <summary>
	/// Pack 8 puts the 8-byte union at offset 8 after the 4-byte fContext, making the struct 16
	/// bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC._userHBITMAP")]
	public struct _userHBITMAP {
		public int fContext;
		public __MIDL_IWinTypes_0007 u;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("78760C60-5566-4ADB-9354-017801B93CEF", "WIC._userHPALETTE")]
	public struct _userHPALETTE {
		public int fContext;
		public __MIDL_IWinTypes_0008 u;
	}
	#endregion
}
