using ALLATO.Core.ModelEntities;

namespace ALLATO.Core.Selection;

/// <summary>
///   Provides paging functionality for collections.
///   This essentially is <see cref="ISelection" />'s 'counter' part on what is currently selected in a collection.
///   At some point in the future, <see cref="SelectNextPageManager" /> should be moved into <see cref="ISelection" />. This way no NextPageManager controls
///   are necessary anymore. Classes calling e.g. <see cref="ISelection.PrimaryVariant" /> would always get the current primary variant and wouldn't have to care about paging
///   (which means we'd have to skip all filtered out variants while going up or down...)
/// </summary>
public class SelectNextPageManager
{
  /// <summary>
  ///   A list containing all variant from our last paging go.
  /// </summary>
  private WeakReference<IVariant>[] m_lastSelectedPageOfVariants;

  /// <summary>
  ///   the number of variants we userd last time we checked
  /// </summary>
  private int m_lastDesiredNumberOfVariants;

  /// <summary>
  ///   Select the next set of variants in GetAllFilteredAndVisibleVariants of the <paramref name="argCollection" />.
  ///   The same number of images will be selected.
  /// </summary>
  /// <param name="argCollection">The <see cref="ISimpleCollection" /> to use for basing our paging decisions on.</param>
  /// <param name="argReverse">Should we use the 'last' Variants in the selection as our anchor points?</param>
  /// <param name="argLastSelectedVariant">
  ///   <see cref="ISimpleCollection.PrimaryVariant" /> when this method is called. This variant might be a Variant that was just potentially filtered out by
  ///   changing its color tag for example.
  ///   In order to select the next set of variants and avoid skipping a set, this method needs to know where we're starting from..
  /// </param>
  public void SelectNextSet(ISimpleCollection argCollection, bool argReverse, IVariant argLastSelectedVariant = null)
  {
    // Anchors on the affected variants, not the raw selection. An empty selection or a missing
    // primary variant leaves the selection unchanged.
    IVariant[] selectedVariants = SelectionHelper.GetAffectedVariants(argCollection, true);
    if (selectedVariants.Length < 1)
    {
      return;
    }

    // When the selection is still the page this manager chose last time, the earlier page size is
    // reused. This keeps the size from shrinking after a short final page. For example, a page of
    // 2 at the end of a list of 5 keeps the size at 3 for the next page.
    int desiredNumberOfVariants = AreTheseTheSameVariantsAsLastTime(selectedVariants) ? m_lastDesiredNumberOfVariants : selectedVariants.Length;

    IVariant lastVariantInOldSelection = argReverse ? selectedVariants.First() : selectedVariants.Last();

    IEnumerable<IVariant> first = argCollection.GetAllFilteredAndVisibleVariants();

    // When the starting variant has dropped out of the list, the anchor is not skipped, because
    // the variant after it is the first one not yet shown.
    int skip = argLastSelectedVariant != null && !first.Contains(argLastSelectedVariant) ? 0 : 1;
    if (argReverse)
    {
      first = first.Reverse();
    }
    // If the anchor is not in the list, SkipWhile consumes everything and the page comes out
    // empty.
    IVariant[] newSelection = first
      .SkipWhile(v => v != lastVariantInOldSelection)
      .Skip(skip)
      .Take(desiredNumberOfVariants)
      .ToArray();
    // if selection is empty, we must have reached the point in the variants list exactly or close to the end
    if (newSelection.Length != 0)
    {
      argCollection.SelectedVariants.SelectOnly(newSelection);

      // keep track of the last filtered variants
      m_lastSelectedPageOfVariants = newSelection.Select(v => new WeakReference<IVariant>(v)).ToArray();
      m_lastDesiredNumberOfVariants = desiredNumberOfVariants;
    }
  }

  /// <summary>
  /// Tells you if a call to <see cref="SelectNextSet"/> result in the same selection as the last one on several levels.
  /// </summary>
  /// <param name="argSelectedVariants">The variants being selected and viewed as object that you're using SelectNextPageManager on.</param>
  /// <returns>False if the two arrays are different sizes or elements, true otherwise.</returns>
  private bool AreTheseTheSameVariantsAsLastTime(IVariant[] argSelectedVariants)
  {
    // Weak references let paged variants be collected. A variant that has been collected is simply
    // missing from the list, which makes the comparison fail.
    List<IVariant> targets = new List<IVariant>();
    foreach (var wv in m_lastSelectedPageOfVariants ?? Array.Empty<WeakReference<IVariant>>())
    {
      if (wv.TryGetTarget(out var target))
      {
        targets.Add(target);
      }
    }

    var last = targets.SequenceEqual(argSelectedVariants);

    return last;
  }

  public static readonly SelectNextPageManager Instance = new SelectNextPageManager();
}
