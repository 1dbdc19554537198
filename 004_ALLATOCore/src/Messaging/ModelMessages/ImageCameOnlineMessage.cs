/*
 * Immutable message carrying the image that came online.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class ImageCameOnlineMessage
    {
        public ImageCameOnlineMessage(IImage argImage)
        {
            Image = argImage;
        }

        public IImage Image { get; }
    }
}
