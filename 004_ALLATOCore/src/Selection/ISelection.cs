/*
 * Declares a document's observable selection, with notifications for property and collection
 * changes. It holds a primary variant, the selected variants and a list of compare variants, the
 * last of which is also offered merged with the selection. Bulk operations select all, deselect
 * all or invert, or pick variants by color tag, by rating, by a property value found in a list, or
 * by a shared property value.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Collections.Specialized;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection
{
	public interface ISelection : INotifyPropertyChanged, INotifyCollectionChanged
	{
		IImmutableList<IVariant> CompareVariants { get; set; }

		IBriviVelDocument Document { get; }

		IVariant PrimaryVariant { get; set; }

		ICollection SelectedCollection { get; }

		SelectedVariantCollection SelectedVariants { get; }

		IVariant[] SelectedVariantsWithCompare { get; }

		void DeselectAll();

		void InvertSelection();

		void SelectAll();

		void SelectByColorTag(int argColorTagId);

		void SelectByPropertyValueContainedInList(System.Func<IVariant, string> argVariantProperty,
			IEnumerable<string> argValueList);

		void SelectByRating(int argRating);

		void SelectBySamePropertyValue<T>(System.Func<IVariant, T> argVariantProperty);
	}
}
