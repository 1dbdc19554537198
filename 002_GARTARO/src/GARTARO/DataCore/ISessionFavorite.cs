/*
 * A session collection of the favorite kind; it adds no members.
 */
namespace GARTARO.DataCore
{
	public interface ISessionFavorite : ISessionCollection
	{
	}
}
