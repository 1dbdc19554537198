/*
 * Declares a cache contract that takes a color correction list and returns one.
 */
namespace ALLATO.Common.OpenCore
{
    public interface IColorCorrectionListsCache
    {
        ColorCorrectionList TryToGetFromCache(ColorCorrectionList argNewList);
    }
}
