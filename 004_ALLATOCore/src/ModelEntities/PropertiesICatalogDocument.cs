namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Property names declaration, for IPropertySet interface authentication.
    /// </summary>
    public static class PropertiesICatalogDocument
    {
        /// <summary>
        /// Trash collection
        /// </summary>
        public const string TrashCollectionProperty = "TrashCollection";

        /// <summary>
        /// All images collection
        /// </summary>
        public const string AllImagesCollectionProperty = "AllImagescollection";

        /// <summary>
        /// Recent imports collection
        /// </summary>
        public const string RecentImportsCollectionProperty = "RecetImportsCollection";

        /// <summary>
        /// Recent captures collection
        /// </summary>
        public const string RecentCapturesCollectionProperty = "RecentCapturesCollection";

        /// <summary>
        /// Generate full catalog referenced folder collection tree property name
        /// </summary>
        public const string GenerateFullCatalogReferencedFolderCollectionsTreeProperty = "GenerateFullCatalogReferencedFolderCollectionsTree";
    }
}
