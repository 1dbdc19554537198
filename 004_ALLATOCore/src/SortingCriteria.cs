using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    /// <summary>
    /// Immutable pair of sort key and direction; instances are created only through
    /// CreateSortingCriteria.
    /// </summary>
    public class SortingCriteria
    {
        public readonly SortedOrder SortBy;
        public readonly bool Ascending;

        /// <summary>
        /// Creates a <see cref="SortingCriteria"/> for the given options.
        /// </summary>
        /// <param name="argSortOrder">Order, in which pictures should be sorted</param>
        /// <param name="argAscending">Whether pictures should be sorted ascending or descending</param>
        public static SortingCriteria CreateSortingCriteria(
            [NotNull] SortedOrder argSortOrder,
            [NotNull] bool argAscending)
        {
            return new SortingCriteria(argSortOrder, argAscending);
        }

        private SortingCriteria(
            [NotNull] SortedOrder argSortOrder,
            [NotNull] bool argReverted)
        {
            this.SortBy = argSortOrder;
            // The parameter is named argReverted but is stored as Ascending, so true means
            // ascending order.
            this.Ascending = argReverted;
        }
    }
}
