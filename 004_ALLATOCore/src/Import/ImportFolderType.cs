/*
 * Kind of folder an import targets: regular, capture, session or selected.
 */
namespace ALLATO.Core.Import;

public enum ImportFolderType
{
    RegularFolder,
    CaptureFolder,
    SessionFolder,
    SelectedFolder
}
