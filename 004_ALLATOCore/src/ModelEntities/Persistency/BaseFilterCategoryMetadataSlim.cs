using System;
using ALLATO.Core.Filters;
using ALLATO.ModelEntities.Filters;
namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// A category value with its count. DBNull is stored as null so that categories compare equal
    /// with a plain null check.
    /// </summary>
    public class BaseFilterCategoryMetadataSlim
    {
        public FilterCategoryType Category { get; }
        public long Count { get; }
        public object Value { get; }
        public BaseFilterCategoryMetadataSlim(FilterCategoryType argCategory, object argValue, long argCount)
        {
            Category = argCategory;
            Count = argCount;
            if (argValue is DBNull) 
            {
                // this makes our comparison easier if we later want to compare equality of categories
                Value = null;
                return;
            }
            Value = argValue;
        }
    }
}
