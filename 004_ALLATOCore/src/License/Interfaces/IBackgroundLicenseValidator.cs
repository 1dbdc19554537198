/*
 * Runs a background license check and exposes a LicenseValidated flag; the force and
 * restart-prompt flags are optional.
 */
namespace ALLATO.Core.License.Interfaces
{
	public interface IBackgroundLicenseValidator
	{
		bool LicenseValidated { get; }

		void RunBackgroundCheck(bool argRetryIfFailed, bool argForceValidate = false, bool argPromptBeforeRestartingForStudio = true);
	}
}
