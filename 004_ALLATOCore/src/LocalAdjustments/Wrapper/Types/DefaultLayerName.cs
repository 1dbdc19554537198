/*
 * Default layer name choices, running from None through tool, repair, AI subject and facial or
 * body-part names.
 */
namespace ALLATO.Core.LocalAdjustments.Wrapper.Types
{
	public enum DefaultLayerName
	{
		None,
		Brush,
		MagicBrush,
		LinearGradient,
		RadialGradient,
		AI,
		ColorRange,
		Filled,
		FromImageLayer,
		Heal,
		Clone,
		Subject,
		Background,
		People,
		Body,
		Face,
		IrisAndPupil,
		Sclera,
		Eyebrows,
		Lips,
		Hair,
		Clothes
	}
}
