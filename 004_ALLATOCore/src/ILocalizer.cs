/*
 * Supplies display names for property values and for the set, clear, set-values and
 * change-selection actions.
 */
namespace ALLATO.Core
{
	public interface ILocalizer
	{
		string GetValueName(string argPropertyName);

		string GetSetValueActionName(string argPropertyName);

		string ClearValuesActionName { get; }

		string SetValuesActionName { get; }

		string GetChangeSelectionActionName { get; }
	}
}
