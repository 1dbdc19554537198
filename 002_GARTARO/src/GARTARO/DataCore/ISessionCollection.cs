using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// A collection read from a session database. Valid is false when the stored row could not be read completely.
	/// </summary>
	public interface ISessionCollection : IDisposable
	{
		string Name { get; }

		IPathLocation Location { get; }

		ICollectionSettings Settings { get; }

		bool Valid { get; }
	}
}
