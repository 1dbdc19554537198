using System.Collections.Generic;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Interface for handling image deletion messaging events. 
    /// </summary>
    public interface IImageDelectionMessageHandler
    {
        /// <summary>
        /// Asks for confirmation before the specified images are deleted.
        /// </summary>
        /// <param name="images">Images to delete.</param>
        /// <param name="availableOptions">Deletion options available for the specified images.</param>
        /// <param name="token">Optional token to pass to the underlying collection while the operation is in flight.</param>
        /// <param name="silentModeOptions">Returned silent mode options (automatically handling the same messages next time)
        /// when choosen by the message handler.</param>
        /// <returns>Selected deletion option or <see cref="ImageDeletionOptions.None"/> to abort.</returns>
        /// <remarks>It's dangerous to add params here since inheritors may receive this object 
        /// as a reference to the actual interface, which will not match the inheritor's method signature.</remarks>
        ImageDeletionOptions ConfirmImagesDeletion(IEnumerable<IImage> images, ImageDeletionOptions availableOptions, object token, out SilentModeOptions silentModeOptions);

        /// <summary>
        /// Called when the deletion of images has failed.
        /// </summary>
        /// <param name="imagesThatFailed">Images that failed to be deleted.</param>
        /// <param name="optionUsed">Option that was used to delete images.</param>
        /// <param name="token">Token (if any) used when operation was invoked.</param>
        /// <remarks>
        /// It's dangerous to add params here since inheritors may receive this object 
        /// as a reference to the actual interface, which will not match the inheritor's method signature.
        /// </remarks>
        void ImagesDeletionFailed(IEnumerable<IImage> imagesThatFailed, ImageDeletionOptions optionUsed, object token);

        /// <summary>
        /// Returns true if the client wishes to change the content of the selection before the confirmation message is displayed.
        /// If this property returns true, the selection will be changed to only contain affected variants before the confirmation 
        /// message is invoked.  This can be used to provide a more informative confirmation message.
        /// </summary>
        bool ChangeSelectionBeforeConfirmationToAffectedItems { get; }
    }
}
