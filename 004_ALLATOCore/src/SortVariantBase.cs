/*
 * Provides three singleton variant comparers, for rating, color tag and process state, which the
 * image comparers use on first variants. Each one casts both variants to ICoreVariant and compares
 * a single property with CompareTo.
 */
using System;
using System.Collections.Concurrent;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Localization;

namespace ALLATO.Core
{
  internal abstract class SortVariantBase : SortObjectBase<IVariant>
  {
    public static readonly SortVariantBase RatingComparer = new RatingVariantSort();
    public static readonly SortVariantBase ProcessStateComparer = new ProcessStateVariantSort();
    public static readonly SortVariantBase ColorTagComparer = new ColorTagVariantSort();
    /// <summary>
    /// Only the nested classes can derive, so the three static fields are the whole set.
    /// </summary>
    private SortVariantBase() { }
    private class ColorTagVariantSort : SortVariantBase
    {
      protected override int CompareCore(IVariant argX, IVariant argY)
      {
        // The cast throws InvalidCastException for any IVariant that is not an ICoreVariant.
        var v1 = (ICoreVariant)argX;
        var v2 = (ICoreVariant)argY;
        return v1.ColorTagId.CompareTo(v2.ColorTagId);
      }
    }
    private class RatingVariantSort : SortVariantBase
    {
      protected override int CompareCore(IVariant argX, IVariant argY)
      {
        var v1 = (ICoreVariant)argX;
        var v2 = (ICoreVariant)argY;
        return v1.Rating.CompareTo(v2.Rating);
      }
    }

    private class ProcessStateVariantSort : SortVariantBase
    {
      protected override int CompareCore(IVariant argX, IVariant argY)
      {
        var v1 = (ICoreVariant)argX;
        var v2 = (ICoreVariant)argY;
        // Boolean CompareTo ranks false before true, so here variants without process history come
        // before those with it.
        return v1.HasProcessHistory.CompareTo(v2.HasProcessHistory);
      }
    }
  }
}
