/*
 * Orders stacks by the file length of each stack's first image. Ties are broken by ascending name
 * order.
 */
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;

namespace ALLATO.Core
{
	internal class SortSize : SortBase
	{
		public SortSize(bool sortAscending) : base(sortAscending)
		{ // noop
		}

		public override int Compare(Stack x, Stack y)
		{
			var result = 0;
			// For example, 1024 against 2048 gives a negative result ascending, so the smaller
			// file comes first. Descending swaps the operands.
			if (sortAscending)
			{
				var fsLeft = x.Images[0].ImageFileNode.Length;
				result = fsLeft.CompareTo(y.Images[0].ImageFileNode.Length);
			}
			else
			{
				result = y.Images[0].ImageFileNode.Length.CompareTo(x.Images[0].ImageFileNode.Length);
			}

			if (result == 0)
			{
				return SortName.Compare(x, y, ascending: true);
			}

			return result;
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.size; }
		}
	}
}
