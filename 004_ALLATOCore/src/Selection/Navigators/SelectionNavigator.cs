using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection.Navigators;

/// <summary>
/// Common part of the navigators: the move itself, and the start from an empty selection. The
/// derived navigators predict where a move lands; the first flag of a prediction says whether the
/// target is selected alone, otherwise it only becomes primary within the current selection.
/// </summary>
public abstract class SelectionNavigator : ISelectionNavigator
{
  public abstract void NavigateToFirstVariant(ISimpleCollection argCollection);

  public abstract void NavigateToLastVariant(ISimpleCollection argCollection);

  public abstract (IVariant, bool selectedFirst, bool selectedLast) PredictNavigateToNextPrimaryVariant(ISimpleCollection argCollection, int argStepCount);

  (IVariant Next, bool Valid, bool WillNavigateFurther) ISelectionNavigator.PredictNavigateToNextPrimaryVariant(ISimpleCollection argCollection, int argStepCount)
  {
    return PredictNavigateToNextPrimaryVariant(argCollection, argStepCount);
  }

  /// <summary>
  /// Moves the primary variant by argStepCount variants, as predicted; nothing happens when no
  /// target is predicted.
  /// </summary>
  public void NavigateToNextPrimaryVariant(ISimpleCollection argCollection, int argStepCount)
  {
    (IVariant next, bool selectAlone, bool _) = PredictNavigateToNextPrimaryVariant(argCollection, argStepCount);
    if (next == null)
    {
      return;
    }

    if (selectAlone)
    {
      argCollection.SelectedVariants.SelectOnly(next);
    }
    else
    {
      argCollection.SelectedVariants.SelectAndSetAsPrimary(next);
    }
  }

  /// <summary>
  /// With nothing selected a move starts at the first visible variant going forward, or at the
  /// last one going backward; otherwise null.
  /// </summary>
  protected static IVariant PredictNavigateFromEmptySelection(ISimpleCollection argCollection, int argStepCount)
  {
    if (argCollection.SelectedVariants.Count > 0 || argStepCount == 0)
    {
      return null;
    }

    IEnumerable<IVariant> variants = argCollection.GetAllFilteredAndVisibleVariants();
    return argStepCount > 0 ? variants.FirstOrDefault() : variants.LastOrDefault();
  }
}
