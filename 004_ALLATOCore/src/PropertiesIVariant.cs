/*
 * Property name to match in PropertyChanged for the metadata dirty flag.
 */
namespace ALLATO.Core {
   public static class PropertiesIVariant {
      public const string IsMetadataDirtyProperty = "IsMetadataDirty";
   }
}
