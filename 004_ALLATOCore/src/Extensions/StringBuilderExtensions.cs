/*
 * Appends a value to a StringBuilder, wrapped between a prefix and suffix when asked, and returns
 * the builder so calls can be chained.
 */
namespace ALLATO.Core.Extensions;
using System;
using System.Text;

public static class StringBuilderExtensions
{
    public static StringBuilder AppendSurroundedIf(this StringBuilder argStringBuilder, String before, String after, String center, Boolean condition)
    {
        // A null or empty center appends nothing, not even the surroundings; for example ("(",
        // ")", "x", true) appends "(x)", while false appends just "x".
        if (String.IsNullOrEmpty(center))
        {
            return argStringBuilder;
        }

        if (condition)
        {
            return argStringBuilder.Append(before).Append(center).Append(after);
        }

        return argStringBuilder.Append(center);
    }
}
