/*
 * Adds a named width-by-height crop ratio, inheriting the name-availability queries of
 * IFilenameSupport.
 */
namespace ALLATO.Core.Interfaces.Crop
{
	public interface IAddCropRatioManager : IFilenameSupport
	{
		void Add(string argName, int argWidth, int argHeight);
	}
}
