namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Property names declaration, for IPropertySet interface authentication.
    /// </summary>
    public static class PropertiesIFolderCollection
    {
        /// <summary>
        /// Folder property
        /// </summary>
        public const string FolderProperty = "Folder";

    }
}
