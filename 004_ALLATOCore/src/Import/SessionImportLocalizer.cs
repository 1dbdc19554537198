/*
 * Holds the display names used for session groups and folders. Each name falls back to its English
 * constant when the given text is null, empty or whitespace.
 */
namespace ALLATO.Core.Import
{
    public struct SessionImportLocalizer
    {
        public const string DefaultSessionFoldersGroup = "Session Folders";

        public const string DefaultSessionFavoritesGroup = "Favorites";

        public const string DefaultSessionAlbumsGroup = "Albums";

        public const string DefaultCaptureFolderName = "Capture";

        public const string DefaultOutputFolderName = "Output";

        public const string DefaultSelectsFolderName = "Selects";

        public const string DefaultTrashFolderName = "Trash";

        public readonly string SessionFoldersGroup;

        public readonly string SessionFavoritesGroup;

        public readonly string SessionAlbumsGroup;

        public readonly string CaptureFolderName;

        public readonly string OutputFolderName;

        public readonly string SelectsFolderName;

        public readonly string TrashFolderName;

        /// <summary>
        /// Only the constructor sets this to true, so a default struct, whose names are all null,
        /// reports false and can be told apart from a configured one.
        /// </summary>
        public readonly bool IsValid;

        public SessionImportLocalizer(string sessionFolders, string favorites, string albums, string captureFolder, string outputFolder, string selectsFolder, string trashFolder)
        {
            // For example, "  " becomes "Session Folders", while any non-blank text is kept as
            // given.
            SessionFoldersGroup = (string.IsNullOrWhiteSpace(sessionFolders) ? "Session Folders" : sessionFolders);
            SessionFavoritesGroup = (string.IsNullOrWhiteSpace(favorites) ? "Favorites" : favorites);
            SessionAlbumsGroup = (string.IsNullOrWhiteSpace(albums) ? "Albums" : albums);
            CaptureFolderName = (string.IsNullOrWhiteSpace(captureFolder) ? "Capture" : captureFolder);
            OutputFolderName = (string.IsNullOrWhiteSpace(outputFolder) ? "Output" : outputFolder);
            SelectsFolderName = (string.IsNullOrWhiteSpace(selectsFolder) ? "Selects" : selectsFolder);
            TrashFolderName = (string.IsNullOrWhiteSpace(trashFolder) ? "Trash" : trashFolder);
            IsValid = true;
        }
    }
}
