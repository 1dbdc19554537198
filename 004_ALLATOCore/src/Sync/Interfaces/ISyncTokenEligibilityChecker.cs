/*
 * Checks user eligibility asynchronously, returning one of three statuses, and stores whether the
 * check passed.
 */
using System.Threading.Tasks;

namespace ALLATO.Core.Sync.Interfaces
{
	public interface ISyncTokenEligibilityChecker
	{
		/// <summary>
		/// argGetTokenSilently defaults to true.
		/// </summary>
		Task<SyncEligibilityCheckerStatus>  IsUserEligible(bool argGetTokenSilently = true);

		bool EligibilityCheckPassedForUser { get; set; }
	}

	public enum SyncEligibilityCheckerStatus
	{
		NotAuthenticated,
		Eligible,
		NonEligible
	}
}
