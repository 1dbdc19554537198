/*
 * Lists the ruler units, with inches as the default; the numbering differs from the copy stand's
 * LengthUnits enum.
 */
namespace ALLATO.Core.CaptureResolutionRuler
{
	public enum LengthUnit
	{
		Inches = 0,
		Centimeters = 1,
		Millimeters = 2
	}
}
