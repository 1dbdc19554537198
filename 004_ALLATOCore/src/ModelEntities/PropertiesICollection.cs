/*
 * Holds the FilteredResultSet property-name constant that the album, project and smart collection
 * classes inherit.
 */
namespace ALLATO.Core.ModelEntities
{
    public abstract class PropertiesICollection
    {
        public const string FilteredResultSetProperty = "FilteredResultSet";
    }
}
