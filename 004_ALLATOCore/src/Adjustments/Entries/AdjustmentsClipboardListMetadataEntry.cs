/*
 * Copies a string list property under a given key and merges it into the target on paste, keeping
 * the target's existing items first and appending copied items that are not already present.
 * Variants, style layers and stand-alone property sets all go through the same private copy and
 * paste helpers. For variant applies, GetVariantStatusBeforeApply must run first to snapshot the
 * existing list, which NormalizeVariantStatusAfterApply then merges with the copied list and
 * writes back.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Adjustments.Entries
{
	/// <summary>
	/// Generic clipboard entry for a string list property.
	/// </summary>
	public class AdjustmentsClipboardListMetadataEntry : AdjustmentsClipboardEntryWithPostProcessing
	{
		private List<string> m_list;

		private readonly string m_key;
		private readonly bool m_forceUnchecked;
		private List<string> m_additivePropBeforeApply;

		public AdjustmentsClipboardListMetadataEntry(string property, bool argsForceUnchecked = false) : base(property)
		{
			m_key = property;
			m_forceUnchecked = argsForceUnchecked;
		}

		public override IEnumerable<string> AffectedProperties => new[] { m_key };

		public override void Copy(ICoreVariant argV)
		{
			Copy((IReadOnlyPropertySet)argV);
			// The force-unchecked option makes a variant copy count as default whatever the
			// settings hold.
			IsDefaultValue = !argV.Settings.Contains(m_key, argIncludeDefaults: false) || m_forceUnchecked;
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			Copy(argPs);
		}

		private void Copy(IReadOnlyPropertySet argPs)
		{
			if (argPs == null)
				return;

			List<string> valuesList;
			IsDefaultValue = !argPs.TryGetValue(m_key, out valuesList);

			if (valuesList == null)
				return;

			// A new list is built so that later changes to the source list do not reach the
			// clipboard.
			m_list = new List<string>();
			m_list.AddRange(valuesList);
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
			Paste((IPropertySet)argV);
		}

		private void Paste(IPropertySet ps)
		{
			if (ps == null)
				return;

			// When nothing was copied, the key is cleared by writing null instead of merging.
			if (m_list == null)
			{
				ps.SetValue<List<string>>(m_key, null);
				return;
			}

			List<string> listCopy = new List<string>();
			List<string> metadataList;
			if (ps.TryGetValue(m_key, out metadataList))
				listCopy.AddRange(metadataList);

			// Merge example: a target of [a, b] and a copied list of [b, c] give [a, b, c].
			foreach (string newEl in m_list.Where(newEl => !listCopy.Contains(newEl)))
				listCopy.Add(newEl);

			ps.SetValue(m_key, listCopy);
		}

		public override void NormalizeVariantStatusAfterApply(ICoreVariant argDestVar, AdjustmentsClipboard.PasteOperation argOperationType)
		{
			List<string> resultingElements = new List<string>();
			// The null-conditional check is false when no snapshot exists, so the result then
			// holds only the copied items.
			if (m_additivePropBeforeApply?.Count > 0)
				resultingElements.AddRange(m_additivePropBeforeApply);
			if (m_list == null)
				m_list = new List<string>();
			foreach (string newK in m_list.Where(newK => !resultingElements.Contains(newK)))
			{
				resultingElements.Add(newK); // Preserving order
			}

			argDestVar.SetValue(m_key, resultingElements);
		}

		public override void GetVariantStatusBeforeApply(ICoreVariant argDestVar)
		{
			if (!argDestVar.TryGetValue(m_key, out m_additivePropBeforeApply))
				m_additivePropBeforeApply = new List<string>();
		}
	}
}
