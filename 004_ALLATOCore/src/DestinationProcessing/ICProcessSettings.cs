/*
 * Holds an IC_ProcessSettings value; Get returns a ref to the stored field, so callers can change
 * it in place.
 */
using ImgCore;

namespace ALLATO.Core.DestinationProcessing {
	public sealed class ICProcessSettings {
		private IC_ProcessSettings m_value;

		public ref IC_ProcessSettings Get() {
			return ref m_value;
		}

		public ICProcessSettings(ref IC_ProcessSettings argIcProcessSettings) => m_value = argIcProcessSettings;
	}
}
