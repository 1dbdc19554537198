namespace ALLATO.Core.Filters
{
    /// <summary>
    /// Event data that only identifies which filter category was affected.
    /// </summary>
    public class FilterMetadataCategoryEventArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FilterMetadataCategoryEventArgs" /> class.
        /// </summary>
        /// <param name="category">The category.</param>
        public FilterMetadataCategoryEventArgs(FilterCategoryType category)
        {
            Category = category;
        }

        /// <summary>
        ///     Gets the category.
        /// </summary>
        /// <value>
        ///     The category.
        /// </value>
        public FilterCategoryType Category { get; protected set; }
    }
}
