using ALLATO.Core;

namespace ALLATO.ModelEntities
{
    /// <summary>
    /// A property set that also reports each change with the old and the new value.
    /// </summary>
    public interface IPropertySetWithOldNewChangeNotification : IPropertySet, INotifyPropertyChangedWithOldNewChangeNotification
    {
    }
}
