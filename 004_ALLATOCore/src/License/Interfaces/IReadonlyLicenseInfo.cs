/*
 * Read-only view of a license record: release level and key types, email and computer name,
 * several optional keys and an activation token, last server contact and sign-in warning times in
 * UTC, the last known LicenseState and sync flags. HardwareId, EnforcedKeyType, SkuTier and
 * IsTrial can still be set through this view.
 */
using System;

namespace ALLATO.Core.License.Interfaces
{
	public interface IReadonlyLicenseInfo
	{
		int ReleaseLevel { get; }
		int KeyType { get; }

		string Email { get; }
		string ComputerName { get; }

		string? TrialProductKey { get; }
		string? ActivationKey { get; }
		string? ProductKey { get; }
		string? RegistrationKey { get; }
		string? ActivationToken { get; }

		DateTime LastServerConnectionUtc { get; }
		LicenseState LastKnownState { get; }

		bool UserMigrated { get; }
		bool UserSyncEligible { get; }

		DateTime? SignInRequestFirstOccurrenceUtc { get; }
		DateTime? OfflineFinalWarningFirstDateUtc { get; }

		bool SignInRequestFinalWarningShown { get; }

		string? ProfileID { get; }

		string HardwareId { get; set; }

		Version? MaxEligibleVersion { get; }

		int? EnforcedKeyType { get; set; }
		SkuTierType? SkuTier { get; set; }
		bool? IsTrial { get; set; }
		int GetKeyTypeForVariant();

		bool IsSKUTierAtLeastAllInOne { get; }
	}
}
