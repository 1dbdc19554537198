/*
 * Holds per-link state between an image and a collection: a manual sorting index and an expanded
 * flag, which default to -1 and false.
 */
namespace ALLATO.Core.ModelEntities.Internals
{
    internal class ImageCollectionLinkData
    {
        public ImageCollectionLinkData()
        {
            ManualSortingIndex = -1;
            IsExpanded = false;
        }

        public ImageCollectionLinkData(bool argIsExpanded, long argManualSortingIndex)
        {
            ManualSortingIndex = argManualSortingIndex;
            IsExpanded = argIsExpanded;
        }

        public long ManualSortingIndex { get; set; }

        public bool IsExpanded { get; set; }
    }
}
