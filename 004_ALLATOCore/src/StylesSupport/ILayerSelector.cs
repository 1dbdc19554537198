/*
 * Picks a local-adjustments layer from a variant, returning the layer through an out parameter and
 * an error code that says why none was picked.
 */
using GARTARO.ResharperAnnotations;
using ALLATO.Core.LocalAdjustments;

namespace ALLATO.Core.StylesSupport
{
	public enum LayerSelectorError
	{
		NoError,
		MaxLayersReached,
		NamedLayerCouldNotBeFound,
		NoLayers
	}

	public interface ILayerSelector
	{
		[CanBeNull]
		LayerSelectorError SelectLayer(ICoreVariant argVariant, out CoreLocalAdjustmentsLayer argLayer);
	}
}
