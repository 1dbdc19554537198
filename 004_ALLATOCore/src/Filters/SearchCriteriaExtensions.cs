/*
 * Narrows a set of variants with search criteria and then with the application filters kept in
 * SearchManager. Stacks and images are first flattened to their variants. The central Filter on
 * variants applies each non-null criterion in turn and then chains every enabled application
 * filter. Search sends a collection's smart, search and filter criteria through that same path.
 */
using ALLATO.Core.ModelEntities;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.DebugHelpers;
using GARTARO.ResharperAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.Filters;

internal static class SearchCriteriaExtensions
{
    public static IEnumerable<IVariant> Filter(this ISearchCriteria argCriteria, IEnumerable<IVariant> variants)
    {
        // No cancellation is possible here; the single criterion reaches the variant overload as a
        // one-element params array.
        return variants.Filter(CancellationToken.None, argCriteria);
    }

    public static IEnumerable<IVariant> Filter(this ISearchCriteria argCriteria, IEnumerable<BriviVelImage> images)
    {
        // A null image sequence yields null, not an empty list.
        if (images == null)
            return null;

        var variants = images.SelectMany(img => img.Variants, (img, v) => v);

        return argCriteria.Filter(variants);
    }

    public static IEnumerable<IVariant> Filter(this ISearchCriteria argCriteria, IEnumerable<Stack> stackList)
    {
        // Same null rule as for images; otherwise the stacks overload does the work.
        return stackList == null ? null : Filter(stackList, argCriteria);
    }

    internal static List<IVariant> Filter(this IEnumerable<Stack> stacks, params ISearchCriteria[] combineWithOtherCriteria)
    {
        return stacks.GetAllVariants().Filter(CancellationToken.None, combineWithOtherCriteria);
    }

    /// <summary>
    /// The variants of the stacks' images, stack by stack; a stack without an image adds none.
    /// </summary>
    private static List<IVariant> GetAllVariants(this IEnumerable<IImagesStack> argStacks)
    {
        // Null entries in the stack sequence are skipped as well.
        return argStacks.Where(s => s?.Image != null).SelectMany(s => s.Image.Variants).ToList();
    }

    /// <summary>
    /// Stores the result in FilteredResultSet and returns true in every case; the criteria are
    /// applied in the order smart, search, filters.
    /// </summary>
    internal static bool Search([NotNull] ICollection searchThisCollection, out List<IVariant> FilteredResultSet,
        CancellationToken argCancellationToken)
    {
        // ReSharper disable once LocalVariableHidesMember
        using StopwatchTimer timer = new("SearchCriteria.Search");
        List<IVariant> localVariantList = [];

        // return all variants stemming from these stacks
        localVariantList = searchThisCollection.Stacks
            .ToArray()
            .GetAllVariants()
            .Filter(argCancellationToken,
                // combineer deze 3 zoekcriteria's
                searchThisCollection.SmartCriteria,
                searchThisCollection.SearchCriteria,
                searchThisCollection.FiltersCriteria);

        FilteredResultSet = localVariantList;

        return true;
    }

    internal static List<IVariant> Filter(this IEnumerable<IVariant> variantsToSearch,
        CancellationToken argCancellationToken, params ISearchCriteria[] criteriasToCombine)
    {
        List<IVariant> allVariants = [.. variantsToSearch];

        // A null or empty criteria array skips straight to the application filters; null entries
        // inside it are passed over.
        if (criteriasToCombine is { Length: > 0 })
        {
            foreach (ISearchCriteria searchCriteria in criteriasToCombine)
            {
                if (searchCriteria == null)
                {
                    continue; // itereer gewoon verder
                }

                // nothing left, no need to run other checks
                if (allVariants.Count == 0)
                {
                    break;
                }

                // The list is passed as both arguments, and the empty check above reads that same
                // list before each later criterion.
                searchCriteria.Filter(allVariants, allVariants, argCancellationToken);
            }
        }

        // Duplicates are removed only on the application-filter path; if no filter is enabled,
        // allVariants is returned as it stands.
        IEnumerable<IVariant> variantsToReturn = allVariants.Distinct();

        // now run application filters
        List<IVariant> FilteredResultSet = [];

        bool anyApplicationFilterEnabled = false;

        foreach (BaseGroupFilter appFilter in SearchManager.ApplicationFilters.Values)
        {
            if (appFilter.Enabled == false) // only active filters
                continue;

            anyApplicationFilterEnabled = true;

            // Filters are chained, each Test receiving the previous output: with only A and C
            // enabled the result is C.Test(A.Test(distinct variants)).
            variantsToReturn = appFilter.Test(variantsToReturn, argCancellationToken);
        }

        // return active variants only
        if (anyApplicationFilterEnabled)
        {
            FilteredResultSet.AddRange(variantsToReturn);

            return FilteredResultSet;
        }

        return allVariants;
    }
}
