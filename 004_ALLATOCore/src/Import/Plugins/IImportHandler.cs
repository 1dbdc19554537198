/*
 * Runs a catalog import plugin against a document asynchronously and reports whether an import
 * task is running.
 */
using System.Threading.Tasks;
using ALLATO.Core.ModelEntities;
using ALLATO.PluginContracts;

namespace ALLATO.Core.Import.Plugins;

public interface IImportHandler
{
    bool IsImportTaskRunning { get; }
    Task<ImportResult> ImportAsync(ICatalogImportPlugin argPlugin, IBriviVelDocument argDocument, ImportSettings argSettings);
}
