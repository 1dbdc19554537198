// Missing part: the contract a catalog import plugin fulfils, written from its caller (Import/Plugins/ImportHandler).
namespace ALLATO.PluginContracts
{
	/// <summary>
	/// A plugin that reads another application's catalog. The host opens the catalog file, reads the
	/// document properties and then each item's properties, all as JSON text, and closes it again.
	/// </summary>
	public interface ICatalogImportPlugin
	{
		/// <summary>
		/// Identifies the importer, e.g. in the usage statistics.
		/// </summary>
		string CatalogImporterID { get; }

		/// <summary>
		/// Help page shown beside the pre-import information; may be null.
		/// </summary>
		string HelpUri { get; }

		/// <summary>
		/// Called before the user is asked for the catalog; false stops the import.
		/// </summary>
		bool BeforeOpen();

		bool Open(string argCatalogFile);

		void Close();

		/// <summary>
		/// The catalog's properties as JSON (name, item count and the album tree).
		/// </summary>
		string GetDocumentProperties();

		/// <summary>
		/// The properties of the item at the index as JSON.
		/// </summary>
		string GetItemPropertiesAtIndex(int argIndex);
	}
}
