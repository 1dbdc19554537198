/*
 * A clipboard entry for one clarity setting: it takes ClarityMethod from a variant when one is
 * given, and otherwise reads the key from the settings set and records whether it held the
 * default.
 */
using ALLATO.Framework;

namespace ALLATO.Core.Adjustments {
    public class AdjustmentsClipboardClarityEntry<T> : AdjustmentsClipboardSimpleEntry<T> {
        public AdjustmentsClipboardClarityEntry(string key, bool featureEnabled)
            : base(key, featureEnabled) {
        }

        public AdjustmentsClipboardClarityEntry(string key, bool featureEnabled, bool forceUnchecked)
            : base(key, featureEnabled, forceUnchecked) {
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) {
            if (Key == "ClarityMethod" && argV != null) {
                Copy(argV);
            } else {
                IsDefaultValue = DefaultCopy<T>(argPs, Key, out Value);
            }
        }

    }
}
