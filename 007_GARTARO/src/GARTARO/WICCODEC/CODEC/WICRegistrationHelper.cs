using System.IO;
using System.Runtime.InteropServices.ComTypes;
using GARTARO.COPE.Core;
using GARTARO.WICCODEC.CODEC;

namespace GARTARO.WICCODEC.CODEC {
	internal class WICRegistrationHelper {
		/// <summary>
		/// Assumes filter files start with a valid bmp header in the form a 
		/// pixel array. A pixel array always starts with a number of nulls
		/// for padding, followed by the pixel colors. We assume to find n
		/// nulls, followed by non null which is the pixel color.  
		///     
		/// http://en.wikipedia.org/wiki/BMP_file_format
		/// http://www.awaresystems.be/imaging/tiff/tifftags/photometricinterpretation.html
		/// </summary>
		public class FilePattern {
			#region Fields (2)

			/// <summary>
			/// Null entries are wildcards that match any byte. An empty pattern matches every
			/// stream.
			/// </summary>
			private byte? [] Patttern;
			private uint Offset;

			#endregion Fields

			#region Constructors (1)

			/// <summary>
			/// Example: offset 4 with 0x01, null, 0x02 needs 0x01 at byte 4 and 0x02 at byte 6.
			/// </summary>
			public FilePattern (uint offset, params byte? [] patttern) {
				this.Patttern = patttern;
				this.Offset = offset;
			}

			#endregion Constructors

			#region Methods (1)

			public bool StreamMatchesPattern (IStream stream) {
				long orginalPositon = IStreamHelpers.Seek (stream, 0, System.IO.SeekOrigin.Current);
				try {
					// The offset counts from the stream start, not from the current position.
					IStreamHelpers.Seek (stream, (long) this.Offset, System.IO.SeekOrigin.Begin);
					byte [] buf = new byte [this.Patttern.Length];
					IStreamHelpers.Read (stream, buf);
					for (int i = 0; i < this.Patttern.Length; i++) {
						byte? imagePattern = this.Patttern [i];
						if (imagePattern.HasValue && buf [i] != imagePattern.Value) {
							return false;
						}
					}
					return true;
				} finally {
					// The finally restores the caller's position on a match, a mismatch or an
					// exception.
					IStreamHelpers.Seek (stream, orginalPositon, System.IO.SeekOrigin.Begin);
				}
			}

			#endregion Methods
		}
	}
}
