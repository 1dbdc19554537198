/*
 * Maps between IRulerData and the serializable settings. The resolution value is not stored;
 * RulerData recomputes it on load, and visibility is left to the caller.
 */
using GARTARO.ResharperAnnotations; 

namespace ALLATO.Core.CaptureResolutionRuler {
	public static class RulerSettingsConverter {
		
		[NotNull]
		public static CaptureResolutionSettings ToSerializableSettings([NotNull] this IRulerData argData) {
			// Visibility keeps the settings default of false here; the storage sets it afterwards.
			return new CaptureResolutionSettings {
				EndPoint = argData.Ruler.EndPoint,
				StartPoint = argData.Ruler.StartPoint,
				Length = argData.Length.Value,
				LengthUnit = argData.Length.Unit,
				ResolutionUnit = argData.Resolution.Unit
			};
		}

		[NotNull]
		public static IRulerData ToRulerData([NotNull] this CaptureResolutionSettings argSettings) {
			var ruler = new Ruler(argSettings.StartPoint, argSettings.EndPoint);
			return new RulerData(ruler, argSettings.Length, argSettings.LengthUnit, argSettings.ResolutionUnit);
		}
	}
}
