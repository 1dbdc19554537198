
/*
 * Current stage and overall progress of a session import; the progress may be null.
 */
namespace ALLATO.Core.ModelEntities {
   public interface ISessionImportProgressData {
      SessionImportStage CurrentStage { get; }
      double? TotalOperationProgress { get; }
   }
}
