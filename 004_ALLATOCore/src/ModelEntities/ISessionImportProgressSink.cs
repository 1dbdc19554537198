
/*
 * Receives session import progress snapshots as ISessionImportProgressData.
 */
namespace ALLATO.Core.ModelEntities {
   public interface ISessionImportProgressSink {
      void ProgressChanged( ISessionImportProgressData data );
   }
}
