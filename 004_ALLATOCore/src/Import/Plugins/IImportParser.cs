/*
 * Parses catalog and variant properties from text, never returning null, and serializes variant
 * properties back to text, which may be null.
 */
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Import.Plugins;

public interface IImportParser
{
    [NotNull]
    ImportedCatalogProperties ParseCatalogProperties(string argText);

    [NotNull]
    ImportedVariantProperties ParseVariantProperties(string argText);

    [CanBeNull] 
    string SerializeVariantProperties([NotNull] ImportedVariantProperties argProps);
}
