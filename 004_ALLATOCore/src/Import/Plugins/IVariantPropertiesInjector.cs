/*
 * Injects imported properties into a variant and reports full or partial success.
 */
namespace ALLATO.Core.Import.Plugins;

public interface IVariantPropertiesInjector
{
    InjectionResult Inject(IVariant argVariant, ImportedVariantProperties argProperties,
        IImportParser argSerializer);
}
