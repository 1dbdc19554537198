/*
 * Receives a catalog backup's result: outcome, folder and run time.
 */
namespace ALLATO.Core.Interfaces {
   public interface ICatalogBackupProcessResultSink {
      void SetCatalogBackupResult(ICatalogBackupResultInfo result);
   }
}
