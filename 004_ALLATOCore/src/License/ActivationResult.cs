/*
 * Outcome codes for an activation attempt. ActivationAborted is pinned to -1, so Successful is 0
 * and each later member counts up by one; for example, InvalidKey is 4.
 */
using System.Reflection;

namespace ALLATO.Core.License
{
	[Obfuscation(Feature = "+ctrl flow;+rename", Exclude = false, ApplyToMembers = true)]
	public enum ActivationResult
	{
		ActivationAborted = -1,

		Successful,

		ExceededActivationLimit,
		IncorrectActivationProfile,
		ExceededUpgradeLimit,

		InvalidKey,

		ConnectionProblem,

		UnknownError,

		DisabledKey,

		ActivatedInTestServerSuccess,
		ActivatedInTestServerFailed,

		TrialAlreadyUsed,

		InvalidLicenseCodeForProfile,
	}
}
