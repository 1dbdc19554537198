/*
 * An opaque native C++ structure whose explicit size pads it to 16 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct localeinfo_struct
{
	/// <summary>
	/// This one 8-byte field fixes the alignment, and the declared size pads the rest.
	/// </summary>
	private long alignment;
}
