using ALLATO.Framework.Collections;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals.Collections;
using ALLATO.Framework;

namespace ALLATO.Core.Selection;

public class SelectionHelper
{
  /// <summary>
  /// Here's a challenging question for you... If you're trying to figure out what variant a method should work on,
  /// how do you know if you have to use the current Document's primary selected Collection or if you have to use the Document's selected Variants?
  /// This method will cater to most cases, so that you'll just get a list of Variants to work on that you can edit at will - individually or as a batch.
  /// </summary>
  /// <param name="argDocument">The <see cref="IBriviVelDocument"/> this method should look things up on.</param>
  /// <param name="argEditMultiple">Should more than one path be used regardless?</param>
  /// <param name="argAddAllVariantsFromCollapsedImages">If true, this will add Variants from images which have stacks not expanded to the output, rather than the stack itself.</param>
  /// <returns>An array of to be edited Variants.</returns>
  public static IVariant[] GetAffectedVariants(IBriviVelDocument argDocument, bool argEditMultiple, bool argAddAllVariantsFromCollapsedImages = false)
  {
    if (argDocument == null)
    {
      return Array.Empty<IVariant>();
    }
    return GetAffectedVariants((ISimpleCollection)((ISelectedCollectionsProvider)argDocument).PrimarySelectedCollection, argEditMultiple, argAddAllVariantsFromCollapsedImages);
  }

  /// <summary>
  /// Here's a challenging question for you... If you're trying to figure out what variant a method should work on,
  /// how do you know if you have to use the current Document's primary selected Collection or if you have to use the Document's selected Variants?
  /// This method will cater to most cases, so that you'll just get a list of Variants to work on that you can edit at will - individually or as a batch.
  /// </summary>
  /// <param name="argCollection">The <see cref="ICollection"/> this method should look things up on.</param>
  /// <param name="argEditMultiple">Should more than one path be used regardless?</param>
  /// <param name="argAddAllVariantsFromCollapsedImages">If true, this will add Variants from images which have stacks not expanded to the output, rather than the stack itself.</param>
  /// <returns>An array of to be edited Variants.</returns>
  public static IVariant[] GetAffectedVariants(ISimpleCollection argCollection, bool argEditMultiple, bool argAddAllVariantsFromCollapsedImages = false)
  {
    // With no primary variant, the result is empty even if other variants are selected.
    IVariant primaryVariant = argCollection?.PrimaryVariant;
    if (primaryVariant == null || argCollection == null)
    {
      return Array.Empty<IVariant>();
    }

    // if we don't need to add each single variant from collapsed images (as opposed to its stack)
    if (!argAddAllVariantsFromCollapsedImages)
    {
      if (!argEditMultiple)
      {
        return new[] { primaryVariant };
      }
      // In the plain multi-edit path, the selection is returned as-is. Collapsed stacks are not
      // expanded and filtered-out variants are not removed here.
      return argCollection.SelectedVariants.NoNulls().ToArray() ?? Array.Empty<IVariant>();
    }

    // if we need to add each single variant from collapsed images (as opposed to its stack)
    HashSet<IVariant> affectedVariants = new HashSet<IVariant>();

    // known issue: the primary variant might be part of a stack which is not part of this collection and thus not be expanded for this collection
    IImagesStack primaryStack = primaryVariant.Image.Stacks.FirstOrDefault(s => s.Collection == argCollection);

    // An expanded stack contributes only the variant itself. A collapsed stack, or no stack in
    // this collection, contributes all related variants of the image.
    if (primaryStack?.Expanded == true)
    {
      affectedVariants.Add(primaryVariant);
    }
    else
    {
      foreach (IVariant primaryStackVariant in GetRelatedVariants(primaryVariant, argCollection))
      {
        affectedVariants.Add(primaryStackVariant);
      }
    }

    if (argEditMultiple)
    {
      foreach (IVariant v in argCollection.SelectedVariants)
      {
        IImagesStack imagesStackForVariant = v.Image.Stacks.FirstOrDefault(s => s.Collection == argCollection);
        if (imagesStackForVariant?.Expanded == true)
        {
          affectedVariants.Add(v);
        }
        else
        {
          foreach (IVariant imagesStackVariant in GetRelatedVariants(v, argCollection))
          {
            affectedVariants.Add(imagesStackVariant);
          }
        }
      }
    }

    // make sure a Variant is part of the Collection's IVariantBasedCollection if there is one and don't add filtered out variants
    return affectedVariants.NoNulls().Where(v => !argCollection.IsVariantFilteredOut(v)).ToArray();
  }

  /// <summary>
  /// Tries to get the variants in this collection related to <paramref name="argVariant"/>. If <paramref name="argCollection"/> is a <see cref="IVariantBasedCollection"/>,
  /// and true that variant(s) will be returned, otherwise all variants of that corresponding <see cref="ICoreImage" /> are returned.
  /// </summary>
  /// <param name="argVariant">The variant that should serve as the basis for finding related variants.</param>
  /// <param name="argCollection">The collection we should be looking in.</param>
  /// <returns>A collection of related variants matching that Image and possibly this <see cref="ISimpleCollection" />, if it's a <see cref="IVariantBasedCollection" />.</returns>
  private static IEnumerable<IVariant> GetRelatedVariants(IVariant argVariant, ISimpleCollection argCollection)
  {
    // For a variant-based collection, only the image's variants that this collection contains are
    // returned. For any other collection, every variant of the image is returned.
    IVariantBasedCollection vbc = argCollection as IVariantBasedCollection;
    if (vbc == null)
    {
      return argVariant.Image.Variants;
    }

    List<IVariant> variants = new List<IVariant>();

    foreach (IVariant v in argVariant.Image.Variants)
    {
      if (vbc.Contains(v))
      {
        variants.Add(v);
      }
    }

    return variants;
  }

  /// <summary>
  /// Returns false only when argLastVariant or the callback is null. Every other path returns true,
  /// even when nothing was reselected.
  /// </summary>
  public static bool SelectNextVariantAfterCurrentMoved(ISimpleCollection argCollection, bool argEditMultiple, IVariant argLastVariant, Action argSelectNextCallback)
  {
    if (argLastVariant == null)
    {
      return false;
    }

    if (argSelectNextCallback == null)
    {
      return false;
    }

    if (!argEditMultiple) // if we don't try to select next for each in our list, we might have to select the next anyway
    {
      // When the last variant has left the filtered and visible list, for example after being
      // filtered out, nothing is reselected in single-edit mode.
      if (argCollection.GetAllFilteredAndVisibleVariants().Contains(argLastVariant))
      {
        // if we only had one left, the next page of the previous selection was empty - at least we can select something else than an empty list
        if (argCollection.SelectedVariants?.Count == 1)
        {
          argSelectNextCallback();
          return true;
        }

        IVariant lastSelectionVariant = argCollection.SelectedVariants?.LastOrDefault();
        // is the last selected Variant still the same one we're editing and not a compare variant? no next page manager call necessary
        if (lastSelectionVariant != null && !Equals(argLastVariant, lastSelectionVariant))
        {
          argSelectNextCallback();
          return true;
        }
        // else just continue with the normal next page manager
        SelectNextPageManager.Instance?.SelectNextSet(argCollection, false);
      }
    }
    else // while editing multiple variants, we always want to retain control over the selection and only select the next/previous ones after we moved
    {
      SelectNextPageManager.Instance?.SelectNextSet(argCollection, false, argLastVariant);
    }

    return true;
  }
}
