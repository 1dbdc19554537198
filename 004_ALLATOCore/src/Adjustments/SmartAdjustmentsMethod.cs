/*
 * Picks how smart adjustments are made: the tool by default, or a smart style.
 */
namespace ALLATO.Core.Adjustments
{
	public enum SmartAdjustmentsMethod
	{
		SmartAdjustmentsTool = 0,
		SmartStyle = 1
	}
}
