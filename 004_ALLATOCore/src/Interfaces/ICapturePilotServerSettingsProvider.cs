/*
 * Server settings: a name, a password, a port and a web port (each with a flag telling whether the
 * user set it), separate permission switches for apps and web, and a web theme.
 * INotifyPropertyChanged lets a view follow edits.
 */
using ALLATO.Core.ModelEntities;
using System.ComponentModel;

namespace ALLATO.Core.Interfaces {
   public interface ICapturePilotServerSettingsProvider : INotifyPropertyChanged {
      bool CapturePilotPortSetByUser { get; set; }
      string CapturePilotPassword { get; set; }
      ushort CapturePilotPort { get; set; }
      ushort CapturePilotWebPort { get; set; }
      string CapturePilotName { get; set; }
      bool CapturePilotCanSetColorTagging { get; set; }
      bool CapturePilotCanSetRatingWeb { get; set; }
      bool CapturePilotCanSetColorTaggingWeb { get; set; }
      bool CapturePilotCanPublishApps { get; set; }
      bool CapturePilotCanPublishWeb { get; set; }
      bool CapturePilotWebPortSetByUser { get; set; }
      bool CapturePilotCanSetRating { get; set; }
      bool CapturePilotCanCapture { get; set; }
      bool CapturePilotCanAdjustImages { get; set; }
      string CapturePilotWebServerTheme { get; set; }
   }
}
