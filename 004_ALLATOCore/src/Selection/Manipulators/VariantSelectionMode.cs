/*
 * Selection modes: select single, select multiple, or toggle, valued 0 to 2.
 */
namespace ALLATO.Core.Selection.Manipulators
{
	public enum VariantSelectionMode
	{
		SelectSingle = 0,
		SelectMultiple = 1,
		ToggleSelection = 2
	}
}
