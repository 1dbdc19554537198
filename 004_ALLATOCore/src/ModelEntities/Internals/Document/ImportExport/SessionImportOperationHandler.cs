/*
 * Coordinates one session import: it reports weighted progress over four fixed stages, asks a
 * conflict resolver how to handle each folder or image problem, and runs an optional
 * post-processor on imported images. Progress changes from the token are queued and delivered to
 * the sink on a dedicated thread, so the importing code never calls the sink directly. Stages must
 * be entered in order through StartStage, and Terminate must be called at the end so the last
 * progress is sent and the dispatch thread exits. The two subclasses add the target catalog or
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALLATO.Core.Filters;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Framework;
using ALLATO.Framework.UserAnalytics;

namespace ALLATO.Core.ModelEntities.Internals.Document.ImportExport
{
	internal class SessionImportOperationHandler
	{
		private readonly CancellationToken m_cancellationToken;
		private readonly Core.Import.ISessionImportConflictResolver m_conflictResolver;
		private readonly Core.Import.ISessionImportProgressSink m_progressSink;
		private readonly Core.Import.ISessionImportImageProcessor m_imageProcessor;

		private readonly OperationProgressToken m_progressToken;

		private readonly System.Threading.Thread m_progressNotificationsThread;
		private readonly Queue<ProgressInfoData> m_progressNotificationsQueue;
		private readonly ManualResetEventSlim m_newProgressDataEvent;

		private bool m_isTerminated;

		private readonly Core.Import.SessionImportLocalizer m_localizer;

		private readonly DateTime m_processStartDateTime = System.DateTime.Now;
		public DateTime ProcessStartTime => m_processStartDateTime;
		public IImportedCollection RecentImportCollection { get; set; }

		public Import.SessionImportLocalizer Localizer => m_localizer;
		public CancellationToken CancellationToken => m_cancellationToken;

		public SessionImportOperationHandler(Core.Import.ISessionImportProgressSink argProgressSink,
			Core.Import.ISessionImportConflictResolver argConflictResolver, Core.Import.ISessionImportImageProcessor argImageProcessor,
			Core.Import.SessionImportLocalizer? argLocalizer,
			CancellationToken argCancellationToken)
		{
			// The token is built before m_progressSink is set, so any progress change it raises
			// while initializing finds no sink in ProgressChanged and is not queued. The stage
			// weights 5, 30, 60 and 5 add up to 100.
			m_progressToken = new SessionImportProgressToken(this);
			m_progressToken.Initialize(s_sessionImportStages.Select(argData => argData.Weight).ToArray());

			m_progressSink = argProgressSink;
			m_conflictResolver = argConflictResolver;
			m_cancellationToken = argCancellationToken;
			m_imageProcessor = argImageProcessor;

			// Without a sink nothing is dispatched: no thread, queue or event is created, and
			// ProgressChanged and Terminate return early on the same null check.
			if (m_progressSink == null)
			{
				m_progressNotificationsThread = null;
				m_progressNotificationsQueue = null;
				m_newProgressDataEvent = null;
			}
			else
			{
				m_progressNotificationsQueue = new Queue<ProgressInfoData>(20);
				m_newProgressDataEvent = new ManualResetEventSlim(false);
				// A foreground thread, so it keeps running until Terminate sets m_isTerminated.
				m_progressNotificationsThread = new Thread(ProgressThreadFunc) {Name = "[Session Import] Progress dispatch thread"};
				m_progressNotificationsThread.Start();
			}

			// A missing or invalid localizer is replaced by a default set of English folder names.
			if (argLocalizer == null || !argLocalizer.Value.IsValid)
			{
				m_localizer = new Core.Import.SessionImportLocalizer("Session Folders",
					"Favorites", "Albums",
					"Capture", "Output",
					"Selects", "Trash");
			}
			else
			{
				m_localizer = argLocalizer.Value;
			}
		}

		private void ProgressThreadFunc()
		{
			while (true)
			{
				try
				{
					// The event is reset before the queue is drained, so a Set made during the
					// drain wakes the thread again rather than being lost.
					m_newProgressDataEvent.Wait();
					m_newProgressDataEvent.Reset();

					for (;;)
					{
						ProgressInfoData lCurrentData;
						// Items are taken one at a time under the lock and the sink is called
						// outside it, so a slow sink does not block ProgressChanged on the import
						// thread.
						lock (m_progressNotificationsQueue)
						{
							if (m_progressNotificationsQueue.Count == 0)
							{
								break;
							}

							lCurrentData = m_progressNotificationsQueue.Dequeue();
						}

						try
						{
							m_progressSink!.ProgressChanged(lCurrentData);
						}
						catch (Exception ex)
						{
							// A sink failure is tracked and logged, and the remaining queued items
							// are still delivered.
							UserAnalyticsMonitor.TrackException(false, ex,
								$"Session Import : Progress sink call");
							Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Application, $"ERROR : Unexpected exception during session import progress update : {ex} - {ex.Message}");
						}
					}

					// Checked only after a full drain, so progress queued before Terminate,
					// including the final update, is delivered before the thread exits.
					if (m_isTerminated)
					{
						break;
					}
				}
				catch (Exception ex)
				{
					// Any other failure is reported, and the loop goes back to waiting for the
					// event.
					UserAnalyticsMonitor.TrackException(false, ex,
						$"Session Import : Progress notification loop");
					Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Application, $"ERROR : Unexpected exception during session import progress update (thread exception) : {ex} - {ex.Message}");
				}
			}
		}

		/// <summary>
		/// Moves progress forward to argStage and returns its sub-token. Example: at
		/// DatabaseReadout (index 1), asking for ImportOfImages (index 2) sets the current stage,
		/// finalizes sub-tokens 0 and 1, and returns sub-token 2. Asking for DatabaseReadout again
		/// returns sub-token 1 unchanged, and asking for Initialization throws.
		/// </summary>
		public OperationProgressToken StartStage(Core.Import.SessionImportStage argStage)
		{
			int lFoundStageIndex = -1;
			int lCurrentStageIndex = -1;

			for (int lIt = 0; lIt < s_sessionImportStages.Length; lIt++)
			{
				if (s_sessionImportStages[lIt].Stage == argStage)
				{
					lFoundStageIndex = lIt;
				}

				if (s_sessionImportStages[lIt].Stage == CurrentStage)
				{
					lCurrentStageIndex = lIt;
				}

				// Both indices are found in one pass, and the loop stops once each is known.
				if (lFoundStageIndex != -1 && lCurrentStageIndex != -1)
				{
					break;
				}
			}

			if (lFoundStageIndex == -1)
			{
				throw new ArgumentOutOfRangeException(nameof(argStage), "Unknown stage.");
			}

			// If CurrentStage matches no entry, lCurrentStageIndex stays -1 and any known stage
			// passes this check.
			if (lFoundStageIndex < lCurrentStageIndex)
			{
				throw new ArgumentException("ERROR : You can only move forward with stages.", nameof(argStage));
			}

			if (lFoundStageIndex == lCurrentStageIndex)
			{
				return m_progressToken.GetSubOperationToken(lFoundStageIndex);
			}

			CurrentStage = argStage;

			// Every earlier stage is finalized, including any that were skipped.
			for (int lIt = 0; lIt < lFoundStageIndex; lIt++)
			{
				m_progressToken.GetSubOperationToken(lIt).FinalizeOperation();
			}

			return m_progressToken.GetSubOperationToken(lFoundStageIndex);
		}

		private Core.Import.SessionImportStage CurrentStage { get; set; }

		private void ProgressChanged()
		{
			if (m_progressSink == null)
				return;

			var lCurrentStage = CurrentStage;
			// Total progress is sent as null while the token cannot yet determine it.
			var lCurrentProgress = m_progressToken.IsTotalProgressDetermined ? (double?) m_progressToken.TotalProgress : null;

			var lData = new ProgressInfoData(lCurrentStage, lCurrentProgress);
			// Runs on whichever thread changed the token; the lock guards the queue against the
			// dispatch thread.
			lock (m_progressNotificationsQueue)
			{
				m_progressNotificationsQueue.Enqueue(lData);
			}

			m_newProgressDataEvent.Set();
		}

		public void Terminate()
		{
			// Finalizing first lets the token's last progress change be queued before the thread
			// is told to stop.
			m_progressToken.FinalizeOperation();

			if (m_progressSink == null)
				return;

			m_isTerminated = true;
			m_newProgressDataEvent.Set();

			// Waits until the dispatch thread has delivered all queued progress and exited.
			m_progressNotificationsThread.Join();
		}

		/// <summary>
		/// The order of these entries is the only sequence StartStage accepts, and each entry's
		/// index is also the index of its sub-token in m_progressToken.
		/// </summary>
		private static readonly StageData[] s_sessionImportStages =
		{
			new(Core.Import.SessionImportStage.Initialization, 5),
			new(Core.Import.SessionImportStage.DatabaseReadout, 30),
			new(Core.Import.SessionImportStage.ImportOfImages, 60),
			new(Core.Import.SessionImportStage.Finalization, 5)
		};

		private struct StageData
		{
			public readonly Core.Import.SessionImportStage Stage;
			public readonly byte Weight;

			/// <summary>
			/// True for every entry built by the constructor and false for a default value.
			/// </summary>
			public readonly bool IsValid;

			public StageData(Core.Import.SessionImportStage argStage, byte argWeight)
			{
				IsValid = true;
				Stage = argStage;
				Weight = argWeight;
			}
		}

		/// <summary>
		/// Forwards each progress change of the token to its owner, so the change is queued for the
		/// sink.
		/// </summary>
		private class SessionImportProgressToken : OperationProgressToken
		{
			private readonly SessionImportOperationHandler m_owner;

			public SessionImportProgressToken(SessionImportOperationHandler argOwner) : base(true)
			{
				if (argOwner == null)
					throw new ArgumentNullException(nameof(argOwner));

				m_owner = argOwner;
			}

			protected override void OnProgressChanged()
			{
				base.OnProgressChanged();
				m_owner.ProgressChanged();
			}
		}

		/// <summary>
		/// Immutable snapshot of the stage and progress taken when the change happened, so the
		/// dispatch thread reports the values of that moment.
		/// </summary>
		private readonly struct ProgressInfoData : Core.Import.ISessionImportProgressData
		{
			private readonly Core.Import.SessionImportStage m_stage;
			private readonly double? m_totalProgress;

			public ProgressInfoData(Core.Import.SessionImportStage argStage, double? argTotalProgress) : this()
			{
				m_stage = argStage;
				m_totalProgress = argTotalProgress;
			}

			public Core.Import.SessionImportStage CurrentStage
			{
				get { return m_stage; }
			}

			public double? TotalOperationProgress
			{
				get { return m_totalProgress; }
			}
		}

		/// <summary>
		/// The resolver answers by calling Resolve on the descriptor. With no resolver, or when it
		/// throws, the conflict is resolved as Ignore; the three methods below follow the same
		/// pattern.
		/// </summary>
		public void GetUnresolvedFolderPathResolution(string argDisplayPath,
			SessionImportConflictDescriptor argDescriptor)
		{
			if (m_conflictResolver != null)
			{
				try
				{
					m_conflictResolver.FolderPathUnresolved(argDisplayPath, argDescriptor);
				}
				catch (Exception e)
				{
					LogConflictResolverException(e, "Unresolved Folder", SessionImportConflictDescriptor.ConflictResolutionValue.Ignore.ToString());
					argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
				}
			}
			else
			{
				argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
			}
		}

		public void GetMissingFolderResolution(string argFolderAbsolutePath, SessionImportConflictDescriptor argDescriptor)
		{
			if (m_conflictResolver != null)
			{
				try
				{
					m_conflictResolver.FolderMissing(argFolderAbsolutePath, argDescriptor);
				}
				catch (Exception e)
				{
					LogConflictResolverException(e, "Missing Folder", SessionImportConflictDescriptor.ConflictResolutionValue.Ignore.ToString());
					argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
				}
			}
			else
			{
				argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
			}
		}

		public void GetMissingImageResolution(string argImageFileSystemPath, SessionImportConflictDescriptor argDescriptor)
		{
			if (m_conflictResolver != null)
			{
				try
				{
					m_conflictResolver.ImageMissing(argImageFileSystemPath, argDescriptor);
				}
				catch (Exception e)
				{
					LogConflictResolverException(e, "Missing Image", SessionImportConflictDescriptor.ConflictResolutionValue.Ignore.ToString());
					argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
				}
			}
			else
			{
				argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
			}
		}

		public void GetUnresolvedImagePathResolution(string argImageDisplayPath, SessionImportConflictDescriptor argDescriptor)
		{
			if (m_conflictResolver != null)
			{
				try
				{
					m_conflictResolver.ImagePathUnresolved(argImageDisplayPath, argDescriptor);
				}
				catch (Exception e)
				{
					LogConflictResolverException(e, "Unresolved Image", SessionImportConflictDescriptor.ConflictResolutionValue.Ignore.ToString());
					argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
				}
			}
			else
			{
				argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.Ignore, null);
			}
		}

		/// <summary>
		/// Unlike the other conflicts, the fallback here is IgnoreSettings, which
		/// HandleImageDuplicate treats as keeping the image rather than skipping it.
		/// </summary>
		public void GetImageDuplicateResolution(string argImageFileSystemPath, IImage argDuplicatedImage,
			SessionImportConflictDescriptor argDescriptor)
		{
			if (m_conflictResolver != null)
			{
				try
				{
					m_conflictResolver.ImageDuplicate(argImageFileSystemPath, argDuplicatedImage, argDescriptor);
				}
				catch (Exception e)
				{
					LogConflictResolverException(e, "Duplicate Image", SessionImportConflictDescriptor.ConflictResolutionValue.IgnoreSettings.ToString());
					argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.IgnoreSettings, null);
				}
			}
			else
			{
				argDescriptor.Resolve(SessionImportConflictDescriptor.ConflictResolutionValue.IgnoreSettings, null);
			}
		}

		/// <summary>
		/// Reports the failure to analytics and the log, naming the conflict and the value used in
		/// its place.
		/// </summary>
		private static void LogConflictResolverException(Exception argEx, string argResolver, string argFallbackValue)
		{
			UserAnalyticsMonitor.TrackException(false, argEx,
				"Session Import : Conflict Resolver : {0}", argResolver);
			Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Application, $"Session Import : WARNING : Exception in conflict resolver ({argResolver}) : falling back to {argFallbackValue}. ({argEx} : {argEx.Message})");
		}

		/// <summary>
		/// Does nothing without an image processor. A processor failure is tracked and then
		/// rethrown to the caller, not swallowed as resolver failures are.
		/// </summary>
		public void PostProcessImage(IImage argImportedImage, string argOriginalImagePath, bool argIsNewImage, SessionImportConflictDescriptor.ConflictResolutionValue argSettingsConflictResolutionValue,
			FileSystem.IFileSystem argFileSystem, Dictionary<string, float> argCropAspectRatios)
		{
			if (m_imageProcessor == null)
				return;

			try
			{
				m_imageProcessor.PostImageImportFunction(argImportedImage, argOriginalImagePath, argIsNewImage, argSettingsConflictResolutionValue,
					argFileSystem, argCropAspectRatios);
			}
			catch (Exception e)
			{
				UserAnalyticsMonitor.TrackException(false, e,
					$"Session Importer : Image post-processor execution");
				throw;
			}
		}

		/// <summary>
		/// Offers all five resolutions for an image already in the catalog and applies the chosen
		/// one. Ignore skips the image, CancelImport aborts the import with
		/// OperationCanceledException, and the three settings choices keep the image with the
		/// chosen SettingsResolution. Any other value, such as a combination of flags, throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static void HandleImageDuplicate(SessionImportContents.Image argImage, BriviVelImage argInCatalogImage, SessionImportOperationHandler argOperationHandler)
		{
			var lDescriptor = new SessionImportConflictDescriptor(
				SessionImportConflictDescriptor.ConflictResolutionValue.Ignore |
				SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport |
				SessionImportConflictDescriptor.ConflictResolutionValue.IgnoreSettings |
				SessionImportConflictDescriptor.ConflictResolutionValue.MergeSettings |
				SessionImportConflictDescriptor.ConflictResolutionValue.OverwriteSettings
			);

			// The image is marked as existing and linked to the catalog image before the resolver
			// runs, whatever the resolver then decides.
			argImage.WasAlreadyExisting = true;
			argImage.InCatalogImage = argInCatalogImage;
			// Assumes the image has a Location; the resolver is given the image's full file-system
			// path.
			argOperationHandler.GetImageDuplicateResolution(System.IO.Path.Combine(argImage.Location!.AbsoluteFileSystemPath, argImage.FileName),
				argInCatalogImage, lDescriptor);

			switch (lDescriptor.Resolution)
			{
				case SessionImportConflictDescriptor.ConflictResolutionValue.Ignore:
					argImage.Skip = true;
					break;
				case SessionImportConflictDescriptor.ConflictResolutionValue.CancelImport:
					throw new OperationCanceledException();
				case SessionImportConflictDescriptor.ConflictResolutionValue.IgnoreSettings:
				case SessionImportConflictDescriptor.ConflictResolutionValue.MergeSettings:
				case SessionImportConflictDescriptor.ConflictResolutionValue.OverwriteSettings:
					argImage.WasAlreadyExisting = true;
					argImage.SettingsResolution = lDescriptor.Resolution;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// Handler for imports into a catalog; it only adds the target catalog.
	/// </summary>
	internal class SessionToCatalogImportOperationHandler : SessionImportOperationHandler
	{
		private readonly Catalog m_catalog;

		public Catalog Catalog => m_catalog;

		public SessionToCatalogImportOperationHandler(Catalog argCatalog, Core.Import.ISessionImportProgressSink argProgressSink,
			Core.Import.ISessionImportConflictResolver argConflictResolver, Core.Import.ISessionImportImageProcessor argImageProcessor,
			Core.Import.SessionImportLocalizer? argLocalizer,
			CancellationToken argCancellationToken) : base(argProgressSink, argConflictResolver, argImageProcessor, argLocalizer, argCancellationToken)
		{
			m_catalog = argCatalog;
		}
	}

	/// <summary>
	/// Handler for imports into another session; it only adds the target session.
	/// </summary>
	internal class SessionToSessionImportOperationHandler : SessionImportOperationHandler
	{
		private readonly Session m_session;

		public Session Session => m_session;

		public SessionToSessionImportOperationHandler(Session argSession, Core.Import.ISessionImportProgressSink argProgressSink,
			Core.Import.ISessionImportConflictResolver argConflictResolver, Core.Import.ISessionImportImageProcessor argImageProcessor,
			Core.Import.SessionImportLocalizer? argLocalizer,
			CancellationToken argCancellationToken) : base(argProgressSink, argConflictResolver, argImageProcessor, argLocalizer, argCancellationToken)
		{
			m_session = argSession;
		}
	}
}
