/*
 * Creates, loads and edits keyword libraries stored as DataCore databases. Every public operation
 * accepts an IKeywordLibrary but acts only on the nested KeywordLibrary class; any other
 * implementation, or null, gets false, null or no action. Creation checks both paths, builds the
 * database through DataCoreFactory, loads it and optionally imports keywords, deleting the new
 * file if the import throws. KeywordLibrary wraps the factory's content object and raises Updated
 * after each change the content reports as successful. PersistKeywordLibrary writes that content
 * back to the path the library was loaded from.
 */
using GARTARO.DataCore;
using System;
using System.Collections.Generic;
using System.IO;

namespace ALLATO.Core.Keyword
{
	static public class KeywordLibraryHelper
	{
		/// <summary>
		/// Construction failures become a null result. The message is logged at debug level, and a
		/// null document name is logged as "stand alone".
		/// </summary>
		static private KeywordLibrary LoadKeywordLibraryFromDatabase(string argPath, string argDocumentNameIfDocumentLibrary, string argName = null)
		{
			KeywordLibrary lib = null;
			try
			{
				lib = new KeywordLibrary(argPath, argDocumentNameIfDocumentLibrary, argName);
			}
			catch (Exception e)
			{
				Log.Debug("Unable to load {0} library '{1}': {2}", argDocumentNameIfDocumentLibrary == null ? "stand alone" : argDocumentNameIfDocumentLibrary, argPath, e.Message);
			}
			return lib;
		}

		/// <summary>
		/// Public entry point over the private loader; a failed load still yields null.
		/// </summary>
		static public IKeywordLibrary LoadIKeywordLibraryFromDatabase(string argPath, string argDocumentNameIfDocumentLibrary, string argName = null)
		{
			return LoadKeywordLibraryFromDatabase(argPath, argDocumentNameIfDocumentLibrary, argName);
		}

		/// <summary>
		/// Returns null without creating anything if argPath already exists or a given import file
		/// is missing. For example, an existing argPath stops at the first check, and a null
		/// argImportPath skips the second check and produces an empty library.
		/// </summary>
		public static IKeywordLibrary CreateKeywordLibraryDatabase(string argPath, string argImportPath, string argAuthor, string argFormat, string argDocumentNameIfDocumentLibrary,
			KeywordLibraryImportSource argImportSource)
		{
			if (File.Exists(argPath))
			{
				return null;
			}
			if (argImportPath != null && !File.Exists(argImportPath))
			{
				return null;
			}

			// The version info combines the caller's author and format with a fixed version
			// string.
			IBriviVelDatabaseVersionInfo versionInfo = DataCoreFactory.CreateDatabaseVersionInfo(argAuthor, "10.0.0 Mac / 10.0.0 Win", argFormat);
			// A fresh GUID identifies each new database; a false result from the factory ends with
			// null.
			if (!DataCoreFactory.CreateBriviVelDatabase(DataCoreFactory.CreateDatabaseCreationInfo(argPath, EnumDatabaseType.eCOCKeywordLibrary, Guid.NewGuid().ToString(), versionInfo)))
			{
				return null;
			}

			// Loaded without a name, so the content factory receives a null name.
			KeywordLibrary lib = LoadKeywordLibraryFromDatabase(argPath, argDocumentNameIfDocumentLibrary);
			// With no import path, the new library, or null if loading failed, is returned
			// unchanged.
			if (lib == null || argImportPath == null)
			{
				return lib;
			}

			try
			{
				lib.Import(argImportPath, argImportSource);
			}
			catch (Exception)
			{
				// Deleting the file lets a retry with the same path get past the File.Exists check
				// above. An Import that returns false instead of throwing keeps the file and still
				// returns the library.
				File.Delete(argPath);
				throw;
			}
			return lib;
		}



		/// <summary>
		/// Every helper below first tries to cast to KeywordLibrary and returns false on failure.
		/// This one passes the keyword through unchecked.
		/// </summary>
		static public bool AddKeywordToLibrary(IKeywordLibrary argLibrary, string argNewKeyword)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return false;
			}

			return lib.AddKeyword(argNewKeyword);
		}

		/// <summary>
		/// A null keyword collection also gives false before reaching the content.
		/// </summary>
		static public bool AddKeywordsToLibrary(IKeywordLibrary argLibrary, IEnumerable<string> argNewKeywords)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null || argNewKeywords == null)
			{
				return false;
			}

			return lib.AddKeywords(argNewKeywords);
		}

		static public bool RemoveKeywordFromLibrary(IKeywordLibrary argLibrary, string argKeywordToRemove)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return false;
			}

			return lib.RemoveKeyword(argKeywordToRemove);
		}

		static public bool RemoveKeywordsFromLibrary(IKeywordLibrary argLibrary, IEnumerable<string> argKeywordsToRemove)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null || argKeywordsToRemove == null)
			{
				return false;
			}

			return lib.RemoveKeywords(argKeywordsToRemove);
		}

		static public bool EditKeywordInLibrary(IKeywordLibrary argLibrary, string argOldKeywordPath, string argNewKeywordValue)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return false;
			}

			return lib.EditKeyword(argOldKeywordPath, argNewKeywordValue);
		}

		/// <summary>
		/// A null argPathsToMove is not checked here; it goes straight to the content.
		/// </summary>
		static public bool MoveKeywordsInLibrary(IKeywordLibrary argLibrary, IEnumerable<string> argPathsToMove, string argNewParentPath)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return false;
			}

			return lib.MoveKeywords(argPathsToMove, argNewParentPath);
		}

		/// <summary>
		/// A missing file yields false. Any exception is rethrown with a generic message, and the
		/// original is kept as the inner exception.
		/// </summary>
		static public bool ImportIntoLibrary(IKeywordLibrary argLibrary, string argPath, KeywordLibraryImportSource argImportSource)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return false;
			}

			try
			{
				return lib.Import(argPath, argImportSource);
			}
			catch (Exception e)
			{
				throw new Exception("An unknown error occurred during the import", e);
			}
		}

		/// <summary>
		/// Export always writes the Lightroom format, with true as the second argument.
		/// </summary>
		static public bool ExportLibrary(IKeywordLibrary argLibrary, string argPath)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return false;
			}

			return lib.Export(argPath);
		}

		/// <summary>
		/// Does nothing for other implementations. The writer is disposed by the using block once
		/// the content has been written to lib.Path.
		/// </summary>
		static public void PersistKeywordLibrary(IKeywordLibrary argLibrary)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			if (lib == null)
			{
				return;
			}

			using (IBriviVelKeywordLibraryWriterWrapped writer = DataCoreFactory.CreateKeywordLibraryWriter(lib.Path))
			{
				writer.WriteKeywordLibraryData(lib.LibraryContent);
			}
		}

		/// <summary>
		/// Null for a null or foreign library, through the null-conditional access.
		/// </summary>
		static public string KeywordLibraryPersistencyString(IKeywordLibrary argLibrary)
		{
			KeywordLibrary lib = argLibrary as KeywordLibrary;
			return lib?.LibraryContent.GetPersistencyString();
		}

		#region KeywordLibrary - Nested

		/// <summary>
		/// Loads its content eagerly in the constructor, so a failed load throws out of the
		/// constructor instead of producing a half-built object.
		/// </summary>
		class KeywordLibrary : IKeywordLibrary
		{

			public KeywordLibrary(string argPath, string argDocumentNameIfDocumentLibrary, string argName = null)
			{
				m_libraryPath = argPath;
				m_documentName = argDocumentNameIfDocumentLibrary;
				// The third argument is true when a document name is non-empty, which marks a
				// document library for the factory.
				m_libraryContent = DataCoreFactory.GetKeywordLibraryContent(m_libraryPath, argName, !string.IsNullOrEmpty(m_documentName));
				Loaded?.Invoke();
			}

			#region IKeywordLibrary
			/// <summary>
			/// Signal that the library has been loaded
			/// </summary>
			public event Loaded Loaded;
			/// <summary>
			/// Signal that the library has been updated
			/// </summary>
			public event Updated Updated;

			/// <summary>
			/// Gets the (user) name associated with this library
			/// </summary>
			/// <value>
			/// The name.
			/// </value>
			public string Name => m_libraryContent.Name;

			/// <summary>
			/// Gets the UUID.
			/// </summary>
			/// <value>
			/// The UUID.
			/// </value>
			public Guid UUID => m_libraryContent.UUID;

			/// <summary>
			/// Gets the name of the persisted.
			/// </summary>
			/// <value>
			/// The name of the persisted.
			/// </value>
			public string PersistedName => m_documentName ?? Name;

			/// <summary>
			/// Gets or sets a value indicating whether this instance is read only.
			/// </summary>
			/// <value>
			///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
			/// </value>
			public bool IsReadOnly { get; set; }

			/// <summary>
			/// Gets the keywords.
			/// </summary>
			/// <returns></returns>
			public IEnumerable<string> GetKeywords()
			{
				// Returns the content's keyword sequence directly, without copying it.
				return m_libraryContent.Keywords;
			}

			/// <summary>
			/// Constant true, because an instance exists only after its content has loaded.
			/// </summary>
			public bool IsLoaded => true;

			/// <summary>
			/// Adds the keyword.
			/// </summary>
			/// <param name="argKeyword">The arg keyword.</param>
			/// <returns></returns>
			public bool AddKeyword(string argKeyword)
			{
				// Like the other mutators, this raises Updated only when the content reports a
				// change. A false result notifies nobody.
				bool retval = m_libraryContent.AddKeyword(argKeyword);
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			/// <summary>
			/// Adds the keywords.
			/// </summary>
			/// <param name="argKeywords">The keywords.</param>
			/// <returns></returns>
			public bool AddKeywords(IEnumerable<string> argKeywords)
			{
				bool retval = m_libraryContent.AddKeywords(argKeywords);
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			/// <summary>
			/// Edits the keyword.
			/// </summary>
			/// <param name="argOldKeyword">The old keyword.</param>
			/// <param name="argNewValue">The new value.</param>
			/// <returns></returns>
			public bool EditKeyword(string argOldKeyword, string argNewValue)
			{
				bool retval = m_libraryContent.EditKeyword(argOldKeyword, argNewValue);
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			/// <summary>
			/// Moves the keywords.
			/// </summary>
			/// <param name="argPathsToMove">The paths to move.</param>
			/// <param name="argNewParentPath">The new parent path.</param>
			/// <returns></returns>
			public bool MoveKeywords(IEnumerable<string> argPathsToMove, string argNewParentPath)
			{
				bool retval = m_libraryContent.MoveKeywords(argPathsToMove, argNewParentPath);
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			/// <summary>
			/// Removes the keyword.
			/// </summary>
			/// <param name="argKeyword">The keyword.</param>
			/// <returns></returns>
			public bool RemoveKeyword(string argKeyword)
			{
				bool retval = m_libraryContent.RemoveKeyword(argKeyword);
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			/// <summary>
			/// Removes the keywords.
			/// </summary>
			/// <param name="argKeywords">The keywords.</param>
			/// <returns></returns>
			public bool RemoveKeywords(IEnumerable<string> argKeywords)
			{
				bool retval = m_libraryContent.RemoveKeywords(argKeywords);
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			/// <summary>
			/// Imports the specified arg path.
			/// </summary>
			/// <param name="argPath">The arg path.</param>
			/// <param name="argImportSource">The arg import source.</param>
			/// <returns></returns>
			public bool Import(string argPath, KeywordLibraryImportSource argImportSource)
			{
				// A null or missing path returns false before the content is touched.
				if (argPath == null || !File.Exists(argPath))
				{
					return false;
				}

				bool retval = false;
				// An import source without a case leaves retval false, so no Updated event is
				// raised.
				switch (argImportSource)
				{
					case KeywordLibraryImportSource.BriviVelDocument:
						retval = m_libraryContent.ImportFromBriviVel(argPath);
						break;
					case KeywordLibraryImportSource.LightroomTextFile:
						retval = m_libraryContent.ImportFromLightroom(argPath);
						break;
					case KeywordLibraryImportSource.MediaProVocabularyFile:
						retval = m_libraryContent.ImportFromMediaPro(argPath);
						break;
				}
				if (retval)
				{
					Updated?.Invoke(this);
				}
				return retval;
			}

			public bool Export(string argPath)
			{
				return m_libraryContent.ExportToLightroom(argPath, true);
			}


		/// <summary>
		/// The constructor's path, which PersistKeywordLibrary writes back to.
		/// </summary>
		public string Path => m_libraryPath;

			/// <summary>
			/// Uses IsNullOrWhiteSpace, while the load uses IsNullOrEmpty. A whitespace-only
			/// document name is therefore loaded as a document library but reported as not one
			/// here.
			/// </summary>
			public bool IsDocumentLibrary => !string.IsNullOrWhiteSpace(m_documentName);

			public IBriviVelKeywordLibraryContent LibraryContent => m_libraryContent;

			#endregion

			#region Data
			/// <summary>
			/// Each field is assigned once, in the constructor.
			/// </summary>
			private readonly IBriviVelKeywordLibraryContent m_libraryContent;
			private readonly string m_documentName;
			private readonly string m_libraryPath;
			#endregion
		}
		#endregion
	}
}
