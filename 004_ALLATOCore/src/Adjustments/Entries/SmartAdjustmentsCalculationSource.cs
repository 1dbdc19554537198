/*
 * Picks the source for smart adjustments: the primary variant by default, or a reference image.
 */
namespace ALLATO.Core.Adjustments.Entries
{
	public enum SmartAdjustmentsCalculationSource
	{
		PrimaryVariant = 0,
		ReferenceImage = 1
	}
}
