/*
 * Lists the comparison operators a filter can apply, from equality and ordering through text
 * matching, ranges and dates to the presentational and in-the-last variants, ending with DEFAULT.
 * Members have no explicit values, so they run from 0 for eOpEquals to 22 for DEFAULT. Each alias
 * below takes the number of the member it names, and inserting a member renumbers every one after
 * it.
 */
using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
namespace ALLATO.Core.Filters {
    public enum FilterAttributeType {
        /// <summary>
        /// Being 0, eOpEquals is also what default(FilterAttributeType) and any unset field of this
        /// type hold.
        /// </summary>
        eOpEquals,
        eOpNotEqual,
        eOpGreaterOrEqual,
        eOpSmallerOrEqual,
        eOpSmaller,
        eOpGreater,
        eOpContains,
        eOpContainsAll,
        eOpDoesNotContain,
        eOpStartsWith,
        eOpEndsWith,
        eOpInRange,
        eOpIsTrue,
        eOpIsNot,
        eOpIsAfter,
        eOpIsBefore,
        eOpLike,
        eOpNotLike,
        /// <summary>
        /// The presentational equality operators: each filter and the SQL and label code name them
        /// beside the plain ones (e.g. a rating equal to 0 also finds unrated images).
        /// </summary>
        EqualToPresentational,
        NotEqualToPresentational,
        InTheLast,
        NotInTheLast,
        /// <summary>
        /// Asks for the filter's own first supported operator.
        /// </summary>
        DEFAULT,

        // The names the filters, the SQL generators and the label code give the operators above.
        EqualTo = eOpEquals, Equal = eOpEquals, Equals = eOpEquals, IsEqualTo = eOpEquals, IsMatch = eOpEquals, Date = eOpEquals,
        /// <summary>
        /// Aliases add no new values: NotEqualTo, IsNotOn and the rest on this line all equal 1, so
        /// Enum.ToString on such a value may return any of its names, not necessarily the one the
        /// caller wrote.
        /// </summary>
        NotEqualTo = eOpNotEqual, NotEqual = eOpNotEqual, DoesNotEqual = eOpNotEqual, IsNotEqualTo = eOpNotEqual, IsDifferent = eOpNotEqual, Unequal = eOpNotEqual, IsNotOn = eOpNotEqual,
        GreaterThanOrEqual = eOpGreaterOrEqual, GreaterThanOrEqualTo = eOpGreaterOrEqual, IsAtLeast = eOpGreaterOrEqual,
        LessThanOrEqual = eOpSmallerOrEqual, LessThanOrEqualTo = eOpSmallerOrEqual, IsNoMoreThan = eOpSmallerOrEqual,
        LessThan = eOpSmaller, IsLessThan = eOpSmaller,
        GreaterThan = eOpGreater, IsGreaterThan = eOpGreater,
        Contains = eOpContains, Includes = eOpContains,
        ContainsAll = eOpContainsAll, Include = eOpContainsAll,
        DoesNotContain = eOpDoesNotContain, DoesnotContain = eOpDoesNotContain, DoesNotContains = eOpDoesNotContain, NotContains = eOpDoesNotContain, Excludes = eOpDoesNotContain,
        StartsWith = eOpStartsWith, BeginsWith = eOpStartsWith, Begins = eOpStartsWith,
        EndsWith = eOpEndsWith, Ends = eOpEndsWith,
        InRange = eOpInRange,
        IsTrue = eOpIsTrue,
        IsFalse = eOpIsNot,
        IsAfter = eOpIsAfter, LaterThan = eOpIsAfter, After = eOpIsAfter,
        IsBefore = eOpIsBefore, EarlierThan = eOpIsBefore, Before = eOpIsBefore,
        /// <summary>
        /// Is, IsNull, HasNone and the other names through LikeRegex all equal 18, and IsNot
        /// through DoesNotLikeRegex all equal 19. A switch may list only one name per value, since
        /// two aliases of one value are duplicate case labels.
        /// </summary>
        Is = EqualToPresentational, IsNull = EqualToPresentational, HasNone = EqualToPresentational, IncludeIgnoreCase = EqualToPresentational,
        ContainsDate = EqualToPresentational, IsLock = EqualToPresentational, LikeRegex = EqualToPresentational,
        IsNot = NotEqualToPresentational, IsNotNull = NotEqualToPresentational, HasAny = NotEqualToPresentational, ExcludeIgnoreCase = NotEqualToPresentational,
        ContainsNotEqualTo = NotEqualToPresentational, IsLockInverse = NotEqualToPresentational, DoesNotLikeRegex = NotEqualToPresentational
    }
}
