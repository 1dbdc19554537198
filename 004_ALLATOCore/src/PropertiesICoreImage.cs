/*
 * Holds string constants that name core image properties; the constant that triggers a document
 * metadata reload is internal only.
 */
namespace ALLATO.Core
{
	public static class PropertiesICoreImage
	{
		public const string SettingsLoadedProperty = "SettingsLoaded";
		internal const string FakePropertyTriggeringDocumentMetadataReload = "FakePropertyTriggeringDocumentMetadataReload";
		public const string IsPreliminaryProperty = "IsPreliminary";
	}
}
