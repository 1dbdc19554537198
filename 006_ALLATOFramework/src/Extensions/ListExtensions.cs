using System;
using System.Collections.Generic;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Extensions
{
  public static class ListExtensions
  {
    /// <summary>
    /// Overwrites each slot in place with factory(index). The count never changes, and a null list
    /// is returned as null without calling the factory.
    /// </summary>
    public static IList<T> Initialize<T>([CanBeNull] this IList<T> argList, [NotNull] Func<int, T> argFactory)
    {
      if (argList != null)
      {
        for (int i = 0, lSize = argList.Count; i < lSize; i++)
        {
          argList[i] = argFactory(i);
        }
      }
      return argList;
    }

    /// <summary>
    /// Transforms all objects into a string and concatenates them.
    /// </summary>
    /// <remarks>
    /// If converter is null, all elements are transformed into a string using
    /// their default ToString() method.
    /// </remarks>
    /// <param name="argConverter">in case it is null, the object's ToString() method will be used</param>
    public static string ToStringList<T>([CanBeNull] this IList<T> argList, [CanBeNull] Func<T, string> argConverter = null)
    {
      if (argList == null || argList.Count == 0) return string.Empty;
      if (argConverter == null) argConverter = o => o.ToString();
      int lCount = argList.Count;
      var lBuilder = new System.Text.StringBuilder(lCount * 10);
      // All elements but the last end with a newline, so {a, b} gives "a", a newline, then "b"
      // with no trailing newline.
      for (int i = 0; i < lCount - 1; i++)
      {
        lBuilder.AppendLine(argConverter(argList[i]));
      }
      lBuilder.Append(argConverter(argList[lCount - 1]));
      return lBuilder.ToString();
    }

    public static string ToStringList<T>([CanBeNull] this IEnumerable<T> argList, [CanBeNull] Func<T, string> argConverter = null)
    {
      if (argList == null) return string.Empty;
      if (argConverter == null) argConverter = o => o.ToString();
      var lBuilder = new System.Text.StringBuilder();
      foreach (var lElement in argList)
      {
        lBuilder.AppendLine(argConverter(lElement));
      }

      // Each element added a newline, and removing the last one matches the IList overload. An
      // empty sequence yields an empty string.
      if (lBuilder.Length == 0) return string.Empty;
      int lCount = System.Environment.NewLine.Length;
      return lBuilder.Remove(lBuilder.Length - lCount, lCount).ToString();
    }
  }
}
