/*
 * Supplies the fixed set of image comparers used for sorting, each a singleton exposed as a static
 * field of the abstract base. Every comparer overrides CompareCore from SortObjectBase. Some read
 * image properties directly. The metadata ones fetch a typed value by key and hand it to one
 * shared comparer for strings, ints, floats and dates. The variant ones apply a SortVariantBase
 * comparer to each image's first variant. Name and date comparisons fall through further keys when
 * they tie, so equal primary values still get a definite order.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.ModelEntities.Internals;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Extensions;
using ALLATO.Localization;

namespace ALLATO.Core
{
  internal abstract class SortImageBase : SortObjectBase<BriviVelImage>
  {

    public static readonly SortImageBase NameComparer = new ImageNameComparer();
    public static readonly SortImageBase ExtensionComparer = new ImageFileExtensionComparer();
    public static readonly SortImageBase FileSizeComparer = new ImageFileSizeComparer();
    /// <summary>
    /// Each metadata comparer pairs a key with UniversalSortComparer.Instance, taken through its
    /// IComparer&lt;T&gt; interface, so T must be string, int, float or DateTime.
    /// </summary>
    public static readonly SortImageBase MetadataISOComparer = new TypedMetadataComparer<int>("IB_I_ISO", UniversalSortComparer.Instance);
    /// <summary>
    /// Date is the only metadata key whose ties fall back to name order: two images with equal date
    /// values are then ordered by display name, folder and file name.
    /// </summary>
    public static readonly SortImageBase MetadataDateComparer = new TypedMetadataComparerWithNameFallback<DateTime>("IB_S_EXP_DATE", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataWidthComparer = new TypedMetadataComparer<int>("IB_I_WIDTH", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataHeightComparer = new TypedMetadataComparer<int>("IB_I_HEIGHT", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataLensComparer = new TypedMetadataComparer<String>("IB_S_CAMERA_LENS", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataFocalLengthComparer = new TypedMetadataComparer<float>("IB_F_EXP_FOCALLENGTH", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataApertureComparer = new TypedMetadataComparer<float>("IB_F_EXP_APERTURE", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataShutterSpeedComparer = new TypedMetadataComparer<float>("IB_F_EXP_SHUTTERSPEED", UniversalSortComparer.Instance);
    public static readonly SortImageBase MetadataSequenceIdComparer = new TypedMetadataComparer<string>("IB_S_MULTISHOT_SEQUENCEID", UniversalSortComparer.Instance);
    /// <summary>
    /// Under these three, image order follows only the first variant of each image; any other
    /// variants are ignored.
    /// </summary>
    public static readonly SortImageBase PrimaryVariantRatingComparer = new VariantsSorter(SortVariantBase.RatingComparer);
    public static readonly SortImageBase PrimaryVariantColorTagComparer = new VariantsSorter(SortVariantBase.ColorTagComparer);
    public static readonly SortImageBase PrimaryVariantProcessedComparer = new VariantsSorter(SortVariantBase.ProcessStateComparer);
    /// <summary>
    /// The private constructor lets only the nested classes derive, so the static fields above are
    /// the complete set of image comparers.
    /// </summary>
    private SortImageBase() { }

    private class VariantsSorter : SortImageBase
    {
      private readonly IComparer<IVariant> m_variantComparer;
      public VariantsSorter(IComparer<IVariant> argComparer) => this.m_variantComparer = argComparer;

      protected override int CompareCore(BriviVelImage argX, BriviVelImage argY)
      {
        // FirstOrDefault yields null for an image without variants.
        var v1 = argX.Variants.FirstOrDefault();
        var v2 = argY.Variants.FirstOrDefault();
        // Identical references, including two null first variants, count as equal without
        // consulting the variant comparer.
        if (ReferenceEquals(v1, v2))
        {
          return 0;
        }
        return this.m_variantComparer.Compare(v1, v2);
      }
    }

    /// <summary>
    /// One comparer covers all four value types so every metadata field can share a single
    /// instance; only the string overload needs null handling.
    /// </summary>
    private class UniversalSortComparer : IComparer<string>, IComparer<int>, IComparer<float>, IComparer<DateTime>
    {
      private UniversalSortComparer() {}
      public int Compare(string argX, string argY)
      {
        // Null strings are treated as empty, so a missing string value ranks together with empty
        // ones.
        var x = argX ?? String.Empty;
        var y = argY ?? String.Empty;
        return StringLogicalComparer.CompareStrings(x, y);
      }
      public int Compare(int argX, int argY) => argX.CompareTo(argY);

      public int Compare(float argX, float argY) => argX.CompareTo(argY);

      public int Compare(DateTime argX, DateTime argY) => argX.CompareTo(argY);

      public static readonly UniversalSortComparer Instance = new UniversalSortComparer();

    }

    private class TypedMetadataComparerWithNameFallback<T> : TypedMetadataComparer<T>
    {
      private readonly ImageNameComparer m_nameFallbackComparer = new ImageNameComparer();
      public TypedMetadataComparerWithNameFallback(string argMetadataKey, IComparer<T> argComparer) : base(argMetadataKey, argComparer) {}
      /// <summary>
      /// The metadata value decides first; only a tie (result 0) runs the name comparer's full
      /// chain.
      /// </summary>
      protected override int CompareCore(BriviVelImage argX, BriviVelImage argY)
      {
        var compResult = base.CompareCore(argX, argY);
        if (compResult != 0)
        {
          return compResult;
        }
        return this.m_nameFallbackComparer.Compare(argX, argY);
      }
    }

    private class TypedMetadataComparer<T> : SortImageBase
    {
      private readonly string m_metadataKey;
      private readonly IComparer<T> m_comparer;
      public TypedMetadataComparer(string argMetadataKey, IComparer<T> argComparer)
      {
        if (argMetadataKey == null)
        {
          throw new ArgumentNullException(nameof(argMetadataKey));
        }
        if (argComparer == null)
        {
          throw new ArgumentNullException(nameof(argComparer));
        }
        this.m_metadataKey = argMetadataKey;
        this.m_comparer = argComparer;
      }

      /// <summary>
      /// The typed value of the key is read from each image, and the ordering is left entirely to
      /// m_comparer.
      /// </summary>
      protected override int CompareCore(BriviVelImage argX, BriviVelImage argY)
      {
        var v1 = argX.GetMetaDataValueTyped<T>(this.m_metadataKey);
        var v2 = argY.GetMetaDataValueTyped<T>(this.m_metadataKey);
        return this.m_comparer.Compare(v1, v2);
      }
    }

    private class ImageNameComparer : SortImageBase
    {
      /// <summary>
      /// Four keys are checked in turn, each only if every earlier one tied: display name in
      /// logical order, display name ordinal, normalized directory path ordinal, then file name
      /// ordinal. Two images both shown as "IMG_1" in different folders tie on both name steps and
      /// are ordered by their directory paths.
      /// </summary>
      protected override int CompareCore(BriviVelImage argX, BriviVelImage argY)
      {
        var result = 0;
        var n1 = argX?.DisplayName;
        var n2 = argY?.DisplayName;
        // When both names are null or empty, the logical comparison is skipped and result stays 0,
        // so the ordinal steps decide.
        if (!string.IsNullOrEmpty(n1) || !string.IsNullOrEmpty(n2))
        {
          result = StringLogicalComparer.CompareStrings(n1, n2);
        }
        if (result == 0)
        {
          result = String.CompareOrdinal(n1, n2);
        }
        if (result == 0)
        {
          result = string.CompareOrdinal(argX?.ImageDirectoryIdentificationNormalizedPath, argY?.ImageDirectoryIdentificationNormalizedPath);
        }
        return result == 0 ? String.CompareOrdinal(argX?.FileName, argY?.FileName) : result;
      }
    }

    private class ImageFileSizeComparer : SortImageBase
    {
      protected override int CompareCore(BriviVelImage argX, BriviVelImage argY)
      {
        // Sizes compare through their own CompareTo with no tie-breaker, so equal sizes stay
        // equal.
        var x = argX.FileSize;
        var y = argY.FileSize;
        return x.CompareTo(y);
      }
    }

    private class ImageFileExtensionComparer : SortImageBase
    {
      /// <summary>
      /// Uses the same two-step scheme as the name comparer, applied to the extension alone and
      /// with no further tie-breakers.
      /// </summary>
      protected override int CompareCore(BriviVelImage argX, BriviVelImage argY)
      {
        var v1 = argX.FileNameExtension;
        var v2 = argY.FileNameExtension;
        var result = 0;
        if (!string.IsNullOrEmpty(v1) || !string.IsNullOrEmpty(v2))
        {
          result = StringLogicalComparer.CompareStrings(v1, v2);
        }
        return result == 0 ? String.CompareOrdinal(v1, v2) : result;
      }
    }
  }
}
