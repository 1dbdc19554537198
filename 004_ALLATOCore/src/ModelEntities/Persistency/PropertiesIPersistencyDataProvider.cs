/*
 * Holds the "UUID" property-name constant, matching IPersistencyCollectionData.UUID.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    internal static class PropertiesIPersistencyDataProvider
    {
        #region Public Fields

        public const string UUIDProperty = "UUID";

        #endregion
    }
}
