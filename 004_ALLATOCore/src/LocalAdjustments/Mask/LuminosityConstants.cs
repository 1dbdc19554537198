/*
 * Luminosity mask constants on a 0 to 255 scale: the highlight default is 235 with its falloff at
 * the maximum, and the shadow default is 20 with its falloff at the minimum.
 */
namespace ALLATO.Core.LocalAdjustments.Mask
{
	public static class LuminosityConstants
	{
		public const double MAX = 255;
		public const double MIN = 0;

		public const double DEFAULT_HIGHLIGHT_FALLOFF = MAX;
		public const double DEFAULT_HIGHLIGHT = 235;

		public const double DEFAULT_SHADOW_FALLOFF = MIN;
		public const double DEFAULT_SHADOW = 20;

		public const double DEFAULT_SOFTNESS = 0;

		public const double DEFAULT_SENSITIVITY = 50;

		public const bool DEFAULT_INVERT_RANGE = false;

		private const double c_defaultFalloffSize = 20;
	}
}
