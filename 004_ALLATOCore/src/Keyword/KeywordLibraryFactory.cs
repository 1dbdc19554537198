/*
 * Opens keyword library databases through DataCoreFactory and exposes them as IKeywordLibrary
 * objects. The two load methods swallow any exception thrown while opening and return null
 * instead. ImportCustomLibrary creates a new database file, reopens it through
 * LoadCustomLibraryFromDatabase and then imports into it. If that import throws, it deletes the
 * file. Both library types share KeywordLibrary, which forwards each edit to the content object
 * and raises Updated only when the content reports a change. CustomKeywordLibrary also writes the
 * content back to its file after every successful change, while the inherited edit methods of
 * DocumentKeywordLibrary never call Persist themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALLATO.Framework;
using GARTARO.DataCore;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Keyword
{
    /// <summary>
    /// Implements loading a keyword library from a keyword library database file.
    /// </summary>
    public static class KeywordLibraryFactory
    {
        /// <summary>
        /// Loads a custom (user-managed) keyword library.
        /// </summary>
        /// <param name="argPath"></param>
        [CanBeNull]
        public static IKeywordLibrary LoadCustomLibraryFromDatabase(string argPath)
        {
            // Stays null when the constructor throws, so a file that cannot be opened gives a null
            // result rather than an exception.
            CustomKeywordLibrary library = null;

            // The constructor loads the content at once through
            // DataCoreFactory.GetKeywordLibraryContent, so any error from opening the database
            // surfaces here and is discarded.
            try
            {
                library = new CustomKeywordLibrary(argPath);
            }
            catch(Exception)
            {
                // Nothing to do here
            }

            return library;
        }

        /// <summary>
        /// Loads a keyword library specific to the document itself (non-managed by the user).
        /// </summary>
        /// <param name="argPath"></param>
        /// <param name="argDocumentName"></param>
        /// <param name="argName"></param>
        /// <param name="argReadOnly"></param>
        /// <returns></returns>
        [CanBeNull]
        public static IKeywordLibrary LoadDocumentLibraryFromDatabase(string argPath, string argDocumentName, string argName, bool argReadOnly)
        {
            // Uses the same null-on-failure pattern as the custom loader; null is the caller's
            // only signal that opening failed.
            DocumentKeywordLibrary library = null;

            try
            {
                library = new DocumentKeywordLibrary(argPath, argDocumentName, argName, argReadOnly);
            }
            catch(Exception)
            {
                // Nothing to do here
            }

            return library;
        }

        /// <summary>
        /// Creates a new keyword library database at argDestinationLibraryPath and imports argLibraryToImportPath into it.
        /// Returns null if the destination file already exists.
        /// </summary>
        /// <param name="argDestinationLibraryPath">Path to a non-existent library files; pass a full path ending with the extension .brivivellibrary</param>
        /// <param name="argLibraryToImportPath">The library to import into the destination library; pass null if you only want to create an new database</param>
        /// <param name="argAuthor">The author of the database if it has to be created</param>
        /// <param name="argFormat">The format of the database if it has to be created</param>
        /// <param name="argImportSource">The source of the library to import.</param>
        [CanBeNull]
        public static IKeywordLibrary ImportCustomLibrary(string argDestinationLibraryPath, string argLibraryToImportPath, string argAuthor, string argFormat, KeywordLibraryImportSource argImportSource)
        {
            // An existing destination is never overwritten; this check runs before anything is
            // created.
            if(File.Exists(argDestinationLibraryPath))
            {
                return null;
            }

            // A null import path means create-only. A non-null path to a missing file aborts
            // before the database is created, so no empty destination file is left behind.
            if(argLibraryToImportPath != null && !File.Exists(argLibraryToImportPath))
            {
                return null;
            }

            IBriviVelDatabaseVersionInfo databaseVersion =
                DataCoreFactory.CreateDatabaseVersionInfo(argAuthor, "10.0.0 Mac / 10.0.0 Win", argFormat);

            // A fresh GUID string is passed for each created database. If creation fails, null is
            // returned and nothing is opened.
            if(!DataCoreFactory.CreateBriviVelDatabase(DataCoreFactory.CreateDatabaseCreationInfo(argDestinationLibraryPath,
                EnumDatabaseType.BriviVelKeywordLibraryFormat, Guid.NewGuid().ToString(), databaseVersion)))
            {
                return null;
            }

            // Reopens the new file through the normal load path. If opening fails here, null is
            // returned and the created file remains on disk.
            IKeywordLibrary destinationLibrary = LoadCustomLibraryFromDatabase(argDestinationLibraryPath);

            // In the create-only case the freshly opened, empty library is returned as is.
            if(destinationLibrary == null || argLibraryToImportPath == null)
            {
                return destinationLibrary;
            }

            try
            {
                // CustomKeywordLibrary.Import persists only when something changed. If it returns
                // false because nothing was imported, the library is still returned.
                destinationLibrary.Import(argLibraryToImportPath, argImportSource);
            }
            catch(Exception)
            {
                // The file is deleted before rethrowing, so an import that throws leaves no
                // destination file. Unlike the load methods, this method lets the exception reach
                // the caller.
                File.Delete(argDestinationLibraryPath);
                throw;
            }

            return destinationLibrary;
        }

        /// <summary>
        /// Concrete implementation of a keyword library loaded from a document located keyword file directory (document-specific keywords)
        /// </summary>
        private class DocumentKeywordLibrary : KeywordLibrary, IKeywordLibrary
        {
            /// <summary>
            /// The base receives argName and the document-library flag true. argDocumentName is
            /// kept separately as PersistedName and is not passed to the content loader.
            /// </summary>
            public DocumentKeywordLibrary(string argPath, string argDocumentName, string argName, bool argReadOnly) :
                base(argPath, argName, true)
            {
                PersistedName = argDocumentName;
                IsReadOnly = argReadOnly;
            }

            /// <summary>
            /// Name, UUID and all edit operations come from the inherited KeywordLibrary members;
            /// none of them persist by themselves.
            /// </summary>
            public bool IsDocumentLibrary { get { return true; } }
            public string PersistedName { get; }
            public bool IsReadOnly { get; }
        }

        /// <summary>
        /// Concrete implementation of a keyword library loader for .brivivellibrary (imported keyword libraries)
        /// </summary>
        private class CustomKeywordLibrary : IKeywordLibrary
        {
            /// <summary>
            /// Owned by this wrapper. Every read and edit goes through it, and it is the only
            /// object that can write to the file.
            /// </summary>
            private readonly KeywordLibrary m_library;

            /// <summary>
            /// ctor
            /// </summary>
            /// <param name="argPath">Path to the brivivel library</param>
            public CustomKeywordLibrary(string argPath)
            {
                m_library = new KeywordLibrary(argPath, null, false);
                // Relays the inner event so subscribers receive this wrapper, not the inner
                // KeywordLibrary, as the sender.
                m_library.Updated += OnLibraryUpdated;
            }

            public event Updated Updated;
            private void OnLibraryUpdated(object argSender)
            {
                Updated?.Invoke(this);
            }

            /// <summary>
            /// Custom libraries always report themselves as writable and not document-bound.
            /// </summary>
            public bool IsDocumentLibrary { get { return false; } }
            /// <summary>
            /// For custom libraries the persisted name and the display name are the same content
            /// name.
            /// </summary>
            public string PersistedName { get { return m_library.Name; } }
            public bool IsReadOnly { get { return false; } }
            public string Name { get { return m_library.Name; } }
            public Guid UUID { get { return m_library.UUID; } }

            public bool AddKeyword(string argKeyword)
            {
                // Updated fires inside m_library.AddKeyword, so subscribers run before Persist
                // writes the file. The file is rewritten only when the content reports a change.
                // The same order holds for every edit method below.
                bool wasUpdated = m_library.AddKeyword(argKeyword);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }

            public bool AddKeywords(IEnumerable<string> argNewKeywords)
            {
                bool wasUpdated = m_library.AddKeywords(argNewKeywords);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }

            public bool EditKeyword(string argOldKeywordPath, string argNewKeywordValue)
            {
                bool wasUpdated = m_library.EditKeyword(argOldKeywordPath, argNewKeywordValue);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }

            /// <summary>
            /// Exporting writes to argPath only; the library itself is neither changed nor
            /// persisted.
            /// </summary>
            public bool Export(string argPath)
            {
                return m_library.Export(argPath);
            }

            public IEnumerable<string> GetKeywords()
            {
                return m_library.GetKeywords();
            }

            public string GetPersistencyString()
            {
                return m_library.GetPersistencyString();
            }

            /// <summary>
            /// The file existence check and the choice of import source happen inside
            /// KeywordLibrary.Import. The result here is only persisted when content was actually
            /// added.
            /// </summary>
            public bool Import(string argPath, KeywordLibraryImportSource argImportSource)
            {
                bool wasUpdated = m_library.Import(argPath, argImportSource);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }

            public bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath)
            {
                bool wasUpdated = m_library.MoveKeywords(argPathsToMove, argNewParentPath);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }

            public bool RemoveKeyword(string argKeyword)
            {
                bool wasUpdated = m_library.RemoveKeyword(argKeyword);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }

            public bool RemoveKeywords(IEnumerable<string> argKeywordsToRemove)
            {
                bool wasUpdated = m_library.RemoveKeywords(argKeywordsToRemove);
                if(wasUpdated)
                {
                    m_library.Persist();
                }
                return wasUpdated;
            }
        }

        /// <summary>
        /// Shared keyword library operations used by the concrete implementations
        /// </summary>
        private class KeywordLibrary
        {
            /// <summary>
            /// Kept so Persist writes back to the same file the content was loaded from.
            /// </summary>
            private readonly string m_path;
            private readonly IBriviVelKeywordLibraryContent m_libraryContent;

            public KeywordLibrary(string argPath, string argName, bool argIsDocumentLibrary)
            {
                m_path = argPath;
                // Loading happens eagerly in the constructor, so a bad path or file fails at
                // construction time, where the factory catches it.
                m_libraryContent = DataCoreFactory.GetKeywordLibraryContent(m_path, argName, argIsDocumentLibrary);
            }

            public event Updated Updated;
            public string Name { get { return m_libraryContent.Name; } }
            public Guid UUID { get { return m_libraryContent.UUID; } }
            public string GetPersistencyString() { return m_libraryContent.GetPersistencyString(); }
            public IEnumerable<string> GetKeywords() { return m_libraryContent.Keywords; }
            /// <summary>
            /// Null or whitespace values are rejected with false before reaching the content, so
            /// Updated is not raised for them.
            /// </summary>
            public bool AddKeyword([CanBeNull] string argKeyword)
            {
                if(string.IsNullOrWhiteSpace(argKeyword))
                {
                    return false;
                }

                bool wasUpdated = m_libraryContent.AddKeyword(argKeyword);
                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }
                return wasUpdated;
            }
            /// <summary>
            /// Only a null sequence is rejected here. An empty sequence is passed to the content,
            /// which decides whether anything changed.
            /// </summary>
            public bool AddKeywords([CanBeNull] IEnumerable<string> argKeywords)
            {
                if(argKeywords == null)
                {
                    return false;
                }

                bool wasUpdated = m_libraryContent.AddKeywords(argKeywords);

                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }

                return wasUpdated;
            }
            public bool EditKeyword(string argOldKeyword, string argNewValue)
            {
                bool wasUpdated = m_libraryContent.EditKeyword(argOldKeyword, argNewValue);
                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }

                return wasUpdated;
            }

            public bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath)
            {
                bool wasUpdated = m_libraryContent.MoveKeywords(argPathsToMove, argNewParentPath);

                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }

                return wasUpdated;
            }

            public bool RemoveKeyword([CanBeNull] string argKeyword)
            {
                if(string.IsNullOrWhiteSpace(argKeyword))
                {
                    return false;
                }

                bool wasUpdated = m_libraryContent.RemoveKeyword(argKeyword);

                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }

                return wasUpdated;
            }
            public bool RemoveKeywords(IEnumerable<string> argKeywords)
            {
                bool wasUpdated = m_libraryContent.RemoveKeywords(argKeywords);

                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }

                return wasUpdated;
            }
            /// <summary>
            /// A null or missing path returns false before any source-specific import runs. It also
            /// returns before the performance event is logged.
            /// </summary>
            public bool Import(string argPath, KeywordLibraryImportSource argImportSource)
            {
                if(argPath == null || !File.Exists(argPath))
                {
                    return false;
                }

                bool wasUpdated = false;

                // Any source value without a case leaves wasUpdated false, so neither Updated nor
                // persistence follows.
                switch(argImportSource)
                {
                    case KeywordLibraryImportSource.BriviVelDocument:
                        wasUpdated = m_libraryContent.ImportFromBriviVel(argPath);
                        break;
                    case KeywordLibraryImportSource.LightroomTextFile:
                        wasUpdated = m_libraryContent.ImportFromLightroom(argPath);
                        break;
                    case KeywordLibraryImportSource.MediaProVocabularyFile:
                        wasUpdated = m_libraryContent.ImportFromMediaPro(argPath);
                        break;
                }

                if(wasUpdated)
                {
                    Updated?.Invoke(this);
                }

                // Logged for every import that passed the file check, whether or not anything
                // changed.
                Framework.PerformanceLogger.DefaultInstance.AddEvent(Framework.PerformanceLogger.EventTypes.ImportKeywordLibrary);

                return wasUpdated;
            }

            public bool Export(string argPath)
            {
                // Export always goes through the Lightroom exporter. The returned flag reports the
                // export result, and Updated is not raised because the library does not change.
                bool wasUpdated = m_libraryContent.ExportToLightroom(argPath, true);
                Framework.PerformanceLogger.DefaultInstance.AddEvent(Framework.PerformanceLogger.EventTypes.ExportKeywordLibrary);

                return wasUpdated;
            }

            /// <summary>
            /// Writes the whole content through a new writer on each call. The using block disposes
            /// the writer even if writing throws.
            /// </summary>
            public void Persist()
            {
                using(IBriviVelKeywordLibraryWriterWrapped writer =
                DataCoreFactory.CreateKeywordLibraryWriter(m_path))
                {
                    writer.WriteKeywordLibraryData(m_libraryContent);
                }
            }
        }
    }
}
