/*
 * Defines the two-step reader contract, Initialize followed by ReadSessionContents, and a factory
 * that picks and prepares a reader for a session database. InitializeSessionReader validates the
 * file metadata and chooses LegacySessionReaderWrapper or CurrentSessionReader by version number.
 * It then checks for cancellation and runs Initialize, so callers receive a reader ready to read.
 * On any failure it disposes the partly built reader: cancellation is rethrown as is, and
 * everything else is tracked, logged and wrapped in a SessionImportFailedException.
 */
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using System;
using System.Threading;

namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
	internal abstract class SessionContentsReader : Disposable
	{
		/// <summary>
		/// Prepares the reader and must complete before ReadSessionContents is called.
		/// </summary>
		public abstract void Initialize(OperationProgressToken argProgressToken, DocumentMigrationExtraData argDocumentMigrationExtraData);

		public abstract void ReadSessionContents(SessionImportContents argDestination, OperationProgressToken argProgressToken, SessionImportOperationHandler argOperationHandler, DocumentMigrationExtraData argDocumentMigrationExtraData);

		/// <summary>
		/// Only CurrentSessionReader uses the destination path, as the base for relative locations.
		/// </summary>
		public static SessionContentsReader InitializeSessionReader(string argDatabasePath, OperationProgressToken argProgressToken, CancellationToken argCancellationToken, string argTempDirectoryPath, AuthorInfo currentVersion, DocumentMigrationExtraData argDocumentMigrationExtraData, string argDestinationDatabasePath = null)
		{
			SessionContentsReader sessionContentsReader = null;
			if (string.IsNullOrEmpty(argDatabasePath))
			{
				throw new ArgumentException("Invalid session path : path cannot be empty", "argDatabasePath");
			}
			IDocumentFileMetadata documentInfo = DocumentInfoProvider.GetDocumentInfo(argDatabasePath, currentVersion, argDocumentMigrationExtraData);
			if (documentInfo == null || !documentInfo.IsValid)
			{
				throw new ArgumentException("Invalid session path : database file seems to be invalid", "argDatabasePath");
			}
			if (documentInfo.DocumentType != BriviVelDocumentType.Session)
			{
				throw new ArgumentException("Invalid session path : given database is not a session.", "argDatabasePath");
			}
			try
			{
				// A version equal to the cutoff takes the legacy path.
				if (documentInfo.DocumentVersionNumber <= LegacySessionReader.LatestKnownLegacySessionVersion)
				{
					sessionContentsReader = new LegacySessionReaderWrapper(argDatabasePath, argTempDirectoryPath, currentVersion, argDocumentMigrationExtraData);
				}
				else
				{
					sessionContentsReader = new CurrentSessionReader(argDatabasePath, argTempDirectoryPath, currentVersion, argDocumentMigrationExtraData, argDestinationDatabasePath);
				}
				// Cancellation is checked only here, between construction and Initialize.
				if (argCancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException();
				}
				sessionContentsReader.Initialize(argProgressToken, argDocumentMigrationExtraData);
			}
			catch (Exception argException)
			{
				// Errors while disposing are tracked and logged but swallowed, so the original
				// exception is what propagates.
				try
				{
					sessionContentsReader?.Dispose();
				}
				catch (Exception ex)
				{
					ALLATO.Framework.UserAnalytics.UserAnalyticsMonitor.TrackException(false, argException, "Session Importer : Reader dispose call");
					Log.LogLineAndDebugFail($"Session Importer : ERROR : Exception in session reader : unable to dispose reader... {ex} : {ex.Message}");
				}
				if (argException is OperationCanceledException)
				{
					// throw; keeps the cancellation's original stack trace.
					throw;
				}
				ALLATO.Framework.UserAnalytics.UserAnalyticsMonitor.TrackException(false, argException, "Session Importer : Reader initialization failed");
				Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.ExternalDocument, $"ERROR : Exception in session reader initialization : {argException} : {argException.Message}");
				throw new Import.SessionImportFailedException(Import.SessionImportFailedException.FailReasonType.DatabaseInitialization, "Reader initialization failed", argException);
			}
			return sessionContentsReader;
		}
	}
}
