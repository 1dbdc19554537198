/*
 * Wraps an IKeyword and forwards every hierarchy call to it, adding an Explicit flag that is true
 * for keywords with no children. The static helpers work in opposite directions. One flattens
 * keyword trees into a sorted, de-duplicated list of the paths of explicit AppliedKeywords. The
 * other parses a string through Keyword.GetKeywordsFromString, with a private creator so that
 * created nodes are AppliedKeyword instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.Keyword {
    public class AppliedKeyword : IKeyword {
        private readonly IKeyword m_keyword;

        /// <summary>
        /// Explicit is derived from the wrapped keyword, so it turns false as soon as a child is
        /// added.
        /// </summary>
        public bool Explicit { get { return !HasChildren; } }

        public IKeyword Parent { get { return m_keyword.Parent; } set { m_keyword.Parent = value; } }

        public IEnumerable<IKeyword> Children { get { return m_keyword.Children; } }

        public void AddChild(IKeyword argKeyword) { m_keyword.AddChild(argKeyword); }

        public void RemoveChild(IKeyword argKeyword) { m_keyword.RemoveChild(argKeyword); }

        public IKeyword AddChild(string argPath, IKeywordCreator argCreator = null)
        {
            var keyword = m_keyword.AddChild(argPath, argCreator);

            return (keyword);
        }

        public string Value { get { return m_keyword.Value; } set { m_keyword.Value = value; } }

        public bool HasChildren { get { return m_keyword.HasChildren; } }

        public bool HasParent { get { return m_keyword.HasParent; } }

        public AppliedKeyword(string argValue) { m_keyword = new Keyword(argValue); }

        public AppliedKeyword(IKeyword argKeyword) { m_keyword = argKeyword; }

        public string Path { get { return m_keyword.Path; } }

        /// <summary>
        /// Compares path and explicitness only; a null argOther throws, and this does not override
        /// Equals(object).
        /// </summary>
        public bool Equals(AppliedKeyword argOther)
        {
            return Path == argOther.Path && Explicit == argOther.Explicit;
        }

        public static List<string> GetSortedStringListFromKeywords(IEnumerable<IKeyword> argKeywords)
        {
            if (argKeywords == null)
            {
                // A null input gives a list holding one empty string, not an empty list.
                return new List<string> { string.Empty };
            }

            // Nested children are walked too, but only nodes that are themselves AppliedKeyword
            // and leaves are kept; for a keyword with two leaf children, only the two children's
            // paths are listed.
            IEnumerable<IKeyword> flattened = argKeywords.Flatten(c => c.Children);
            var stringArray = new List<string>();
            foreach (IKeyword keyword in flattened)
            {
                var appliedKeyword = keyword as AppliedKeyword;
                if (appliedKeyword != null && appliedKeyword.Explicit)
                {
                    stringArray.Add(appliedKeyword.Path);
                }
            }
            // Duplicates are removed before sorting, and the sort uses the default string
            // comparer.
            stringArray = stringArray.Distinct().ToList();
            stringArray.Sort();
            return stringArray;
        }

        public static IEnumerable<AppliedKeyword> GetKeywordsFromString(string argString)
        {
            IEnumerable<IKeyword> keywords = Keyword.GetKeywordsFromString(argString, new AppliedKeywordCreator());
            // The Cast relies on every returned node having been made by AppliedKeywordCreator;
            // any other node type throws when enumerated.
            return keywords.Cast<AppliedKeyword>();
        }

        private class AppliedKeywordCreator : IKeywordCreator {
            public IKeyword CreateKeyword(string argValue) { return new AppliedKeyword(argValue); }
        }
    }
}
