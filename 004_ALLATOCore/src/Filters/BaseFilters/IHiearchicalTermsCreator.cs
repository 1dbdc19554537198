/*
 * Internal contract that turns a condition string into an array of hierarchical terms.
 */
using System;

namespace ALLATO.Core.Filters.BaseFilters;

internal interface IHiearchicalTermsCreator
{
    String[] MakeHierarchicalTerms(string argCondition);
}
