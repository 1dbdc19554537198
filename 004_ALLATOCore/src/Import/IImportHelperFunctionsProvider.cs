// Missing part: what the host program hands the import for its own share of the work, written from the callers
// (ImportByCopyProcess, ImageImporter, SessionImportImageProcessor).
namespace ALLATO.Core.Import
{
    /// <summary>
    /// Functions the host program supplies to an import: naming input from the clipboard, the
    /// subfolder an image goes to, its variant defaults and the auto adjustment of imported images.
    /// </summary>
    public interface IImportHelperFunctionsProvider
    {
        /// <summary>
        /// Text on the clipboard when the import starts, for the clipboard naming token.
        /// </summary>
        string RetrieveClipBoardDataForNamingToken();

        /// <summary>
        /// The subfolder (relative to the import destination) that the image is copied to.
        /// </summary>
        string RetrieveSubfolderPathForImportImage(IImage argImage, string argClipboardData);

        /// <summary>
        /// Lets the host replace the default adjustments of a new variant.
        /// </summary>
        void OverrideVariantDefaults(ICoreVariant argVariant, IPropertySet argAdjustments);

        /// <summary>
        /// Auto adjusts the imported image at the path once its proxy is ready.
        /// </summary>
        void AutoAdjustOnProxyReady(string argImagePath, AutoAdjustParameters argAutoAdjustSettings);
    }
}
