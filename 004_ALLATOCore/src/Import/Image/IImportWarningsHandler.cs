/*
 * Answers an overwrite warning for a path with true or false.
 */
namespace ALLATO.Core.Import.Image;

public interface IImportWarningsHandler
{
    bool OverwriteWarning(string argPath);
}
