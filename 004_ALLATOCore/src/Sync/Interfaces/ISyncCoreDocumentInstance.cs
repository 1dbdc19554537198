/*
 * Disposable holder of a sync core handle exposed as an IntPtr.
 */
using System;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ISyncCoreDocumentInstance : IDisposable
	{
		IntPtr SyncCoreHandle { get; }
	}
}
