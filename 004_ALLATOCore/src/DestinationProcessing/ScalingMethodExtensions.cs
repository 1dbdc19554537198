/*
 * Lets every scaling method except Percent honour the never-upscale option.
 */
using System.Drawing.Printing;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core;

namespace ALLATO.Core.DestinationProcessing
{
	public static class ScalingMethodExtensions
	{
		public static bool AllowsNeverUpscale(this ScalingMethod argScalingMethod)
		{
			return argScalingMethod != ScalingMethod.Percent;
		}
	}
}
