namespace ALLATO.Core.Interfaces {
   /// <summary>
   /// CurrentStep counts against TotalSteps; TotalProgress is null when overall progress cannot be
   /// measured.
   /// </summary>
   public interface ICatalogBackupProgressData {
      int TotalSteps { get; }
      int CurrentStep { get; }
      int? TotalProgress { get; }
      CatalogBackupStage CurrentStage { get; }
      string ItemName { get; }
   }

   /// <summary>
   ///   This interface represents progress data sink for Catalog Making/Restoring processes.
   /// </summary>
   public interface ICatalogBackupProgressSink {
      /// <summary>
      /// Used for both making and restoring catalogs.
      /// </summary>
      void BackupProgressChanged(ICatalogBackupProgressData info);
   }
}
