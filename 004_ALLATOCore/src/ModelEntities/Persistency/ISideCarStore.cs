/*
 * Inserts, lists, deletes and counts references to sidecar entries; IPersistenceService inherits
 * this contract.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;

    public interface ISideCarStore
    {
        SideCarEntry InsertSideCar(string argHash, string argRelativePath, string argDisplayName, SideCarEntry.SideCarType argType);

        object GetSidecarReferencesCount(long argSidecarId);

        void DeleteSidecars(long sideCarID);

        IEnumerable<SideCarEntry> GetSidecars();
    }
}
