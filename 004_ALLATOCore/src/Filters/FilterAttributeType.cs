using ALLATO.Common;
using ALLATO.Core.Database;
using ALLATO.Framework;
namespace ALLATO.Core.Filters {
    /// <summary>
    /// Operators are positional; inserting a member in the middle shifts the numeric value of every
    /// later operator.
    /// </summary>
    public enum FilterAttributeType {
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
        eOpNotLike
    }
}
