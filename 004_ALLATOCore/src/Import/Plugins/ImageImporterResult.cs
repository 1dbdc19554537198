/*
 * Outcome of importing one image; Ok is zero, the default value.
 */
namespace ALLATO.Core.Import.Plugins;

public enum ImageImporterResult
{
    Ok,
    InvalidTargetDocumentType,
    IncompatibleFileType,
    ImageTrashed,
    UnknownError
}
