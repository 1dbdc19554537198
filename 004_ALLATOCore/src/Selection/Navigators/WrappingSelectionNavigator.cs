using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection.Navigators;

/// <summary>
/// Navigator for <see cref="SelectedVariantCollection"/>, which treats the collection as an wrap-around list.
///
/// Example: with an <see cref="ICollection"/> of three variants A, B and C, having A and C as selected variants:
/// - when the selection is manipulated with PrimaryVariantWrapping equal to true, navigating to the next primary variant will set variants in this order: A, B, C, A...
/// - when the selection is manipulated with PrimaryVariantWrapping equal to false, navigating to the next primary variant will set variants in this order: A, C, C...
/// </summary>
public class WrappingSelectionNavigator : SelectionNavigator
{
  /// <summary>
  /// Sets first item of the stack, beginning of the stack is determined by the editOptions
  /// </summary>
  /// <param name="argCollection">Collection to navigate</param>
  public override void NavigateToFirstVariant(ISimpleCollection argCollection)
  {
    if (argCollection.SelectedVariants.Count < 2)
    {
      argCollection.SelectedVariants.SelectFirst();
    }
    else
    {
      IVariant firstVariant = argCollection.SelectedVariants.First();
      argCollection.SelectedVariants.SelectAndSetAsPrimary(firstVariant, false);
    }
  }

  /// <summary>
  /// Sets last item of the selected variants stack as primary
  /// </summary>
  /// <param name="argCollection">Collection to navigate</param>
  public override void NavigateToLastVariant(ISimpleCollection argCollection)
  {
    if (argCollection.SelectedVariants.Count < 2)
    {
      argCollection.SelectedVariants.SelectLast();
    }
    else
    {
      IVariant lastVariant = argCollection.SelectedVariants.Last();
      argCollection.SelectedVariants.SelectAndSetAsPrimary(lastVariant, false);
    }
  }

  /// <summary>
  /// Predicts the target for <see cref="ISimpleCollection.PrimaryVariant"/> on iteration by +step/-step number of steps.
  /// If there is no next variant, the primary variant will be wrapped to either the first or last variant in view.
  /// </summary>
  /// <param name="argCollection">Collection to navigate</param>
  /// <param name="argStepCount">positive or negative number (step count) of variants to iterate over regardless if the resulting variant is selected or not</param>
  /// <returns>Predicted target <see cref="IVariant"/> to be the new PrimaryVariant, selectedFirst and selectedLast has the type <see cref="bool"/></returns>
  public override (IVariant, bool selectedFirst, bool selectedLast) PredictNavigateToNextPrimaryVariant(ISimpleCollection argCollection, int argStepCount)
  {
    IVariant newVariant = PredictNavigateFromEmptySelection(argCollection, argStepCount);
    if (newVariant != null)
    {
      return (newVariant, true, false);
    }

    SelectedVariantCollection selectedVariants = argCollection.SelectedVariants;
    IVariant primaryVariant = argCollection.PrimaryVariant;
    // With more than one variant selected, navigation stays within the selection. Otherwise it
    // moves through all filtered and visible variants.
    bool selectionOnly = selectedVariants.Count > 1;
    IEnumerable<IVariant> variants = selectionOnly ? selectedVariants : argCollection.GetAllFilteredAndVisibleVariants();
    (IEnumerable<IVariant> enumerableSource, int stepCount) = IterationHelper.AlignIteration(variants, argStepCount);

    IVariant next = enumerableSource
      .SkipWhile(v => v != primaryVariant)
      .Skip(stepCount)
      .FirstOrDefault();

    // A null result here means the walk ran off the end: it wraps to the first variant in the
    // direction of travel, whether the selection or the whole collection is walked, and wrapped
    // is reported true.
    bool wrapped = next == null;
    if (selectionOnly)
    {
      next ??= enumerableSource.FirstOrDefault();

      return (next, false, wrapped);
    }

    next ??= enumerableSource.FirstOrDefault();

    return (next, true, wrapped);
  }
}
