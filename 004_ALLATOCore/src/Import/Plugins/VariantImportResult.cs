/*
 * Outcome of importing one variant, including an incompatible file type.
 */
namespace ALLATO.Core.Import.Plugins;

public enum VariantImportResult
{
    Success,
    PartialSuccess,
    Failure,
    IncompatibleFileType
}
