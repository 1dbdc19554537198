/*
 * Extends the layer properties with the layer's clone method and a flag marking clone or heal
 * layers.
 */
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface ICoreLocalAdjustmentsLayerTypeSpecific : ICoreLocalAdjustmentsLayerProperties, ILayerName
	{
		CoreCloneMethod Method { get; }
		bool IsCloneOrHealLayer { get; }
	}
}
