/*
 * Orders stacks by the file extension of each stack's first image. Ties are broken in turn by an
 * ordinal extension comparison, then the display path, then name order.
 */
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;

namespace ALLATO.Core
{
	internal class SortExtension : SortBase
	{
		public SortExtension(bool sortdDown) : base(sortdDown)
		{ // noop
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.extension; }
		}

		public override int Compare(Stack x, Stack y)
		{
			BriviVelImage first = x.Images[0];
			BriviVelImage second = y.Images[0];
			string leftFileExtension = first.FileNameExtension;
			string rightFileExtension = second.FileNameExtension;
			var result = 0;
			// The logical comparison runs only when at least one extension is non-empty.
			if (!string.IsNullOrEmpty(leftFileExtension) || !string.IsNullOrEmpty(rightFileExtension))
			{
				result = ALLATO.Common.StringLogicalComparer.CompareStrings(leftFileExtension, rightFileExtension);
			}
			if (result == 0)
			{
				// An ordinal comparison separates extensions that the logical comparer reports as
				// equal.
				result = string.CompareOrdinal(leftFileExtension, rightFileExtension);
			}
			if (result == 0)
			{
				result = string.CompareOrdinal(first.DisplayPath, second.DisplayPath);
			}
			if (result == 0)
			{
				return SortName.Compare(x, y, sortAscending);
			}
			// Every non-zero step above is negated here when the order is descending.
			return sortAscending ? result : -result;
		}

	}
}
