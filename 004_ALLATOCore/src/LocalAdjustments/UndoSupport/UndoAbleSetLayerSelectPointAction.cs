/*
 * Undoable change of a layer's select point that records the old and new points and applies them
 * through the layer's SetLayerSelectPointNoUndo. Do applies the new point and Undo restores the
 * old one. Both do nothing when the inherited IsDimensionChanged check returns true or the layer
 * is null.
 */
using System.Drawing;

using ALLATO.Core.Resources;
using ALLATO.ImageCoreWrapper.CoordinateSystem;


namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
    internal class UndoAbleSetLayerSelectPointAction : GeometryAwareAction
    {
        internal UndoAbleSetLayerSelectPointAction(CoreLocalAdjustmentsLayer argLayer, PointF argOldPoint, PointF argNewPoint, ICoreImage argImg) : base(argImg)
        {
            m_layer = argLayer;
            m_oldPoint = argOldPoint;
            m_newPoint = argNewPoint;
        }

        public override string Name
        {
            get { return I18N.UNDO_SET_LAYER_SELECT_POINT; }
        }

        public override void Do()
        {
            if (IsDimensionChanged())
            {
                return;
            }

            m_layer?.SetLayerSelectPointNoUndo(m_newPoint);
        }

        public override void Undo()
        {
            if (IsDimensionChanged())
            {
                return;
            }

            m_layer?.SetLayerSelectPointNoUndo(m_oldPoint);
        }

        private CoreLocalAdjustmentsLayer m_layer;
        private PointF m_oldPoint;
        private PointF m_newPoint;
    }
}
