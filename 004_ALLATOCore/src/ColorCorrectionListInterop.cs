/*
 * Extension helpers build new ColorCorrectionList values rather than changing existing ones, and
 * search a list with a predicate. New lists go through a cache that hands back a shared instance
 * when the list equals a known common one. The cache holds a static list of such instances and
 * guards lookups with a lock.
 */
#pragma warning disable MA0048
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.ModelEntities;
using GARTARO.DataCore;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.OpenCore;

namespace ALLATO.Core;

public static class ColorCorrectionListInterop
{
    [NotNull]
    public static ColorCorrectionList CreateNewList([NotNull] IEnumerable<ColorCorrection>    argCorrections,
                                                    IColorCorrectionListsCache? argCache = null)
    {
        // When no cache is given, the shared DefaultInstance is used.
        return ColorCorrectionList.CreateNewList(argCorrections, argCache ?? ColorCorrectionListsCache.DefaultInstance);
    }

    /// <summary>
    /// Works on an array copy, so the source list is not modified; an argIndex outside 0 to
    /// Length-1 throws from the array write.
    /// </summary>
    public static ColorCorrectionList CreateNewListWithItemReplaced(this ColorCorrectionList thisCCL,
                                                                    ColorCorrection                     argCc,
                                                                    int                                 argIndex)
    {
        ColorCorrection[] correctionsArray = thisCCL.ToArray();
        correctionsArray[argIndex] = argCc;
        return CreateNewList(correctionsArray, null);
    }

    [NotNull]
    public static ColorCorrectionList CreateNewListWithItemAdded([NotNull] this ColorCorrectionList thisCCL, ColorCorrection argCc)
    {
        // The new correction is placed at the end, after every existing item.
        return CreateNewList(thisCCL.Concat([argCc]));
    }

    /// <summary>
    /// Returns the index of the first match, or -1 if none; for items [A, B, A] with a predicate
    /// matching A, the result is 0.
    /// </summary>
    public static int IndexOf([NotNull] this ColorCorrectionList thisCCL, Func<ColorCorrection, bool> predicate)
    {
        for (int i = 0, n = thisCCL.Length; i < n; ++i)
        {
            if (predicate(thisCCL[i]))
                return i;
        }

        return -1;
    }

    // ReSharper disable once UnusedMember.Global
    public static int LastIndexOf([NotNull] this ColorCorrectionList thisCCL, Func<ColorCorrection, bool> predicate)
    {
        // Scans from the end, so for [A, B, A] and a predicate matching A the result is 2.
        for (int i = thisCCL.Length - 1; i >= 0; --i)
        {
            if (predicate(thisCCL[i]))
                return i;
        }

        return -1;
    }
}

internal class ColorCorrectionListsCache : IColorCorrectionListsCache
{
    [NotNull]
    public static readonly ColorCorrectionListsCache DefaultInstance = new();

    [NotNull]
    private static readonly List<ColorCorrectionList> s_knownCommonCorrections = [ToolDefaults.ColorEditor.Default8SliceBasicCorrection, ColorCorrectionList.Empty];

    [NotNull]
    public ColorCorrectionList TryToGetFromCache([NotNull] ColorCorrectionList argNewList)
    {
        if (s_knownCommonCorrections == null)
            return argNewList;

        ColorCorrectionList? result;

        // The lock serializes lookups on the shared static list across threads.
        lock (s_knownCommonCorrections)
        {
            // List.IndexOf compares with the default equality comparer, so a new list equal to
            // ColorCorrectionList.Empty is swapped for that shared instance.
            int index = s_knownCommonCorrections.IndexOf(argNewList);

            if (index > -1)
                result = s_knownCommonCorrections[index];
            else
                result = argNewList;
        }

        return result;
    }
}
