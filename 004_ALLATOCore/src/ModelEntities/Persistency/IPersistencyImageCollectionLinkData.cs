
/*
 * State of one link between a stored collection and an image: expansion, manual sort index and a
 * defaults flag.
 */
namespace ALLATO.Core.ModelEntities.Persistency {
   internal interface IPersistencyImageCollectionLinkData {
      IPersistencyCollection Collection { get; }
      IPersistencyImage Image { get; }
      bool IsExpanded { get; set; }
      long ManualSortingIndex { get; set; }
      bool IsDefaultValues { get; }
   }
}
