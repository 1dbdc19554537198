namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Property names declaration, for IPropertySet interface authentication.
    /// </summary>
    public static class PropertiesICatalogFolderCollection
    {
        /// <summary>
        /// Informational path property
        /// </summary>
        public const string InformationalPathProperty = "InformationalPath";

        /// <summary>
        /// Exists property
        /// </summary>
        public const string ExistsProperty = "Exists";

        /// <summary>
        /// Added by user property
        /// </summary>
        public const string AddedByUserProperty = "AddedByUser";

    }
}
