/*
 * Immutable message carrying the core image whose settings were loaded.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class ImageSettingsLoadedMessage
    {
        public ImageSettingsLoadedMessage(ICoreImage argImage)
        {
            Image = argImage;
        }

        public ICoreImage Image { get; }
    }
}
