using System.ComponentModel;
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core
{
    /// <summary>
    /// Contains all necessary body of information which describes relation between image and its collection.
    /// </summary>
    public interface IImageCollectionLinkData : INotifyPropertyChanged
    {
        ICollection Collection { get; }
        IImage Image { get; }
        bool IsExpanded { get; set; }
        /// <summary>
        /// Position of the image in a manually sorted collection.
        /// </summary>
        long ManualSortingIndex { get; set; }

        /// <summary>
        /// Checks if the IsExpanded and ManualSortOrderIndex are the same as the default values.
        /// </summary>
        bool IsDefaultValues { get; }
    }
}
