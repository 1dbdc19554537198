
/*
 * Pairs a queued query with the image data fetched for it.
 */
namespace ALLATO.Core.ModelEntities.Persistency.CollectionLoaderHelper
{
    internal class DatabaseLoaderJob
    {
        public DatabaseLoader.QueryData Query;

        public DatabaseImageData QueryResult;
    }
}
