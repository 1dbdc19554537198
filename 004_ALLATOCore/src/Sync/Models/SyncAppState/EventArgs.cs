/*
 * Carries a single SyncAppState.Event to handlers of a managed event.
 */
using System;

namespace ALLATO.Core.Sync.Models;

public static partial class SyncAppState
{
	public class EventArgs : System.EventArgs
	{
		public EventArgs(Event argEvent)
		{
			Event = argEvent;
		}

		public Event Event;
	}
}
