/*
 * Tests whether an image can give location info, and builds that info from the raw file.
 */
namespace ALLATO.Core
{
	public interface IFileLocationProvider
	{
		bool CanGetLocations(IImage argImage);

		IFileLocationInfo LocationsFromRawFile(IImage argImage);
	}
}
