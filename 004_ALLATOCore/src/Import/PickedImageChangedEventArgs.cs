/*
 * Event data carrying the updated image when the picked image changes; the image may be null.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import
{
    public class PickedImageChangedEventArgs : System.EventArgs
    {
        public PickedImageChangedEventArgs([CanBeNull] IImage argUpdatedImage)
        {
            UpdatedImage = argUpdatedImage;
        }

        [CanBeNull]
        public IImage UpdatedImage { get; }
    }
}
