/*
 * Declares the AI crop contract: one call sets an advanced crop reference from a preset, and the
 * other returns a crop rectangle and an aspect ratio name for a given variant.
 */
using ALLATO.Core.Presets;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.AICrop
{
	public interface IAICropManager
	{
		void SetAdvancedCropReferenceFromPreset(AICropPresetModel argAiCropPresetModel);

		(CropRectangle, string) GetCropRectangleAndAspectRatioNameForVariantFromPreset(ICoreVariant argVariant, AICropPresetModel argAiCropPresetModel);
	}
}
