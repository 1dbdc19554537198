namespace ALLATO.Core.Filters
{
    /// <summary>
    ///     Event args for the case of adding a new information field.
    /// </summary>
    public class FilterMetadataFieldEventArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FilterMetadataFieldEventArgs" /> class.
        /// </summary>
        /// <param name="argOrigin">The arg origin.</param>
        /// <param name="argField">The arg field.</param>
        public FilterMetadataFieldEventArgs(BaseFilterCategoryMetadata argOrigin, BaseFilterFieldMetadata argField)
        {
            // The category is not stored separately but read from the origin each time it is
            // requested.
            Origin = argOrigin;
            FieldMetadata = argField;
        }

        /// <summary>
        ///     Gets the category.
        /// </summary>
        /// <value>
        ///     The category.
        /// </value>
        public FilterCategoryType Category => Origin.CategoryType;

        public BaseFilterFieldMetadata FieldMetadata { get; }

        public BaseFilterCategoryMetadata Origin { get; }
    }
}
