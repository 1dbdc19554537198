namespace ALLATO.Core.Interfaces {
   /// <summary>
   /// Each value selects one of the four providers in IStandardLocationsProvider.
   /// </summary>
   public enum StandardLocationType {
      Capture, Selects, Output, Trash
   }
}
