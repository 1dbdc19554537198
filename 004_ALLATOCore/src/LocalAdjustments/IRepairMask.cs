/*
 * Path drawing for heal and clone repairs on a mask, with methods to start a path in auto-heal,
 * manual or erase mode, add points to it and end it. Every start method needs a non-null image and
 * takes airbrush and never-display-mask flags, plus an error callback that receives an IC_Result.
 */
using ImgCore;

using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
	public interface IRepairMask
	{
		void StartAutoHealPathDrawing([NotNull] ICoreImage argImage, bool argIsAirBrushEnabled, bool argIsNeverDisplayMask, Action<IC_Result> argErrorCallbackBeginDrawFailed);
		/// <summary>
		/// A new arrow is built from source and target raw coordinates and reported through the
		/// optional callback; the existing-arrow variant takes an arrow id instead.
		/// </summary>
		void StartManualPathDrawingUsingNewArrow([NotNull] ICoreImage argImage, ManualRepairMode argManualRepairMode, RawCoordinate argSourcePoint, RawCoordinate argTargetPoint, bool argIsAirBrushEnabled, bool argIsNeverDisplayMask, [CanBeNull] Action<MaskArrow> argCallbackCloneArrowCreated = null, [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null);
		void StartManualPathDrawingUsingExistingArrow([NotNull] ICoreImage argImage, ManualRepairMode argManualRepairMode, MaskArrowId argArrowId, bool argIsAirBrushEnabled, bool argIsNeverDisplayMask, [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null);
		void StartEraseRepairPathDrawing([NotNull] ICoreImage argImage, bool argIsAirBrushEnabled, bool argIsNeverDisplayMask, [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null);
		/// <summary>
		/// Brush data and timestamped coordinates arrive as two arrays, with flags for starting a
		/// new path and for airbrush use.
		/// </summary>
		void AddPointsToDrawPath(IC_Brush[] argBrushData, RawCoordinateWithTimeStamp[] argCoordinates, bool argNewPath, bool argAirBrushEnabled);

		void EndPathDrawing();
		void DeleteArrow(MaskArrowId argMaskArrowId);
		void AddUndoGroupingActionToBufferedOperations(Action argAction, System.Windows.Threading.Dispatcher argDispatcher);

		void StartSourcePointMove();
	}
}
