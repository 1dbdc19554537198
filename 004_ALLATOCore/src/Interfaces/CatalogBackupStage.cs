/*
 * Stages a catalog backup reports as CurrentStage in its progress data.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Interfaces {
   public enum CatalogBackupStage {
      Preparation,
      Verification,
      Optimization,
      DatabaseBackingUp,
      AdjustmentsBackingUp,
      Finishing
   }
}
