/*
 * App-level sync event kinds: quota changed and removing originals failed.
 */
using static ALLATO.Core.Sync.Models.SyncAppState;

namespace ALLATO.Core.Sync.Models
{
	public static partial class SyncAppState
	{
		public enum Event
		{
			QuotaDidChange,
			RemoveOriginalsFailed
		}
	}
}
