/*
 * Holds the guides in a read-only observable collection, so changes go through AddGuide and
 * RemoveGuide. Also holds the guide color, a crop-relative flag, and the horizontal and vertical
 * guides being dragged, either of which may be null.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using ALLATO.Core.Interfaces;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Guides;

public interface IGuidesController : INotifyPropertyChanged
{
    ReadOnlyObservableCollection<GuideData> Guides { get; }

    bool RelativeToCrop { get; set; }
    Color GuidesColor { get; set; }

    [CanBeNull]
    GuideData DraggedHorizontalGuide { get; set; }

    [CanBeNull]
    GuideData DraggedVerticalGuide { get; set; }

    void AddGuide(GuideData argNewGuide, bool argShowGuides = true);

    bool RemoveGuide(GuideData argGuide);
}
