/*
 * Serializable snapshot of the ruler: its endpoints, the user length and its unit, the resolution
 * unit, and visibility, read and written by the settings storage.
 */
using System;

namespace ALLATO.Core.CaptureResolutionRuler {
	[Serializable]
	public class CaptureResolutionSettings {
		public bool Visibility { get; set; }
		public System.Windows.Point StartPoint { get; set; }
		public System.Windows.Point EndPoint { get; set; }
		public double Length { get; set; }
		public LengthUnit LengthUnit { get; set; }
		public LengthUnit ResolutionUnit { get; set; }

		/// <summary>
		/// The defaults describe a hidden ruler of zero length at the origin, with both units in
		/// inches.
		/// </summary>
		public CaptureResolutionSettings() {
			Visibility = false;
			StartPoint = new System.Windows.Point(0, 0);
			EndPoint = new System.Windows.Point(0, 0);
			Length = 0;
			LengthUnit = LengthUnit.Inches;
			ResolutionUnit = LengthUnit.Inches;
		}
	}
}
