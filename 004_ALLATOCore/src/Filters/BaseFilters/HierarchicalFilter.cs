/*
 * Declares a filter base whose condition SplitConditions can break into several conditions.
 */
namespace ALLATO.Core.Filters.BaseFilters
{
public abstract class HierarchicalFilter:BaseFilter
{
        public abstract object[] SplitConditions(object argCondition);
 }
}
