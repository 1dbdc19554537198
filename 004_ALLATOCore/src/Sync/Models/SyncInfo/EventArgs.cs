using System;

namespace ALLATO.Core.Sync.Models;

public static partial class SyncInfo
{
	/// <summary>
	/// Carries one native sync-state event to managed listeners.
	/// </summary>
	public class EventArgs : System.EventArgs
	{
		public EventArgs(Event argEvent)
		{
			Event = argEvent;
		}

		public Event Event;
	}
}
