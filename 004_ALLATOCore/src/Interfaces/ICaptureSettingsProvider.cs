/*
 * Naming settings for captured files: a counter, its increment, a name and two formats.
 */
namespace ALLATO.Core.Interfaces {
   public interface ICaptureSettingsProvider {
      int CaptureNamingCounter { get; set; }
      string CaptureNamingName { get; set; }
      string CaptureNamingFormat { get; set; }
      string CaptureNamingTokenBasedFormat { get; set; }
      int CaptureNamingCounterIncrement { get; set; }
   }
}
