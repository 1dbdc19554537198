using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// One version record of a database: who wrote it, with which compatibility and in which format.
	/// </summary>
	public interface IBriviVelDatabaseVersionInfo : IDisposable
	{
		string Author { get; }

		string Compatibility { get; }

		string Format { get; }
	}
}
