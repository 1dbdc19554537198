/*
 * Writes a variant's white balance reference to a given file path.
 */
using ALLATO.Framework.IO;

namespace ALLATO.Core.Video
{
	public interface IWhiteBalanceReferenceWriter
	{
		void Write(ICoreVariant argVariant, FilePath argFilePath);
	}
}
