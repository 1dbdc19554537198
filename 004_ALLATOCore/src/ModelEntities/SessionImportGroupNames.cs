/*
 * Holds the three group names used when a session is imported. Any name passed in as null, empty
 * or whitespace is replaced by its default.
 */
namespace ALLATO.Core.ModelEntities
{
	public class SessionImportGroupNames
	{
		public const string DefaultSessionFoldersGroup = "Session Folders";
		public const string DefaultSessionFavoritesGroup = "Favorites";
		public const string DefaultSessionAlbumsGroup = "Albums";
		public readonly string SessionFoldersGroup;
		public readonly string SessionFavoritesGroup;
		public readonly string SessionAlbumsGroup;

		/// <summary>
		/// For example, ("  ", null, "Trips") yields "Session Folders", "Favorites" and "Trips".
		/// </summary>
		public SessionImportGroupNames(string sessionFolders, string favorites, string albums)
		{
			SessionFoldersGroup =
				string.IsNullOrWhiteSpace(sessionFolders) ? DefaultSessionFoldersGroup : sessionFolders;
			SessionFavoritesGroup =
				string.IsNullOrWhiteSpace(favorites) ? DefaultSessionFavoritesGroup : favorites;
			SessionAlbumsGroup =
				string.IsNullOrWhiteSpace(albums) ? DefaultSessionAlbumsGroup : albums;
		}
	}
}
