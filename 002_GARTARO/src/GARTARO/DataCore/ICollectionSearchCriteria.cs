using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// The search, filter and smart-album criteria stored with a session collection.
	/// </summary>
	public interface ICollectionSearchCriteria : IDisposable
	{
		string Search { get; }

		string Filter { get; }

		string Smart { get; }
	}
}
