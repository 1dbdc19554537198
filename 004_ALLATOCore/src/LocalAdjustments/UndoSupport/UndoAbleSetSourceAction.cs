/*
 * Undoable move of the source point of one mask arrow, identified by MaskArrowId, applied through
 * the layer's MoveSourceOfArrowBuffered. Do applies the new source point and Undo restores the old
 * one. Both skip when the inherited IsDimensionChanged check returns true or the layer is null.
 */
using ALLATO.Core.Resources;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
    internal class UndoAbleSetSourceAction : GeometryAwareAction
    {
        internal UndoAbleSetSourceAction(CoreLocalAdjustmentsLayer argLayer, MaskArrowId argMaskArrowId, RawCoordinate argOldSourcePoint, RawCoordinate argNewSourcePoint, ICoreImage argImg, bool argIsFinal) : base(argImg)
        {
            m_layer = argLayer;
            m_oldSourcePoint = argOldSourcePoint;
            m_newSourcePoint = argNewSourcePoint;
            m_maskArrowId = argMaskArrowId;
            // The image goes to the base class and is also kept here, because every
            // MoveSourceOfArrowBuffered call needs it.
            m_owningImage = argImg;
            m_isFinal = argIsFinal;
        }

        public override string Name
        {
            get { return I18N.CLONE_UNDO_SET_SOURCE; }
        }

        public override void Do()
        {
            if (IsDimensionChanged())
            {
                return;
            }

            if (m_layer != null)
            {
                // Do passes the isFinal value given at construction through unchanged.
                m_layer.MoveSourceOfArrowBuffered(m_maskArrowId, m_newSourcePoint, false, m_owningImage, m_isFinal);
            }
        }

        public override void Undo()
        {
            if (IsDimensionChanged())
            {
                return;
            }

            if (m_layer != null)
            {
                // Undo always passes true for the final flag and then refreshes the arrows with
                // MaskArrowUpdateMode.Default, a refresh that Do does not perform.
                m_layer.MoveSourceOfArrowBuffered(m_maskArrowId, m_oldSourcePoint, false, m_owningImage, true);
                m_layer.UpdateArrowsBuffered(MaskArrowUpdateMode.Default);
            }
        }

        private readonly CoreLocalAdjustmentsLayer m_layer;
        private readonly RawCoordinate m_oldSourcePoint;
        private readonly RawCoordinate m_newSourcePoint;
        private readonly MaskArrowId m_maskArrowId;
        private readonly ICoreImage m_owningImage;
        private readonly bool m_isFinal;
    }
}
