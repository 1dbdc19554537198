using System.Drawing;
using System.Linq;
using ALLATO.Common.ImageCore;
using ALLATO.Core.AiCore;
using ALLATO.Core.Presets;
using ImgCore;

namespace ALLATO.Core.AICrop
{
	/// <summary>
	/// Crops variants as an AI crop preset does: the composition of the preset's reference (its
	/// reference crop, or else its guides) is matched in each variant's own composition, and the
	/// matching rectangle, found on the variant's canvas, becomes its raw crop. Where no match is
	/// found the variant keeps its crop.
	/// </summary>
	public class AICropManager : IAICropManager
	{
		/// <summary>
		/// The preset whose reference crop the next crops follow.
		/// </summary>
		public AICropPresetModel ReferencePreset { get; private set; }

		public void SetAdvancedCropReferenceFromPreset(AICropPresetModel argAiCropPresetModel)
		{
			ReferencePreset = argAiCropPresetModel;
		}

		public (CropRectangle, string) GetCropRectangleAndAspectRatioNameForVariantFromPreset(ICoreVariant argVariant, AICropPresetModel argAiCropPresetModel)
		{
			IC_RectF match = argAiCropPresetModel.AdvancedReferenceCropComposition != null
				? argAiCropPresetModel.AdvancedReferenceCropComposition.GetMatchingRectForVariant(argVariant, argAiCropPresetModel.SizePriority, argAiCropPresetModel.AnchorPoint)
				: AICropComposition.GetMatchingRectForVariantWithGuides(argVariant, argAiCropPresetModel.SizePriority, argAiCropPresetModel.AnchorPoint, argAiCropPresetModel.AutoCropCompositionType, argAiCropPresetModel.Guides);
			if (match.width <= 0 || match.height <= 0)
			{
				return (argVariant.CropRawUnconstrained, argAiCropPresetModel.RatioName);
			}

			PointF[] raw = VariantGeometryTransformer.FromVariant(argVariant).Canvas2Raw(
				new PointF(match.x, match.y),
				new PointF(match.x + match.width, match.y + match.height));
			var rectangle = RectangleF.FromLTRB(raw.Min(p => p.X), raw.Min(p => p.Y), raw.Max(p => p.X), raw.Max(p => p.Y));
			return (CropRectangle.FromRectangle(rectangle), argAiCropPresetModel.RatioName);
		}
	}
}
