/*
 * Builds the begin-path actions for repair and erase brushing, choosing the brush mode and filling
 * IC_MaskDrawParameters for each case. Each method sets the airbrush interval to
 * BeginRetainedDrawPath.AIR_BRUSH_INTERVAL when airbrushing is on and 0 otherwise. Only the
 * existing-arrow method sets a cover arrow id here. The new-arrow method leaves it for
 * BeginManualRepairRetainedDrawPath.Draw to fill in once the arrow exists.
 */
#pragma warning disable 1591    // Disable missing XML comment for public members
#pragma warning disable 1587    // Disable missing XML comment for internal members

using System;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    internal class BeginRepairRetainedDrawPathFactory
    {
        /// <summary>
        /// Auto heal uses icbmRepairAutoHeal and no cover arrow.
        /// </summary>
        internal BeginRepairRetainedDrawPath CreateAutoHeal
        (
            [NotNull] ImageCoreImageHandle argImageHandle,
            bool argAirBrushEnabled,
            [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null
        )
        {
            // With airbrushing on the interval is 100, otherwise 0.
            IC_MaskDrawParameters maskDrawParameters = new IC_MaskDrawParameters()
            {
                airbrushInterval = argAirBrushEnabled ? BeginRetainedDrawPath.AIR_BRUSH_INTERVAL : 0
            };

            return new BeginRepairRetainedDrawPath
            (
                argImageHandle,
                IC_BrushMode.icbmRepairAutoHeal,
                maskDrawParameters,
                argErrorCallbackBeginDrawFailed
            );
        }

        /// <summary>
        /// Returns the action that creates its own arrow from source to target; the manual repair
        /// mode picks both the brush mode and the arrow type.
        /// </summary>
        internal BeginManualRepairRetainedDrawPath CreateManualUsingNewArrow
        (
            [NotNull] ImageCoreImageHandle argImageHandle,
            ManualRepairMode argManualRepairMode,
            ImageCoreWrapper.CoordinateSystem.RawCoordinate argSourcePoint,
            ImageCoreWrapper.CoordinateSystem.RawCoordinate argTargetPoint,
            bool argAirBrushEnabled,
            [CanBeNull] Action<MaskArrow> argCallbackArrowCreated = null,
            [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null
        )
        {
            // The same ManualRepairMode feeds both translators, so the brush mode and the arrow
            // type always come from one mode.
            IC_BrushMode brushMode = LocalAdjustmentsTypesTranslator.ConvertRepairToImageCoreBrushMode(argManualRepairMode);
            MaskArrowType arrowType = LocalAdjustmentsTypesTranslator.ConvertRepairToArrowType(argManualRepairMode);
            // coverArrowID is left at its default here; Draw overwrites it with the id of the
            // arrow it creates.
            IC_MaskDrawParameters maskDrawParameters = new IC_MaskDrawParameters()
            {
                airbrushInterval = argAirBrushEnabled ? BeginRetainedDrawPath.AIR_BRUSH_INTERVAL : 0
            };

            return new BeginManualRepairRetainedDrawPath
            (
                argImageHandle,
                brushMode,
                arrowType,
                maskDrawParameters,
                argSourcePoint,
                argTargetPoint,
                argCallbackArrowCreated,
                argErrorCallbackBeginDrawFailed
            );
        }

        /// <summary>
        /// Reuses an arrow already on the mask, so the plain BeginRepairRetainedDrawPath is enough
        /// once the arrow id is placed in the parameters.
        /// </summary>
        internal BeginRepairRetainedDrawPath CreateManualUsingExistingArrow
        (
            [NotNull] ImageCoreImageHandle argImageHandle,
            ManualRepairMode argManualRepairMode,
            MaskArrowId argArrowId,
            bool argAirBrushEnabled,
            [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null
        )
        {
            // An undefined id is rejected with ArgumentException before any translation is done or
            // any action is built.
            if (argArrowId.IsUndefined)
            {
                throw new ArgumentException($"{nameof(argArrowId)} was undefined, when trying to create {nameof(BeginRepairRetainedDrawPath)} for mode '{argManualRepairMode}'");
            }

            IC_BrushMode brushMode = LocalAdjustmentsTypesTranslator.ConvertRepairToImageCoreBrushMode(argManualRepairMode);
            // The arrow's Id goes into coverArrowID so that IC_MaskBeginPath receives it.
            IC_MaskDrawParameters maskDrawParameters = new IC_MaskDrawParameters()
            {
                airbrushInterval = argAirBrushEnabled ? BeginRetainedDrawPath.AIR_BRUSH_INTERVAL : 0,
                coverArrowID = argArrowId.Id
            };

            return new BeginRepairRetainedDrawPath
            (
                argImageHandle,
                brushMode,
                maskDrawParameters,
                argErrorCallbackBeginDrawFailed
            );
        }

        /// <summary>
        /// Erasing uses the icbmRemove brush mode with no cover arrow.
        /// </summary>
        internal BeginRepairRetainedDrawPath CreateForErase
        (
            [NotNull] ImageCoreImageHandle argImageHandle,
            bool argAirBrushEnabled,
            [CanBeNull] Action<IC_Result> argErrorCallbackBeginDrawFailed = null
        )
        {
            IC_MaskDrawParameters maskDrawParameters = new IC_MaskDrawParameters()
            {
                airbrushInterval = argAirBrushEnabled ? BeginRetainedDrawPath.AIR_BRUSH_INTERVAL : 0
            };

            return new BeginRepairRetainedDrawPath
            (
                argImageHandle,
                IC_BrushMode.icbmRemove,
                maskDrawParameters,
                argErrorCallbackBeginDrawFailed
            );
        }
    }
}
