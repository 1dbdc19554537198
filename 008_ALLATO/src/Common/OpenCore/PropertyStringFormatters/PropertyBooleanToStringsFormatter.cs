namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    /// <summary>
    /// Class to format true / false strings from OpenCore.GetStringValueFor[Tag] into custom strings
    /// </summary>
    public class PropertyBooleanToStringsFormatter : IPropertyFormatter
    {
        private string falseString;
        private string trueString;

        /// <summary>
        /// Constructs object with the strings to use instead of true / false OC strings
        /// </summary>
        /// <param name="falseString"></param>
        /// <param name="trueString"></param>
        public PropertyBooleanToStringsFormatter(string falseString, string trueString)
        {
            this.falseString = falseString;
            this.trueString = trueString;
        }

        /// <inheritDoc/>
        public virtual string Format(string stringValue, object orgValue)
        {
            // Matching is case-insensitive, so "True" and "TRUE" map too; any other text passes
            // through. A null stringValue throws here, as there is no guard.
            switch (stringValue.ToLowerInvariant())
            {
                case "false":
                    return falseString;
                case "true":
                    return trueString;
                default:
                    return stringValue;
            }
        }
    }
}
