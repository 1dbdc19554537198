/*
 * Changes which variants are selected: a current variant, an inverse set, deselecting one variant,
 * and selecting only given variants, first, last, none or all.
 */
using System.Collections.Generic;

namespace ALLATO.Core.Selection
{
	public interface IVariantSelection
	{
		IVariant Current { get; set; }

		IEnumerable<IVariant> InverseSelection { get; }

		void DeselectVariant(IVariant argVariant);

		void SelectOnly(params IVariant[] argVariants);

		void SelectFirst();

		void SelectLast();

		void SelectAndSetAsPrimary(IVariant argVariant, bool argNoUndo = false);

		void SelectNone();

		void SelectAll();
	}
}
