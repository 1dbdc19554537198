/*
 * Applies one step of settings to a given core variant.
 */
using ALLATO.ImageCoreWrapper;

namespace ALLATO.Core.Capture.NextCaptureSettings
{
	public interface IVariantSettingsApplierStep
	{
		void ApplyToVariant(ICoreVariant argVariant);
	}
}
