namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// IPropertySet contracts
    /// </summary>
    public static class PropertiesIStacksProvider
    {
        /// <summary>
        /// Specific property name for Stacks list
        /// </summary>
        public const string StacksProperty = "Stacks";
    }
}
