/*
 * Declares a contract for objects that expose a read-only file name.
 */
namespace ALLATO.Common.ColorProfiles
{
	public interface IHasFilename
	{
		string FileName { get; }
	}
}
