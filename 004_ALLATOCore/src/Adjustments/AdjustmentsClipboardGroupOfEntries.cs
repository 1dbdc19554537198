/*
 * Bundles several clipboard entries under one name and makes them act as one. Every copy and paste
 * call is forwarded to each child in list order. The affected properties are the children's lists
 * joined together.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardGroupOfEntries : AdjustmentsClipboardEntry
    {
        /// <summary>
        /// Assigned a new list in the constructor, so it is not null after construction, and the
        /// set of children is fixed once built.
        /// </summary>
        [NotNull]
        private readonly List<AdjustmentsClipboardEntry> mEntries = null;

        public AdjustmentsClipboardGroupOfEntries(string name, params AdjustmentsClipboardEntry[] entries) : base(name)
        {
            mEntries = new List<AdjustmentsClipboardEntry>(entries);
        }

        public override System.Collections.Generic.IEnumerable<string> AffectedProperties
        {
            get
            {
                // SelectMany joins the lists without removing duplicates, and ToArray returns a
                // snapshot of them.
                return mEntries.SelectMany((AdjustmentsClipboardEntry e) => {
                    return e.AffectedProperties;
                }).ToArray();
            }
        }

        public override void Copy(ICoreVariant argV)
        {
            // Starts true and is ANDed with each child's flag, so one non-default child makes the
            // group non-default. A group with no children stays default.
            bool isDefaultValue = true;
            foreach (AdjustmentsClipboardEntry e in mEntries)
            {
                e.Copy(argV);
                isDefaultValue &= e.IsDefaultValue;
            }
            IsDefaultValue = isDefaultValue;
        }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            bool isDefaultValue = true;
            foreach (AdjustmentsClipboardEntry e in mEntries)
            {
                e.Copy(argV, argPs);
                isDefaultValue &= e.IsDefaultValue;
            }
            IsDefaultValue = isDefaultValue;
        }

        public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            foreach (AdjustmentsClipboardEntry e in mEntries)
            {
                e.Paste(argV, argOperation);
            }
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            foreach (AdjustmentsClipboardEntry e in mEntries)
            {
                e.PasteToStyleLayer(argReadOnlyVariant, argTargetLayer, argOperation);
            }
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            foreach (AdjustmentsClipboardEntry e in mEntries)
            {
                e.PasteToStylePropertySet(argTargetLayer, argAddStandAloneStyleData);
            }
        }
    }
}
