using GARTARO.ResharperAnnotations;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Adjustments.Entries
{

    /// <summary>
    /// Contains values of the <see cref="IVariantNotSealed.Settings"/> Variant node
    /// for use in <see cref="AdjustmentsClipboard"/> <see cref="Copy(ALLATO.Core.ICoreVariant,ALLATO.ModelEntities.IReadOnlyPropertySet)"/> and paste through
    /// <see cref="PasteToStylePropertySet"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
    /// and <see cref="PasteToStyleLayer"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
    /// operations, and <see cref="Copy(ALLATO.Core.ICoreVariant)"/> and
    /// operation.
    /// It is the implementation of <see cref="AdjustmentsClipboardEntry"/>
    /// for <see cref="AdjustmentsClipboard.AdjustmentClipboardProperties.CropWarpRotationAngle"/>.
    /// </summary>
    public class AdjustmentsClipboardRotationEntry : AdjustmentsClipboardEntry
    {
        private float angle = 0.0f;
        private bool m_notSetAtAll = false;

        public AdjustmentsClipboardRotationEntry( ) : base( "RotationAdjustment" ) { }

        public override IEnumerable<string> AffectedProperties => new[] { "Rotation" };

        public override void Copy( ICoreVariant argV )
        {
            Copy(argV, argV);
        }

        public override void Copy( ICoreVariant argV, IReadOnlyPropertySet argPs )
        {
            // DefaultCopy's result marks the property as absent from the source; when absent,
            // every paste method returns without touching the target.
            m_notSetAtAll = IsDefaultValue = DefaultCopy(argPs, AffectedProperties.Single( ), out angle);
            angle = CorrectAngle(angle);
            // IsDefaultValue is recomputed from the clamped angle, so a present but zero rotation
            // still counts as default, while m_notSetAtAll keeps the earlier answer.
            IsDefaultValue = angle == 0f;
            // Under any flip the stored angle is negated; Paste negates it again for a flipped
            // target, so the pasted adjustment matches the picture as seen.
            if (argPs.GetValue<CanvasFlip>("Flip") != CanvasFlip.Normal)
                angle = -angle;
        }

        public override void PasteToStylePropertySet( IPropertySet argTargetLayer, bool argAddStandAloneStyleData )
        {
            if (m_notSetAtAll)
                return;
            float val = 0.0f;
            argTargetLayer.TryGetValue("Rotation", out val);
            // The copied angle replaces the fine part of the layer's rotation; its quarter turns stay.
            argTargetLayer.SetValue("Rotation", val - Variant.GetRotationAdjustment(val) + angle);
        }

        /// <summary>
        /// Always Global or customized to fit into
        /// Paste family of options in <see cref="PhotoStudioSettings.AutoAdjustmentsApplication"/>.
        /// </summary>
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (m_notSetAtAll)
                return;

            float angleCorrect = CorrectAngle(angle);
            float result;

            float val = 0.0f;
            // Only when the layer has no rotation of its own is the base taken from the variant,
            // as total rotation minus its adjustment part; with a null variant it stays 0.
            if (!(argTargetLayer.TryGetValue("Rotation", out val)) && argReadOnlyVariant != null)
                val = argReadOnlyVariant.Rotation - argReadOnlyVariant.RotationAdjustment;
            result = val - Variant.GetRotationAdjustment(val) + angleCorrect;
            argTargetLayer.SetValue("Rotation", result);
        }

        /// <summary>
        /// Always natural rotation angle, i.e. not flipped.
        /// </summary>
        public override void Paste( ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation )
        {
            if (m_notSetAtAll)
                return;
            if (argV == null)
                return;
            float rotationAdjustment = angle;
            // Flip is checked before CorrectAngle so the negated value is also clamped into range.
            if (argV.Flip != CanvasFlip.Normal)
                rotationAdjustment = -rotationAdjustment;
            rotationAdjustment = CorrectAngle(rotationAdjustment);
            argV.RotationAdjustment = rotationAdjustment;
        }

        /// <summary>
        /// To make the adjustment angle same in all
        /// directions, we need this function.
        /// </summary>
        private static float CorrectAngle(float argA)
        {
            // The result lies in -45 <= result < 45; both ends are pulled to ±44.999, so an input
            // reduced to exactly 45 becomes 44.999.
            float result;
            result = Variant.GetRotationAdjustment(argA);
            if (result <= -45f)
                result = -44.999f;
            if (result >= 45)
                result = 44.999f;
            // After the clamping above this condition cannot hold for a number; a NaN compares
            // false everywhere and passes through unchanged.
            if (result < -45f || result >= 45f)
                throw new ArgumentOutOfRangeException("value", "Variant.RotationAdjustment - value must be in the range -45 <= value < 45");
            return result;
        }
    }
}
