/*
 * Cache contract whose lookup takes a non-null correction list and, per its annotations, returns a
 * non-null list.
 */
namespace ALLATO.Core;

using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

public interface IColorCorrectionListsCache
{
    [NotNull]
    ColorCorrectionList TryToGetFromCache([NotNull] ColorCorrectionList argNewList);
}
