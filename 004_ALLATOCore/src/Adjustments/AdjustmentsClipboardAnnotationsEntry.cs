using System.Collections.Generic;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments
{
    /// <summary>Coordinates copying and pasting of the Annotations property for both Variants and Styles</summary>
    public class AdjustmentsClipboardAnnotationsEntry : AdjustmentsClipboardEntry
    {
        /// <summary>The length of the serialized form of an empty <see cref="Annotations"/> area.</summary>
        private static readonly int s_emptyAnnotationsLength;

        /// <summary>The serialized form of the Annotations which this it currently remembering.</summary>
        private string m_savedSerializedAnnotations;

        /// <summary>Constructor</summary>
        public AdjustmentsClipboardAnnotationsEntry() : base("Annotations")
        {
            // Annotations are never chosen by auto-selection; the user has to tick this entry
            // explicitly.
            IsElligableForAutoSelection = false;
            // Starts with an empty string, so a Paste before any Copy deserializes an empty saved
            // value.
            ResetEntry();
        }

        /// <inherit />
        public override IEnumerable<string> AffectedProperties => new[] {"Annotations"};

        /// <inherit />
        public override void Copy(ICoreVariant argSourceVariant)
        {
            // A missing source or a source without annotations leaves the previously saved entry
            // unchanged.
            if (argSourceVariant == null || argSourceVariant.Annotations == null)
                return;

            string serializedAnnotations = argSourceVariant.Annotations.SerializeToString();

            // Only output longer than an empty Annotations object counts as content; anything else
            // resets the entry to its default state.
            if (serializedAnnotations.Length > s_emptyAnnotationsLength)
                SaveEntry(serializedAnnotations);
            else
                ResetEntry();
        }

        /// <inherit />
        public override void Paste(ICoreVariant argDestinationVariant, AdjustmentsClipboard.PasteOperation argOperation)
        {
            if (argDestinationVariant == null || IsSavedEntryEmpty())
                return;

            // Replaces the destination's annotations when something was saved; the paste
            // operation type is ignored.
            argDestinationVariant.SetAnnotations(Annotations.DeserializeFromString(m_savedSerializedAnnotations));
        }

        /// <inherit />
        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs) { }

        /// <inherit />
        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) { }

        /// <inherit />
        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation) { }

        /// <summary>Determines whether the saved entry is empty</summary>
        /// <returns>True if the saved entry is empty</returns>
        private bool IsSavedEntryEmpty()
        {
            return string.IsNullOrEmpty(m_savedSerializedAnnotations);
        }

        /// <summary>
        ///     Saves the information in the entry and marks it as not default
        /// </summary>
        private void SaveEntry(string serializedAnnotations)
        {
            IsDefaultValue = false;
            m_savedSerializedAnnotations = serializedAnnotations;
        }

        /// <summary>
        ///     Resets the entry to its default values
        /// </summary>
        private void ResetEntry()
        {
            IsDefaultValue = true;
            m_savedSerializedAnnotations = string.Empty;
        }

        /// <summary>Static constructor</summary>
        static AdjustmentsClipboardAnnotationsEntry()
        {
            // Computed once per type and compared by length in Copy, so the check depends on the
            // empty serialization staying the same.
            s_emptyAnnotationsLength = new Annotations().SerializeToString().Length;
        }
    }
}
