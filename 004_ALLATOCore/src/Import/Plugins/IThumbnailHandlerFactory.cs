/*
 * Creates a new thumbnail handler each time Create is called.
 */
namespace ALLATO.Core.Import.Plugins;

public interface IThumbnailHandlerFactory
{
    IThumbnailHandler Create();
}
