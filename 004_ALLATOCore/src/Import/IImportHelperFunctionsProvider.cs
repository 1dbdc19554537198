// Missing part: what the host program hands the import for its own share of the work, written from the callers
// (ImportByCopyProcess, ImageImporter, SessionImportImageProcessor), which hand it on as each of the parts below.
using ALLATO.Core.Import.Image;

namespace ALLATO.Core.Import
{
    /// <summary>
    /// Functions the host program supplies to an import: the naming input (clipboard text, file name,
    /// subfolder of an image), styles and variant defaults of new variants, the overwrite warning and
    /// the auto adjustment of imported images.
    /// </summary>
    public interface IImportHelperFunctionsProvider : IImportNamer, IImportStyleSetter, IImportWarningsHandler, IImportedImageAutoAdjuster
    {
    }
}
