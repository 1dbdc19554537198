/*
 * Property name to match in PropertyChanged events for the token-based subfolder.
 */
using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Interfaces {
   public static class PropertiesIOutputLocationSubFolderProvider {
      public const string OutputLocationTokenBasedSubFolderProperty = "OutputLocationTokenBasedSubFolder";
   }
}
