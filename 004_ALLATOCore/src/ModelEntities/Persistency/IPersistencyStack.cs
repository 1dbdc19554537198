/*
 * Adds persistence to an image stack: a dirty flag, a way to replace its database id, its image
 * and its database data.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.ComponentModel;
    using GARTARO.ResharperAnnotations;

    public interface IPersistencyStack : IImagesStack, INotifyPropertyChanged
    {
        #region Public Properties

        bool IsDirty { get; set; }
        #endregion

        void UpdateDatabaseId(long newId);

        IPersistencyImage Image { get; }

        /// <summary>
        /// Annotated NotNull, so callers may read it without a null check.
        /// </summary>
        [NotNull]
        IStackDatabaseData DatabaseData { get; }
    }
}
