using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;

namespace ALLATO.Core.Adjustments
{
    /// <summary>This represents an entry which can be checked, unchecked or cut</summary>
    public abstract class AdjustmentsClipboardEntry : INotifyPropertyChanged
    {
        /// <summary>Name of the <see cref="IsChecked"/> property.</summary>
        public const string IS_CHECKED_PROPERTY = "IsChecked";

        /// <summary>The affected properties.</summary>
        [NotNull]
        public abstract IEnumerable<string> AffectedProperties { get; }

        /// <summary>Property used for auto-selection during copying/pasting/cutting</summary>
        public bool IsElligableForAutoSelection { get; protected set; } = true;

        /// <summary>Constructor</summary>
        /// <param name="argName">Name for this entry</param>
        protected AdjustmentsClipboardEntry(string argName)
        {
            // The name doubles as the lookup key that style filtering compares against the
            // checked-entry set.
            Name = argName;
        }

        /// <summary>The name of this entry</summary>
        public string Name { get; private set; }

        /// <inherit />
        public override string ToString()
        {
            return Name;
        }

        private bool m_isChecked;
        /// <summary>
        /// Specifies whether the entry is checked or not.
        /// </summary>
        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                // Skips the event when the value does not change, so listeners see only real
                // transitions.
                if (m_isChecked == value)
                {
                    return;
                }

                m_isChecked = value;

                // RaiseEvent is called even when no handler is attached; the empty case is left to
                // that extension.
                PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(IS_CHECKED_PROPERTY));
            }
        }

        /// <summary>Indicates that the entry is in its default state</summary>
        public virtual bool IsDefaultValue { get; set; }

        /// <summary>Indicates that the property is supported with local adjustments.</summary>
        public virtual bool SupportsLocalAdjustments => AffectedProperties.All(p => LocalAdjustmentsSupport.AdjustmentLayerSupportedProperties.ContainsKey(p));

        /// <summary>Copies a value into argValue</summary>
        /// <typeparam name="T">Type of value to copy</typeparam>
        /// <param name="argPs">Property set from which to copy</param>
        /// <param name="argKey">Key in property set</param>
        /// <param name="argValue">Instance in which to store the value</param>
        /// <returns>Whether the value was not set inside the property set</returns>
        protected static bool DefaultCopy<T>(IReadOnlyPropertySet argPs, string argKey, out T argValue)
        {
            // Returns true when the key is absent, meaning the value is default. In that case
            // argValue keeps whatever TryGetValue assigns, normally default(T).
            return !argPs.TryGetValue(argKey, out argValue);
        }

        /// <summary>Copies information from a variant which is used during a copy operation</summary>
        /// <remarks>It is the caller's responsibility to check that <paramref name="argV"/> is not null</remarks>
        /// <param name="argV">The variant from which to copy</param>
        public abstract void Copy(ICoreVariant argV);

        /// <summary>Copies default values from a property set</summary>
        /// <param name="argV">Variant whose default values to use as comparison</param>
        /// <param name="argPs">property set from which to copy</param>
        public abstract void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs);

        /// <summary>Copies information from a variant to a property set</summary>
        /// <param name="argTargetLayer">Property set to which to copy the value</param>
        /// <param name="argAddStandAloneStyleData">Adds data to to styles which are copied to the clipboard only</param>
        public abstract void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData);

        /// <summary>Copies information from a variant to a layer</summary>
        /// <param name="argReadOnlyVariant">Variant to read defaults from</param>
        /// <param name="argTargetLayer">GIL to which to copy the value</param>
        /// <param name="argOperation">Type of paste-operation taking place</param>
        public abstract void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation);

        /// <summary>Copies information from a variant which is used during a paste operation</summary>
        /// <remarks>It is the caller's responsibility to check that <paramref name="argV"/> is not null</remarks>
        /// <param name="argV">The variant to which to copy</param>
        /// <param name="argOperation">Type of paste operation (used to determin how much to copy)</param>
        public abstract void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation);

        /// <summary> Event which is raised when a property has been changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>An entry which needs to adjust the destination variant after it has been pasted</summary>    
    public abstract class AdjustmentsClipboardEntryWithPostProcessing : AdjustmentsClipboardEntry
    {
        /// <summary>Gets necessary information about the variant state prior to a paste-operation, which might be needed during <see cref="NormalizeVariantStatusAfterApply"/></summary>
        public abstract void GetVariantStatusBeforeApply(ICoreVariant argDestVar);

        /// <summary>Preforms a required consistency-adjustment after a property has been copied, and is already pasted into the destination variant.</summary>
        /// <remarks><paramref name="destVar"/> can be assumed to be a valid reference</remarks>
        /// <param name="destVar">Destination variant</param>
        /// <param name="argOperationType">Specifies the type of pasting which took place</param>
        public abstract void NormalizeVariantStatusAfterApply(ICoreVariant destVar, AdjustmentsClipboard.PasteOperation argOperationType);

        /// <inherit />
        protected AdjustmentsClipboardEntryWithPostProcessing(string argName)
            : base(argName)
        {
        }
    }
}
