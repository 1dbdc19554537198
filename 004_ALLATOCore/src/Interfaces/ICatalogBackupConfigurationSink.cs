/*
 * Receives the backup folder path that is set before a catalog backup runs.
 */
namespace ALLATO.Core.Interfaces {
   public interface ICatalogBackupConfigurationSink {
      void CatalogBackupFolderPathSetBeforeBackingUp(string catalogBackupFolderPath);
   }
}
