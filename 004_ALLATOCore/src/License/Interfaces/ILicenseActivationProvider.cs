/*
 * Declares license activation steps: online activation, email and key validation, profile lookup
 * and login, and sending a forgotten password.
 */
using ALLATO.Core.License;

namespace ALLATO.Core.License.Interfaces
{
  public interface ILicenseActivationProvider
  {
    (bool, string) ActivateOnline();

    bool CanAccessLicenseFile();

    bool ValidateEmailAddressFormat(string argEmail);

    bool ValidateAndAssignRegistrationKey(string argProductKey);

    bool CheckIfProfileExists(string argEmail);

    bool GetAndAssignProfileInfo(string argEmail, string argPassword);

    bool SendForgottenPassword(string argEmail);
  }
}
