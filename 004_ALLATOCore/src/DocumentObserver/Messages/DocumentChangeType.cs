/*
 * Document changes reported by observer messages: the name, or one of three folders.
 */
namespace ALLATO.Core.DocumentObserver.Messages;

public enum DocumentChangeType
{
    Name,
    CaptureFolderChanged,
    SelectsFolderChanged,
    OutputFolderChanged
}
