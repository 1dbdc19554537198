/*
 * Lists the warning kinds for a clipboard check box, with None as the zero default.
 */
namespace ALLATO.Core.Adjustments
{
	public enum ClipboardCheckBoxWarningType
	{
		None = 0,
		RepairLayerNotSupported = 1,
		CustomMaskNotSupported = 2
	}
}
