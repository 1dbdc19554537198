using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Provides helper methods for making it easier to do operations on keyword hierarchies.
    /// </summary>
    public static class KeywordHelpers
    {
        /// <summary>
        /// If you are faced with having to merge multiple flattened hierarchical keyword strings with different delimiters, 
        /// use this function to clean up the string and normalize it.
        /// </summary>
        /// <param name="argString">The string to merge</param>
        /// <returns></returns>
        [NotNull]
        public static IEnumerable<IKeyword> GetKeywordFlattenedHierarchy(string argString)
        {
            // Splits on ',' and ';' first, then builds the hierarchy from the resulting '|' paths.
            return GetKeywordFlattenedHierarchy(NormalizeKeywordString(argString));
        }

        /// <summary>
        /// Returns the keyword hierarchy from the argPaths strings.
        /// 
        /// Example of input:
        ///   Thunder Bay|Mackenzie Drilling Rig,Copper Cliff|Orell's Birch,Coniston|Glenn-Charlotte Copper Mining
        /// 
        /// Example of output:
        /// * Thunder Bay
        ///     * Mackenzie Drilling Rig
        /// * Copper Cliff
        ///     * Orell's Birch
        /// * Coniston
        ///     * Glenn-Charlotte Copper Mining
        ///         
        /// The recommendation is that this function be run on batches of keywords, as it is faster when given
        /// a large number of keywords at once.
        /// </summary>
        /// <param name="argPaths">string, string, string, etc.</param>
        [NotNull]
        public static IEnumerable<IKeyword> GetKeywordFlattenedHierarchy([NotNull] IEnumerable<string> argPaths)
        {
            Dictionary<string, IKeyword> pathsDictionary = new Dictionary<string, IKeyword>();

            // Roots are keyed by their first segment, so paths sharing a root add children to one
            // root keyword instead of creating duplicates.
            foreach(string path in argPaths.NoNulls())
            {
                List<string> fields = path.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Trim())
                    .Where(v => !string.IsNullOrEmpty(v))
                    .ToList();

                if(fields.Any())
                {
                    string value = fields[0];
                    IKeyword parentKeyword;
                    if(!pathsDictionary.TryGetValue(value, out parentKeyword))
                    {
                        parentKeyword = new Keyword(value);
                        // Keyed by Path; the lookup above uses the value, which is the same thing
                        // for a root keyword.
                        pathsDictionary.Add(parentKeyword.Path, parentKeyword);
                    }
                    // Removes the first occurrence only, so "a|a" still keeps its child "a".
                    fields.Remove(value);

                    string childrenString = null;

                    if(fields.Any())
                    {
                        childrenString = string.Join('|'.ToString(), fields);
                        // The rest of the path is passed as one "|" string, and AddChild builds
                        // the deeper levels from it.
                        parentKeyword.AddChild(childrenString);
                    }
                }
            }

            // The result lists every node, roots and descendants, flattened into one list.
            return pathsDictionary.Values
                .Flatten(keyword => keyword.Children)
                .ToList();
        }

        /// <summary>
        /// Returns the keyword hierarchy from the argString, which is a string containing a hierarchical keyword phrase
        /// e.g. "animal<bird<penguin"
        ///      "animal|bird|penguin"
        /// </summary>
        [NotNull]
        public static IEnumerable<IKeyword> GetKeywordHierarchyFromString(string argString)
        {
            string[] paths = NormalizeKeywordString(argString);

            List<IKeyword> output = new List<IKeyword>();

            foreach(string path in paths)
            {
                string[] values = path.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                if(values.Length == 0)
                {
                    continue;
                }

                Keyword keyword = new Keyword(values[0]);
                
                // Adds the remaining levels under the root; the root itself or the returned child
                // is stored, depending on what AddChild returns.
                output.Add(values.Length > 1 ? keyword.AddChild(string.Join('|'.ToString(), values.Skip(1))) : keyword);
            }

            return output;
        }

        /// <summary>
        /// Normalizes the input string to use expected separators.
        /// 
        /// Takes a string and returns a hierarchical keyword string using > or < or | separators, or a comma separated list.
        /// 
        /// There are expected to be 3 use cases where this function should be used:
        /// 1) Normalize keyword path strings e.g. animal | bird | penguin becomes animal|bird|penguin
        /// 2) Normalize keyword flat string of hierarchies e.g. animal|bird|penguin,dog>cat becomes animal|bird|penguin and dog|cat
        /// 3) Imported lightroom keywords e.g. animal|bird|penguin;animal|cat|dog
        /// </summary>
        [NotNull]
        public static string[] NormalizeKeywordString(string argString)
        {
            // Multi-line input is rejected as a whole and yields an empty array, not a partial
            // parse.
            if(string.IsNullOrWhiteSpace(argString) ||
                argString.IndexOf(Environment.NewLine, StringComparison.InvariantCulture) != -1)
            {
                return new string[0];
            }

            string[] normalizedKeywords = argString.Split(KeywordSerialization.KeywordSeparators.ToArray(),
                StringSplitOptions.RemoveEmptyEntries);

            for(int i = 0; i < normalizedKeywords.Length; i++)
            {
                string[] sections = null;

                // It doesn't make sense to have both
                if(normalizedKeywords[i].Contains('>') && normalizedKeywords[i].Contains('<') ||
                    normalizedKeywords[i].Contains('>') && normalizedKeywords[i].Contains('|') ||
                    normalizedKeywords[i].Contains('<') && normalizedKeywords[i].Contains('|'))
                {
                    normalizedKeywords[i] = null;
                    continue;
                }

                if(normalizedKeywords[i].Contains('>'))
                {
                    sections = normalizedKeywords[i].Split('>');
                }
                else if(normalizedKeywords[i].Contains('<'))
                {
                    sections = normalizedKeywords[i].Split('<');
                    // '<' lists child first ("penguin<bird<animal"), so it is reversed to
                    // root-first order, giving "animal|bird|penguin".
                    sections = Enumerable.Reverse(sections).ToArray();
                }
                else if(normalizedKeywords[i].Contains('|'))
                {
                    sections = normalizedKeywords[i].Split('|');
                }

                if(sections != null)
                {
                    // An empty level such as "animal||penguin" or a trailing ">" drops the whole
                    // entry instead of producing a gap in the path.
                    if(sections.Any(string.IsNullOrWhiteSpace))
                    {
                        normalizedKeywords[i] = null;
                        continue;
                    }

                    for(int j = 0; j < sections.Length; j++)
                    {
                        sections[j] = sections[j].Trim();
                    }

                    normalizedKeywords[i] = string.Join('|'.ToString(), sections);
                }
                else
                {
                    normalizedKeywords[i] = normalizedKeywords[i].Trim();
                }
            }

            // Entries set to null above are filtered out here, so rejected entries simply
            // disappear from the output.
            return normalizedKeywords.NoNulls().ToArray();
        }

        /// <summary>
        /// Returns true if the keyword value is a valid hierarchical keyword e.g. does not contain separators
        /// </summary>
        /// <param name="argValue"></param>
        /// <returns></returns>
        public static bool IsValidHierarchicalKeyword(string argValue)
        {
            // Only ',' and ';' are checked here; level separators are allowed because the value
            // may be a path.
            return argValue != null && !KeywordSerialization.KeywordSeparators.Any(s => argValue.Contains(s));
        }

        /// <summary>
        /// Checks if the given value is a valid keyword
        /// </summary>
        /// <param name="argValue"></param>
        /// <returns></returns>
        public static bool IsValidKeywordValue(string argValue)
        {
            // This stricter check also rejects '|', '<' and '>', so a single keyword level cannot
            // hold a separator.
            return argValue != null && !KeywordSerialization.AllKeywordSeparators.Any(s => argValue.Contains(s));
        }

        /// <summary>
        /// Convert the keyword collection into a comma-separated string containing hierarchical keywords.
        /// </summary>
        /// <param name="argKeywords"></param>
        public static string GetKeywordsAsFlattenedString(IEnumerable<IKeyword> argKeywords)
        {
            return string.Join(','.ToString(), GetStringListFromKeywords(argKeywords));
        }

        /// <summary>
        /// This function takes a collection of IKeywords and convert it into a comma-less list of strings containing hierarchical keywords.
        /// </summary>
        /// <param name="argKeywords"></param>
        public static List<string> GetStringListFromKeywords(IEnumerable<IKeyword> argKeywords)
        {
            if(argKeywords == null)
            {
                // Null input yields a list with one empty string, so joining it gives "" rather
                // than null.
                return new List<string>(new[] { string.Empty });
            }

            IEnumerable<IKeyword> collection = argKeywords.Flatten(c => c.Children);

            List<string> stringCollection = new List<string>();
            foreach(IKeyword keyword in collection)
            {
                // Only concrete Keyword instances contribute a path; other IKeyword
                // implementations are skipped.
                Keyword keywordImplementation = keyword as Keyword;
                if(keywordImplementation != null)
                {
                    stringCollection.Add(keywordImplementation.Path);
                }
            }

            // Shared ancestors appear once per descendant after flattening, so duplicate paths are
            // removed.
            stringCollection = stringCollection.Distinct().ToList();

            return stringCollection;
        }

        /// <summary>
        /// Gets the parent of the given child from within argAllKeywords.
        /// </summary>
        /// <param name="argChildKeyword">Child whose parent we want.</param>
        /// <param name="argAllKeywords">Collection to search.</param>
        [CanBeNull]
        public static IKeyword GetParentByPath(IKeyword argChildKeyword, IEnumerable<IKeyword> argAllKeywords)
        {
            // The parent path is found by stripping "|value" from the end, e.g. "animal|bird"
            // minus "|bird" is "animal".
            string keywordEndFormat = '|' + argChildKeyword.Value;

            string path = argChildKeyword.Path;
            // A path no longer than "|value" is a root keyword and has no parent.
            if(path.Length <= keywordEndFormat.Length)
            {
                 return null;
            }

            string parentPath = path.Substring(0, path.Length - keywordEndFormat.Length);
            // First throws if the parent path is not in the collection, so the collection must
            // contain every ancestor.
            return argAllKeywords.First(k => k.Path == parentPath);
        }

        /// <summary>
        /// Gets the direct children of the given parent from within argAllKeywords.
        /// </summary>
        /// <param name="argParentKeyword">Parent whose children we want.</param>
        /// <param name="argAllKeywords">Collection to search.</param>
        public static IEnumerable<IKeyword> GetChildrenByPath(IKeyword argParentKeyword, IEnumerable<IKeyword> argAllKeywords)
        {
            var keywordsList = new List<IKeyword>();

            foreach(var keyword in argAllKeywords)
            {
                if(keyword.Path.Equals(argParentKeyword.Path))
                {
                    continue;
                }

                string parentPathFormat = argParentKeyword.Path + '|';
                // The remainder after "parent|" must equal the value itself, which keeps only
                // direct children and excludes grandchildren.
                if(keyword.Path.StartsWith(parentPathFormat) && keyword.Path.Substring(parentPathFormat.Count()) == keyword.Value)
                {
                    keywordsList.Add(keyword);
                }
            }

            return keywordsList;
        }

        /// <summary>
        /// Gets all descendants of the given parent within argAllKeywords.
        /// </summary>
        /// <param name="argParentKeyword">Parent whose descendants to search for.</param>
        /// <param name="argAllKeywords">Collection to search.</param>
        public static IEnumerable<IKeyword> GetChildrenByPathRecursive(IKeyword argParentKeyword, IEnumerable<IKeyword> argAllKeywords)
        {
            var keywordsList = new List<IKeyword>();

            foreach(var keyword in argAllKeywords)
            {
                if(keyword.Path.Equals(argParentKeyword.Path))
                {
                    continue;
                }

                string parentPathFormat = argParentKeyword.Path + '|';
                // The trailing '|' stops "animal" from matching a sibling such as "animals|cat".
                if(keyword.Path.StartsWith(parentPathFormat))
                {
                    keywordsList.Add(keyword);
                }
            }

            return keywordsList;
        }
    }
}
