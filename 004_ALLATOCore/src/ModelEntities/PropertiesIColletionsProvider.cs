namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Property identifiers contract
    /// </summary>
    public static class PropertiesIColletionsProvider
    {
        /// <summary>
        /// Collections property
        /// </summary>
        public const string CollectionsProperty = "Collections";
    }
}
