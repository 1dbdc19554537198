using System.Collections.Generic;
using System.Xml.Serialization;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
    /// <summary>
    /// Stores annotations into a copy-pasteable entry.
    /// </summary>
    public class AdjustmentsClipboardAnnotationsEntry : AdjustmentsClipboardEntry
    {
        #region Fields

        /// <summary>
        /// An entry stores serialized annotations if it has any.
        /// While an empty entry contains a serialized list.
        /// So, an entry is considered as empty if the serialized form is not bigger than various empty ones.
        /// </summary>
        private static readonly int s_emptyAnnotationsLength;

        /// <summary>
        /// Stores serialized annotations data if there are annotations to copy or is empty if there are no annotations to copy.
        /// </summary>
        private string m_savedSerializedAnnotations;

        #endregion

        /// <summary>
        /// Initializes a new instance of the AdjustmentsClipboardAnnotationsEntry class.
        /// </summary>
        public AdjustmentsClipboardAnnotationsEntry()
            : base("Annotations")
        {
            // Annotations are never picked by automatic selection.
            IsElligableForAutoSelection = false;
            // A new entry starts marked default, with an empty saved string.
            ResetEntry();
        }

        /// <summary>
        /// Gets all the properties this entry is responsible for.
        /// </summary>
        public override IEnumerable<string> AffectedProperties => new[] { PropertyNames.Annotations };

        /// <summary>
        /// Copies annotations containing in a variant.
        /// Copying nothing if there are no annotations in the given variant.
        /// </summary>
        /// <param name="argSourceVariant">A variant to copy annotations from.</param>
        public override void Copy(ICoreVariant? argSourceVariant)
        {
            // A null variant or null annotations returns without resetting, so previously saved
            // annotations are kept.
            if (argSourceVariant?.Annotations == null)
            {
                return;
            }

            string serializedAnnotations = argSourceVariant.Annotations.SerializeToString();
            // If an empty Annotations serializes to N characters, a result of N or fewer is
            // treated as no annotations and resets the entry.
            if (serializedAnnotations.Length > s_emptyAnnotationsLength)
            {
                SaveEntry(serializedAnnotations);
            }
            else
            {
                ResetEntry();
            }
        }

        /// <summary>
        /// Pastes all saved annotations to a given variant.
        /// Does nothing if there are no saved annotations to paste.
        /// Overwrites existing annotations in a given variant.
        /// </summary>
        /// <param name="argDestinationVariant">A variant to paste annotations to.</param>
        /// <param name="argOperation">A type of paste operation to perform.</param>
        public override void Paste(ICoreVariant? argDestinationVariant, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (argDestinationVariant == null || IsSavedEntryEmpty())
            {
                return;
            }

            argDestinationVariant.SetAnnotations(Annotations.DeserializeFromString(m_savedSerializedAnnotations));
        }

        /// <summary>
        /// Copies all readable data from a given property set.
        /// Doesn't copy anything since annotations can't be accessed as global variant adjustments.
        /// </summary>
        /// <param name="argV">Source variant.</param>
        /// <param name="argPs">Source property set.</param>
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
        }

        /// <summary>
        /// Doesn't paste annotations into a style property set.
        /// </summary>
        /// <param name="argTargetLayer">Target style property set.</param>
        /// <param name="argAddStandAloneStyleData">Defines stand-alone styles specific property set behaviour.</param>
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
        }

        /// <summary>
        /// Doesn't paste annotations inside a property set, since annotations can't be pasted in a global adjustment.
        /// </summary>
        /// <param name="argReadOnlyVariant">Source variant with the i-th style selected.</param>
        /// <param name="argTargetLayer">A property set of the i-th style in the argReadOnlyVariant.</param>
        /// <param name="argOperation">A type of paste operation to perform.</param>
        public override void PasteToStyleLayer(ICoreVariant? argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
        }

        /// <summary>
        /// Defines if the entry contains something.
        /// </summary>
        /// <returns>True if the entry contains no annotations, false otherwise.</returns>
        private bool IsSavedEntryEmpty()
        {
            return string.IsNullOrEmpty(m_savedSerializedAnnotations);
        }

        /// <summary>
        /// Saves serialized annotations data into the entry.
        /// </summary>
        /// <param name="serializedAnnotations">Serialized annotations.</param>
        private void SaveEntry(string serializedAnnotations)
        {
            // IsDefaultValue is kept in step with whether a serialized string is saved.
            IsDefaultValue = false;
            m_savedSerializedAnnotations = serializedAnnotations;
        }

        /// <summary>
        /// Resets entry to its initial value, since there are nothing saved in it.
        /// Marks entry as default.
        /// </summary>
        private void ResetEntry()
        {
            IsDefaultValue = true;
            m_savedSerializedAnnotations = string.Empty;
        }

        /// <summary>
        /// Runs before any instance exists, so the threshold is ready when the instance constructor
        /// calls ResetEntry.
        /// </summary>
        static AdjustmentsClipboardAnnotationsEntry()
        {
            s_emptyAnnotationsLength = new Annotations().SerializeToString().Length;
        }
    }
}
