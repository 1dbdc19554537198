/*
 * Creates the collections for a catalog import from a non-null document and non-null catalog
 * properties.
 */
using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Plugins;

public interface ICollectionsImportFactory
{
    IImportedCollections CreateCollections([NotNull] IBriviVelDocument argDocument,
        [NotNull] ImportedCatalogProperties argSource);
}
