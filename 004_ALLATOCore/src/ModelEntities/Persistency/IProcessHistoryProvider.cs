/*
 * Returns process history for a variant id; IPersistenceService inherits this.
 */
namespace ALLATO.Core.ModelEntities.Persistency
{
    using System.Collections.Generic;
    using GARTARO.ModelCoreWrapper;

    public interface IProcessHistoryProvider
    {
        List<ProcessHistory> GetVariantProcessHistory(long argVariantId);
    }
}
