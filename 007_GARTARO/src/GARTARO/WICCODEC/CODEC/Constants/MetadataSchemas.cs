/*
 * Holds four read-only metadata-format GUIDs, each built once when the class is first used.
 */
using System;
using Runt = System.Runtime.InteropServices;

namespace GARTARO.WICCODEC.CODEC.Constants {
	static class MetadataSchemas {
		/// <summary>
		/// Each string is in the braced hexadecimal Guid form: one 32-bit group, two 16-bit groups,
		/// then eight bytes. The Guid constructor parses this form.
		/// </summary>
		internal readonly static Guid GUID_METADATAFORMAT_IFD = new Guid("{ 0x537396C6, 0x2D8A, 0x4BB6, { 0x9B, 0xF8, 0x2F, 0x0A, 0x8E, 0x2A, 0x3A, 0xDF } }");
		internal readonly static Guid GUID_METADATAFORMAT_EXIF = new Guid("{ 0x1C3C4F9D, 0xB84A, 0x467D, { 0x94, 0x93, 0x36, 0xCF, 0xBD, 0x59, 0xEA, 0x57 } }");
		internal readonly static Guid GUID_METADATAFORMAT_GPS = new Guid("{ 0x7134AB8A, 0x9351, 0x44AD, { 0xAF, 0x62, 0x44, 0x8D, 0xB6, 0xB5, 0x02, 0xEC } }");
		internal readonly static Guid GUID_METADATAFORMAT_IPTC = new Guid("{ 0x4FAB0914, 0xE129, 0x4087, { 0xA1, 0xD1, 0xBC, 0x81, 0x2D, 0x45, 0xA7, 0xB5 } }");
	}
}
