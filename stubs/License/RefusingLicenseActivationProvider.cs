// Stand-in for the licence server behind ILicenseActivationProvider (004 License/). The server
// can't be had: every request that would reach it is refused, so no key, profile or activation is
// ever granted. The e-mail format check is a local rule and runs for real.
using ALLATO.Core.License.Interfaces;

namespace ALLATO.Core.License
{
    public sealed class RefusingLicenseActivationProvider : ILicenseActivationProvider
    {
        public (bool, string) ActivateOnline()
        {
            return (false, LicenseHelpers.GetActivationErrorMessageFromResult(ActivationResult.ConnectionProblem));
        }

        public bool CanAccessLicenseFile()
        {
            return false;
        }

        public bool ValidateEmailAddressFormat(string argEmail)
        {
            return LicenseHelpers.ValidateEmailAddress(argEmail);
        }

        public bool ValidateAndAssignRegistrationKey(string argProductKey)
        {
            return false;
        }

        public bool CheckIfProfileExists(string argEmail)
        {
            return false;
        }

        public bool GetAndAssignProfileInfo(string argEmail, string argPassword)
        {
            return false;
        }

        public bool SendForgottenPassword(string argEmail)
        {
            return false;
        }
    }
}
