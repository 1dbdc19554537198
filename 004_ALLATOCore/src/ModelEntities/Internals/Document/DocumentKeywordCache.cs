/*
 * Keeps a document's keywords as full paths in a thread-safe string set, with levels separated by
 * '|'. The add methods normalize their input through KeywordHelpers and add only missing entries.
 * Remove, rename and move each act on a path and on every path below it. Each of these raises
 * Updated once, only if the set changed, and returns whether it did. ExtendKeywordLibrary adds
 * strings as given, without normalizing them or raising Updated, and then sets IsLoaded, which
 * raises Loaded. Import and Export do nothing and return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.Keyword;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    internal class DocumentKeywordCache : IKeywordLibrary
    {

        /// <summary>
        /// Each entry is a whole path such as "a|b", not a tree node, so subtree operations work by
        /// prefix matching.
        /// </summary>
        private readonly ThreadSafeHashSet<string> m_keywords;

        private bool m_isLoaded;

        public DocumentKeywordCache()
        {
            m_keywords = new ThreadSafeHashSet<string>();
        }

        public IEnumerable<string> GetKeywords()
        {
            return m_keywords;
        }

        public bool AddKeyword(string argKeyword)
        {
            // One input can normalize to several keywords; the non-short-circuit |= calls
            // AddIfMissing for each of them, and Updated fires at most once at the end.
            string[] keywords = KeywordHelpers.NormalizeKeywordString(argKeyword);
            bool added = false;
            foreach (var keyword in keywords)
            {
                added |= AddIfMissing(keyword);
            }
            return RaiseUpdatedIf(added);
        }

        public bool AddKeywords(IEnumerable<string> argNewKeywords)
        {
            bool added = false;
            // A null collection is treated as empty and raises nothing.
            foreach (var keyword in argNewKeywords ?? Enumerable.Empty<string>())
            {
                foreach (var normalized in KeywordHelpers.NormalizeKeywordString(keyword))
                {
                    added |= AddIfMissing(normalized);
                }
            }
            return RaiseUpdatedIf(added);
        }

        /// <summary>Removes the keyword path and every path below it.</summary>
        public bool RemoveKeyword(string argKeyword) => RemoveKeywords(new[] { argKeyword });

        public bool RemoveKeywords(IEnumerable<string> argKeywordsToRemove)
        {
            bool removed = false;
            foreach (var path in argKeywordsToRemove ?? Enumerable.Empty<string>())
            {
                // Matches are copied to a list before any removal, so the set is not changed while
                // it is being enumerated; removing "a" removes "a" and "a|b" but keeps "ab".
                foreach (var keyword in m_keywords.Where(k => IsAtOrBelow(k, path)).ToList())
                {
                    removed |= m_keywords.Remove(keyword);
                }
            }
            return RaiseUpdatedIf(removed);
        }

        /// <summary>Gives the last level of the path a new name, for the path and the paths below it.</summary>
        public bool EditKeyword(string argOldKeywordPath, string argNewKeywordValue)
        {
            // A blank old path or new name returns false with no change and no event.
            if (string.IsNullOrWhiteSpace(argOldKeywordPath) || string.IsNullOrWhiteSpace(argNewKeywordValue))
            {
                return false;
            }
            var separator = argOldKeywordPath.LastIndexOf(PathSeparator);
            // Only the last level is replaced and the new name is trimmed: "a|b" with " c " gives
            // "a|c", and "a|b|d" becomes "a|c|d" in Reparent; a top-level "a" with "x" gives "x".
            var newPath = (separator < 0 ? string.Empty : argOldKeywordPath.Substring(0, separator + 1)) + argNewKeywordValue.Trim();
            return RaiseUpdatedIf(Reparent(new[] { argOldKeywordPath }, p => newPath));
        }

        /// <summary>Puts the paths, with what is below them, under a new parent (at the top level for an empty one).</summary>
        public bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath)
        {
            // A parent "p" gives the prefix "p|"; a blank parent moves paths to the top level.
            var prefix = string.IsNullOrWhiteSpace(argNewParentPath) ? string.Empty : argNewParentPath + PathSeparator;
            return RaiseUpdatedIf(Reparent(argPathsToMove, p =>
            {
                var separator = p.LastIndexOf(PathSeparator);
                // Only the last level of a moved path is kept: moving "a|b" under "x" gives "x|b",
                // and "a|b|c" becomes "x|b|c".
                return prefix + (separator < 0 ? p : p.Substring(separator + 1));
            }));
        }

        /// <summary>The cache holds what the document's variants carry; it reads and writes no library file.</summary>
        public bool Import(string argPath, KeywordLibraryImportSource argImportSource) => false;

        public bool Export(string argPath) => false;

        public string Name { get; set; }

        public string PersistedName => Name;

        /// <summary>
        /// A new Guid is made for each instance and is not read from any stored data.
        /// </summary>
        public Guid UUID { get; } = Guid.NewGuid();

        public bool IsDocumentLibrary => true;

        public bool IsReadOnly => false;

        public event Updated Updated;

        /// <summary>
        /// One path per line, ordered by ordinal comparison, so the output does not depend on the
        /// set's internal order.
        /// </summary>
        public string GetPersistencyString() => string.Join(Environment.NewLine, m_keywords.OrderBy(k => k, StringComparer.Ordinal));

        private const char PathSeparator = '|';

        private static bool IsAtOrBelow(string argKeyword, string argPath)
        {
            // Appending the separator keeps "ab" from counting as below "a".
            return argKeyword == argPath || argKeyword.StartsWith(argPath + PathSeparator, StringComparison.Ordinal);
        }

        private bool Reparent(IEnumerable<string> argPaths, Func<string, string> argNewPath)
        {
            bool changed = false;
            // Null and empty paths are skipped.
            foreach (var path in (argPaths ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrEmpty(p)))
            {
                var newPath = argNewPath(path);
                // Each match under the old path is rebuilt as newPath plus the rest of its text;
                // changed is set for every match, even when the new path equals the old one, so
                // such a call still raises Updated.
                foreach (var keyword in m_keywords.Where(k => IsAtOrBelow(k, path)).ToList())
                {
                    m_keywords.Remove(keyword);
                    m_keywords.Add(newPath + keyword.Substring(path.Length));
                    changed = true;
                }
            }
            return changed;
        }

        private bool AddIfMissing(string argKeyword)
        {
            if (m_keywords.Contains(argKeyword))
            {
                return false;
            }
            m_keywords.Add(argKeyword);
            return true;
        }

        private bool RaiseUpdatedIf(bool argChanged)
        {
            if (argChanged)
            {
                Updated?.Invoke(this);
            }
            return argChanged;
        }

        public void ExtendKeywordLibrary(IEnumerable<string> argKeywords)
        {
            // Entries are added without normalization and without Updated; a null argument throws
            // in the foreach.
            foreach (string keyword in argKeywords)
            {
                m_keywords.Add(keyword);
            }

            // IsLoaded is set on every call, so Loaded is raised again each time a handler is
            // attached.
            IsLoaded = true;
        }

        public bool IsLoaded
        {
            get { return m_isLoaded; }
            private set
            {
                // The handler is copied to a local before the check, so an unsubscribe between the
                // check and the call cannot leave it null; setting false raises nothing.
                m_isLoaded = value; Loaded handler = Loaded;
                if (m_isLoaded && handler != null)
                {
                    handler();
                }
            }
        }

        public event Loaded Loaded;
    }

}
