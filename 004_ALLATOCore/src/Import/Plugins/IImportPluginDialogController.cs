/*
 * Dialog steps of a plugin import: a Try-style catalog path lookup, pre-import info that returns a
 * bool, and a summary of the result with the failed-import file.
 */
using ALLATO.PluginContracts;

namespace ALLATO.Core.Import.Plugins;

public interface IImportPluginDialogController
{
    bool ShowPreImportInfo(string argCatalogPath,
                           ImportedCatalogProperties argCatalogProps,
                           string argHelpUri);

    void ShowSummary(ImportResult argResult, string argFailedImportFile);

    bool TryGetCatalogPath(ICatalogImportPlugin argPlugin, out string argCatalogPath);
}
