using System;
using System.Collections.Generic;

namespace GARTARO.DataCore
{
	/// <summary>
	/// The collections and standard locations of a session database, read once when the content is made.
	/// </summary>
	public interface IBriviVelSessionContent : IDisposable
	{
		IEnumerable<ISessionFavorite> Favorites { get; }

		IEnumerable<ISessionFolder> SessionFolders { get; }

		IEnumerable<ISessionSmartAlbum> SmartAlbums { get; }

		IEnumerable<ISessionAlbum> Albums { get; }

		ISessionStandardLocations Locations { get; }
	}
}
