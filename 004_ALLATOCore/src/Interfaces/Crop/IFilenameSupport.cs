/*
 * Two name queries: whether an aspect name is already taken, and which name to use next.
 */
namespace ALLATO.Core.Interfaces.Crop
{
	public interface IFilenameSupport
	{
		bool AspectNameAlreadyExists(string name);

		string GetNextAvailableName(string name);
	}
}
