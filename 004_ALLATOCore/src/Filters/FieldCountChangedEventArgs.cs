/*
 * Event data carrying a filter field's origin metadata, category, value and count, taken from the
 * constructor arguments; only subclasses can reassign them.
 */
namespace ALLATO.Core.Filters
{
    public class FieldCountChangedEventArgs(BaseFilterFieldMetadata origin, FilterCategoryType category, object? val, long count) : EventArgs
    {
        public object? Value { get; protected set; } = val;
        public FilterCategoryType Category { get; protected set; } = category;
        public long Count { get; protected set; } = count;
        public BaseFilterFieldMetadata Origin { get; protected set; } = origin;
    }
}
