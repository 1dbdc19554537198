/*
 * Says why an image is corrupt, with None as the zero default.
 */
namespace ALLATO.Core
{
	public enum ImageCorruptState
	{
		None = 0,
		UnsupportedImageFileFormat = 1,
		MissingMetadata = 2,
		Other = 3
	}
}
