/*
 * Copies only the adjustment part of a rotation and pastes it on top of the target's existing
 * rotation. CorrectAngle obtains that part from Variant.GetRotationAdjustment and clamps it to
 * between -44.999 and 44.999. A variant copy goes through the property-set overload, reading the
 * variant as a property set. A non-zero Flip negates the stored angle at copy time, and a flipped
 * target variant negates it again at paste time.
 */
using System;
using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    /// <summary>Coordinates copying and pasting of the Rotation property for both Variants and Styles</summary>
    public class AdjustmentsClipboardRotationEntry : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// angle holds the clamped adjustment part, negated when the source was flipped.
        /// m_notSetAtAll blocks every paste when the source had no Rotation key.
        /// </summary>
        private float angle;
        private bool m_notSetAtAll;

        /// <summary>Constructor</summary>
        public AdjustmentsClipboardRotationEntry() : base("RotationAdjustment") { }

        /// <inherit />
        public override IEnumerable<string> AffectedProperties => new[] { "Rotation" };

        /// <inherit />
        public override void Copy(ICoreVariant argV)
        {
            this.Copy(argV, argV);
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            // m_notSetAtAll records whether the key was missing. IsDefaultValue is then recomputed
            // as whether the corrected angle is exactly 0.
            m_notSetAtAll = IsDefaultValue = DefaultCopy(argPs, "Rotation", out angle);

            angle = CorrectAngle(angle);
            IsDefaultValue = angle == 0;

            // For example, an adjustment part of 5 on a flipped source is stored as -5.
            CanvasFlip flip = argPs.GetValue<CanvasFlip>("Flip");
            if (flip != 0)
            {
                angle = -angle;
            }
        }

        /// <inherit />
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            if (m_notSetAtAll)
            {
                return;
            }

            float existingValue = 0.0f;
            argTargetLayer.TryGetValue("Rotation", out existingValue);

            // Replaces the fine part of whatever the target already holds; its quarter turns stay.
            argTargetLayer.SetValue("Rotation", existingValue - Variant.GetRotationAdjustment(existingValue) + angle);
        }

        /// <inherit />
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (m_notSetAtAll)
            {
                return;
            }

            float corrAngle = CorrectAngle(angle);

            float existingValue = 0.0f;
            float baseRotation = 0.0f;

            // The variant's rotation minus its adjustment is the base only when the layer has no
            // Rotation and a variant is given. In every other case, existingValue is the base, as
            // TryGetValue left it.
            if (!argTargetLayer.TryGetValue("Rotation", out existingValue) && argReadOnlyVariant != null)
            {
                // if the variant has existing rotation-data the read-only variant is given so we can read the existing rotation value and append our new value.
                baseRotation = (argReadOnlyVariant.Rotation - argReadOnlyVariant.RotationAdjustment);
            }
            else
            {
                baseRotation = existingValue;
            }

            // The base's own adjustment part is replaced by the copied one. For example, a base of
            // 93 whose adjustment part is 3, plus a copied 5, gives 95.
            float rotation = baseRotation - Variant.GetRotationAdjustment(baseRotation) + corrAngle;
            argTargetLayer.SetValue("Rotation", rotation);
        }

        /// <inherit />
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (m_notSetAtAll)
            {
                return;
            }

            if (argV == null)
            {
                return;
            }

            // For a flipped target, the negation made at copy time is reversed before clamping,
            // and only RotationAdjustment is assigned.
            float corrAngle = angle;
            if (argV.Flip != 0)
            {
                corrAngle = -corrAngle;
            }
            corrAngle = CorrectAngle(corrAngle);

            argV.RotationAdjustment = corrAngle;
        }

        private static float CorrectAngle(float argA)
        {
            float rotationAdjustment = Variant.GetRotationAdjustment(argA);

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
