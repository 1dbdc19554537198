/*
 * Gives four choices for handling duplicate layers on copy; SkipDuplicates is the zero default.
 */
namespace ALLATO.Core.Adjustments.Entries
{
	public enum LayersCopyBehaviourUserPreference
	{
		SkipDuplicates = 0,
		AddAsDuplicates = 1,
		ReplaceDuplicates = 2,
		CancelOperation = 3
	}
}
