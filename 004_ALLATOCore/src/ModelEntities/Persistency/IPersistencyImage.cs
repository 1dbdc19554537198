/*
 * Extends the image contracts with persistence members: a metadata id, location data, a
 * classification mask and a hash-update callback. A persisted image also raises an event when its
 * database id changes, and can be marked as written to the database.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using ALLATO.Framework;
    using ALLATO.ModelEntities.FeatureSpecific;
    using GARTARO.ResharperAnnotations;
using ALLATO.Core.Import;

    /// <summary>
    /// Receives the image whose id changed, plus its old and new database ids.
    /// </summary>
    public delegate void ImageDatabaseIdChangedHandler(IPersistencyImage sender, long oldDatabaseId, long newDatabeseId);

    public interface IPersistencyImage : IImage,
        ICoreImage, IDisposableEx
    {
        #region Public Properties

        bool OnUpdateHashesForImage(IDuplicatesCheckerDBModel argImage);

        long MetaDataId { get; set; }

        ALLATO.Core.ModelEntities.Internals.Document.ILocationIdentificationData LocationData { get; }

        uint ImageClassificationMask { get; }

        event ImageDatabaseIdChangedHandler DatabaseIdChanged;

        #endregion

        #region Public Methods

        void SetImageIsPersistedToDb();

        #endregion
    }
}
