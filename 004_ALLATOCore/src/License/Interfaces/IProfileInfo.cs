/*
 * Provides a profile id either from storage or online from license info.
 */
namespace ALLATO.Core.License.Interfaces
{
	public interface IProfileInfo
	{
		string GetStoredProfileID();
		string GetProfileIDOnline(IReadonlyLicenseInfo argReadonlyLicenseInfo);
	}
}
