/*
 * An immutable message that carries the previous and the new primary variant; either one may be
 * null.
 */
using ALLATO.Core.ModelEntities;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Selection
{

  public sealed class PrimaryVariantChangedMessage
  {
    /// <summary>
    /// The parameters come old first, then new, which is the reverse of the order the
    /// document-changing messages use.
    /// </summary>
    public PrimaryVariantChangedMessage([CanBeNull] IVariant argOldPrimary,
                                        [CanBeNull] IVariant argNewPrimary)
    {
      OldPrimary = argOldPrimary;
      NewPrimary = argNewPrimary;
    }

    [CanBeNull]
    public IVariant OldPrimary { get; }

    [CanBeNull]
    public IVariant NewPrimary { get; }
  }
}
