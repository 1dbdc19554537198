/*
 * Shared bookkeeping for persisted entities; IPersistencyCollectionData and IPersistencyDocument
 * inherit it.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using System;

    public interface IPersistencyDataProvider
    {
        bool IsDirty { get; set; }

        long DatabaseID { get; set; }

        DateTime? DateCreated { get; set; }

        DateTime? DateModified { get; set; }
    }
}
