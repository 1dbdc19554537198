/*
 * Declares a StringFilter subtype that adds no members of its own.
 */
using ALLATO.Core.Keyword;

namespace ALLATO.Core.Filters.BaseFilters
{
    internal class KeywordsFilter : StringFilter
    {
    }
}
