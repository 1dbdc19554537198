using System.Collections.Generic;
using ALLATO.Core.Keyword;
using ALLATO.Framework;
using ALLATO.Framework.Collections;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    /// <summary>
    /// Thread-safe set of a document's keyword strings that raises Loaded when the library is
    /// filled.
    /// </summary>
    internal class DocumentKeywordCache : IKeywordLibrary
    {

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

        public void AddKeyword(string argKeyword)
        {
            // Input is normalized and may yield several keywords; adding does not mark the cache
            // loaded.
            string[] keywords = Keyword.Keyword.NormalizeKeywordString(argKeyword);
            foreach (var keyword in keywords)
            {
                m_keywords.Add(keyword);
            }
        }

        public void ExtendKeywordLibrary(IEnumerable<string> argKeywords)
        {
            foreach (string keyword in argKeywords)
            {
                m_keywords.Add(keyword);
            }

            // Set after every call, so Loaded is raised each time the library is extended, not
            // only the first time.
            IsLoaded = true;
        }

        public bool IsLoaded
        {
            get { return m_isLoaded; }
            private set
            {
                // The handler is copied to a local so an unsubscribe between check and call cannot
                // null it.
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
