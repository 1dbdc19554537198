/*
 * Orders stacks by the color tag id of the first core variant of each stack's first image.
 */
using ALLATO.Core.ModelEntities.Internals;

namespace ALLATO.Core
{
	internal class SortColorTag : SortBase
	{
		public SortColorTag(bool sortAscending) : base(sortAscending)
		{ // noop
		}

		public override int Compare(Stack x, Stack y)
		{
			var imgLeft = x.Images;
			var imgRight = y.Images;
			// Stacks without images, and missing first variants below, compare as equal to
			// anything.
			if (imgLeft == null || imgLeft.Count < 1 || imgRight == null || imgRight.Count < 1)
			{
				return 0;
			}

			var coreLeft = imgLeft[0].CoreVariants[0];
			var coreRight = imgRight[0].CoreVariants[0];
			if (coreLeft == null || coreRight == null)
			{
				return 0;
			}

			var result = 0;
			// Descending swaps the operands instead of negating the result.
			if (sortAscending)
			{
				var ctLeft = coreLeft.ColorTagId;
				result = ctLeft.CompareTo(coreRight.ColorTagId);
			}
			else
			{
				result = coreRight.ColorTagId.CompareTo(coreLeft.ColorTagId);
			}

			// Ties fall back to name order, always ascending whatever the chosen direction.
			if (result == 0)
			{
				return SortName.Compare(x, y, ascending: true);
			}

			return result;
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.colorTag; }
		}
	}
}
