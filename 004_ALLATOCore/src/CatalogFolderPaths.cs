using System.IO;

namespace ALLATO.Core
{
	/// <summary>
	/// The folders a catalog keeps beside its database: the images imported into the catalog
	/// (originals), their previews, their local adjustment masks and the shared ICC and LCC
	/// profiles.
	/// </summary>
	public static class CatalogFolderPaths
	{
		public static string OriginalsDirectory(string argCatalogFolderPath) => Path.Combine(argCatalogFolderPath, "Originals");

		public static string PreviewsDirectory(string argCatalogFolderPath) => Path.Combine(argCatalogFolderPath, "Cache", "Previews");

		public static string LocalAdjustmentsDirectory(string argCatalogFolderPath) => Path.Combine(argCatalogFolderPath, "Adjustments", "LocalAdjustments");

		public static string SidecarsDirectory(string argCatalogFolderPath) => Path.Combine(argCatalogFolderPath, "Adjustments", "Sidecars");
	}
}
