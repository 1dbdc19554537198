using System;

namespace GARTARO.DataCore
{
	/// <summary>
	/// What a new database is made from. DatabaseType holds an <see cref="EnumDatabaseType"/> value.
	/// </summary>
	public interface IBriviVelDatabaseCreationInfo : IDisposable
	{
		Enum DatabaseType { get; set; }

		string Path { get; }

		string UUID { get; }
	}
}
