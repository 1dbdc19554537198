using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Class for disambiguating IKeywords from one another.
    /// </summary>
    public static class KeywordDisambiguator
    {
        /// <summary>
        /// Find a string that uniquely Disambiguates this keyword from any other in argAllKeywordsCollection.
        /// </summary>
        /// <param name="argKeyword"></param>
        /// <param name="argAllKeywordsCollection"></param>
        /// <returns></returns>
        public static string Disambiguate(IKeyword argKeyword, IEnumerable<IKeyword> argAllKeywordsCollection)
        {
            // A null keyword yields an empty string rather than throwing, so callers can use the
            // result as a display label directly.
            if(argKeyword == null)
            {
                return string.Empty;
            }

            string keywordValue = argKeyword.Value;

            if(argAllKeywordsCollection == null)
            {
                return keywordValue;
            }

            try
            {
                // Only keywords sharing the value but on a different path are ambiguous; the
                // keyword itself and exact path duplicates are skipped.
                IEnumerable<IKeyword> ambiguousKeywords = argAllKeywordsCollection
                    .Where(k => k != null && k.Value == keywordValue && k.Path != argKeyword.Path);

                string mostSpecific = keywordValue;
                // The longest result wins, since each extra "<ancestor" segment means the two
                // paths had to be compared one level higher.
                foreach(IKeyword ambiguousKeyword in ambiguousKeywords)
                {
                    string d = DisambiguateKeywords(argKeyword, ambiguousKeyword);
                    if(d.Length > mostSpecific.Length)
                    {
                        mostSpecific = d; // This was deeper
                    }
                }

                return mostSpecific;
            }
            catch(Exception ex)
            {
                // Any failure while walking parents is logged and the bare value is returned, so
                // disambiguation never throws to the caller.
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.None, ex,
                    "Exception caught in KeywordDisambiguator.Disambiguate().");
            }

            return keywordValue;
        }

        /// <summary>
        /// Compare two IKeywords with the same value, and create a string that disambiguates between the two.
        /// </summary>
        /// <param name="argKeyword"></param>
        /// <param name="argAmbiguousKeyword"></param>
        /// <returns></returns>
        private static string DisambiguateKeywords([NotNull] IKeyword argKeyword, IKeyword argAmbiguousKeyword)
        {
            string value = argKeyword.Value;
            if(argAmbiguousKeyword == null || value != argAmbiguousKeyword.Value)
            {
                return value;
            }

            if(!argKeyword.HasParent)
            {
                return value;
            }

            // Recurses up both parent chains and appends "<parent" while the values keep matching.
            // For example, "penguin" under "bird" and under "toy" gives "penguin<bird".
            return $"{value}<{DisambiguateKeywords(argKeyword.Parent, argAmbiguousKeyword.Parent)}";
        }
    }
}
