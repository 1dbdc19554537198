namespace ALLATO.Core.Import
{
    /// <summary>
    /// Imported files can have their full-size proxies adjusted, so that, for example, tone mapping or magic can be used. This interface covers that functionality
    /// </summary>
    public interface IImportedImageAutoAdjuster
    {
        /// <summary>
        /// Auto adjusts the bitmap given as argument
        /// </summary>
        /// <param name="argImageFullPath">Full path of image to be polished... somehow</param>
        /// <param name="argSettings">Settings to adjust the proxy</param>
        void AutoAdjustOnProxyReady(string argImageFullPath, AutoAdjustSettingsBase argSettings);
    }
}
