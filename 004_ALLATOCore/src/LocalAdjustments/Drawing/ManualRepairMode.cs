/*
 * Two manual repair modes: Heal, which is 0, and Clone, which is 1.
 */
namespace ALLATO.Core.LocalAdjustments.Drawing
{
	public enum ManualRepairMode
	{
		Heal, Clone
	}
}
