/*
 * Immutable ruler state that combines the pixel ruler, the user length and the resolution. The
 * constructor computes the resolution from the other two. Each New or Convert method returns a
 * fresh instance, or this when nothing would change.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CaptureResolutionRuler {
	public class RulerData : IRulerData {
		[NotNull]
		public Resolution Resolution { get; }

		[NotNull]
		public Ruler Ruler { get; }

		[NotNull]
		public UserLength Length { get; }

		public RulerData([NotNull] Ruler argRuler, double argUserDefinedLength, LengthUnit argLengthUnit,
			LengthUnit argResolutionUnit) {
			Ruler = argRuler;
			Length = new UserLength(argUserDefinedLength, argLengthUnit);
			Resolution = new Resolution(Ruler.Length, Length, argResolutionUnit);
		}

		public IRulerData NewRuler([NotNull] Ruler argRuler) {
			return new RulerData(argRuler, Length.Value, Length.Unit, Resolution.Unit);
		}

		public IRulerData NewLength(double argLength) {
			return new RulerData(Ruler, argLength, Length.Unit, Resolution.Unit);
		}

		public IRulerData NewResolution(double resolution) {
			// The target pixel length is the resolution times the user length in the resolution
			// unit; for example, 150 px/in over 2 in gives a 300 px ruler.
			double unitLength = UnitConverter.GetLength(Length.Value, Length.Unit, Resolution.Unit);
			double newLength = resolution * unitLength;
			// A zero-length ruler has no direction to normalize, so it is returned unchanged.
			if (Ruler.Length == 0)
				return this;
			// The resized ruler keeps the old midpoint and direction and grows or shrinks equally
			// on both sides.
			var middle = Ruler.StartPoint + (Ruler.EndPoint - Ruler.StartPoint) / 2;
			var newVector = Ruler.EndPoint - middle;
			newVector.Normalize();

			var newStartPoint = middle - newVector * newLength / 2;
			var newEndPoint = middle + newVector * newLength / 2;

			var newRuler = new Ruler(newStartPoint, newEndPoint);
			return new RulerData(newRuler, Length.Value, Length.Unit, Resolution.Unit);
		}

		public IRulerData ConvertResolution(LengthUnit argUnit) {
			if (argUnit == Resolution.Unit)
				return this;

			return new RulerData(Ruler, Length.Value, Length.Unit, argUnit);
		}

		public IRulerData Convert(LengthUnit argNewUnit) {
			if (argNewUnit == Length.Unit)
				return this;

			// The user length is converted into the new unit and rounded for it; the ruler and
			// resolution unit stay the same.
			return new RulerData(Ruler, UnitConverter.GetLength(Length.Value, Length.Unit, argNewUnit), argNewUnit,
				Resolution.Unit);
		}
	}
}
