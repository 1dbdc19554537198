namespace ALLATO.Core.ModelEntities {
   /// <summary>
   /// Stages in the order an import runs them.
   /// </summary>
   public enum SessionImportStage {
      Initialization,
      DatabaseReadout,
      ImportOfImages,
      Finalization
   }
}
