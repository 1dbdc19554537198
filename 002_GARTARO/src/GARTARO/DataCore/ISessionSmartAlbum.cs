/*
 * A session collection of the smart-album kind; it adds no members.
 */
namespace GARTARO.DataCore
{
	public interface ISessionSmartAlbum : ISessionCollection
	{
	}
}
