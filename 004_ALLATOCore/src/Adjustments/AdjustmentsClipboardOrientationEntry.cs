/*
 * Copies a rotation with its adjustment part taken out, then pastes it back while keeping the
 * adjustment part already on the target. GetAdjustment obtains that part from
 * Variant.GetRotationAdjustment and clamps it to between -44.999 and 44.999. Copy sets
 * m_containsOrientation, and the property-set copy also sets m_notSetAtAll. Every paste returns
 * early when the rotation was absent or orientation is not marked as contained. Styles carry a
 * separate ContainsOrientation key that records whether a stand-alone style holds orientation.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    /// <summary>Coordinates copying and pasting of the Orientation property for both Variants and Styles</summary>
    public class AdjustmentsClipboardOrientationEntry : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// m_angle is the rotation minus its adjustment part, and m_notSetAtAll is true when a
        /// property-set copy found no Rotation key. m_containsOrientation starts false, so pasting
        /// before any copy does nothing.
        /// </summary>
        private float m_angle;
        private bool m_notSetAtAll;
        private bool m_containsOrientation = false;

        /// <summary>Constructor</summary>
        public AdjustmentsClipboardOrientationEntry() : base("Rotation")
        {
            IsElligableForAutoSelection = false;
        }

        /// <inherit />
        public override IEnumerable<string> AffectedProperties => new[] { "Rotation", "RotationAdjustment" };

        /// <inherit />
        public override void Copy(ICoreVariant argV)
        {
            // The angle counts as default when it lies within 0.00001 of the settings' default
            // Rotation, or of 0 when there are no settings. For example, Rotation 90 with
            // adjustment 2 gives m_angle 88, which is not default.
            float defValue = argV.Settings?.GetDefaultValue<float>("Rotation") ?? 0.0f;
            m_angle = argV.Rotation - argV.RotationAdjustment;
            m_notSetAtAll = false;
            IsDefaultValue = Framework.MathHelper.AlmostEquals(m_angle, defValue, 0.00001f);
            m_containsOrientation = true;
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            float defValue = argV?.Settings?.GetDefaultValue<float>("Rotation") ?? 0.0f;
            // A missing Rotation key sets m_notSetAtAll, which blocks every later paste.
            m_notSetAtAll = DefaultCopy(argPs, "Rotation", out float angle);
            m_angle = angle - GetAdjustment(angle);

            IsDefaultValue = Framework.MathHelper.AlmostEquals(m_angle, defValue, 0.00001f);

            // Only a Style answers with its own ContainsOrientation flag, which falls back to
            // false when unset; any other property set is taken to contain orientation.
            if (argPs is Style)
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

        /// <inherit />
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            if (m_notSetAtAll || !m_containsOrientation)
            {
                return;
            }

            float existingValue = 0.0f;
            argTargetLayer.TryGetValue("Rotation", out existingValue);

            // The target keeps its own adjustment part. For example, if GetAdjustment reports 3
            // for the layer's value, a copied 88 is written as 91.
            float existingAdjustment = GetAdjustment(existingValue);

            // set the new rotation with the orientation already in place
            argTargetLayer.SetValue("Rotation", m_angle + existingAdjustment);

            // The ContainsOrientation marker is added here only when the caller asks for
            // stand-alone style data, whereas PasteToStyleLayer always adds it.
            if (argAddStandAloneStyleData)
            {
                argTargetLayer.SetValue("ContainsOrientation", true);
            }
        }

        /// <inherit />
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (m_notSetAtAll || !m_containsOrientation)
            {
                return;
            }

            // The layer's existing Rotation is not consulted here; the adjustment part of the
            // copied angle itself is subtracted.
            float rotationAdjustment = GetAdjustment(m_angle);

            argTargetLayer.SetValue("Rotation", m_angle - rotationAdjustment);

            argTargetLayer.SetValue("ContainsOrientation", true); // seperate key for stand alone styles           
        }

        /// <inherit />
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (m_notSetAtAll || !m_containsOrientation)
            {
                return;
            }

            // The target variant keeps its own RotationAdjustment, and only the remaining part
            // comes from the clipboard.
            float rotationAdjustment = argV.RotationAdjustment;
            argV.Rotation = m_angle + rotationAdjustment;
        }

        private static float GetAdjustment(float a)
        {
            float rotationAdjustment = Variant.GetRotationAdjustment(a);

            // Values at or beyond ±45 are pulled to ±44.999, inside the range the following check
            // accepts.
            if (rotationAdjustment <= -45.0f)
            {
                rotationAdjustment = -44.999f;
            }
            if (rotationAdjustment >= 45.0f)
            {
                rotationAdjustment = 44.999f;
            }

            if (rotationAdjustment < -45.0f || rotationAdjustment >= 45.0f)
            {
                throw new ArgumentOutOfRangeException("value", "Variant.RotationAdjustment - value must be in the range -45 <= value < 45");
            }

            return rotationAdjustment;
        }
    }
}
