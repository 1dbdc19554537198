/*
 * Reads a session database newer than the legacy version cutoff into a SessionImportContents
 * destination. The constructor only validates the file's metadata, and Initialize must run next.
 * When the quick check passes, Initialize uses the original database directly; when an upgrade is
 * needed, it copies the file to a uniquely named file in the temp directory and migrates that
 * copy, leaving the original untouched. ReadSessionContents refuses to run until Initialize has
 * set a usable working path. It then opens the working database and passes favorites, special
 * folders, session folders, albums with their images and smart albums to the destination,
 * resolving relative locations against the directory from DatabaseLocation.
 */
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Utilities;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using GARTARO.DataCore;
using System;
using System.IO;
using System.Linq;

namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
	internal class CurrentSessionReader : SessionContentsReader
	{
		/// <summary>
		/// Path given to the constructor. It is never modified and is the source of the copy when
		/// migration is needed.
		/// </summary>
		private readonly string m_originalDatabasePath;

		private readonly string m_tempWorkingDirectory;

		/// <summary>
		/// Optional destination path. Only its directory is used, as the base for relative
		/// locations (see DatabaseLocation).
		/// </summary>
		private readonly string m_destinationDirectory;

		/// <summary>
		/// Database actually read by ReadSessionContents: either m_originalDatabasePath or the
		/// migrated temp copy. It is null until Initialize gets that far.
		/// </summary>
		private string m_workingDatabasePath;

		/// <summary>
		/// Set only once the working path is usable, meaning the quick check returned Ok or
		/// migration returned Ok. ReadSessionContents checks it together with
		/// m_workingDatabasePath.
		/// </summary>
		private bool m_isWorkinPathValid;

		private readonly AuthorInfo versionInfo;

		public CurrentSessionReader(string argReadingDatabasePath, string argTempWorkingDirectory, AuthorInfo versionInfo, DocumentMigrationExtraData argDocumentMigrationExtraData, string argDestinationDatabasePath = null)
		{
			this.versionInfo = versionInfo;
			if (argReadingDatabasePath == null)
			{
				throw new ArgumentNullException("argReadingDatabasePath");
			}
			if (argTempWorkingDirectory == null)
			{
				throw new ArgumentNullException("argTempWorkingDirectory");
			}
			// The same metadata checks run in SessionContentsReader.InitializeSessionReader.
			// Repeating them here rejects a non-session or legacy file even when this class is
			// constructed directly.
			IDocumentFileMetadata documentInfo = DocumentInfoProvider.GetDocumentInfo(argReadingDatabasePath, versionInfo, argDocumentMigrationExtraData);
			if (documentInfo == null || !documentInfo.IsValid)
			{
				throw new ArgumentException("Invalid session path : database file seems to be invalid", "argReadingDatabasePath");
			}
			if (documentInfo.DocumentType != BriviVelDocumentType.Session)
			{
				throw new ArgumentException("Invalid session path : given database is not a session.", "argReadingDatabasePath");
			}
			// A version equal to the cutoff counts as legacy and belongs to
			// LegacySessionReaderWrapper. For example, if the cutoff were 5, a version-5 file is
			// rejected here and a version-6 file passes on.
			if (documentInfo.DocumentVersionNumber <= LegacySessionReader.LatestKnownLegacySessionVersion)
			{
				throw new ArgumentException("Database is too old", "argReadingDatabasePath");
			}
			if (documentInfo.DocumentVersionNotSupported)
			{
				throw new ArgumentException("Database version is not supported", "argReadingDatabasePath");
			}
			m_originalDatabasePath = argReadingDatabasePath;
			m_tempWorkingDirectory = argTempWorkingDirectory;
			m_destinationDirectory = argDestinationDatabasePath;
		}

		/// <summary>
		/// The using block disposes the caller's progress token at the end, so the token must be
		/// meant for this call alone. Progress runs over 5 steps: the Ok path stops at 1 of 5 after
		/// the quick check, and the upgrade path adds copy, open and migrate to reach 4 of 5.
		/// </summary>
		public override void Initialize(OperationProgressToken argProgressToken, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			using (argProgressToken)
			{
				argProgressToken.Initialize(Array.Empty<byte>());
				argProgressToken.SetProgressInformation(0, 5);
				// The original database is opened only for the quick check, and this handler is
				// disposed before any content is read.
				using (BriviVelDatabaseHandler briviVelDatabaseHandler = DatabaseHandlerFactory.CreateDatabaseHandler(m_originalDatabasePath))
				{
					ModelEntitiesErrors.DbResult dbResult = briviVelDatabaseHandler.RunQuickDatabaseCheck();
					argProgressToken.IncrementFinishedSteps(1);
					switch (dbResult)
					{
					case ModelEntitiesErrors.DbResult.Ok:
						m_isWorkinPathValid = true;
						m_workingDatabasePath = m_originalDatabasePath;
						break;
					case ModelEntitiesErrors.DbResult.DatabaseNeedsUpgrade:
					{
						if (!Directory.Exists(m_tempWorkingDirectory))
						{
							Directory.CreateDirectory(m_tempWorkingDirectory);
						}
						// Draws GUID-based names until one is free. File.Copy without an overwrite
						// flag throws if the target already exists.
						do
						{
							m_workingDatabasePath = Path.Combine(m_tempWorkingDirectory, Guid.NewGuid().ToString() + ".tmpsessiondb");
						}
						while (File.Exists(m_workingDatabasePath));
						// Migration runs on this copy, never on the original file.
						File.Copy(m_originalDatabasePath, m_workingDatabasePath);
						argProgressToken.IncrementFinishedSteps(1);
						using (BriviVelDatabaseHandler workingCopyHandler = DatabaseHandlerFactory.CreateDatabaseHandler(m_workingDatabasePath))
						{
							argProgressToken.IncrementFinishedSteps(1);
							ModelEntitiesErrors.DbResult migrationResult = workingCopyHandler.MigrateToCurrentVersion(versionInfo, argDocumentMigrationExtraData);
							argProgressToken.IncrementFinishedSteps(1);
							// A failed migration throws before m_isWorkinPathValid is set.
							// m_workingDatabasePath already points at the copy, so
							// ReadSessionContents still refuses because of the flag.
							if (migrationResult != ModelEntitiesErrors.DbResult.Ok)
							{
								throw new InvalidOperationException($"ERROR : Database upgrade failed. Res = {migrationResult}");
							}
						}
						m_isWorkinPathValid = true;
						break;
					}
					case ModelEntitiesErrors.DbResult.DatabaseVersionIsNotSupportedCannotOpen:
						throw new InvalidOperationException("Database is not valid - unknown version");
					default:
						throw new InvalidOperationException($"Database is not valid : database error {dbResult}");
					}
				}
			}
		}

		/// <summary>
		/// Base directory for relative locations: the destination path's directory when one was
		/// given, otherwise the original database's directory (never the temp copy's). For example,
		/// destination "D:/new/s.db" gives "D:/new".
		/// </summary>
		private string DatabaseLocation()
		{
			if (m_destinationDirectory == null)
			{
				return Path.GetDirectoryName(m_originalDatabasePath);
			}
			return Path.GetDirectoryName(m_destinationDirectory);
		}

		/// <summary>
		/// Progress runs over 8 steps: 3 once the content is opened, then 1 each after favorites,
		/// folders, albums and smart albums, ending at 7 of 8. The token is disposed at the end.
		/// </summary>
		public override void ReadSessionContents(SessionImportContents argDestination, OperationProgressToken argProgressToken, SessionImportOperationHandler argOperationHandler, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			if (argDestination == null)
			{
				throw new ArgumentNullException("argDestination");
			}
			if (argProgressToken == null)
			{
				throw new ArgumentNullException("argProgressToken");
			}
			if (argOperationHandler == null)
			{
				throw new ArgumentNullException("argOperationHandler");
			}
			if (m_workingDatabasePath == null || !m_isWorkinPathValid)
			{
				throw new InvalidOperationException("Reader is not initialized");
			}
			string databaseDirectory = DatabaseLocation();
			using (argProgressToken)
			{
				argProgressToken.Initialize(Array.Empty<byte>());
				argProgressToken.SetProgressInformation(0, 8);
				// Opens the working path, which may be the migrated temp copy rather than the
				// original.
				using (IBriviVelSessionContent briviVelSessionContent = DataCoreFactory.GetSessionReader(m_workingDatabasePath))
				{
					argProgressToken.IncrementFinishedSteps(3);
					// Entries whose Valid is false are skipped without notice. Each remaining
					// favorite keeps its search and filter criteria.
					foreach (ISessionFavorite item in briviVelSessionContent.Favorites.Where((ISessionFavorite argFav) => argFav.Valid))
					{
						CrossPlatformPath folderPath = LocationToPath(item.Location, databaseDirectory);
						argDestination.AddFavoriteFolder(folderPath, item.Settings.SearchCriteria.Search, item.Settings.SearchCriteria.Filter);
					}
					argProgressToken.IncrementFinishedSteps(1);
					// Each special folder is added only when its location yields a path with a
					// non-blank DisplayName. A null Locations block skips all four.
					if (briviVelSessionContent.Locations != null)
					{
						CrossPlatformPath capturePath = LocationToPath(briviVelSessionContent.Locations.CaptureLocation, databaseDirectory);
						if (capturePath != null && !string.IsNullOrWhiteSpace(capturePath.DisplayName))
						{
							argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Capture, capturePath);
						}
						CrossPlatformPath selectsPath = LocationToPath(briviVelSessionContent.Locations.SelectsLocation, databaseDirectory);
						if (selectsPath != null && !string.IsNullOrWhiteSpace(selectsPath.DisplayName))
						{
							argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Selects, selectsPath);
						}
						CrossPlatformPath outputPath = LocationToPath(briviVelSessionContent.Locations.OutputLocation, databaseDirectory);
						if (outputPath != null && !string.IsNullOrWhiteSpace(outputPath.DisplayName))
						{
							argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Output, outputPath);
						}
						CrossPlatformPath trashPath = LocationToPath(briviVelSessionContent.Locations.TrashLocation, databaseDirectory);
						if (trashPath != null && !string.IsNullOrWhiteSpace(trashPath.DisplayName))
						{
							argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Trash, trashPath);
						}
					}
					foreach (ISessionFolder sessionFolder in briviVelSessionContent.SessionFolders.Where((ISessionFolder argSessionFolder) => argSessionFolder.Valid))
					{
						CrossPlatformPath sessionFolderPath = LocationToPath(sessionFolder.Location, databaseDirectory);
						argDestination.AddSessionFolder(sessionFolderPath, sessionFolder.Settings.SearchCriteria.Search, sessionFolder.Settings.SearchCriteria.Filter);
					}
					argProgressToken.IncrementFinishedSteps(1);
					// The album's destination collection is created first so its images can be
					// attached to it. Images inside an album are not filtered by validity.
					foreach (ISessionAlbum album in briviVelSessionContent.Albums.Where((ISessionAlbum argAl) => argAl.Valid))
					{
						SessionImportContents.Collection destinationCollection = argDestination.AddAlbum(album.Name, album.Settings.SearchCriteria.Search, album.Settings.SearchCriteria.Filter);
						foreach (ISessionImage image in album.Images)
						{
							CrossPlatformPath imagePath = LocationToPath(image.ImageLocation, databaseDirectory);
							argDestination.AddImage(imagePath, image.ImageFilename, destinationCollection);
						}
					}
					argProgressToken.IncrementFinishedSteps(1);
					foreach (ISessionSmartAlbum smartAlbum in briviVelSessionContent.SmartAlbums.Where((ISessionSmartAlbum argSmAl) => argSmAl.Valid))
					{
						argDestination.AddSmartAlbum(smartAlbum.Name, smartAlbum.Settings.SearchCriteria.Smart, smartAlbum.Settings.SearchCriteria.Search, smartAlbum.Settings.SearchCriteria.Filter);
					}
					argProgressToken.IncrementFinishedSteps(1);
				}
			}
		}

		/// <summary>
		/// Returns null for a null location. The base directory is passed only for relative
		/// locations; absolute ones get null there and keep their own Windows and Mac roots.
		/// </summary>
		private static CrossPlatformPath LocationToPath(IPathLocation argLocation, string argRelativePathBase)
		{
			if (argLocation == null)
			{
				return null;
			}
			return new CrossPlatformPath(argLocation.WinRoot, argLocation.MacRoot, argLocation.RelativePath, null, argLocation.IsRelative ? argRelativePathBase : null, argLocation.IsRelative, argLocation.Volume, argLocation.WinAttribute);
		}
	}
}
