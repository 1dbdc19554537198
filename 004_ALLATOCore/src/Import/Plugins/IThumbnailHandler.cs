/*
 * Sets a variant's thumbnail from a file at a temporary path.
 */
using ALLATO.Core.Interfaces;
using ALLATO.PluginContracts;

namespace ALLATO.Core.Import.Plugins;

public interface IThumbnailHandler
{
    void SetThumbnail(IVariant argVariant, string argTempPath);
}
