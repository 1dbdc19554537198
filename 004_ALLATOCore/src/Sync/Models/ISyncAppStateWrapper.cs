/*
 * Raises app-level sync events and reports whether a quota error was notified.
 */
using System;

namespace ALLATO.Core.Sync.Models
{
	public interface ISyncAppStateWrapper
	{
		event EventHandler<SyncAppState.EventArgs> SyncAppStateEventTriggered;

		bool GetQuotaErrorWasNotified();
	}
}
