using System.Collections.Generic;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;
using ALLATO.FileSystem;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Media collection defining a file system location.
    /// </summary>
    public interface ILocationBasedCollection : 
        ICollection,
        ISimpleCollection,
        IEditableObservablePathProvider
    {
        /// <summary>
        /// True if all the given images can be moved inside this collection, file system location.
        /// </summary>
        /// <param name="images">Images that will be directly moved into the collection file system directory. Other side-cars can be moved as well but not directly specified.</param>
        /// <returns>True if images are all moveable</returns>
        bool CanMoveAllImagesInside(IEnumerable<IImage> images);

        /// <summary>
        /// True if any of the given images can be moved inside this collection, file system location.
        /// </summary>
        /// <param name="images">Images that will be directly moved into the collection file system directory. Other side-cars can be moved as well but not directly specified.</param>
        /// <returns>True if any of the given images is moveable</returns>
        bool CanMoveAnyImagesInside(IEnumerable<IImage> images);

        /// <summary>
        /// Moves the images and sidecar files of the images, dealing with associated UI.
        /// </summary>
        /// <param name="images">Images to be moved inside the collection</param>
        /// <param name="argSilentMode">Silent mode to be used during move</param>
        void MoveImagesInside([NotNull]IEnumerable<IImage> images, SilentModeOptions argSilentMode = SilentModeOptions.None);

        /// <summary>
        /// Gets all the image file names of all the images referenced in the database at this current location.
        /// </summary>
        /// <returns>All images file names belonging to the current location.</returns>
        IEnumerable<string> GetImageFileNamesFromDatabase();
    }
}
