using System.Collections.Generic;
using System.Linq;
using ALLATO.Common;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core {
    /// <summary>
    /// Action that adds a style to a variant.
    /// </summary>
    public class AddStyleAction : UndoableAction {
        /// <summary>
        /// Applies a style to a variant; the first Do records the before and after settings so redo
        /// and undo restore snapshots instead of recomputing.
        /// </summary>
        protected Style m_style;
        protected ICoreVariant m_variant;

        private McVariantManagedHandle m_undoValues;
        private McVariantManagedHandle m_doValues;
        private readonly IEnumerable<string> m_styleKeys;
        private readonly bool m_areCurvesTouched;
        private bool Quiet { get; set; }

        // Defines whether or not this action alerts a change in the variant list.
        public bool AlertVarinantListChanged { get; set; }

        /// <summary>
        /// Constructor of add style action given a variant and style.
        /// Optionally set the alert parameter to false for the action not to alert a variant list changed.
        /// </summary>
        public AddStyleAction(ICoreVariant argVariant, Style argStyle, bool argAlertVarinantListChanged = true, bool argQuiet = false) {
            this.m_style = argStyle;
            this.m_variant = argVariant;
            this.m_styleKeys = argStyle.GetSetKeys();
            // Lens curves only need refilling when the style sets at least one key listed in
            // LensProperties.
            this.m_areCurvesTouched = LensProperties.Any(k => m_styleKeys.Contains(k));
            this.m_doValues = null;
            this.m_undoValues = null;
            this.Quiet = argQuiet;
            AlertVarinantListChanged = argAlertVarinantListChanged;
        }

        public override void Do() {
            // Layout is suspended for the whole change and resumed in finally, so it is resumed
            // even on redo's early return or on an exception.
            this.m_variant.Settings.SuspendLayout();
            try {
                // Taken on every Do, including redo, so Undo always restores the state just before
                // this application.
                this.m_undoValues = m_variant.Settings.GetMcVariantDeepCopy();
                // On redo the stored result is replayed; lens curves and side-car hashes are not
                // filled again.
                if (this.m_doValues != null) {
                    SetStylesStack(this.m_doValues, this.m_variant, this.m_areCurvesTouched, m_styleKeys);
                    return;
                }

                if (this.m_areCurvesTouched) {
                    // Curves are refilled as a lens change only when the style carries a LensId
                    // that differs from the variant's.
                    var b = m_style.Contains("LensId") && m_style.GetValue<System.Guid>("LensId") != this.m_variant.LensId;
                    this.m_variant.FillLensCurves(b, this.m_style);
                }
                if (m_style.Contains("LCCSideCarInMemory")) {
                    // Clearing the hash when an in-memory LCC side car is present keeps a stale
                    // bitmap hash from being kept with the new side car.
                    m_style.SetValue("LensLccBitmapHash", string.Empty);
                }

                this.m_variant.Settings.AddStyle(this.m_style, AlertVarinantListChanged, Quiet);
                this.m_doValues = m_variant.Settings.GetMcVariantDeepCopy();
            } finally {
                // The resume level is the highest effect among the style's keys.
                var maxAffected = GetMaxAffectFromSet(this.m_style);
                this.m_variant.Settings.ResumeLayout(maxAffected);
            }
        }

        // Utility function that returns the highest level of affectation from a set of properties.
        public static VariantSettingsLayer.PropertyAffects GetMaxAffectFromSet(IPropertySet argSet) {
            // Max throws on an empty set, so a style with no set keys would fail here inside the
            // finally.
            return argSet.GetSetKeys().Select(k => Core.Variant.WhatDoesThePropertyAffect(k)).Max();
        }

        public override void Undo() {
            SetStylesStack(this.m_undoValues, this.m_variant, this.m_areCurvesTouched, m_styleKeys);
        }

        private static void SetStylesStack(McVariantManagedHandle argUndoValues, ICoreVariant argVariant, bool argAreCurvesTouched, IEnumerable<string> argStyleKeys) {
            // Undo recording is disabled while restoring a snapshot so the restore itself does not
            // become a new undo step; finally re-enables it.
            argVariant.Settings.DisableUndo();
            try {
                argVariant.Settings.SetMcRepresentation(argUndoValues, argStyleKeys);
                // Present only valid Lens properties if we have a lens id
                if (argAreCurvesTouched) {
                    argVariant.AdjustLensValidOnlyUIProperties();
                }
            } finally {
                argVariant.Settings.EnableUndo();
            }
        }

        public static readonly IEnumerable<string> LensProperties =
            new[] {
                "LensId",
                "LCCSideCarInMemory", 
                "Aperture",
                "FocalLength",
                "Shift",
                "ShiftDirection",
                "Tilt",
                "TiltDirection",
                "LensShiftXY"
            };

        public override string Name => this.m_style.GetValue<string>("StyleName");
    }
}
