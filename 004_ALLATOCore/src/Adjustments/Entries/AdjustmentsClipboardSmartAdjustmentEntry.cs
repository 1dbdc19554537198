using GARTARO.ResharperAnnotations;
using ALLATO.ImageCoreWrapper.Automation;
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
	/// <see cref="Paste"/> operation, and <see cref="Copy(ALLATO.Core.ICoreVariant)"/>.
	/// It is the implementation of <see cref="AdjustmentsClipboardEntry"/>
	/// for properties that can be shared between variants without any additional logic.
	/// </summary>
	/// <typeparam name="T">The type of the entry variable</typeparam>
	public class AdjustmentsClipboardSmartAdjustmentEntry<T> : AdjustmentsClipboardEntry
	{
		/// <summary>
		/// The key's ToString form is the settings name for all reads and writes, so renaming an
		/// enum member changes the stored property name.
		/// </summary>
		public readonly SmartAdjustmentKey Key;
		public SmartAdjustmentsCalculationSource? SmartAdjustmentsCalculationSource;
		protected T Value;
		private bool m_notSetAtAll = false;

		/// <summary>
		/// Marks these entries as smart properties, unlike the other entry types.
		/// </summary>
		public override EntryType EntryType { get; } = EntryType.SmartProperty;

		public AdjustmentsClipboardSmartAdjustmentEntry( SmartAdjustmentKey argKey )
			: base( argKey.ToString( ) )
		{
			Key = argKey;
		}

		public override IEnumerable<string> AffectedProperties => new[] { Key.ToString( ) };

		public override void Copy( ICoreVariant argV )
		{
			// As in the simple entry, this copy sets m_notSetAtAll to false, so Paste always writes
			// the value.
			m_notSetAtAll = false;
			Value = argV.GetValue<T>(Key.ToString());
			IsDefaultValue = !argV.Settings.Contains( Key.ToString( ), false );
		}

		public override void Copy( ICoreVariant argV, IReadOnlyPropertySet argPs )
		{
			m_notSetAtAll = DefaultCopy( argPs, Key.ToString( ), out Value );
			IsDefaultValue = m_notSetAtAll;
		}

        /// <summary>
        /// Always natural v.
        /// </summary>
        public override void Paste( ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation )
        {
            // Only Paste is overridden here; the style paste methods are left to the base class.
            if (!m_notSetAtAll)
                argV.SetValue( Key.ToString(), Value );
        }

    }
}
