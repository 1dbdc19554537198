/*
 * Maps each SortedOrder value to its localized display label, and offers a second view that leaves
 * out manual sorting.
 */
using System.Collections.Generic;
using System.Linq;
using ALLATO.Localization;

namespace ALLATO.Core
{
  using ALLATO.Common.ImageCore;
  using GARTARO.ResharperAnnotations;

  public static class SortedOrderEnumExtensions
  {
    [NotNull]
    public static IReadOnlyDictionary<SortedOrder, string> SortedOrderDisplayStringsWithoutManualSort
    {
      get
      {
        // Builds a new dictionary from SortedOrderDisplayStrings on every read, so each caller
        // gets its own copy without the manual entry.
        return SortedOrderDisplayStrings.Where(kv => kv.Key != SortedOrder.manual).ToDictionary(kv => kv.Key, kv => kv.Value);
      }
    }

    /// <summary>
    /// The labels are read once, when the class is initialized. The camera lens entry instead asks
    /// the metadata-name translator, passing the lens metadata key plus a default text.
    /// </summary>
    [NotNull] public static IReadOnlyDictionary<SortedOrder, string> SortedOrderDisplayStrings = new Dictionary<SortedOrder, string>
    {
      {SortedOrder.filename, ALLATO.Localization.I18N.NAME},
      {SortedOrder.date, ALLATO.Localization.I18N.DATE},
      {SortedOrder.rating, ALLATO.Localization.I18N.RATING},
      {SortedOrder.colorTag, ALLATO.Localization.I18N.COLOR_TAG},
      {SortedOrder.cameraLens, ImageCoreI18N.TranslateMetadataFieldName("IB_S_CAMERA_LENS", "Camera Lens")},
      {SortedOrder.iso, ALLATO.Localization.I18N.ISO},
      {SortedOrder.focalLength, ALLATO.Localization.I18N.FOCALLENGTH},
      {SortedOrder.width, ALLATO.Localization.I18N.WIDTH},
      {SortedOrder.height, ALLATO.Localization.I18N.SORT_ORDER_HEIGHT},
      {SortedOrder.size, ALLATO.Localization.I18N.SIZE},
      {SortedOrder.processState, Localize.EXPORTED},
      {SortedOrder.aperture, ALLATO.Localization.I18N.APERTURE},
      {SortedOrder.shutterSpeed, ALLATO.Localization.I18N.SHUTTERSPEED},
      {SortedOrder.extension, ALLATO.Localization.I18N.SORT_ORDER_EXTENSION},
      {SortedOrder.SequenceId, ALLATO.Localization.I18N.SORT_ORDER_SEQUENCEID},
      {SortedOrder.manual, ALLATO.Localization.I18N.SORT_ORDER_MANUAL}
  };
  }
}
