/*
 * Clipboard entries for lens-correction adjustments: each class captures a group of lens settings
 * in a Copy call and later writes them back through one of three paste calls. Copy(argV) reads
 * live values from a variant and clears the from-property-set flag, so later pastes write every
 * stored value. Copy(argV, argPs) reads from a property set and keeps, per property, the
 * DefaultCopy result as a default flag, so pastes then skip those values. Curve and optic-center
 * data are read only when that copy gets a null variant. Paste targets a variant,
 * PasteToStyleLayer a style layer after support checks, and PasteToStylePropertySet a property set
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ALLATO.Core.Lens;
using ALLATO.Common;
using ALLATO.Framework;
using ALLATO.FileSystem.Persistency;
using ALLATO.FileSystem.Thumbnails;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments {
    /// <summary>
    /// Copy Paste LensRadialBlurAmount
    /// </summary>
    public class AdjustmentsClipboardLensRadialBlur : AdjustmentsClipboardEntry {

        #region Members

        /// <summary>
        /// _copiedFromPropertySet selects the paste rule used by every paste method below: false
        /// means the amount came from a live variant and is written unconditionally, true means it
        /// is written only when its default flag is clear.
        /// </summary>
        private bool _copiedFromPropertySet;
        private bool _amountDefault;
        private float _amount;
        /// <summary>
        /// The two curve flags are set only by the property-set copy with a null variant;
        /// Copy(argV) does not touch them, and neither does a property-set copy that is given a
        /// variant.
        /// </summary>
        private bool _curveCopied;
        private PointF[] _curve;
        private bool _transverseCurveCopied;
        private PointF[] _transverseCurve;

        #endregion

        public AdjustmentsClipboardLensRadialBlur() : base("LensRadialBlur") {
        }

        /// <summary>
        /// Only the amount is listed, although the property-set paste can also write both curves.
        /// </summary>
        public override IEnumerable<string> AffectedProperties {
            get { return new[] { "LensRadialBlurAmount" }; }
        }

        /// <summary>
        /// IsDefaultValue is true when the variant's settings hold no LensRadialBlurAmount entry,
        /// but the amount is still stored and later pasted because _copiedFromPropertySet is false.
        /// </summary>
        public override void Copy(ICoreVariant argV) {
            _copiedFromPropertySet = false;
            _amount = argV.LensRadialBlurAmount;
            IsDefaultValue = !argV.Settings.Contains("LensRadialBlurAmount");
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            _copiedFromPropertySet = true;
            // DefaultCopy fills _amount, and its result is kept as the default flag that
            // suppresses pasting the amount on this copy path.
            _amountDefault = DefaultCopy(argPs, "LensRadialBlurAmount", out _amount);
            // Curves are read only when no variant is given, meaning the copy comes from a
            // property set alone.
            if (argV == null) {
                _curveCopied = !DefaultCopy(argPs, "LensRadialBlurRadialCurve", out _curve);
                _transverseCurveCopied = !DefaultCopy(argPs, "LensRadialBlurTransverseCurve", out _transverseCurve);
            }
            // The entry is default only if the amount was default and neither curve was captured;
            // for example, a default amount with a captured radial curve gives false.
            IsDefaultValue = _amountDefault && !_curveCopied && !_transverseCurveCopied;
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            // The amount is written when it was not default or when it came from a variant; for
            // example, a variant copy with amount 0 still writes 0.
            if (!_amountDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensRadialBlurAmount", _amount);
            if (_curveCopied) argTargetLayer.SetValue("LensRadialBlurRadialCurve", _curve);
            if (_transverseCurveCopied) argTargetLayer.SetValue("LensRadialBlurTransverseCurve", _transverseCurve);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // A style-layer paste needs a variant with a core image that supports lens correction,
            // otherwise nothing is written; the variant is only checked, and the written values
            // come from the stored fields.
            if (argReadOnlyVariant == null || argReadOnlyVariant.CoreImage == null || !argReadOnlyVariant.IsLensCorrectionSupported) return;
            PasteToStylePropertySet(argTargetLayer, false);
        }

        /// <summary>
        /// Only the amount is applied to a variant; captured curves are used by the property-set
        /// paste paths alone.
        /// </summary>
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argV == null || argV.CoreImage == null || !argV.IsLensCorrectionSupported) return;
            if (!_amountDefault || !_copiedFromPropertySet) argV.LensRadialBlurAmount = _amount;
        }
    }

    /// <summary>
    /// Copy Paste LensLightFallOffAmount
    /// </summary>
    public class AdjustmentsClipboardLensLightFallOff : AdjustmentsClipboardEntry {

        #region Members

        /// <summary>
        /// Follows the same pattern as the radial-blur entry but with one curve: the amount is
        /// pasted under the same default rule, and the fall-off curve only when a property-set copy
        /// without a variant captured it.
        /// </summary>
        private bool _copiedFromPropertySet;
        private bool _amountDefault;
        private float _amount;
        private bool _curveCopied;
        private PointF[] _curve;

        #endregion

        public AdjustmentsClipboardLensLightFallOff() : base("LensLightFallOff") {
        }

        public override IEnumerable<string> AffectedProperties {
            get { return new[] { "LensLightFallOffAmount" }; }
        }

        /// <summary>
        /// IsDefaultValue depends on whether the variant's settings contain LensLightFallOffAmount,
        /// but the amount is stored and later pasted either way.
        /// </summary>
        public override void Copy(ICoreVariant argV) {
            _copiedFromPropertySet = false;
            _amount = argV.LensLightFallOffAmount;
            IsDefaultValue = !argV.Settings.Contains("LensLightFallOffAmount");
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            _copiedFromPropertySet = true;
            _amountDefault = DefaultCopy(argPs, "LensLightFallOffAmount", out _amount);
            // The curve is read only when the source is a bare property set; if a variant is
            // given, _curveCopied keeps its earlier value.
            if (argV == null) {
                _curveCopied = !DefaultCopy(argPs, "LensLightFallOffCurve", out _curve);
            }
            // Example: a default amount and no captured curve gives true, while a captured curve
            // alone makes the entry non-default.
            IsDefaultValue = _amountDefault && !_curveCopied;
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            // With a property-set source whose amount was default and whose curve was captured,
            // only LensLightFallOffCurve is written.
            if (!_amountDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensLightFallOffAmount", _amount);
            if (_curveCopied) argTargetLayer.SetValue("LensLightFallOffCurve", _curve);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // The style-layer and variant pastes both return early unless the variant has a core
            // image and supports lens correction.
            if (argReadOnlyVariant == null || argReadOnlyVariant.CoreImage == null || !argReadOnlyVariant.IsLensCorrectionSupported) return;
            PasteToStylePropertySet(argTargetLayer, false);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argV == null || argV.CoreImage == null || !argV.IsLensCorrectionSupported) return;
            // The curve is never pushed into a variant; only the amount is set here.
            if (!_amountDefault || !_copiedFromPropertySet) argV.LensLightFallOffAmount = _amount;
        }

    }

    /// <summary>
    /// Copy Paste LensVignetting parameters
    /// </summary>
    public class AdjustmentsClipboardLensVignetting : AdjustmentsClipboardEntry {

        #region Members

        private bool _copiedFromPropertySet;

        private float _amount;
        private bool _enabled;
        /// <summary>
        /// _center starts at VignettingCenter.DefaultCenter, so it holds a defined value before any
        /// copy runs.
        /// </summary>
        private VignettingCenter _center = VignettingCenter.DefaultCenter;
        private VignettingShape _shape;

        // flags to indicate whether the source value (property) is the default or not
        private bool _amountDefault;
        /// <summary>
        /// The default flags are filled only by the property-set copy. After a variant copy they
        /// have no effect, because _copiedFromPropertySet is false.
        /// </summary>
        private bool _enabledDefault;
        private bool _shapeDefault;
        private bool _centerDefault;

        #endregion
        
        public AdjustmentsClipboardLensVignetting() : base("LensVignetting") {
        }

        public override IEnumerable<string> AffectedProperties {
            get { return new[] { "LensVignettingAmount", "LensVignettingEnabled", "LensVignettingShape", "LensVignettingCenter" }; }
        }

        public override void Copy(ICoreVariant argV) {
            _copiedFromPropertySet = false;

            _amount = argV.LensVignettingAmount;
            _enabled = argV.LensVignettingEnabled;
            _center = argV.LensVignettingCenter;
            _shape = argV.LensVignettingShape;

            // Unlike the other entries, the default test looks at the amount alone: an amount of
            // exactly 0 marks the entry default even when enabled, shape or center differ.
            IsDefaultValue = _amount == 0f;
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            _copiedFromPropertySet = true;

            _amountDefault = DefaultCopy(argPs, "LensVignettingAmount", out _amount);
            _enabledDefault = DefaultCopy(argPs, "LensVignettingEnabled", out _enabled);
            _shapeDefault = DefaultCopy(argPs, "LensVignettingShape", out _shape);
            // Each of the four values gets its own flag, so a paste can write a non-default shape
            // while leaving the target's amount untouched when the source amount was default.
            _centerDefault = DefaultCopy(argPs, "LensVignettingCenter", out _center);

            // This uses the same amount-only test as the variant copy; for example, an amount of
            // 0.5 gives false whatever the four flags say.
            IsDefaultValue = _amount == 0f;
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            // Each property is written on its own when its flag is clear or the copy came from a
            // variant.
            if (!_amountDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensVignettingAmount", _amount);
            if (!_enabledDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensVignettingEnabled", _enabled);
            if (!_shapeDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensVignettingShape", _shape);
            if (!_centerDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensVignettingCenter", _center);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // The style-layer paste requires only a variant with a core image; unlike the other
            // lens entries here, it does not check lens-correction support.
            if (argReadOnlyVariant == null || argReadOnlyVariant.CoreImage == null) return;
            PasteToStylePropertySet(argTargetLayer, false);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argV == null || argV.CoreImage == null) return;
            // Amount, shape and center are assigned first, and the enabled state is set last.
            if (!_amountDefault || !_copiedFromPropertySet) argV.LensVignettingAmount = _amount;
            if (!_shapeDefault || !_copiedFromPropertySet) argV.LensVignettingShape = _shape;
            if (!_centerDefault || !_copiedFromPropertySet) argV.LensVignettingCenter = _center;
            if (!_enabledDefault || !_copiedFromPropertySet) argV.LensVignettingEnabled = _enabled;
        }
    }

    /// <summary>
    /// Copy Paste Lens profiles stuff, optic centers, shift, tilt and etc.
    /// </summary>
    public class AdjustmentsClipboardLensProfile : AdjustmentsClipboardEntry {
        
        #region Members

        private bool _copiedFromPropertySet;
        
        private Guid _lensId;
        /// <summary>
        /// The revision ID has no default flag of its own; it travels with _lensId and is written
        /// whenever the lens ID is.
        /// </summary>
        private Guid _lensRevisionId;
        private float _shift;
        private float _shiftDirection;
        private float _tilt;
        private float _tiltDirection;
        private float _aperture;
        private float _focalLength;
        private ImmutablePoint _lensShiftXY;

        // flags to indicate whether the source value (property) is the default or not
        private bool _lensIdDefault;
        private bool _shiftDefault;
        private bool _shiftDirectionDefault;
        private bool _tiltDefault;
        private bool _tiltDirectionDefault;
        private bool _lensShiftXYDefault;
        private bool _apertureDefault;
        private bool _focalLengthDefault;
        
        /// <summary>
        /// Optic-center values are read only by a property-set copy with a null variant, and the
        /// two Copied flags record whether DefaultCopy reported them as non-default.
        /// </summary>
        private ImmutablePoint m_opticCenter;
        private bool m_opticCenterEnabled;

        private bool m_opticCenterCopied;
        private bool m_opticCenterEnabledCopied;

        #endregion

        public AdjustmentsClipboardLensProfile() : base("LensProfile") {
        }

        public override IEnumerable<string> AffectedProperties {
            get {
                return new[] { "LensId", "Shift", "ShiftDirection", "Tilt", "TiltDirection", "Aperture", "FocalLength", "LensShiftXY" };
            }
        }

        /// <summary>
        /// The variant copy sets only the aperture and focal-length default flags. The other flags
        /// stay as they were but do not matter, because _copiedFromPropertySet false makes those
        /// pastes unconditional.
        /// </summary>
        public override void Copy(ICoreVariant argV) {
            _copiedFromPropertySet = false;

            _lensId = argV.LensId;
            _lensRevisionId = argV.LensRevisionID;
            _shift = argV.Shift;
            _shiftDirection = argV.ShiftDirection;
            _tilt = argV.Tilt;
            _tiltDirection = argV.TiltDirection;
            _aperture = argV.Aperture;
            // These two flags matter after a variant copy, because Paste to a variant checks only
            // them and not the copy source.
            _apertureDefault = !argV.Settings.Contains("Aperture");
            _focalLength = argV.FocalLength;
            _focalLengthDefault = !argV.Settings.Contains("FocalLength");
            _lensShiftXY = argV.LensShiftXY;

            // The entry is default when none of these keys appear in the variant's settings; the
            // revision ID and the optic center are not part of the test.
            IsDefaultValue = !argV.Settings.Contains("LensId") && !argV.Settings.Contains("Shift") && !argV.Settings.Contains("ShiftDirection") &&
                             !argV.Settings.Contains("Tilt") && !argV.Settings.Contains("TiltDirection") && !argV.Settings.Contains("LensShiftXY") &&
                             _apertureDefault && _focalLengthDefault;
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            _copiedFromPropertySet = true;

            _lensIdDefault = DefaultCopy(argPs, "LensId", out _lensId);
            // The result for the revision ID is discarded; whether the revision ID is pasted
            // depends on _lensIdDefault.
            DefaultCopy(argPs, "LensRevisionId", out _lensRevisionId);
            _shiftDefault = DefaultCopy(argPs, "Shift", out _shift);
            _shiftDirectionDefault = DefaultCopy(argPs, "ShiftDirection", out _shiftDirection);
            _tiltDefault = DefaultCopy(argPs, "Tilt", out _tilt);
            _tiltDirectionDefault = DefaultCopy(argPs, "TiltDirection", out _tiltDirection);
            _lensShiftXYDefault = DefaultCopy(argPs, "LensShiftXY", out _lensShiftXY);
            _apertureDefault = DefaultCopy(argPs, "Aperture", out _aperture);
            _focalLengthDefault = DefaultCopy(argPs, "FocalLength", out _focalLength);

            // Optic-center values are read only from a bare property set; if a variant is given,
            // their Copied flags keep their previous values.
            if (argV == null) {
                m_opticCenterCopied = !DefaultCopy(argPs, "LensOpticCenter", out m_opticCenter);
                m_opticCenterEnabledCopied = !DefaultCopy(argPs, "LensOpticCenterEnabled", out m_opticCenterEnabled);
            }

            // Example: if only TiltDirection was non-default, the result is false, and a later
            // paste writes just TiltDirection.
            IsDefaultValue = _lensIdDefault && _shiftDefault && _shiftDirectionDefault && _tiltDefault && _tiltDirectionDefault &&
                             _lensShiftXYDefault && _apertureDefault && _focalLengthDefault &&
                             !m_opticCenterCopied && !m_opticCenterEnabledCopied;
        }

        /// <summary>
        /// This delegates with a null variant, and that null is what allows Aperture and
        /// FocalLength to be written below.
        /// </summary>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            PasteToStyleLayer(null, argTargetLayer, AdjustmentsClipboard.PasteOperation.CopyApply);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // LensId and LensRevisionId are written as a pair under the lens ID's default rule.
            if (!_lensIdDefault || !_copiedFromPropertySet) {
                argTargetLayer.SetValue("LensId", _lensId);
                argTargetLayer.SetValue("LensRevisionId", _lensRevisionId);
            }
            if (!_shiftDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("Shift", _shift);
            if (!_shiftDirectionDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("ShiftDirection", _shiftDirection);
            if (!_tiltDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("Tilt", _tilt);
            if (!_tiltDirectionDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("TiltDirection", _tiltDirection);
            if (!_lensShiftXYDefault || !_copiedFromPropertySet) argTargetLayer.SetValue("LensShiftXY", _lensShiftXY);
            // Aperture and focal length reach the target only when no variant is passed, which
            // happens on the property-set path; a style-layer paste with a real variant skips
            // them.
            if (!_apertureDefault || !_copiedFromPropertySet) {
                if (argReadOnlyVariant == null) argTargetLayer.SetValue("Aperture", _aperture);
            }
            if (!_focalLengthDefault || !_copiedFromPropertySet) {
                if (argReadOnlyVariant == null) argTargetLayer.SetValue("FocalLength", _focalLength);
            }

            // Optic-center values are written whenever they were captured, whatever the copy
            // source.
            if (m_opticCenterCopied)        argTargetLayer.SetValue("LensOpticCenter", m_opticCenter);
            if (m_opticCenterEnabledCopied) argTargetLayer.SetValue("LensOpticCenterEnabled", m_opticCenterEnabled);
        }

        /// <summary>
        /// There are no null or support checks here, so argV must be non-null. The lens ID and
        /// revision go in together through SetLensID.
        /// </summary>
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (!_lensIdDefault || !_copiedFromPropertySet) argV.SetLensID(_lensId, _lensRevisionId);
            if (!_shiftDefault || !_copiedFromPropertySet) argV.Shift = _shift;
            if (!_shiftDirectionDefault || !_copiedFromPropertySet) argV.ShiftDirection = _shiftDirection;
            if (!_tiltDefault || !_copiedFromPropertySet) argV.Tilt = _tilt;
            if (!_tiltDirectionDefault || !_copiedFromPropertySet) argV.TiltDirection = _tiltDirection;
            if (!_lensShiftXYDefault || !_copiedFromPropertySet) argV.LensShiftXY = _lensShiftXY;
            // Aperture and focal length ignore the copy source and follow only their default
            // flags. After a variant copy these flags come from whether the settings contained the
            // keys, so an unset aperture is not pasted.
            if (!_apertureDefault) argV.Aperture = _aperture;
            if (!_focalLengthDefault) argV.FocalLength = _focalLength;
        }
    }

    /// <summary>
    /// Copy Paste LensChromaFringing stuff, and all curves and stuff
    /// </summary>
    public class AdjustmentsClipboardChromaticAberration : AdjustmentsClipboardEntry {

        #region Members

        private bool copiedFromPropertySet;

        /// <summary>
        /// custom and chromaticAberrationCustom both come from the ChromaticAberrationCustom key:
        /// custom through the typed getter or DefaultCopy, and the other through TryGetValue.
        /// </summary>
        private ChromaticAberration custom;
        private ChromaticAberrationOrigin origin;
        /// <summary>
        /// The lens and raw custom values are captured on both copy paths, and the property-set
        /// paste writes them unconditionally.
        /// </summary>
        private ChromaticAberration chromaticAberrationLens;
        private ChromaticAberration chromaticAberrationCustom;
        private string customName;
        private bool enabled;

        // flags to indicate whether the source value (property) is the default or not
        private bool customDefault;
        private bool originDefault;
        private bool customNameDefault;
        private bool enabledDefault;

        /// <summary>
        /// Each curve flag pairs with a curve array below. The flags are set only by a property-set
        /// copy with a null variant, and they are cleared at the start of every copy that passes
        /// the capability check.
        /// </summary>
        private bool m_curveBlueRaCopied;
        private bool m_curveBlueShiftCopied;
        private bool m_curveBlueStrengthCopied;
        private bool m_curveRedRaCopied;
        private bool m_curveRedShiftCopied;
        private bool m_curveRedStrengthCopied;

        private PointF[] m_curveBlueRa;
        private PointF[] m_curveBlueShift;
        private PointF[] m_curveBlueStrength;
        private PointF[] m_curveRedRa;
        private PointF[] m_curveRedShift;
        private PointF[] m_curveRedStrength;

        #endregion

        public AdjustmentsClipboardChromaticAberration() : base("ChromaticAberration") {
        }

        public override IEnumerable<string> AffectedProperties {
            get {
                return new[] { "ChromaticAberrationCustomName", "ChromaticAberrationCustom", "ChromaticAberrationEnabled",
                               "ChromaticAberrationLens", "ChromaticAberrationOrigin" };
            }
        }

        /// <summary>
        /// Resetting the flags stops curves captured by an earlier property-set copy from being
        /// pasted after a later copy that does not read curves.
        /// </summary>
        private void ClearCurveCopiedFlags() {
            m_curveBlueRaCopied = false;
            m_curveBlueShiftCopied = false;
            m_curveBlueStrengthCopied = false;
            m_curveRedRaCopied = false;
            m_curveRedShiftCopied = false;
            m_curveRedStrengthCopied = false;
        }

        public override void Copy(ICoreVariant argV) {
            // When the image cannot apply chromatic aberration, the entry is marked default and
            // returns before touching any stored field, so values from a previous copy stay in
            // place.
            if (!argV.CoreImage.CanApplyChromaticAberration) {
                IsDefaultValue = true;
                return;
            }

            copiedFromPropertySet = false;
            ClearCurveCopiedFlags();

            customName = argV.ChromaticAberrationCustomName;
            custom = argV.ChromaticAberrationCustom;
            enabled = argV.ChromaticAberrationEnabled;
            origin = argV.ChromaticAberrationOrigin;

            // The entry is default only if none of these four keys is in the variant's settings;
            // ChromaticAberrationLens is not part of the test.
            IsDefaultValue = !argV.Settings.Contains("ChromaticAberrationCustom") && !argV.Settings.Contains("ChromaticAberrationCustomName") &&
                             !argV.Settings.Contains("ChromaticAberrationEnabled") && !argV.Settings.Contains("ChromaticAberrationOrigin");
            
            // These two values are read through TryGetValue after the typed copies, and the
            // results of those calls are not checked.
            argV.TryGetValue("ChromaticAberrationLens", out chromaticAberrationLens);
            argV.TryGetValue("ChromaticAberrationCustom", out chromaticAberrationCustom);
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            // A null variant is allowed here and means a plain property-set copy; the capability
            // check runs only when a variant is given.
            if ((argV != null) && (!argV.CoreImage.CanApplyChromaticAberration)) {
                IsDefaultValue = true;
                return;
            }

            copiedFromPropertySet = true;
            ClearCurveCopiedFlags();

            customDefault = DefaultCopy(argPs, "ChromaticAberrationCustom", out custom);
            originDefault = DefaultCopy(argPs, "ChromaticAberrationOrigin", out origin);
            customNameDefault = DefaultCopy(argPs, "ChromaticAberrationCustomName", out customName);
            enabledDefault = DefaultCopy(argPs, "ChromaticAberrationEnabled", out enabled);

            // As in the other entries, curves are read only from a bare property set.
            if (argV == null) {
                m_curveBlueRaCopied = !DefaultCopy(argPs, "LensChromaFringingBlueRaCurve", out m_curveBlueRa);
                m_curveBlueShiftCopied = !DefaultCopy(argPs, "LensChromaFringingBlueShiftCurve", out m_curveBlueShift);
                m_curveBlueStrengthCopied = !DefaultCopy(argPs, "LensChromaFringingBlueStrengthCurve", out m_curveBlueStrength);
                m_curveRedRaCopied = !DefaultCopy(argPs, "LensChromaFringingRedRaCurve", out m_curveRedRa);
                m_curveRedShiftCopied = !DefaultCopy(argPs, "LensChromaFringingRedShiftCurve", out m_curveRedShift);
                m_curveRedStrengthCopied = !DefaultCopy(argPs, "LensChromaFringingRedStrengthCurve", out m_curveRedStrength);
            }

            // All four value flags must be default and no curve may be captured; for example, a
            // captured BlueShift curve alone makes the entry non-default.
            IsDefaultValue = customDefault && originDefault && customNameDefault && enabledDefault &&
                             !m_curveBlueRaCopied && !m_curveBlueShiftCopied && !m_curveBlueStrengthCopied &&
                             !m_curveRedRaCopied && !m_curveRedShiftCopied && !m_curveRedStrengthCopied;

            argPs.TryGetValue("ChromaticAberrationLens", out chromaticAberrationLens);
            argPs.TryGetValue("ChromaticAberrationCustom", out chromaticAberrationCustom);
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            // Origin and enabled follow the default rule, while curves are written only when they
            // were captured.
            if (!originDefault || !copiedFromPropertySet)
                argTargetLayer.SetValue("ChromaticAberrationOrigin", origin);
            if (!enabledDefault || !copiedFromPropertySet)
                argTargetLayer.SetValue("ChromaticAberrationEnabled", enabled);

            if (m_curveBlueRaCopied)       argTargetLayer.SetValue("LensChromaFringingBlueRaCurve", m_curveBlueRa);
            if (m_curveBlueShiftCopied)    argTargetLayer.SetValue("LensChromaFringingBlueShiftCurve", m_curveBlueShift);
            if (m_curveBlueStrengthCopied) argTargetLayer.SetValue("LensChromaFringingBlueStrengthCurve", m_curveBlueStrength);
            if (m_curveRedRaCopied)        argTargetLayer.SetValue("LensChromaFringingRedRaCurve", m_curveRedRa);
            if (m_curveRedShiftCopied)     argTargetLayer.SetValue("LensChromaFringingRedShiftCurve", m_curveRedShift);
            if (m_curveRedStrengthCopied)  argTargetLayer.SetValue("LensChromaFringingRedStrengthCurve", m_curveRedStrength);

            // The custom name and custom data are written only when the stored origin is Custom; a
            // paste with any other origin leaves them out.
            if (origin == ChromaticAberrationOrigin.Custom) {
                if (!customNameDefault || !copiedFromPropertySet)
                    argTargetLayer.SetValue("ChromaticAberrationCustomName", customName);
                if (!customDefault || !copiedFromPropertySet)
                    argTargetLayer.SetValue("ChromaticAberrationCustom", custom);
            }

            // These two writes always run and come last, so the TryGetValue copy of
            // ChromaticAberrationCustom replaces any value written in the Custom branch above.
            argTargetLayer.SetValue("ChromaticAberrationLens", chromaticAberrationLens);
            argTargetLayer.SetValue("ChromaticAberrationCustom", chromaticAberrationCustom);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // A style-layer paste needs a variant whose core image can apply chromatic aberration;
            // CoreImage is used without a null check.
            if (argReadOnlyVariant == null || !argReadOnlyVariant.CoreImage.CanApplyChromaticAberration) return;
            PasteToStylePropertySet(argTargetLayer, false);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            // The variant paste follows the same order and the same Custom-only rule, but curves
            // and the lens value are never applied to a variant.
            if (argV == null || !argV.CoreImage.CanApplyChromaticAberration) return;

            if (!originDefault || !copiedFromPropertySet)
                argV.ChromaticAberrationOrigin = origin;
            if (!enabledDefault || !copiedFromPropertySet)
                argV.ChromaticAberrationEnabled = enabled;
            if (origin == ChromaticAberrationOrigin.Custom) {
                if (!customNameDefault || !copiedFromPropertySet)
                    argV.ChromaticAberrationCustomName = customName;
                if (!customDefault || !copiedFromPropertySet)
                    argV.ChromaticAberrationCustom = custom;
            }
        }
    }


    /// <summary>
    /// Copy Paste PurpleFringingAmount
    /// </summary>
    public class AdjustmentsClipboardPurpleFringing : AdjustmentsClipboardSimpleEntry<float> {

        /// <summary>
        /// The single PurpleFringingAmount value is stored and copied by the generic base; this
        /// class only adds guards to the paste paths.
        /// </summary>
        public AdjustmentsClipboardPurpleFringing() : base("PurpleFringingAmount") {
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // Both pastes require a non-null variant that supports lens correction; no core-image
            // check is made.
            if (argReadOnlyVariant == null || !argReadOnlyVariant.IsLensCorrectionSupported) return;
            PasteToStylePropertySet(argTargetLayer, false);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argV == null || !argV.IsLensCorrectionSupported) return;
            // Once the check passes, the base simple entry does the actual assignment.
            base.Paste(argV, argOperation);
        }
    }

    /// <summary>
    /// Some simplified entry just for reading/writing value to property set
    /// and from property set
    /// </summary>
    public class AdjustmentsClipboardSimpleLensEntry<T> : AdjustmentsClipboardSimpleEntry<T> {

        /// <summary>
        /// The property name goes to the base, which does the reads and writes; this class only
        /// adds the paste guards.
        /// </summary>
        public AdjustmentsClipboardSimpleLensEntry(string property) : base(property) {
        }

        /// <summary>
        /// Both Copy overloads only forward to the base and add no behaviour.
        /// </summary>
        public override void Copy(ICoreVariant argV) {
            base.Copy(argV);
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            base.Copy(argV, argPs);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argReadOnlyVariant == null || argReadOnlyVariant.CoreImage == null) return;
            // Pasting requires a core image that allows lens cast calibration and a variant that
            // supports lens correction; these checks come after the null checks, so neither is
            // read on null.
            if (!argReadOnlyVariant.CoreImage.IsLensCastCalibrationPossible || !argReadOnlyVariant.IsLensCorrectionSupported) return;
            base.PasteToStyleLayer(argReadOnlyVariant, argTargetLayer, argOperation);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argV == null || argV.CoreImage == null) return;
            // The variant paste uses the same two-stage guard before handing off to the base.
            if (!argV.CoreImage.IsLensCastCalibrationPossible || !argV.IsLensCorrectionSupported) return;
            base.Paste(argV, argOperation);
        }
    }

    /// <summary>
    /// Copy Paste Lens Profiles internals, basically we check if the profile is compatible
    /// with the image, then paste the profile into the image modifications.
    /// </summary>
    public class AdjustmentsClipboardLCC : AdjustmentsClipboardSimpleEntry<bool> {

        #region Members

        /// <summary>
        /// The profile is kept in its own field, and the overrides here use it instead of the
        /// base's bool value.
        /// </summary>
        private McLCCProfile m_lccData;

        #endregion

        /// <summary>
        /// LCCSideCarInMemory is both the name passed to the base and the key used for the
        /// property-set read and write below.
        /// </summary>
        public AdjustmentsClipboardLCC() : base("LCCSideCarInMemory") {
        }

        public override void Copy(ICoreVariant argV) {
            m_lccData = argV.LCCSideCar;
            // A null sidecar marks the entry default and makes every paste return early.
            IsDefaultValue = m_lccData == null;
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            // The property-set copy ignores argV and reads the profile by key only.
            argPs.TryGetValue("LCCSideCarInMemory", out m_lccData);
            IsDefaultValue = m_lccData == null;
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) {
            // The null-conditional operator returns early on either a null variant or a null core
            // image with a single test.
            if (argReadOnlyVariant?.CoreImage == null) return;
            if (!argReadOnlyVariant.CoreImage.IsLensCastCalibrationPossible) return;
            if (m_lccData == null) return;

            // The profile is applied only when LccManager reports it compatible with the target
            // image; an incompatible profile is skipped without any write.
            if (LccManager.IsProfileCompatible(argReadOnlyVariant.CoreImage, m_lccData)) {
                LccManager.ApplyLccidProfileFromImageToStyleLayer(argReadOnlyVariant, argTargetLayer, m_lccData);
            }
        }

        /// <summary>
        /// The property-set paste stores the profile as it is, without the calibration and
        /// compatibility checks used by the other two paste paths.
        /// </summary>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) {
            if (m_lccData == null) return;

            argTargetLayer.SetValue("LCCSideCarInMemory", m_lccData);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation) {
            if (argV?.CoreImage == null) return;
            if (!argV.CoreImage.IsLensCastCalibrationPossible) return;
            if (m_lccData == null) return;

            // The same compatibility test guards the variant paste. The variant is passed as both
            // the first and second argument, with both boolean options false.
            if (LccManager.IsProfileCompatible(argV.CoreImage,m_lccData)) {
                LccManager.ApplyLCCToVariant(argV, argV, m_lccData, false, false);
            }
        }
    }
}
