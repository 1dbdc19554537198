/*
 * Declares how ImageCollectionProperties objects are saved and deleted; IPersistencyDocument
 * inherits this contract.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using ALLATO.Core.ModelEntities.Internals;

    public interface IImageCollectionPropertiesPersistence
    {
        #region Public Methods and Operators

        void SaveImageCollectionProperties(ImageCollectionProperties argProperties);

        void DeleteImageCollectionProperties(ImageCollectionProperties argProperties);

        #endregion
    }
}
