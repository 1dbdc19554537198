/*
 * Carries the seven folder and group names used when importing a session. Each name is either the
 * caller's text or an English fallback constant. A default-initialized instance has every name
 * null and IsValid false, so IsValid separates a constructed value from
 * default(SessionImportLocalizer).
 */
namespace ALLATO.Core.ModelEntities
{
  /// <summary>
  /// Helper struct to pass localized names used when importing a session
  /// </summary>
  public struct SessionImportLocalizer
  {
    /// <summary>
    /// Fallback names, used whenever the matching constructor argument is null, empty or whitespace
    /// only.
    /// </summary>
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
    /// Set only by the constructor; the default struct value leaves it false.
    /// </summary>
    public readonly bool IsValid;

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionImportLocalizer"/> struct.
    /// </summary>
    /// <param name="sessionFolders"></param>
    /// <param name="favorites"></param>
    /// <param name="albums"></param>
    /// <param name="captureFolder"></param>
    /// <param name="outputFolder"></param>
    /// <param name="selectsFolder"></param>
    /// <param name="trashFolder"></param>
    public SessionImportLocalizer(string sessionFolders, string favorites, string albums, string captureFolder, string outputFolder, string selectsFolder, string trashFolder)
    {
      // Each argument is tested separately with IsNullOrWhiteSpace. For example, "  " becomes
      // "Session Folders", while "My Folders" is kept exactly, untrimmed.
      SessionFoldersGroup = string.IsNullOrWhiteSpace(sessionFolders) ? DefaultSessionFoldersGroup : sessionFolders;
      SessionFavoritesGroup = string.IsNullOrWhiteSpace(favorites) ? DefaultSessionFavoritesGroup : favorites;
      SessionAlbumsGroup = string.IsNullOrWhiteSpace(albums) ? DefaultSessionAlbumsGroup : albums;
      CaptureFolderName = string.IsNullOrWhiteSpace(captureFolder) ? DefaultCaptureFolderName : captureFolder;
      OutputFolderName = string.IsNullOrWhiteSpace(outputFolder) ? DefaultOutputFolderName : outputFolder;
      SelectsFolderName = string.IsNullOrWhiteSpace(selectsFolder) ? DefaultSelectsFolderName : selectsFolder;
      TrashFolderName = string.IsNullOrWhiteSpace(trashFolder) ? DefaultTrashFolderName : trashFolder;


      // Set unconditionally, because every name field has been filled by this point, either from
      // an argument or from its default.
      IsValid = true;
    }
  }
}
