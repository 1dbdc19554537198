using System;
using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Default implementation of IKeywordOperations
    /// </summary>
    public class KeywordOperations : IKeywordOperations
    {
        [NotNull] private readonly Func<IEnumerable<IKeyword>> m_getKeywords;
        [NotNull] private readonly Action<IReadOnlyList<IKeyword>> m_setKeywords;
        [NotNull] private readonly Action m_clearKeywords;
        [NotNull] private readonly Func<IKeyword, IEnumerable<IKeyword>> m_getAncestors;

        /// <summary>
        /// Creates a KeywordOperations object which will use the passed in delegates to retrieve/update keywords.
        /// 
        /// This object is designed to only modify the passed in keywords when the set-keyword delegate is called, so the
        /// original keyword collection won't be modified until that is the case and all final keyword operations will
        /// have to be done within the set-keyword delegate.
        /// </summary>
        /// <param name="argGetKeywords">Populates the current document keywords (collection returned will also be saved in document)</param>
        /// <param name="argSetKeywords">Sets the current document keywords and persist the keywords in the document</param>
        /// <param name="argClearKeywords">Clears all the keywords in the document</param>
        /// <param name="argGetAncestors">Called by the object implementing this interface to get the ancestors of a keyword (internally by the AddKeyword* functions)</param>
        public KeywordOperations([NotNull] Func<IEnumerable<IKeyword>> argGetKeywords, [NotNull] Action<IReadOnlyList<IKeyword>> argSetKeywords,
            [NotNull] Action argClearKeywords, [NotNull] Func<IKeyword, IEnumerable<IKeyword>> argGetAncestors)
        {
            m_getKeywords = argGetKeywords;
            m_setKeywords = argSetKeywords;
            m_clearKeywords = argClearKeywords;
            m_getAncestors = argGetAncestors;
        }

        /// <summary>
        /// Gets the current document keywords
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IKeyword> GetKeywords()
        {
            IEnumerable<IKeyword> keywords = m_getKeywords();
            if(keywords == null)
            {
                return Enumerable.Empty<IKeyword>();
            }

            return keywords;
        }

        /// <summary>
        /// Returns a collection containing the given keyword and all its descendants if any descendant exists.
        /// </summary>
        /// <param name="argKeyword">Root of the collection.</param>
        /// <returns>The collection containing the given keyword and all its descendants or just the given keyword.</returns>
        public IEnumerable<IKeyword> GetKeywordWithAllChildren([NotNull] IKeyword argKeyword)
        {
            IKeyword[] rootKeyword = { argKeyword };
            // Null from the delegate means no document keywords, so only the root is returned.
            var keywordsList = m_getKeywords()?.ToList();
            if(keywordsList == null)
            {
                return rootKeyword;
            }

            var childrenKeywords = KeywordHelpers.GetChildrenByPathRecursive(argKeyword, keywordsList);

            return childrenKeywords.Count() == 0
                ? rootKeyword
                : rootKeyword.Concat(childrenKeywords);
        }

        /// <summary>
        /// Add keywords that do not already exist to the keyword collection.
        /// </summary>
        /// <param name="argKeywords">The keywords to add.</param>
        public void AddKeywords(IEnumerable<IKeyword> argKeywords)
        {
            List<IKeyword> keywordsList = m_getKeywords()?.ToList();
            if(keywordsList == null)
            {
                return;
            }

            // Except uses the keywords' default equality, not KeywordEqualByPath or
            // KeywordEqualByValue.
            var keywordsToAdd = argKeywords.Except(keywordsList);
            // Returning early skips SetKeywords, so the document is not rewritten when nothing is
            // added.
            if(!keywordsToAdd.Any())
            {
                return;
            }

            keywordsList.AddRange(keywordsToAdd);

            SetKeywords(keywordsList);
        }

        /// <summary>
        /// Add keywords and their ancestors tree that do not already exist to the keyword collection.
        /// 
        /// Since it adds ancestors, duplicates will not be added.
        /// </summary>
        public void AddKeywordsWithAncestors(IEnumerable<IKeyword> argKeywords)
        {
            List<IKeyword> keywordsList = m_getKeywords()?.ToList();
            if(keywordsList == null)
            {
                return;
            }

            var keywordsToAdd = argKeywords.Except(keywordsList);
            if(!keywordsToAdd.Any())
            {
                return;
            }

            var finalKeywordsToAdd = keywordsToAdd
                .SelectMany(k => m_getAncestors(k))
                .Distinct(new KeywordEqualByPath())
                .Except(keywordsList);

            keywordsList.AddRange(finalKeywordsToAdd);

            SetKeywords(keywordsList);
        }

        /// <summary>
        /// Remove all keywords from the keyword collection.
        /// </summary>
        public void Clear()
        {
            m_clearKeywords();
        }

        /// <summary>
        /// Remove the named keywords from the keyword collection.
        /// 
        /// Note that this function can fail silently: it will only remove the keywords that actually match what's in the collection.
        /// </summary>
        /// <param name="argKeywords">Keywords to remove from the collection.</param>
        public void RemoveKeywords(IEnumerable<IKeyword> argKeywords)
        {
            List<IKeyword> keywordsList = m_getKeywords()?.ToList();
            if(keywordsList == null)
            {
                return;
            }

            // Keywords not found are ignored, but SetKeywords is still always called.
            foreach(var kw in argKeywords)
            {
                keywordsList.Remove(kw);
            }

            SetKeywords(keywordsList);
        }

        /// <summary>
        /// Rename a keyword and all its child keywords (recursively).
        /// </summary>
        /// <param name="argKeywordToRename">The keyword to rename; must exist in the collection otherwise the function is a no-op.</param>
        /// <param name="argNewKeywordName">The new keyword name.</param>
        public void RenameKeywordAndDescendants(IKeyword argKeywordToRename, string argNewKeywordName)
        {
            List<IKeyword> keywordsList = m_getKeywords()?.ToList();
            if(keywordsList == null)
            {
                return;
            }

            Keyword newKeyword = new Keyword(argNewKeywordName);

            // The new keyword and new copies of the descendants take the old ones' list positions
            // before the parent link is updated.
            if(!ReplaceAndUpdateDescedants(keywordsList, argKeywordToRename, newKeyword))
            {
                return;
            }

            // The parent is looked up by the old keyword's path, which is still intact at this
            // point.
            IKeyword parent = KeywordHelpers.GetParentByPath(argKeywordToRename, keywordsList);
            if(parent != null)
            {
                parent.RemoveChild(argKeywordToRename);
                parent.AddChild(newKeyword);
            }

            SetKeywords(keywordsList);
        }

        /// <summary>
        /// Replaces all keywords in the collection with the passed-in collection
        /// If the new collection is empty, this function is equivalent to Clear()
        /// </summary>
        /// <param name="argNewKeywords"></param>
        public void ReplaceAllKeywords(IEnumerable<IKeyword> argNewKeywords)
        {
            // The delegate receives a materialised list, so a lazy input is read only once here.
            SetKeywords(argNewKeywords.ToList());
        }

        /// <summary>
        /// Replaces a keyword in the keyword collection by another keyword and updates all the paths in the document keywords of the replaced keyword and the descendants.
        /// </summary>
        /// <param name="argKeywords">The collection whose keywords will be updated.</param>
        /// <param name="argKeywordToReplace">The keyword to replace in the collection; must exist so the old keyword doesn't appear unexpectedly.</param>
        /// <param name="argNewKeyword">The new keyword.</param>
        /// <returns>Return true if the keyword was successfully replaced, false otherwise e.g. couldn't find argKeywordToReplace.</returns>
        private bool ReplaceAndUpdateDescedants(IList<IKeyword> argKeywords, IKeyword argKeywordToReplace, IKeyword argNewKeyword)
        {
            // The index is captured before removal so the replacement keeps its list position.
            int index = argKeywords.IndexOf(argKeywordToReplace);
            if(index < 0)
            {
                return false;
            }

            if(!argKeywords.Remove(argKeywordToReplace))
            {
                return false;
            }

            argKeywords.Insert(index, argNewKeyword);

            // Children are found in the list by the old keyword's path; the new keyword occupies
            // the old one's slot by this time.
            IEnumerable<IKeyword> childrenKeywords = KeywordHelpers.GetChildrenByPath(argKeywordToReplace, argKeywords);
            foreach(var childKeyword in childrenKeywords)
            {
                var newChildKeyword = new Keyword(childKeyword.Value);
                argNewKeyword.AddChild(newChildKeyword);
                // The return value is ignored; each child was found in this same list, so it is
                // present.
                ReplaceAndUpdateDescedants(argKeywords, childKeyword, newChildKeyword);
            }

            return true;
        }

        /// <summary>
        /// Sets the output collection of keywords containing hierarchical keyword strings.
        /// </summary>
        /// <param name="argKeywords">The keywords to set in the document.</param>
        private void SetKeywords(IReadOnlyList<IKeyword> argKeywords)
        {
            m_setKeywords(argKeywords);
        }
    }
}
