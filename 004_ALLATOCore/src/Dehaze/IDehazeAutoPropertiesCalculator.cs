/*
 * Calculates dehaze auto properties for a variant, which must not be null, at a layer index that,
 * by its parameter name, leaves out disabled layers.
 */
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.Dehaze;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Dehaze
{
	public interface IDehazeAutoPropertiesCalculator
	{
		DehazeAutoProperties Calculate([NotNull] ICoreVariant argVariant, int argLayerIndexIgnoringDisabledLayers);
	}
}
