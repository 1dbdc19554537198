/*
 * Bundles an ImageCoreImage with a proxy path string; the constructor only stores both.
 */
namespace ALLATO.Common.ImageCore
{
    public struct SourceSettings
    {
        public ImageCoreImage Image;
        public string ProxyPath;

        public SourceSettings(ImageCoreImage image, string proxyPath)
        {
            this.Image = image;
            this.ProxyPath = proxyPath;
        }
    }
}
