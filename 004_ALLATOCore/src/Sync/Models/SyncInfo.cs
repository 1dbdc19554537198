/*
 * Sync info enums: six change events, and eight states, NoError plus seven error kinds ending in
 * FatalError.
 */
using static ALLATO.Core.Sync.Models.SyncInfo;

namespace ALLATO.Core.Sync.Models
{
	public static partial class SyncInfo
	{
		public enum Event
		{
			QuotaDidChange,
			StateDidChange,
			QuotaAssetsCounterDidChange,
			QuotaAssetsSizeDidChange,
			SyncingStateDidChange,
			ProgressDidChange
		}

		public enum State
		{
			NoError,
			QuotaError,
			EventError,
			UnskippableError,
			UnsupportedError,
			PaymentRequiredError,
			UnsupportedMediaTypeError,
			FatalError
		}
	}
}
