/*
 * Produces the file name and subfolder path for an imported image, plus the clipboard text that
 * both take as a naming input.
 */
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.Import;

public interface IImportNamer
{
    string RetrieveNameForImportImage(string argDestinationPath,
        IImage argSourceVariant, string argClipboardData);

    string RetrieveSubfolderPathForImportImage(IImage argSourceVariant,
        string argClipboardData);

    string RetrieveClipBoardDataForNamingToken();
}
