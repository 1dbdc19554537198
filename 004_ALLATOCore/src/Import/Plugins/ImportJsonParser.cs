/*
 * Converts plugin JSON into catalog and variant property objects with Newtonsoft.Json and writes
 * variant properties back as compact JSON. When deserializing yields null, as for the JSON literal
 * null, an empty object is returned instead.
 */
using GARTARO.ResharperAnnotations;
using Newtonsoft.Json;
using ALLATO.PluginContracts;

namespace ALLATO.Core.Import.Plugins
{
	public sealed class ImportJsonParser : IImportParser
	{

		[NotNull]
		public ImportedCatalogProperties ParseCatalogProperties(
			string argJson)
		{
			return JsonConvert.DeserializeObject<ImportedCatalogProperties>(argJson) 
				   ?? new ImportedCatalogProperties();
		}

		[NotNull]
		public ImportedVariantProperties ParseVariantProperties(
			string argJson)
		{
			return JsonConvert.DeserializeObject<ImportedVariantProperties>(argJson) 
			       ?? new ImportedVariantProperties();
		}

		[CanBeNull]
		public string SerializeVariantProperties(
			[NotNull] ImportedVariantProperties argProps)
		{
			return JsonConvert.SerializeObject(argProps, Formatting.None, m_settings);
		}
		
		/// <summary>
		/// These settings are applied only when serializing, so properties whose value is null are
		/// left out of the output.
		/// </summary>
		private JsonSerializerSettings m_settings = new()
		{
			NullValueHandling = NullValueHandling.Ignore,
			MissingMemberHandling = MissingMemberHandling.Ignore,
		};
	}
}
