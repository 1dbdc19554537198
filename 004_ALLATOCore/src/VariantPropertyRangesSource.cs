/*
 * An abstract base whose subclasses supply a property range by property name and expose a
 * processing engine.
 */
using ALLATO.Common.ImageCore;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
  public abstract class VariantPropertyRangesSource
  {
    public abstract PropertyRange GetVariantPropertyRange(string propertyName);
    public abstract CoProcessingEngine ProcessingEngine { get; }
  }
}
