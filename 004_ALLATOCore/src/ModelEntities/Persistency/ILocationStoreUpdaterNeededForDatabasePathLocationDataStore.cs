/*
 * Declares how path locations are added and listed per document folder path; IPersistenceService
 * inherits this contract.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;

    public interface ILocationStoreUpdaterNeededForDatabasePathLocationDataStore
    {
        #region Public Methods and Operators

        /// <summary>
        /// Takes the path, the store and the document folder path, and returns a long.
        /// </summary>
        long InsertNewPathLocation(CrossPlatformPath argCpp, DatabasePathLocationDataStore argDatabasePathLocationDataStore, string argDocumentFolderPath);

        IEnumerable<PathLocationEntry> GetPathLocations(string argDocumentFolderPath);

        #endregion
    }
}
