/*
 * Names which part of a crop ratio changes: the name, the numerator or the denominator.
 */
namespace ALLATO.Core.Crop
{
	public enum ChangeCropRatioParameter
	{
		Name = 0,
		Numerator = 1,
		Denominator = 2
	}
}
