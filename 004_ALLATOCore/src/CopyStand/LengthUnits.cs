/*
 * Lists the copy stand length units; this numbering differs from the ruler's LengthUnit enum,
 * where zero means inches.
 */
namespace ALLATO.Core.CopyStand
{
	public enum LengthUnits
	{
		MM = 0,
		CM = 1,
		METER = 2,
		INCH = 3
	}
}
