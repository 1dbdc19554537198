/*
 * Exposes the sync core state, an Initialized event that carries it, and an action that shows the
 * event log.
 */
using GARTARO.ModelCoreWrapper;
using System;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ISyncCoreStateProvider
	{
		event Action<SyncCoreState> Initialized;

		SyncCoreState SyncCoreState { get; }

		Action ShowEventLog { get; }
	}
}
