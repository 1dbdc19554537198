/*
 * Chooses which setting names apply to the next capture. It returns the full group given at
 * construction or, when asked, the caller's specific list as given.
 */
using System.Collections.Generic;

namespace ALLATO.Core.Capture.NextCaptureSettings {
	public class SettingsSelector : ISettingsSelector {
		private readonly IEnumerable<string> m_fullSettingsGroup;

		public SettingsSelector(IEnumerable<string> argFullSettingsGroup) {
			m_fullSettingsGroup = argFullSettingsGroup;
		}

		public IEnumerable<string> GetSettings() {
			return m_fullSettingsGroup;
		}

		public IEnumerable<string> GetSettings(bool argUseOnlySpecific, IEnumerable<string> argSpecificSettings) {
			if (!argUseOnlySpecific)
				return m_fullSettingsGroup;
			// No filtering happens here: specific names outside the full group pass through
			// unchanged.
			return argSpecificSettings;
		}
	}
}
