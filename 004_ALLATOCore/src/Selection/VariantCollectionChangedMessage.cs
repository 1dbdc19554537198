/*
 * An immutable message that carries only the kind of collection change, with no affected items or
 * indices.
 */
using System.Collections.Specialized;

namespace ALLATO.Core.Selection
{
  public sealed class VariantCollectionChangedMessage
  {
    public VariantCollectionChangedMessage(NotifyCollectionChangedAction argChangeAction)
    {
      ChangeAction = argChangeAction;
    }

    public NotifyCollectionChangedAction ChangeAction { get; }
  }
}
