/*
 * Sorts stacks by the exposure date metadata value, comparing it as a string.
 */
namespace ALLATO.Core
{
	internal class SortDate : MetaSort
	{
		public SortDate(bool sortAscending)
			: base(sortAscending, numericCompare: false)
		{ // noop
		}


		protected override string MetaKey
		{
			get { return "IB_S_EXP_DATE"; }
		}

		public override SortedOrder SortedOrder
		{
			get { return SortedOrder.date; }
		}
	}
}
