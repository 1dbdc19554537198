using System;
using System.Collections.Generic;
using System.Linq;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Represents an object capable of handling confirmation of deletion of images requests.
    /// </summary>
    public interface IImageDeletionMessageHandler
    {

        /// <summary>
        /// Ask for the confirmation of images deletion, with the option parameters given.
        /// Operation is synchronous.
        /// </summary>
        /// <param name="images">List of images asked to be deleted</param>
        /// <param name="availableOptions">Options given by the implementor class asking to be confirmed by the user</param>
        /// <param name="token">Identifier of the issuer class</param>
        /// <param name="silentModeOptions">User selected silent options enabled</param>
        /// <returns>Options confirmed for deletion</returns>
        ImageDeletionOptions ConfirmImagesDeletion(IReadOnlyCollection<IImage> images, ImageDeletionOptions availableOptions, object token, out SilentModeOptions silentModeOptions);

        /// <summary>
        /// Notify the existence of some images that failed to be deleted
        /// </summary>
        /// <param name="imagesThatFailed">List of images that failed to be properly deleted</param>
        /// <param name="optionUsed">Deletion options that resulted in failure</param>
        /// <param name="token">Identifier of the issuer class</param>
        void ImagesDeletionFailed(IReadOnlyCollection<IImage> imagesThatFailed, ImageDeletionOptions optionUsed, object token);

               
        /// <summary>
        /// True if the underlying application should request current collection selection state to be reevaluated
        /// after the user confirmation has been made.
        /// </summary>
        bool ChangeSelectionBeforeConfirmationToAffectedItems { get; }

        /// <summary>
        /// Notifies that an image this handler is about deleting is referenced in the current catalog. Must only be used when deleting from project is selected.
        /// </summary>
        void OnCatalogReferencedImageDeleted();
    }

    /// <summary>
    /// Available options for deletion.
    /// </summary>
    [Flags]
    public enum ImageDeletionOptions {
       
        /// <summary>
        /// Flag values, so several options can be combined in one value and tested bit by bit. None
        /// is zero, which a handler can return to confirm nothing.
        /// </summary>
        None = 0,
        /// <summary>
        /// Bit 0 is never assigned; values start at 2, so RemoveReference is 2 and
        /// RemoveOfflineReference is 64, and all six options combined give 126.
        /// </summary>
        RemoveReference = 1 << 1,
        DeleteFromDisk = 1 << 2,
        Trash = 1 << 3,
        RemoveFromCollectionOnly = 1 << 4,
        /// <summary>
        /// Per OnCatalogReferencedImageDeleted, that notification belongs only with requests that
        /// include this option.
        /// </summary>
        RemoveFromProject = 1 << 5,
        RemoveOfflineReference = 1 << 6
    }


}
