/*
 * Holds shadow and highlight range and falloff as doubles, set one at a time, in pairs, or all
 * four at once in shadow-then-highlight order.
 */
namespace ALLATO.Core.LocalAdjustments.Mask
{
	public interface ILuminosityParameterBuilder
	{
		double Highlight { get; set; }
		double HighlightFalloff { get; set; }
		double Shadow { get; set; }
		double ShadowFalloff { get; set; }

		void SetAllRangeProperties(double argShadowRange, double argShadowFalloff, double argHighlightRange, double argHighlightFalloff);

		void SetHighlights(double argRange, double argFalloff);

		void SetShadows(double argRange, double argFalloff);
	}
}
