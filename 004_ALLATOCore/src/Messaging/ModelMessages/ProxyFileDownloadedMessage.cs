/*
 * Immutable message carrying the image whose proxy file was downloaded.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class ProxyFileDownloadedMessage
    {
        public ProxyFileDownloadedMessage(IImage argImage)
        {
            Image = argImage;
        }

        public IImage Image { get; }
    }
}
