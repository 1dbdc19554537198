/*
 * Resolves a profile id from license info, with a settable nullable cache.
 */
namespace ALLATO.Core.License.Interfaces
{
	public interface IProfileProvider
	{
		string? CachedProfileID { get; set; }

		string GetProfileID(IReadonlyLicenseInfo argLicense);
	}
}
