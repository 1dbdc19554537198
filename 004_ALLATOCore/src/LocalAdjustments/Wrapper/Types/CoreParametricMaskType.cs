/*
 * Parametric mask kinds: undefined, non-parametric, linear gradient or radial gradient.
 */
namespace ALLATO.Core.LocalAdjustments.Wrapper.Types
{
	public enum CoreParametricMaskType
	{
		Undefined,
		NonParametric,
		LinearGradient,
		RadialGradient
	}
}
