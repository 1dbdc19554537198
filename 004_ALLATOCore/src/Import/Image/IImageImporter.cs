/*
 * Imports one source file under a destination name and subpath, returning a flag result.
 */
namespace ALLATO.Core.Import.Image;

internal interface IImageImporter
{
    Statistics.ImportImageResult ImportImage(string argSourceFilePath, string argDestName, string argDestSubPath);
}
