/*
 * Adds or duplicates local adjustment layers on a variant and reports success as a bool. Each
 * overload takes the clone method and then either a default name, a filled flag, or generated mask
 * contents with a skin type; two of them also return the new layer through an out parameter. The
 * background and duplicate methods need only the variant.
 */
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Wrapper.Interfaces
{
	public interface ILocalAdjustmentsLayerFactory
	{
		bool TryAddLayer(ICoreVariant argVariant, CoreCloneMethod argCloneMethod, DefaultLayerName argDefaultLayerName);
		bool TryAddLayer(ICoreVariant argVariant, CoreCloneMethod argCloneMethod, bool argFilled);
		bool TryAddLayer(ICoreVariant argVariant, CoreCloneMethod argCloneMethod, bool argFilled, out ICoreLocalAdjustmentsLayer argNewLayer);
		bool TryAddLayer(ICoreVariant argVariant, CoreCloneMethod argCloneMethod, LocalAdjustmentsMask.GeneratedMaskContentsType argGeneratedContents, LocalAdjustmentsMask.SkinMaskType argSkinMaskType, DefaultLayerName argDefaultLayerName, out ICoreLocalAdjustmentsLayer argNewLayer);
		bool TryAddLayerFromBackground(ICoreVariant argVariant);
		bool TryDuplicateLayer(ICoreVariant argVariant);
	}
}
