/*
 * An opaque 8-byte value that matches the size of a native C++ class and hides its members.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GARTARO.DataCore
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IBriviVelCatalogReader
	{
		/// <summary>
		/// The single long field gives the struct 8-byte alignment.
		/// </summary>
		private long alignment;
	}
}
