/*
 * Combines several clipboard entries under one name and forwards every copy and paste call to each
 * child, in the order the children were passed to the constructor. After each copy, the group's
 * default state is worked out from the children, so the group counts as default only when every
 * child does.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments.Entries
{
	public class AdjustmentsClipboardGroupOfEntries : AdjustmentsClipboardEntry
	{
		[NotNull]
		private readonly List<AdjustmentsClipboardEntry> mEntries;

		/// <summary>
		/// The params array is copied into a new list, so later changes to the caller's array do
		/// not affect the group; calling it with no entries gives an empty group.
		/// </summary>
		public AdjustmentsClipboardGroupOfEntries(string name, params AdjustmentsClipboardEntry[] entries) : base(name) { mEntries = new List<AdjustmentsClipboardEntry>(entries); }

		/// <summary>
		/// Flattens the children's property names into a new array on each access; names that
		/// appear in more than one child are kept twice.
		/// </summary>
		public override IEnumerable<string> AffectedProperties => mEntries.SelectMany(e => e.AffectedProperties).ToArray();

		public override void Copy(ICoreVariant argV)
		{
			// Starts true so that an empty group is default; a single non-default child, as in
			// true & false, makes the whole group non-default.
			bool defaultValue = true;
			foreach (AdjustmentsClipboardEntry e in mEntries)
			{
				e.Copy(argV);
				defaultValue &= e.IsDefaultValue;
			}

			IsDefaultValue = defaultValue;
		}

		public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
		{
			bool defaultValue = true;
			foreach (AdjustmentsClipboardEntry e in mEntries)
			{
				e.Copy(argV, argPs);
				defaultValue &= e.IsDefaultValue;
			}

			IsDefaultValue = defaultValue;
		}

		public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
		{
			foreach (AdjustmentsClipboardEntry e in mEntries) { e.Paste(argV, argOperation); }
		}

		public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
		{
			foreach (AdjustmentsClipboardEntry e in mEntries) { e.PasteToStyleLayer(argReadOnlyVariant, argTargetLayer, argOperation); }
		}

		public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
		{
			foreach (AdjustmentsClipboardEntry e in mEntries) { e.PasteToStylePropertySet(argTargetLayer, argAddStandAloneStyleData); }
		}
	}
}
