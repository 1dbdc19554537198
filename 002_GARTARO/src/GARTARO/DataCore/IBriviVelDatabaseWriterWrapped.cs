/*
 * A disposable database writer that declares no members of its own.
 */
using System;

namespace GARTARO.DataCore
{
	public interface IBriviVelDatabaseWriterWrapped : IDisposable
	{
	}
}
