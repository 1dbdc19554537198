// Missing part: packing an exported variant's image (Utilities/Export), the rest of PackageManager.
using System.IO;

namespace ALLATO.Core.Package
{
	public static partial class PackageManager
	{
		/// <summary>
		/// Packs the variant's image file with its settings file into a package beside it, of the
		/// same name with the package extension, replacing one that is there. The settings file
		/// already names the application that wrote it.
		/// </summary>
		public static bool PackImage(ICoreVariant argVariant, string argApplicationName)
		{
			ICoreImage image = argVariant.CoreImage;
			return PackImage(Path.ChangeExtension(image.FullpathFilename, PackageExtension), image.FullpathFilename,
				image.FileLocationInfo?.SettingsFile, () => true);
		}
	}
}
