/*
 * How the folder is opened for import: silently, with notifications, or before import.
 */
namespace ALLATO.Core.Import;

public enum ImportOpenFolderBehaviour
{
    Silent,
    SilentWithNotifications,
    OpenBeforeImport
}
