using System;

namespace ALLATO.ModelEntities
{
	/// <summary>
	/// The model's layer entities as the document database stores them (one layer row per entity,
	/// named after the entity): the persistency layer names their columns' properties by these
	/// members.
	/// </summary>
	public abstract class Layer
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public float LayerOpacity { get; set; }
		public string MaskUUID { get; set; }
		public int ProcessingEngine { get; set; }
		public int StyleProcessingEngine { get; set; }
		public string LocalAdjustmentsLayers { get; set; }
		public string AllowCropOutsideOfImage { get; set; }
		public string AllowDistortedCorners { get; set; }
		public string CalculatedDehazeColor { get; set; }
		public string ChromaticAberrationOrigin { get; set; }
		public string ColorBalance { get; set; }
		public string ColorBalanceHighlight { get; set; }
		public string ColorBalanceMidtone { get; set; }
		public string ColorBalanceShadow { get; set; }
		public string ColorCorrections { get; set; }
		public string DehazeColor { get; set; }
		public float DehazeLevelHigh { get; set; }
		public float DehazeLevelLow { get; set; }
		public string FilmCurve { get; set; }
		public float KeystoneTiltX { get; set; }
		public float KeystoneTiltY { get; set; }
		public string LayerSelectPoint { get; set; }
		public string LensChromaFringing { get; set; }
		public string LensLightFalloff { get; set; }
		public string LensShiftXY { get; set; }
		public string RelativeSpots { get; set; }
		public string SpotRemovalList { get; set; }
		public string WhiteBalance { get; set; }
	}

	/// <summary>
	/// A style applied to a variant, stored as a layer.
	/// </summary>
	public class VariantStyleLayer : Layer
	{
		public string StyleName { get; set; }
		public string StyleSource { get; set; }
		public Guid UUID { get; set; }
	}

	/// <summary>
	/// A local adjustment layer (with its mask).
	/// </summary>
	public class LocalAdjustmentsLayer : Layer
	{
	}

	/// <summary>
	/// A local adjustment layer that a style brought.
	/// </summary>
	public class LocalAdjustmentsStyleLayer : Layer
	{
	}

	/// <summary>
	/// A clone (retouching) layer.
	/// </summary>
	public class CloneLayer : Layer
	{
	}

	/// <summary>
	/// The clarity settings of the second clarity model.
	/// </summary>
	public static class Clarity2Model
	{
		public const string ClarityMethod = nameof(ClarityMethod);
	}

	/// <summary>
	/// The names of a variant's settings by group, as the database layer columns carry them.
	/// </summary>
	public static class VariantInfo
	{
		public static class Common
		{
			public const string LccidForPersistency = nameof(LccidForPersistency);
			public const string TechnicalProcessingMethod = nameof(TechnicalProcessingMethod);
		}

		public static class CropImageSettings
		{
			public const string Flip = nameof(Flip);
		}

		public static class Cropping
		{
			public const string CropRawUnconstrained = nameof(CropRawUnconstrained);
		}

		public static class Denoising
		{
			public const string NoiseDetailsAmount = nameof(NoiseDetailsAmount);
		}

		public static class FilmGrain
		{
			public const string FilmGrainType = nameof(FilmGrainType);
		}

		public static class LensInformation
		{
			public const string LensGeoAbr = nameof(LensGeoAbr);
			public const string LensId = nameof(LensId);
			public const string LensRadialBlur = nameof(LensRadialBlur);
			public const string LensRevisionId = nameof(LensRevisionId);
		}

		public static class LocalAdjustments
		{
			public const string RelativeDust = nameof(RelativeDust);
		}

		public static class Smooth
		{
			public const string SurfaceSmoothnessAmount = nameof(SurfaceSmoothnessAmount);
		}

		public static class ToneCurve
		{
			public const string GradationCurve = nameof(GradationCurve);
			public const string GradationCurveBlue = nameof(GradationCurveBlue);
			public const string GradationCurveGreen = nameof(GradationCurveGreen);
			public const string GradationCurveRed = nameof(GradationCurveRed);
			public const string GradationCurveY = nameof(GradationCurveY);
		}

		public static class Usm
		{
			public const string UnsharpMaskMethod = nameof(UnsharpMaskMethod);
		}
	}
}
