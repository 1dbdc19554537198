/*
 * Adds a submask of the chosen kind to the layer at an index, combined using a composite blend
 * mode.
 */
using ImgCore;

using ALLATO.Core.LocalAdjustments.Mask;

namespace ALLATO.Core.LocalAdjustments.Wrapper.Interfaces
{
	public interface ISubmasksFactory
	{
		bool TryAddSubmask(ICoreVariant argVariant, int argLayerIndex, Submask argSubmaskType, IC_CompositeMaskBlendMode argBlendMode);
	}

	public enum Submask
	{
		Subject,
		Background,
		People,
		AISelect,
		Brush,
		LinearGradient,
		RadialGradient,
		Luma,
		MagicBrush
	}
}
