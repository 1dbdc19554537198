/*
 * An undoable step that records a layer's old and new source points, and optionally old and new
 * target points. Do applies the new values and Undo restores the old ones, setting the source
 * before the target each time. Both steps do nothing when the base class reports a dimension
 * change, and both do nothing when the layer is null.
 */
using System;
using System.Drawing;
using ALLATO.Core.Resources;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{

  class UndoAbleSetSourceAndTargetAction : GeometryAwareAction
  {
    private readonly CoreLocalAdjustmentsLayer m_layer;
    private readonly PointF m_oldSourcePoint;
    private readonly PointF m_newSourcePoint;
    private readonly PointF m_oldTargetPoint;
    private readonly PointF m_newTargetPoint;
    private readonly ICoreImage mOwningImage;
    /// <summary>
    /// Stays false when no target points were given; the target fields then keep their default
    /// values and are never applied.
    /// </summary>
    private readonly bool m_hasTargets;


    internal UndoAbleSetSourceAndTargetAction(CoreLocalAdjustmentsLayer argLayer, PointF argOldSourcePoint,
                                              PointF argNewSourcePoint, ICoreImage argImg,
                                              PointF? argOldTargetPoint = null, PointF? argNewTargetPoint = null) : base( argImg)
    {
      // Both target points must be given, or neither, so a target can always be restored to a
      // matching pair.
      if (argOldTargetPoint.HasValue != argNewTargetPoint.HasValue)
      {
        throw new ArgumentException("One, but not both of the target points is null");
      }
      m_layer = argLayer;
      m_oldSourcePoint = argOldSourcePoint;
      m_newSourcePoint = argNewSourcePoint;
      if ( argOldTargetPoint.HasValue)
      {
        m_oldTargetPoint = argOldTargetPoint.Value;
        m_newTargetPoint = argNewTargetPoint.Value;
        m_hasTargets = true;
      }
      mOwningImage = argImg;
    }

    /// <summary>
    /// The undo name reflects whether target points were recorded.
    /// </summary>
    public override string Name => m_hasTargets ? I18N.CLONE_UNDO_SET_TARGET : I18N.CLONE_UNDO_SET_SOURCE;


    public override void Do()
    {
      // Skips silently when IsDimensionChanged reports true, leaving the layer untouched.
      if (IsDimensionChanged())
      {
        return;
      }
      if (m_layer != null)
      {
        m_layer.SetSource(m_newSourcePoint, false, mOwningImage);
        if (m_hasTargets)
        {
          m_layer.SetTarget(m_newTargetPoint, false, mOwningImage);
        }
      }
    }

    /// <summary>
    /// Mirrors Do with the recorded old values, in the same order: source first, then target.
    /// </summary>
    public override void Undo()
    {
      if (IsDimensionChanged())
      {
        return;
      }
      if (m_layer != null)
      {
        m_layer.SetSource(m_oldSourcePoint, false, mOwningImage);
        if (m_hasTargets)
        {
          m_layer.SetTarget(m_oldTargetPoint, false, mOwningImage);
        }
      }
    }

  }

}
