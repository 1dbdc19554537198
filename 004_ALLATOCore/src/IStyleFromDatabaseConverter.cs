/*
 * Builds a Style from a persisted property set with an id, using the given processing engine,
 * instance id and origin.
 */
using ALLATO.Core.ModelEntities.Persistency;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
	public interface IStyleFromDatabaseConverter
	{
		Style StyleFromDatabasePropertySet(IPropertySetWithId argData, CoProcessingEngine argVarintProcEnginePersisted, ulong vInstId, StyleOrigins origin);
	}
}
