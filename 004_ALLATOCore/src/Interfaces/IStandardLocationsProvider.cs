/*
 * Holds the four standard locations (trash, selects, output, capture) as editable path providers.
 * Each can be reached by its property or by StandardLocationType. The options for where captures
 * and outputs are filed sit beside them, and SetStandardLocation returns a bool result.
 */
using ALLATO.Core.ModelEntities;
using System.ComponentModel;

namespace ALLATO.Core.Interfaces {
   public interface IStandardLocationsProvider : INotifyPropertyChanged {
      IEditablePathProvider TrashLocationProvider { get; }
      IEditablePathProvider SelectsLocationProvider { get; }
      IEditablePathProvider OutputLocationProvider { get; }
      IEditablePathProvider CaptureLocationProvider { get; }
      ImportToWhichAlbum CaptureDestinationCollectionOption { get; set; }
      ImportToWhichAlbum OutputDestinationCollectionOption { get; set; }
      bool SetStandardLocation(IPathProvider argNewLocation, StandardLocationType argLocation);
      IEditablePathProvider GetStandardLocation(StandardLocationType argLocation);
   }
}
