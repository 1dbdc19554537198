// Stand-in for the native types of the DataCore database library that the managed wrapper in
// 002_GARTARO points at. The opaque objects hold one handle to the stand-in's managed state; the
// data structures hold their strings as NativeBlock (pointer, byte count) like the native strings.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using StandardLayouts;

namespace StandardLayouts
{
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[NativeCppClass]
	[UnsafeValueType]
	internal struct NativeWideBlock
	{
		private long m_storage;
	}
}

namespace GARTARO.DataCore
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelDatabase
	{
		private long alignment;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelDocument
	{
		private long alignment;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelSessionReader
	{
		private long alignment;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelKeywordLibrary
	{
		private long alignment;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelKeywordLibraryWriter
	{
		private long alignment;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelKeywordLibraryData
	{
		private long alignment;
	}

	/// <summary>
	/// 24 bytes, as the wrapper allocates it: the handle of the managed receiver, then two unused words.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal struct DataCoreNativeProgressHandler
	{
		private long alignment;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct DatabaseVersionInfo
	{
		public NativeBlock Author;
		public NativeBlock Compatibility;
		public NativeBlock Format;
	}

	/// <summary>
	/// 200 bytes, as the wrapper frees it; the database type is the first int.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 200)]
	[NativeCppClass]
	internal struct DatabaseCreationInfo
	{
		public int DatabaseType;
		public NativeBlock Path;
		public NativeBlock UUID;
		public DatabaseVersionInfo VersionInfo;
	}
}

namespace GARTARO.DataCore.Structs
{
	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct PathLocation
	{
		public NativeBlock WinRoot;
		public NativeBlock MacRoot;
		public NativeBlock RelativePath;
		public NativeBlock Volume;
		public NativeBlock WinAttribute;
		public int IsRelative;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct Criteria
	{
		public NativeBlock Search;
		public NativeBlock Filter;
		public NativeBlock Smart;
	}

	/// <summary>
	/// The criteria come first: the wrapper reads a Settings pointer as a Criteria pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct Settings
	{
		public Criteria Criteria;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct Collection
	{
		public NativeBlock Name;
		public PathLocation Location;
		public Settings Settings;
		public int Valid;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct SessionFavorite
	{
		public Collection Collection;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct SessionFolder
	{
		public Collection Collection;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct SessionSmartAlbum
	{
		public Collection Collection;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct SessionImage
	{
		public NativeBlock FileName;
		public PathLocation Location;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal unsafe struct SessionAlbum
	{
		public Collection Collection;
		public SessionImage* Images;
		public int ImageCount;
	}

	[StructLayout(LayoutKind.Sequential)]
	[NativeCppClass]
	internal struct SessionDestinations
	{
		public PathLocation Capture;
		public PathLocation Output;
		public PathLocation Selects;
		public PathLocation Trash;
	}
}
