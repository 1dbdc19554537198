/*
 * Receives the primary variant, which may be null.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	public interface IPrimaryVariantDependent
	{
		void SetPrimaryVariant([CanBeNull] IVariant argPrimaryVariant);
	}
}
