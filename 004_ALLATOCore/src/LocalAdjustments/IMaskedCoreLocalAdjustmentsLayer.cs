/*
 * Layer with a mask that combines the color-correction, feather and refine operations and adds
 * mask arrows, invert, rasterize, fill, clear, undo points and a select point. The brush and the
 * eraser each keep their own size, hardness, opacity, flow, airbrush, pen-pressure and auto-mask
 * settings, and only the brush has a style id and name. MaskForRepair may be null.
 */
using System.Collections.Concurrent;
using System.Drawing;

using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework.Messaging;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IMaskedCoreLocalAdjustmentsLayer : IColorCorrectionOperationsCoreLocalAdjustmentsLayer, IFeatherMaskOperationsCoreLocalAdjustmentsLayer, IRefineMaskOperationsCoreLocalAdjustmentsLayer
	{
		PointF LayerSelectPoint { get; }
		bool IsParametric { get; }
		LocalAdjustmentsMask Mask { get; }
		IRepairMask? MaskForRepair { get; }

		int GetMaskArrowsCount();
		MaskArrow[] GetMaskArrows();
		MaskArrow GetMaskArrow(MaskArrowId argArrowId);
		/// <summary>
		/// Moves the dragged arrow's source to a raw coordinate; argIsFinal defaults to false, so a
		/// move is marked final only when a caller passes true.
		/// </summary>
		void MoveSourceOfArrowBuffered(MaskArrowId argCurrentlyDraggedArrow, RawCoordinate argNewCoordinate, bool argUndoable, ICoreImage argImage, bool argIsFinal = false);
		void InvertMask(ICoreVariant argVariant);
		void RasterizeMask(ICoreVariant argVariant, bool argAffectMainMaskIfNoSubmaskSelected);
		/// <summary>
		/// Both fill overloads take a bool-returning callback that is asked to approve
		/// rasterization; the second one also takes a density.
		/// </summary>
		void FillMask(ICoreVariant argVariant, Func<bool> argApproveRasterizationCallback);
		void FillMask(ICoreVariant argVariant, float argDensity, Func<bool> argApproveRasterizationCallback);
		void ClearMask(ICoreVariant argVariant, IMessageBus argMessagebus);
		/// <summary>
		/// Generic over the operation's argument type, so an IMaskOperation&lt;float&gt; is paired
		/// with a float value despite the parameter's radius name.
		/// </summary>
		void AddOperationToUndo<T>(ICoreImage argOwningImage, IMaskOperation<T> argOperation, T argRadius, string argName);
		void CreateMaskUndoPoint(string argUndoActionName, ICoreVariant argVariant);

		void SetLayerSelectPoint(RawCoordinate argPoint, ICoreImage argImage, bool argForceUndoPoint = false);

		Guid BrushStyleUUID { get; set; }
		string BrushStyleName { get; set; }
		float BrushSize { get; set; }
		float BrushHardness { get; set; }
		float BrushOpacity { get; set; }
		float BrushFlow { get; set; }
		bool BrushAirBrush { get; set; }
		bool BrushUsePenPressure { get; set; }
		bool BrushAutoMask { get; set; }

		float EraserSize { get; set; }
		float EraserHardness { get; set; }
		float EraserOpacity { get; set; }
		float EraserFlow { get; set; }
		bool EraserAirBrush { get; set; }
		bool EraserUsePenPressure { get; set; }
		bool EraserAutoMask { get; set; }
	}
}
