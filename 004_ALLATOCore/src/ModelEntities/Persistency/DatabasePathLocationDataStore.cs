namespace ALLATO.Core.ModelEntities.Persistency
{
	using System.Collections.Concurrent;
	using System.Linq;

    using ALLATO.Core.Interfaces;

    /// <summary>
    /// This store is used to avoid access to the database for every PathLocationEntry that needs to be read.
    /// It is thread safe and requires the database to be read on a single thread to be populated
    /// </summary>
    public class DatabasePathLocationDataStore
	{
		private readonly ILocationStoreUpdaterNeededForDatabasePathLocationDataStore m_locationStoreUpdater;
		private readonly string m_documentFolderPath;
		/// <summary>
		/// A concurrent bag allows lookups from several threads, but it keeps no key index, so
		/// every lookup scans all entries.
		/// </summary>
		private readonly ConcurrentBag<PathLocationEntry> m_locations = new ConcurrentBag<PathLocationEntry>();

		#region Properties

		/// <summary>
		/// Gets the locations.
		/// </summary>
		public ConcurrentBag<PathLocationEntry> Locations => m_locations;

		#endregion

		#region Methods

		/// <summary>
		/// Creates the specified argument database version.
		/// </summary>
		/// <param name="argLocationStoreUpdater">The argument database version.</param>
		/// <param name="argDocumentFolderPath">The argument document folder path.</param>
		/// <returns>Returns a populated store</returns>
		public static DatabasePathLocationDataStore Create(ILocationStoreUpdaterNeededForDatabasePathLocationDataStore argLocationStoreUpdater, string argDocumentFolderPath)
		{
			// The constructor is private, so this factory is the only way to get a store and it
			// always comes back already populated.
			var returnValue = new DatabasePathLocationDataStore(argLocationStoreUpdater, argDocumentFolderPath);

			// The locations are read once, on the calling thread, before the store is handed to
			// anyone else.
			var databasePathsLocations = argLocationStoreUpdater.GetPathLocations(argDocumentFolderPath);
			foreach (var l in databasePathsLocations)
			{
				returnValue.m_locations.Add(l);
			}

			return returnValue;
		}

		private DatabasePathLocationDataStore(ILocationStoreUpdaterNeededForDatabasePathLocationDataStore argLocationStoreUpdater, string argDocumentFolderPath)
		{
			m_documentFolderPath = argDocumentFolderPath;
			m_locationStoreUpdater = argLocationStoreUpdater;
		}

		/// <summary>
		/// Returns Locations based on the ID
		/// </summary>
		/// <param name="argDatabaseId">Database ID</param>
		/// <returns>Result</returns>
		public PathLocationEntry FromID(long argDatabaseId)
		{
			// Returns null when no entry has this PK; if several entries share a PK, whichever one
			// the bag yields first is returned.
			return m_locations.FirstOrDefault(p => p.PK == argDatabaseId);
		}

		/// <summary>
		/// Returns an entry based on a CrossPlatformPath
		/// </summary>
		/// <param name="argCpp">CrossPlatformPath</param>
		/// <returns>Result</returns>
		public PathLocationEntry FromCrossPlatformPath(CrossPlatformPath argCpp)
		{
			// Matching relies on CrossPlatformPath.Equals and returns null when no entry matches.
			return m_locations.FirstOrDefault(p => p.CrossPlatformPath.Equals(argCpp));
		}

		/// <summary>
		/// Adds new location to the database is an existing location cannot be found
		/// </summary>
		/// <param name="argCpp">CrossPlatformPath</param>
		/// <returns>Result</returns>
		public long AddNew(CrossPlatformPath argCpp)
		{

			// The store passes itself to the updater, so any change to the cached locations
			// happens inside the updater, not here.
			return m_locationStoreUpdater.InsertNewPathLocation(argCpp, this, m_documentFolderPath);
		}

		#endregion
	}
}
