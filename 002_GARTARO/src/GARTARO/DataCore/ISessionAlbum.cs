/*
 * A session collection that also lists the images it holds.
 */
using System.Collections.Generic;

namespace GARTARO.DataCore
{
	public interface ISessionAlbum : ISessionCollection
	{
		IEnumerable<ISessionImage> Images { get; }
	}
}
