using System;
using System.Collections.Generic;
using ALLATO.Core.LocalAdjustments;
using ALLATO.ModelEntities;
using GARTARO.ResharperAnnotations;
using static System.Math;
using static ALLATO.Common.MathHelper;


namespace ALLATO.Core.Adjustments.Entries
{
  /// <summary>
  /// Clipboard entry for the coarse orientation. The fine RotationAdjustment (-45 up to but not
  /// including 45) is always removed when copying and taken from the target when pasting.
  /// </summary>
  public class AdjustmentsClipboardOrientationEntry : AdjustmentsClipboardEntry
  {
    private float m_angle;

    /// <summary>
    /// Set from DefaultCopy when copying from a property set. When true, every paste does nothing.
    /// </summary>
    private bool m_notSetAtAll;

    /// <summary>
    /// True if the AdjustmentsClipboard contains an orientation adjustment
    /// if once created a clipboard from a variant with orientation 0 and 
    /// from a style with nothing, containsOrientation should be true in the first 
    /// case and false in the second case.  this is what makes copy variant orientation
    /// work because if the source doesnt contain an orientation adjustment, it should not
    /// overwite the pasted variant's
    /// </summary>
    private bool m_containsOrientation;

    public AdjustmentsClipboardOrientationEntry()
        : base("Rotation")
    {
      IsElligableForAutoSelection = false;
    }

    [NotNull]
    public override IEnumerable<string> AffectedProperties => new[] { "Rotation", "RotationAdjustment" };

    public override void Copy(ICoreVariant argV)
    {
      var defaultValue = argV.Settings?.GetDefaultValue<float>("Rotation") ?? 0f;
      m_angle = argV.Rotation - argV.RotationAdjustment;
      m_notSetAtAll = false;

      IsDefaultValue = AlmostEquals(m_angle, defaultValue);
      m_containsOrientation = true;
    }

    public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
    {
      var defaultValue = argV?.Settings?.GetDefaultValue<float>("Rotation") ?? 0f;
      m_notSetAtAll = DefaultCopy(argPs, "Rotation", out float angle);
      // Removes the fine part from a stored angle. Example: 93 with an adjustment of 3 keeps 90.
      m_angle = angle - GetAdjustment(angle);

      IsDefaultValue = AlmostEquals(m_angle, defaultValue);

      // A style records whether it really has an orientation, and a missing flag means it has
      // none. A variant always counts as having one, even when its orientation is 0.
      if (argPs is StyleBase)
      {
        if (!argPs.TryGetValue("ContainsOrientation", out m_containsOrientation))
        {
          m_containsOrientation = false;
        }
      }
      else
      {
        m_containsOrientation = true;
      }
    }

    public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
    {
      if (m_notSetAtAll)
      {
        return;
      }

      if (!m_containsOrientation)
      {
        return;
      }

      float existingAngle = 0;
      argTargetLayer.TryGetValue("Rotation", out existingAngle);
      float adjustmentOfExistingAngle = GetAdjustment(existingAngle);

      // Keeps the target's own fine adjustment and replaces only the coarse part.
      argTargetLayer.SetValue("Rotation", m_angle + adjustmentOfExistingAngle);

      if (argAddStandAloneStyleData)
      {
        argTargetLayer.SetValue("ContainsOrientation", true);
      }
    }

    public override void PasteToStyleLayer(ICoreVariant? argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
    {
      if (m_notSetAtAll)
      {
        return;
      }

      if (!m_containsOrientation)
      {
        return;
      }

      var adjustment = GetAdjustment(m_angle);

      // m_angle has already had its adjustment removed, so this subtraction changes it only if
      // m_angle still gives a non-zero adjustment.
      argTargetLayer.SetValue("Rotation", m_angle - adjustment);
      argTargetLayer.SetValue("ContainsOrientation", true);
    }

    public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
    {
      if (m_notSetAtAll)
      {
        return;
      }

      if (!m_containsOrientation)
      {
        return;
      }

      // The variant keeps its own straightening, and only the coarse angle is replaced.
      var adjustment = argV.RotationAdjustment;
      argV.Rotation = m_angle + adjustment;
    }

    private static float GetAdjustment(float a)
    {
      var adjustment = Variant.GetRotationAdjustment(a);

      //RotationAdjustment is defined as greater than or equal to -45 and less than 45, so this clamps
      //it to be within range.

      if (adjustment <= -45)
      {
        adjustment = (float)-44.999;
      }
      if (adjustment >= 45)
      {
        adjustment = (float)44.999;
      }

      // Cannot be reached after the clamp above. Example: -45 becomes -44.999 and 45 becomes
      // 44.999.
      if (adjustment < -45 || adjustment >= 45)
      {
        throw new ArgumentOutOfRangeException("value", "Variant.RotationAdjustment - value must be in the range -45 <= value < 45");
      }

      return adjustment;
    }
  }
}
