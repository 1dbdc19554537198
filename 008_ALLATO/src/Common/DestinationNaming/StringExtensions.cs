using System;
using System.IO;
using ALLATO.Framework;

namespace ALLATO.Common.DestinationNaming
{
    /// <summary>
    /// Cleans token output so it can appear in a file or folder name.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces the illegal characters of a string.
        /// </summary>
        /// <param name="argSelf">The string to replace the illegal characters of.</param>
        /// <param name="argInputValidation">The type of input validation to do.</param>
        /// <returns>Legal string.</returns>
        public static string ReplaceIllegalCharacters(this string argSelf, InputValidation argInputValidation)
        {
            if (argInputValidation == InputValidation.None)
            {
                return argSelf;
            }

            // Slashes and colons become hyphens before removal, so dates like 01/01/14 or times
            // like 20:42 keep separators instead of running together.
            argSelf = argSelf.Replace("/", "-").Replace(":", "-");

            char[] invalidChars = argInputValidation == InputValidation.Filename 
                ? Path.GetInvalidFileNameChars() 
                : PathHelper.GetInvalidPathChars();

            // Sorted so BinarySearch can be used; BinarySearch needs an ascending array.
            Array.Sort(invalidChars);
            // Walks backwards so removing a character does not shift the indexes still to be
            // checked.
            for (int i = argSelf.Length - 1; i >= 0; i--)
            {
                if (Array.BinarySearch(invalidChars, argSelf[i]) >= 0)
                {
                    argSelf = argSelf.Remove(i, 1);
                }
            }

            return argSelf;
        }
    }   
}
