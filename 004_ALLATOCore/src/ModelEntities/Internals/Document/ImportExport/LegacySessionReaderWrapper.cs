/*
 * Adapts LegacySessionReader to the SessionContentsReader contract for session databases at or
 * below the legacy version cutoff. Construction and Initialize delegate straight to the legacy
 * reader. ReadSessionContents has the legacy reader read its collections and global folders, then
 * converts them into albums with images, favorite folders, smart albums and special folders on the
 * destination. The wrapper also acts as the legacy reader's error sink and terminates the legacy
 * reader when disposed.
 */
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using System;
using ALLATO.Core.Interfaces;

namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
	internal class LegacySessionReaderWrapper : SessionContentsReader, LegacySessionReader.IErrorsSink
	{
		private readonly LegacySessionReader m_legacyReader;

		public LegacySessionReaderWrapper(string argDatabasePath, string argTempWorkingDirectoryPath, AuthorInfo versionContentProvider, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			m_legacyReader = new LegacySessionReader(argDatabasePath, argTempWorkingDirectoryPath, versionContentProvider, argDocumentMigrationExtraData);
		}

		public override void Initialize(OperationProgressToken argProgressToken, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			m_legacyReader.Initialize(argProgressToken, argDocumentMigrationExtraData);
		}

		public override void ReadSessionContents(SessionImportContents argDestination, OperationProgressToken argProgressToken, SessionImportOperationHandler argOperationHandler, DocumentMigrationExtraData argDocumentMigrationExtraData)
		{
			using (argProgressToken)
			{
				// Progress is split into two sub-operations weighted 70 and 30: the legacy
				// readout, then the conversion below.
				argProgressToken.Initialize(new byte[2] { 70, 30 });
				// A false return aborts the import with a DatabaseReadout failure, and nothing has
				// been added to the destination at that point.
				if (!m_legacyReader.ReadContents(this, argDocumentMigrationExtraData, argProgressToken.GetSubOperationToken(0), argOperationHandler.CancellationToken, out var argCollections, out var argGlobalFolders))
				{
					throw new Import.SessionImportFailedException(Import.SessionImportFailedException.FailReasonType.DatabaseReadout, "Failed to readout legacy database");
				}
				OperationProgressToken subOperationToken = argProgressToken.GetSubOperationToken(1);
				subOperationToken.Initialize(Array.Empty<byte>());
				// One step per collection plus one for each of the four special folders. For
				// example, 10 collections give 14 steps, and each path below advances exactly one.
				subOperationToken.SetProgressInformation(0, argCollections.Count + 4);
				foreach (LegacySessionReader.LegacyCollectionContent item in argCollections)
				{
					// Failures are caught per collection and logged, so one bad entry does not
					// stop the rest. The finally block still advances progress, including for null
					// entries skipped by continue.
					try
					{
						if (item == null)
						{
							continue;
						}
						switch (item.EntryType)
						{
						case LegacySessionReader.LegacyCollectionContent.Type.Album:
						{
							// Legacy albums carry no filter criteria, hence the null. Images are
							// added only when AddAlbum returned a collection.
							SessionImportContents.Collection collection = argDestination.AddAlbum(item.Name, item.SearchCriteria, null, item.SortOrder);
							if (collection != null && item.ImageFilesInCollection != null)
							{
								foreach (CrossPlatformPath imageFile in item.ImageFilesInCollection)
								{
									if (imageFile != null && imageFile.IsValidPath)
									{
										// Each valid image is re-wrapped as a platform-independent
										// path, and its FileName becomes the image name.
										argDestination.AddImage(new CrossPlatformPath(imageFile, isPlatformIndependentPath: true), imageFile.FileName, collection);
									}
								}
							}
							break;
						}
						case LegacySessionReader.LegacyCollectionContent.Type.Folder:
							argDestination.AddFavoriteFolder(item.Path, item.SearchCriteria, null, item.SortOrder);
							break;
						case LegacySessionReader.LegacyCollectionContent.Type.SmartAlbum:
							argDestination.AddSmartAlbum(item.Name, item.SearchCriteria, null, null, item.SortOrder);
							break;
						// An unknown entry type throws, and the catch above turns that into a log
						// line.
						default:
							throw new ArgumentOutOfRangeException();
						}
					}
					catch (Exception ex)
					{
						Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ExternalDocument, $"ERROR : Failed to add collection to import session contents : {ex} - {ex.Message}");
					}
					finally
					{
						subOperationToken.IncrementFinishedSteps();
					}
				}
				// Each special folder is added only when it is present and has a valid path.
				if (argGlobalFolders.CaptureLocation != null && argGlobalFolders.CaptureLocation.IsValidPath)
				{
					argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Capture, argGlobalFolders.CaptureLocation);
				}
				subOperationToken.IncrementFinishedSteps();
				if (argGlobalFolders.SelectsLocation != null && argGlobalFolders.SelectsLocation.IsValidPath)
				{
					argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Selects, argGlobalFolders.SelectsLocation);
				}
				subOperationToken.IncrementFinishedSteps();
				if (argGlobalFolders.OutputLocation != null && argGlobalFolders.OutputLocation.IsValidPath)
				{
					argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Output, argGlobalFolders.OutputLocation);
				}
				subOperationToken.IncrementFinishedSteps();
				if (argGlobalFolders.TrashLocation != null && argGlobalFolders.TrashLocation.IsValidPath)
				{
					argDestination.AddSpecialFolder(SessionImportContents.SessionFolderType.Trash, argGlobalFolders.TrashLocation);
				}
				subOperationToken.IncrementFinishedSteps();
			}
		}

		/// <summary>
		/// Terminates the legacy reader before the base class releases its own resources.
		/// </summary>
		protected override void ReleaseManagedResources()
		{
			m_legacyReader.Terminate();
			base.ReleaseManagedResources();
		}

		/// <summary>
		/// Warnings are only logged, not thrown, so the legacy readout continues.
		/// </summary>
		void LegacySessionReader.IErrorsSink.ReportWarning(string argWarning, string argDetails)
		{
			Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ExternalDocument, "Session Importer : Legacy Session Reader Warning : " + argWarning + " - " + argDetails);
		}
	}
}
