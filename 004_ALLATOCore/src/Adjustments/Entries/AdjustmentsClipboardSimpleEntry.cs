using GARTARO.ResharperAnnotations;
using ALLATO.ModelEntities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace ALLATO.Core.Adjustments.Entries
{
	/// <summary>
	/// Contains values of the <see cref="IVariantNotSealed.Settings"/> Variant node
	/// for use in <see cref="AdjustmentsClipboard"/> <see cref="Copy(ALLATO.Core.ICoreVariant,ALLATO.ModelEntities.IReadOnlyPropertySet)"/> and paste by
	/// <see cref="PasteToStylePropertySet"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>,
	/// <see cref="PasteToStyleLayer"/> <see cref="AdjustmentsClipboard.PasteOperation"></see>
	/// and <see cref="Paste"/> operations,  and <see cref="Copy(ALLATO.Core.ICoreVariant)"/> and
	/// operation.
	/// It is the implementation of <see cref="AdjustmentsClipboardEntry"/>
	/// for properties that can be shared between variants without any additional logic.
	/// </summary>
	/// <typeparam name="T">The type of the entry variable</typeparam>
	public class AdjustmentsClipboardSimpleEntry<T> : AdjustmentsClipboardEntry
	{
		[NotNull]
		protected readonly string Key;
		protected T Value;
		private bool m_notSetAtAll = false;

		protected AdjustmentsClipboardSimpleEntry( [NotNull] string argKey, bool argForceUnchecked )
			: this( argKey )
		{
			// Forced-unchecked entries are excluded from automatic selection; the other
			// constructor leaves the base setting.
			IsElligableForAutoSelection = !argForceUnchecked;
		}

		private readonly bool? m_supportsLocalAdjustments;
		public AdjustmentsClipboardSimpleEntry( [NotNull] string argKey, bool? argSupportsLocalAdjustments = null )
			: base( argKey )
		{
			this.Key = argKey;
			m_supportsLocalAdjustments = argSupportsLocalAdjustments;
		}

		/// <summary>
		/// Null means defer to the base class; true or false overrides it for this key.
		/// </summary>
		public override bool SupportsLocalAdjustments => m_supportsLocalAdjustments ?? base.SupportsLocalAdjustments;
		public override IEnumerable<string> AffectedProperties => new[] { Key };

		public override void Copy( ICoreVariant argV )
		{
			// The variant copy clears m_notSetAtAll, so after it every paste writes Value even
			// when the key was absent and Value is the default.
			m_notSetAtAll = false;
			Value = argV.GetValue<T>(Key);
			// Default means the key is absent from the variant's own settings, not that Value
			// equals some default.
			IsDefaultValue = !argV.Settings.Contains( Key, false );
		}

        public override void Copy( ICoreVariant argV, IReadOnlyPropertySet argPs )
        {
            // Copying from a property set records absence, and absent keys are then skipped by
            // every paste so target values survive.
            m_notSetAtAll = DefaultCopy( argPs, Key, out Value );
            IsDefaultValue = m_notSetAtAll;
        }

		public override void PasteToStylePropertySet( IPropertySet argTargetLayer, bool argAddStandAloneStyleData )
		{
			if (!m_notSetAtAll)
				PasteToPropertySet( argTargetLayer );
		}

        /// <summary>
        /// Always Global or customized to fit into
        /// Paste family of options in <see cref="PhotoStudioSettings.AutoAdjustmentsApplication"/>.
        /// </summary>
        public override void PasteToStyleLayer( ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation )
		{
			if (!m_notSetAtAll)
				PasteToPropertySet( argTargetLayer );
		}

        /// <summary>
        /// Always natural v.
        /// </summary>
        public override void Paste( ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation )
        {
            if (!m_notSetAtAll)
                argV.SetValue( Key, Value );
        }

        private void PasteToPropertySet( IPropertySet argTargetLayer )
        {
            argTargetLayer.SetValue( Key, Value );
        }
    }
}
