/*
 * A session collection of the folder kind; it adds no members.
 */
namespace GARTARO.DataCore
{
	public interface ISessionFolder : ISessionCollection
	{
	}
}
