/*
 * Fill directions for parametric masks, with Undefined as 0.
 */
namespace ALLATO.Core.LocalAdjustments.Wrapper.Types
{
	public enum CoreParametricMaskFillOptions
	{
		Undefined,
		CenterFromFullToNone,
		CenterFromNoneToFull
	}
}
