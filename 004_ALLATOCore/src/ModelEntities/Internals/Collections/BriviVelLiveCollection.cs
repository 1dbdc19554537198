/*
 * Holds a collection's cloud-sharing identifiers and status, and raises
 * CollectionLiveStatusChanged only when CloudStatus takes a different value. Only one external
 * handler is tracked at a time: SubscribeToEvent first detaches the handler it stored earlier, so
 * calling it again replaces the subscription instead of adding a second one.
 */
using System;

namespace ALLATO.Core.ModelEntities.Internals.Collections
{
	public class BriviVelLiveCollection : IBriviVelLiveCollection
	{
		public event EventHandler CollectionLiveStatusChanged;

		private IBriviVelLiveCollection.BriviVelLiveSharingStatus m_cloudSessionStatus;

		private EventHandler m_subscribedHandler;

		public string CloudUuid { get; set; }

		public string ParentUuid { get; set; }

		public string CloudResourceUuid { get; set; }

		public string ProcessRecipeName { get; set; }

		public bool Loading { get; set; }

		public IBriviVelLiveCollection.BriviVelLiveSharingStatus CloudStatus
		{
			get => m_cloudSessionStatus;
			set
			{
				if (m_cloudSessionStatus == value) {
					return;
				}
				m_cloudSessionStatus = value;
				CollectionLiveStatusChanged?.Invoke(this, new EventArgs());
			}
		}

		public bool IsSharedOnline()
		{
			// Only CanStop and CanResume count as shared online; every other status value makes
			// this return false.
			return CloudStatus == IBriviVelLiveCollection.BriviVelLiveSharingStatus.CanStop || CloudStatus == IBriviVelLiveCollection.BriviVelLiveSharingStatus.CanResume;
		}

		public void SubscribeToEvent(EventHandler argEventHandler)
		{
			if (argEventHandler == null) {
				return;
			}
			UnsubscribeEventFromHandler();
			m_subscribedHandler = argEventHandler;
			CollectionLiveStatusChanged += m_subscribedHandler;
		}

		public void UnsubscribeEventFromHandler()
		{
			if (m_subscribedHandler == null) {
				return;
			}
			CollectionLiveStatusChanged -= m_subscribedHandler;
			m_subscribedHandler = null;
		}
	}
}
