using System;

namespace ALLATO.Core.Sync.Models;

public static partial class SyncCollectionList
{
	/// <summary>
	/// Carries one native collection-list event to managed listeners.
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
