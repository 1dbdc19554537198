namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Property names declaration, for IPropertySet interface authentication.
    /// </summary>
    public static class PropertiesIBriviVelDocument
    {

        /// <summary>
        /// Name property
        /// </summary>
        public const string NameProperty = "Name";

        /// <summary>
        /// Path property
        /// </summary>
        public const string PathProperty = "Path";

        /// <summary>
        /// Folder path property
        /// </summary>
        public const string FolderPathProperty = "FolderPath";

        /// <summary>
        /// Served collection property
        /// </summary>
        public const string ServedCollectionProperty = "ServedCollection";

        /// <summary>
        /// Output counter property
        /// </summary>
        public const string OutputCounterProperty = "OutputCounter";

        /// <summary>
        /// Output counter increment property
        /// </summary>
        public const string OutputCounterIncrementProperty = "OutputCounterIncrement";

        /// <summary>
        /// Collections loaded property
        /// </summary>
        public const string CollectionsLoadedProperty = "CollectionsLoaded";

        /// <summary>
        /// Barcode property
        /// </summary>
        public const string BarcodePropertyName = "Barcode";

        /// <summary>
        /// Guide settings property
        /// </summary>
        public const string GuidesSettingsProperty = "GuidesSettings";


    }
}
