/*
 * Reads and updates the stored license record and exposes it read-only through LicenseInfo,
 * alongside trial, subscription and upgrade flags. State enters through several fill and update
 * methods, each taking account details, a profile id, key type, SKU tier and version limits, many
 * of them as nullable values. The activation-result variant returns nothing and reports problems
 * through a string callback instead. Subscription validity is checked against an allowed number of
 * offline days and returns a pair: whether the date could be checked, and whether the license
 * state is valid.
 */
namespace ALLATO.Core.License.Interfaces
{
	public interface ILicenseFileHandler
	{
		IReadonlyLicenseInfo LicenseInfo { get; }
		bool ProductKeyNeedsUpgrade { get; }
		bool IsRunningTrial { get; }
		bool IsTrialActive { get; }
		bool IsSubscription { get; }

		bool FillActivationInfo(string argProductKey);

		/// <summary>
		/// Checks if the expiration date is still above the current date (based on system clock)
		/// </summary>
		(bool argCanCheckDate, bool argLicenseStateIsValid) ActiveSubscriptionStillValid(int argOfflineDays);

		/// <summary>
		/// The trailing restart-prompt flag defaults to true and the trial flag to null, so callers
		/// may omit both.
		/// </summary>
		void UpdateLicenseInfo(string argEmail, int? argTrialDaysLeft, string argProfileID, Version argMaxVersion, bool argUserEligibleForSync, int? argEnforcedKeyType, SkuTierType? argSkuTier, bool? argIsUnrestrictedUser, bool? argCheckForUpdates, Version argMaxAllowedVersion, bool argPromptBeforeRestartingForStudio = true, bool? argIsTrial = null);
		void FillLicenseInfoFromIdTokenInfo(string argEmail, string argTrialLicenseKey, int? argOfflineDaysLeft, string argProfileId, bool argUserEligibleForSync, int? argEnforcedKeyType, SkuTierType? argSkuTier, bool? argIsTrial, bool? argIsUnrestrictedUser, bool? argCheckForUpdates, Version argMaxAllowedVersion);
		void FillActivationResultInfo(Action<string> argOnError, int? argTrialDaysLeft, Version argMaxVersion, int? argEnforcedKeyType, SkuTierType? argSkuTier, bool? argIsTrial, bool? argIsUnrestrictedUser, bool? argCheckForUpdates, Version argMaxAllowedVersion);

		bool CanAccessLicenseFile();
		void FillForceSignInInfo();
		void ClearForceSignInInfo();
		bool LicenseStateValid();
		void UpdateOfflineTrialDays();
		void RemoveActivationAndShowWarning(string argWarningMessage);
		void DeactivateAndShutDown();
		void UpdateProfileID(string argProfileId);
		/// <summary>
		/// Studio expiration is read and written as a string, not as a DateTime.
		/// </summary>
		string GetStudioExpirationDatetime();
		bool GetHasShownStudioExpirationPopUp();
		void UpdateStudioExpirationDatetime(string argStudioExpirationDatetime);
		void UpdateHasShownStudioExpirationPopUp(bool argHasShownStudioExpirationPopUp);
		void DisplayRemainingTrialCloseToExpirationMessage();
	}
}
