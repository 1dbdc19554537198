/*
 * Gives a faces view its variant, its layers adapter and an all-selected flag.
 */
namespace ALLATO.Core.Retouching
{
	public interface IRetouchingFacesViewModel
	{
		bool IsAllSelected { get; }

		ICoreVariant Variant { get; }

		IRetouchingLayersAdapter RetouchingLayersAdaptor { get; }
	}
}
