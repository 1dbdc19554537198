/*
 * The settings of a session collection, which give access to its search criteria.
 */
using System;

namespace GARTARO.DataCore
{
	public interface ICollectionSettings : IDisposable
	{
		ICollectionSearchCriteria SearchCriteria { get; }
	}
}
