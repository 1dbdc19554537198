/*
 * Abstract class that inherits the shared collection property-name constant and adds none.
 */
namespace ALLATO.Core.ModelEntities
{
    public abstract class PropertiesISmartCollection : PropertiesICollection
    {
    }
}
