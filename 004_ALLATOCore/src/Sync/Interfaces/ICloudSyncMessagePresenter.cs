/*
 * Presents cloud sync dialogs for quota, server, network, version, payment, media type, restart,
 * collection and preference messages. The Ask and Display methods that return bool hand back a
 * result to the caller, while the void ones only show a message. The delete alert takes a window
 * handle.
 */
using System;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ICloudSyncMessagePresenter
	{
		bool DisplayQuotaExceededErrorDialog();

		bool AskIfSyncShouldReloadStateFromServer();

		bool DisplayServerErrorDialog();

		bool DisplayNetworkErrorDialog();

		bool AskIfUserWantsToUpgradeDueToUnsupportedVersionError();

		bool AskIfUserWantsToPurchaseSyncDueToPaymentError();

		bool AskIfUserWantsToSeeDetailsAboutUnsupportedMediaTypeError();

		void DisplayApplicationNeedsRestartDialog();

		void DisplayCloudCollectionCreationError();

		void DisplayCloudCollectionRemovalError();

		void DisplayRemoveOriginalsErrorOccurredDialog();

		void DisplayEnableSyncPreferenceDialog();

		bool DisplayDeleteCloudCollectionAlert(IntPtr argWindowHandle);
	}
}
