using System.Linq;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
	/// <summary>
	/// The next-capture metadata and keywords of a document are a variant's settings, stored in the
	/// document data as the model engine's settings text.
	/// </summary>
	internal static class NextCaptureMetadataXmlConverter
	{
		public static string ToXml(VariantSettings argSettings)
		{
			var variant = argSettings?.GetMcVariantDeepCopy(true);
			if (variant == null)
			{
				return null;
			}

			McSettingsPersistency.WriteToString(out var text, new McImage(), new[] { variant }, "BriviVel");
			return text;
		}

		/// <summary>
		/// The settings the text holds (null for none), undone through the given manager.
		/// </summary>
		public static VariantSettings FromXml(string argXml, IUndoManager argUndoManager)
		{
			if (string.IsNullOrEmpty(argXml))
			{
				return null;
			}

			McSettingsPersistency.ReadFromString(argXml, null, out _, out var variants);
			var variant = variants?.FirstOrDefault();
			if (variant == null)
			{
				return null;
			}

			return new VariantSettings(new McVariant(variant)) { UndoManager = argUndoManager };
		}
	}
}
