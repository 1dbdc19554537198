/*
 * Single-method abstraction that answers whether a file exists at a given path.
 */
namespace ALLATO.Core.FileLocations;

public interface IFileChecker
{
    bool FileExists(string argFilePath);
}
