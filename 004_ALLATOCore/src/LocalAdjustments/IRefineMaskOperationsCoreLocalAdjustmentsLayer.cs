/*
 * Creates a float-argument mask operation for one mask, found by its index within process settings
 * passed by reference.
 */
using ImgCore;

using ALLATO.Core.LocalAdjustments.Mask;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IRefineMaskOperationsCoreLocalAdjustmentsLayer
	{
		IMaskOperation<float> CreateRefineMaskOperation(ICoreImage argOwningImage, ref IC_ProcessSettings argProcessSettings, int argMaskIndexInProcSettings);
	}
}
