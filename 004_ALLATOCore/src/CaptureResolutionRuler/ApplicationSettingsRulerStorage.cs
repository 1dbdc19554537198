/*
 * Keeps the ruler state in an application settings provider. Ruler data is converted to and from
 * the serializable CaptureResolutionSettings, and visibility travels as a separate flag.
 */
using GARTARO.ResharperAnnotations;
using ALLATO.Framework.Settings;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class ApplicationSettingsRulerStorage : IRulerStorage {
		[NotNull] private readonly ISettingsProvider<CaptureResolutionSettings> m_settings;

		public ApplicationSettingsRulerStorage([NotNull] ISettingsProvider<CaptureResolutionSettings> argSettings) {
			m_settings = argSettings;
		}

		public void Save([NotNull] IRulerData argData, bool argIsVisible) {
			CaptureResolutionSettings serializableSettings = argData.ToSerializableSettings();
			// Visibility is not part of IRulerData, so it is set on the converted settings before
			// the whole object replaces the stored value.
			serializableSettings.Visibility = argIsVisible;
			m_settings.Value = serializableSettings;
		}

		public (IRulerData rulerData, bool isVisible) Load() {
			return (m_settings.Value.ToRulerData(), m_settings.Value.Visibility);
		}

		public (IRulerData rulerData, bool isVisible) GetDefault() {
			// The default is a zero-length ruler at the origin in inches, but visible, unlike the
			// settings class default.
			return (new CaptureResolutionSettings().ToRulerData(), true);
		}
	}
}
