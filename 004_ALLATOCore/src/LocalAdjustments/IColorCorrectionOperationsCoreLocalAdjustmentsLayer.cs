/*
 * Builds a mask from color corrections; the process settings are passed by reference, so the call
 * can change them.
 */
using ImgCore;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IColorCorrectionOperationsCoreLocalAdjustmentsLayer
	{
		IC_Result CreateMaskFromColorCorrections(ref IC_ProcessSettings argSettings);
	}
}
