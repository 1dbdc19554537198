namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    /// <summary>
    /// Formats a property value given as the engine's text.
    /// </summary>
    public interface IPropertyStringFormatter
    {
        string Format(string argStringValue);
    }

    /// <summary>
    /// Formats a property value given as its typed value.
    /// </summary>
    public interface IPropertyObjectFormatter
    {
        string Format(object argOrgValue);
    }
}
