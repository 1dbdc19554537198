/*
 * Lists the packaging choices Never, IxdeVikImagesOnly and AllImages, valued 0 to 2.
 */
namespace ALLATO.Core.Package
{
	public enum PackagingOption
	{
		Never = 0,
		IxdeVikImagesOnly = 1,
		AllImages = 2
	}
}
