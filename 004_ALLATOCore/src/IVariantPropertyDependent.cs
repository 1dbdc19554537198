/*
 * Is notified with a variant and a property name, both annotated as non-null.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
	public interface IVariantPropertyDependent
	{
		void OnVariantPropertyChanged([NotNull] IVariant argVariant, [NotNull] string argPropertyName);
	}
}
