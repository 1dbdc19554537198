/*
 * Declares a handler for per-variant failures and a flags enum of special failure causes.
 */
using System;

namespace ALLATO.Core.MatchLook
{
	public interface IMatchLookErrorHandler
	{
		void OperationCompletedShowErrorSummary();
		void VariantFailed(string argFile, string argDetails, SpecialCausesOfError argCauseOfError);
	}

	[Flags]
	public enum SpecialCausesOfError
	{
		/// <summary>
		/// NotSpecial is 1, not 0, so a value of zero has no cause set at all.
		/// </summary>
		NotSpecial = 1 << 0,
		MaxLayersReached = 1 << 1,
		UnsupportedFile = 1 << 2,
		ReadOnlyVariant = 1 << 3,

		/// <summary>
		/// 1 &lt;&lt; 30 is 1073741824, the highest bit below the sign bit of an int.
		/// </summary>
		ConsistentLookVariantFailed = 1 << 30,

	}
}
