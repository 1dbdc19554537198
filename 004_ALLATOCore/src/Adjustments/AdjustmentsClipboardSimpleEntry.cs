using System.Collections.Generic;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    /// <summary>Base class described the information which is copied and hte data which is stored when it is copied</summary>    
    /// <typeparam name="T">Type of entry</typeparam>
    public class AdjustmentsClipboardSimpleEntry<T> : AdjustmentsClipboardEntry
    {
        /// <summary>The key for the property which this item relates to</summary>
        [NotNull] protected readonly string Key;

        /// <summary>The stored value</summary>
        protected T Value;

        /// <summary>
        /// True when the last property-set copy found no value; a variant copy clears it,
        /// so later pastes write the copied value.
        /// </summary>
        private bool m_notSetAtAll;

        /// <summary>
        /// Null means the answer comes from the base class's check against the local adjustments
        /// table.
        /// </summary>
        private bool? m_supportsLocalAdjustments;

        /// <summary>Constructor</summary>
        /// <param name="argKey">Key for this entry</param>
        /// <param name="argSupportsLocalAdjustments">Is this property supported in local adjustments, if null, the <see cref="AdjustmentsClipboardEntry.SupportsLocalAdjustments"/> is used for asking them.</param>
        public AdjustmentsClipboardSimpleEntry([NotNull] string argKey, bool ? argSupportsLocalAdjustments = null) : base(argKey)
        {
            Key = argKey;
            m_supportsLocalAdjustments = argSupportsLocalAdjustments;
        }

        /// <inherit />
        public override bool SupportsLocalAdjustments => m_supportsLocalAdjustments ?? base.SupportsLocalAdjustments;

        /// <inherit />
        public override IEnumerable<string> AffectedProperties => new[] { Key };

        /// <summary>Constructor</summary>
        /// <param name="argKey">Key for this entry</param>
        /// <param name="argForceUnchecked">Specifies whether the entry should be default-selected</param>
        protected AdjustmentsClipboardSimpleEntry(string argKey, bool argForceUnchecked) : this(argKey)
        {
            // Entries built with argForceUnchecked = true are left out of auto-selection.
            IsElligableForAutoSelection = !argForceUnchecked;
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV)
        {
            // Reads the effective value, default included, and marks the entry default when the
            // variant's own settings do not hold the key.
            Value = ((IReadOnlyPropertySet)argV).GetValue<T>(Key);
            m_notSetAtAll = false;
            IsDefaultValue = !argV.Settings.Contains(Key, false);
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            // Values missing from the property set are remembered, so every paste path skips them
            // rather than writing default(T).
            m_notSetAtAll = DefaultCopy(argPs, Key, out Value);
            IsDefaultValue = m_notSetAtAll;
        }

        /// <inherit />
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            if (!m_notSetAtAll)
            {
                PasteToPropertySet(argTargetLayer);
            }
        }

        /// <inherit />
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (!m_notSetAtAll)
            {
                PasteToPropertySet(argTargetLayer);
            }
        }

        /// <inherit />
        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (!m_notSetAtAll)
            {
                // Paste does not check for null here; the caller must pass a valid variant.
                argV.SetValue(Key, Value);
            }
        }

        private void PasteToPropertySet(IPropertySet argTargetLayer)
        {
            argTargetLayer.SetValue(Key, Value);
        }
    }
}
