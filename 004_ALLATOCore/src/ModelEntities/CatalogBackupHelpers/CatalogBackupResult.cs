namespace ALLATO.Core.ModelEntities.CatalogBackupHelpers {
   public enum CatalogBackupResult {
      /// <summary>
      /// Catalog was saved fully successfully.
      /// </summary>
      Success,
      /// <summary>
      /// Catalog wasn't successfully saved because of errors.
      /// </summary>
      Error,
      /// <summary>
      /// Opreation wasn't allowed because of invalid folder selected as a root backup folder.
      /// </summary>
      BackupFolderRootInvalid
   }
}
