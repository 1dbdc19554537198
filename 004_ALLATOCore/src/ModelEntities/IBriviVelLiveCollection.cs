/*
 * Declares cloud-sharing state for a collection: cloud and parent UUIDs, a recipe name, a status,
 * a loading flag and a status-change event.
 */
using System;

namespace ALLATO.Core.ModelEntities
{
	public interface IBriviVelLiveCollection
	{
		string CloudUuid { get; set; }
		string ParentUuid { get; set; }
		string ProcessRecipeName { get; set; }
		string CloudResourceUuid { get; set; }
		BriviVelLiveSharingStatus CloudStatus { get; set; }
		event EventHandler CollectionLiveStatusChanged;

		bool IsSharedOnline();

		bool Loading { get; set; }

		void SubscribeToEvent(EventHandler argEventHandler);

		void UnsubscribeEventFromHandler();

		public enum BriviVelLiveSharingStatus
		{
			/// <summary>
			/// Unknown is 0, so a default value of this enum reads as Unknown.
			/// </summary>
			Unknown = 0,
			CanStart = 1,
			CanStop = 2,
			CanResume = 3,
			Error = 4
		}
	}
}
