/*
 * Exposes only getters and carries non-null annotations on every member; each New and Convert
 * method returns an IRulerData, so changes come back as a returned object rather than through
 * setters.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.CaptureResolutionRuler
{
	public interface IRulerData
	{
		[NotNull]
		UserLength Length { get; }

		[NotNull]
		Resolution Resolution { get; }

		[NotNull]
		Ruler Ruler { get; }

		[NotNull]
		IRulerData NewRuler(Ruler argRuler);

		[NotNull]
		IRulerData NewLength(double argLength);

		[NotNull]
		IRulerData NewResolution(double argResolution);

		[NotNull]
		IRulerData ConvertResolution(LengthUnit argUnit);

		[NotNull]
		IRulerData Convert(LengthUnit argNewUnit);
	}
}
