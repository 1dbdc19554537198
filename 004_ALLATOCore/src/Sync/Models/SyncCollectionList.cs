/*
 * Collection list event and state enums, with states for initial, no error, and create, remove and
 * payment errors.
 */
using static ALLATO.Core.Sync.Models.SyncCollectionList;

namespace ALLATO.Core.Sync.Models
{
	public static partial class SyncCollectionList
	{
		public enum Event
		{
			StateDidChange
		}

		public enum State
		{
			Initial,
			NoError,
			CreateError,
			RemoveError,
			PaymentRequiredError
		}
	}
}
