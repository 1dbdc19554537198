/*
 * Returns the full setting group unless only specific settings are requested. In that case it
 * keeps only the requested names that also belong to the full group.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Capture.NextCaptureSettings {
	public class SlipstreamMetadataSettingsSelector : ISettingsSelector {
		private readonly IEnumerable<string> m_fullSettingsGroup;

		public SlipstreamMetadataSettingsSelector(IEnumerable<string> argFullSettingsGroup) {
			m_fullSettingsGroup = argFullSettingsGroup;
		}

		public IEnumerable<string> GetSettings() {
			return m_fullSettingsGroup;
		}

		public IEnumerable<string> GetSettings(bool argUseOnlySpecific, IEnumerable<string> argSpecificSettings) {
			if (!argUseOnlySpecific)
				return m_fullSettingsGroup;

			// Where is lazy, so the filter runs on each enumeration against the group as it is at
			// that time. Unknown names are dropped, and the caller's order is kept.
			IEnumerable<string> returnList = argSpecificSettings.Where(item => m_fullSettingsGroup.Contains(item));
			return returnList;
		}
	}
}
