/*
 * Orders stacks by their manual sort index, where -1 marks a stack with no placement.
 */
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;

namespace ALLATO.Core
{
    internal class SortManual : SortBase
    {
        public SortManual(bool sortAscending) : base(sortAscending)
        { // noop
        }

        public override SortedOrder SortedOrder
        {
            get { return SortedOrder.manual; }
        }

        public override int Compare(Stack x, Stack y)
        {
            var result = 0;
            long leftCompareValue = x.ManualSortIndex;
            long rightCompareValue = y.ManualSortIndex;

            // Unplaced stacks always go after placed ones in either direction. If both are
            // unplaced, name order decides, always ascending.
            if (leftCompareValue == -1 || rightCompareValue == -1)
            {
                if (leftCompareValue == rightCompareValue)
                {
                    //If the values are equal then sort by name.
                    return SortName.Compare(x, y, true);
                }
                
                // For example, left 5 and right -1 gives -1, so left comes first.
                return leftCompareValue != -1 ? -1 : 1;
            }

            // Two placed stacks with equal indexes return 0, with no name fallback.
            result = leftCompareValue.CompareTo(rightCompareValue);
            
            return Ascending ? result : -result;
        }
    }
}
