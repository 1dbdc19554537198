/*
 * Auto-adjusts an imported image, given by full path, once its proxy is ready.
 */
namespace ALLATO.Core.Import.Image;

public interface IImportedImageAutoAdjuster
{
    void AutoAdjustOnProxyReady(string argImageFullPath, AutoAdjustParameters argSettings);
}
