/*
 * Contract for formatting a property string, given its original value as well.
 */
namespace ALLATO.Common.OpenCore.PropertyStringFormatters
{
    public interface IPropertyFormatter
    {
        string Format(string stringValue, object orgValue);
    }
}
