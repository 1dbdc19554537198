namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    /// <summary>
    /// Formatter doing nothing but deliver the input unformatted - to be used with OpenCore.GetStringValueFor() method
    /// </summary>
    public class PropertyStringFormatter : IPropertyFormatter
    {
        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            // Identity formatter for properties that need no conversion.
            return stringValue;
        }
    }
}
