/*
 * Reports how a catalog backup ended, where its folder is and how long it ran.
 */
using ALLATO.Core.ModelEntities.CatalogBackupHelpers;
using System;

namespace ALLATO.Core.Interfaces {
   public interface ICatalogBackupResultInfo {
      CatalogBackupResult Result { get; }
      string CatalogBackupFolderLocation { get; }
      TimeSpan CatalogBackupExecutionTime { get; }
   }
}
