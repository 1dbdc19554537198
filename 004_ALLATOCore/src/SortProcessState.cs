/*
 * Orders stacks by whether the first core variant of the first image has a process history. Ties
 * are broken by ascending name order.
 */
using ALLATO.Core.ModelEntities.Internals;

namespace ALLATO.Core
{
	internal class SortProcessState : SortBase
	{
		public SortProcessState(bool sortAscending) : base(sortAscending)
		{ // noop
		}

		public override int Compare(Stack x, Stack y)
		{
			var imgLeft = x.Images;
			var imgRight = y.Images;
			// Stacks with no images, or with a null first variant, compare as equal.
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

			var processedLeft = coreLeft.HasProcessHistory;
			var processedRight = coreRight.HasProcessHistory;

			var result = 0;
			// A bool's CompareTo puts false before true, so ascending lists unprocessed stacks
			// first. Descending swaps the operands.
			if (sortAscending)
			{
				result = processedLeft.CompareTo(processedRight);
			}
			else
			{
				result = processedRight.CompareTo(processedLeft);
			}

			if (result == 0)
			{
				return SortName.Compare(x, y, ascending: true);
			}

			return result;
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.processState; }
		}
	}
}
