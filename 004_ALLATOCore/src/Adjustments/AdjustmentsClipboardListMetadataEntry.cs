/*
 * Merges a list-of-strings property into the target instead of replacing it. Copy keeps a private
 * copy of the source list. Paste appends only the copied elements the target's list lacks, so
 * existing elements keep their order and come first. Around a variant apply,
 * GetVariantStatusBeforeApply records the destination's list. NormalizeVariantStatusAfterApply
 * then rewrites the property as that earlier list plus the copied elements, whatever the apply
 * step wrote.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardListMetadataEntry : AdjustmentsClipboardEntryWithPostProcessing
    {
        private List<string> m_list;
        readonly string m_key;
        /// <summary>
        /// When true, a copy from a variant is always flagged default.
        /// </summary>
        readonly bool m_forceUnchecked;
        private List<string> m_additivePropBeforeApply = null;

        public AdjustmentsClipboardListMetadataEntry(string property, bool argsForceUnchecked = false) : base(property)
        {
            m_key = property;
            m_forceUnchecked = argsForceUnchecked;
        }

        public override IEnumerable<string> AffectedProperties
        {
            get
            {
                return new[] { m_key };
            }
        }

        public override void Copy(ICoreVariant argV)
        {
            Copy((IReadOnlyPropertySet)argV);
            // Replaces the flag the private Copy just set, judging by the variant's explicit
            // settings and the force-unchecked option instead.
            IsDefaultValue = !argV.Settings.Contains(m_key) || m_forceUnchecked;
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            Copy(argPs);
        }

        private void Copy(IReadOnlyPropertySet argPs)
        {
            if(argPs == null)
                return;

            IsDefaultValue = !argPs.TryGetValue(m_key, out List<string> remotePropertiesValue);

            // A missing value returns early and leaves any list from an earlier copy in place.
            if (remotePropertiesValue == null)
                return;

            m_list = new List<string>();
            m_list.AddRange(remotePropertiesValue);
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            Paste(argTargetLayer);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            Paste(argTargetLayer);
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            Paste(argV);
        }

        private void Paste(IPropertySet ps)
        {
            if (ps == null)
                return;

            // With nothing copied, the key is cleared by writing null rather than merged.
            if (m_list == null)
            {
                ps.SetValue(m_key, null);
                return;
            }

            List<string> listCopy = new List<string>();

            if(ps.TryGetValue(m_key, out List<string> tmp))
                listCopy.AddRange(tmp);

            // Example: the target holds [a, b] and the copied list is [b, c], so the result is [a,
            // b, c].
            foreach (string newEl in m_list.Where((string newEl) => {
                return !listCopy.Contains(newEl);
            }))
            {
                listCopy.Add(newEl);
            }

            ps.SetValue(m_key, listCopy);
        }

        public override void NormalizeVariantStatusAfterApply(ICoreVariant argDestVar, AdjustmentsClipboard.PasteOperation argOperationType)
        {
            List<string> resultingElements = new List<string>();

            if (m_additivePropBeforeApply != null && m_additivePropBeforeApply.Count > 0)
                resultingElements.AddRange(m_additivePropBeforeApply);

            // A list that was never copied is treated as empty, so only the earlier list is
            // written back.
            if (m_list == null)
                m_list = new List<string>();

            foreach (string newK in m_list.Where((string newK) => {
                return !resultingElements.Contains(newK);
            }))
            {
                resultingElements.Add(newK);
            }

            argDestVar.SetValue(m_key, resultingElements);
        }

        public override void GetVariantStatusBeforeApply(ICoreVariant argDestVar)
        {
            if (argDestVar.TryGetValue(m_key, out List<string> previouseProps))
                m_additivePropBeforeApply = previouseProps;
            else
                m_additivePropBeforeApply = new List<string>();
        }
    }
}
