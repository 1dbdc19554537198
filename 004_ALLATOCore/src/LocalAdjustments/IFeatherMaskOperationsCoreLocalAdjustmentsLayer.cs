/*
 * Feathering for a layer mask: create an undo point, preview at a radius, apply to the owning
 * image, or cancel.
 */
using ImgCore;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IFeatherMaskOperationsCoreLocalAdjustmentsLayer
	{
		bool CreateFeatherMaskUndo(ICoreImage argOwningImage);

		void ApplyFeatherMask(ICoreImage argOwningImage, float argRadius);

		void FeatherMaskPreview(float argRadius);

		void CancelFeatherMask();
	}
}
