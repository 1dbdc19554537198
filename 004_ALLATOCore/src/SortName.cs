/*
 * Orders stacks by the display name of their first image. The static overload also serves the
 * other sorters as their tie-breaker.
 */
using ALLATO.Common;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;

namespace ALLATO.Core
{
	internal class SortName : SortBase
	{
		public SortName(bool sortAscending) : base(sortAscending)
		{ // noop
		}

		public override int Compare(Stack x, Stack y)
		{
			return Compare(x, y, sortAscending);
		}

		/// <summary>
		/// If either stack has no images it returns 0. Otherwise it tries a logical name
		/// comparison, then an ordinal name comparison, then an ordinal display-path comparison,
		/// and applies the direction once at the end.
		/// </summary>
		public static int Compare(Stack x, Stack y, bool ascending)
		{
			var result = 0;
			if (x.Images.Count == 0 || y.Images.Count == 0)
			{
				return result;
			}

			var firstX = x.Images[0];
			var firstY = y.Images[0];

			var dnX = firstX.DisplayName;
			var dnY = firstY.DisplayName;
			// The logical comparison is skipped when both names are empty.
			if (!string.IsNullOrEmpty(dnX) || !string.IsNullOrEmpty(dnY))
			{
				result = StringLogicalComparer.CompareStrings(dnX, dnY);
			}
			if (result == 0)
			{
				result = string.CompareOrdinal(dnX, dnY);
			}
			if (result == 0)
			{
				result = string.CompareOrdinal(firstX.DisplayPath, firstY.DisplayPath);
			}

			return ascending ? result : -result;
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.filename; }
		}
	}
}
