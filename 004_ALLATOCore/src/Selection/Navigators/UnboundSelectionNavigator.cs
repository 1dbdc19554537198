using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection.Navigators;

/// <summary>
/// Navigator for <see cref="SelectedVariantCollection"/>, which treats the collection as an unbound list. The beginning and end of list manipulations are not supported by this navigator.
///
/// Example: with an <see cref="ICollection"/> of three variants A, B and C, having A and C as selected variants:
/// - when the selection is manipulated with PrimaryVariantWrapping equal to true, navigating next moves primary selection from A to B, and from B back to C.
/// - when the selection is manipulated with PrimaryVariantWrapping equal to false, navigating from A next will remain at A, as it is the last primary selected variant, and navigating next from C will result in navigation to B.
/// </summary>
public class UnboundSelectionNavigator : SelectionNavigator
{
  /// <summary>
  /// Sets first item of the selected variants stack as primary
  /// </summary>
  /// <param name="argCollection">Collection to navigate</param>
  public override void NavigateToFirstVariant(ISimpleCollection argCollection)
  {
    argCollection.SelectedVariants.SelectFirst();
  }

  /// <summary>
  /// Sets last item of the selected variants stack as primary
  /// </summary>
  /// <param name="argCollection">Collection to navigate</param>
  public override void NavigateToLastVariant(ISimpleCollection argCollection)
  {
    argCollection.SelectedVariants.SelectLast();
  }

  /// <summary>
  /// Predicts the target for <see cref="ISimpleCollection.PrimaryVariant"/> on iteration by +step/-step number of steps.
  /// If there is no next or previous and <see cref="IEditOptions.PrimaryVariantWrapping"/> is true, the primary variant will be wrapped to either the first or last variant in view.
  /// </summary>
  /// <param name="argCollection">Collection to navigate</param>
  /// <param name="argStepCount">positive or negative number (step count) of variants to iterate over regardless if the resulting variant is selected or not</param>
  /// <returns>Predicted target <see cref="IVariant"/> to be the new PrimaryVariant, selectedFirst and selectedLast has the type <see cref="bool"/></returns>
  public override (IVariant, bool selectedFirst, bool selectedLast) PredictNavigateToNextPrimaryVariant(ISimpleCollection argCollection, int argStepCount)
  {
    // A step count of zero predicts no target.
    if (argStepCount == 0)
    {
      return (null, true, false);
    }

    IVariant newVariant = PredictNavigateFromEmptySelection(argCollection, argStepCount);
    if (newVariant != null)
    {
      return (newVariant, true, false);
    }

    (IEnumerable<IVariant> variants, int steps) = IterationHelper.AlignIteration(argCollection.GetAllFilteredAndVisibleVariants(), argStepCount);

    if (!variants.Any())
    {
      return (null, true, false);
    }

    SelectedVariantCollection selectedVariants = argCollection.SelectedVariants;
    if (selectedVariants.Count == 0)
    {
      return (null, true, false);
    }

    IVariant selectedVariant;
    if (selectedVariants.Count == 1)
    {
      selectedVariant = argCollection.PrimaryVariant;
    }
    else
    {
      IVariant firstSelected = selectedVariants.First();
      IVariant lastSelected = selectedVariants.Last();
      bool fwd = argStepCount > 0;
      selectedVariant = fwd ? firstSelected : lastSelected;
      if ((fwd && firstSelected == selectedVariant) ||
          (!fwd && lastSelected == selectedVariant))
      {
        // When several variants are selected, the move steps past the whole selection block. For
        // example, a step of 1 with 3 selected moves 3 places from the first selected variant, and
        // a step of 2 moves 4 places.
        steps = steps > 1 ? steps + selectedVariants.Count - 1 : selectedVariants.Count;
      }
    }

    // Running past the end of the list clamps to the last variant in the direction of travel, so
    // this navigator never wraps around.
    return (variants
      .SkipWhile(v => v != selectedVariant)
      .Skip(steps)
      .FirstOrDefault()
      ?? variants.Last(),
      true, false);
  }
}
