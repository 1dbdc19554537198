/*
 * Runs a catalog import driven by a plugin. The handler makes sure no import is already running,
 * then lets the plugin and a dialog choose a catalog file. It hands the rest of the work to an
 * ImportSession on a thread-pool thread. The session opens the catalog through an
 * ICatalogProcessor, shows pre-import information, creates collections, and passes the lazily
 * parsed item sequence to an IVariantsImporter, which turns each item into an image and a variant
 * in the document. A StatesCounter shared by the session and the importer tallies the outcomes,
 * and those tallies drive collection rollback, analytics, a failures file and the summary dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARTARO.ResharperAnnotations;
using ALLATO.Core.FileLocations;
using ALLATO.Core.Import.Plugins;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Framework;
using ALLATO.Framework.Extensions;
using ALLATO.Framework.IO;
using ALLATO.Framework.UserAnalytics;
using ALLATO.Framework.Utilities;
using ALLATO.Localization;
using ALLATO.PluginContracts;

namespace ALLATO.Core.Import.Plugins
{
	using I18N = ALLATO.Localization.I18N;

	using MayReturnStatus = 
		System.ValueTuple<VariantImportResult, ImportedVariantProperties>;

	/// <summary>
	/// IsImportTaskRunning is set around each import and makes an overlapping call on the same
	/// handler return ImportNeverStarted. A MayReturnStatus pairs an item's outcome with its parsed
	/// properties; the properties are null after a parse failure.
	/// </summary>
	public sealed class ImportHandler : IImportHandler
	{
		#region Nested Types

		/// <summary>
		/// ImportSession calls these in the order OpenCatalog, GetCatalogData, GetVariantsData,
		/// CloseCatalog. CloseCatalog is reached only after OpenCatalog succeeded, and Status is
		/// read after the variant sequence has been consumed.
		/// </summary>
		public interface ICatalogProcessor
		{
			string ImporterID { get; }

			ImportHandler.ProcessStatus Status { get; }
			
			bool OpenCatalog(string argCatalogFile);
			
			ImportedCatalogProperties GetCatalogData();
			
			/// <summary>
			/// The sequence is lazy: items are read from the plugin only as the consumer enumerates
			/// it.
			/// </summary>
			IEnumerable<MayReturnStatus> GetVariantsData(int argVariantsCount);

			void CloseCatalog();
		}

		/// <summary>
		/// Consumes the item sequence, adds one count per item to the counter, and returns the
		/// paths of items that failed or had an incompatible file type.
		/// </summary>
		public interface IVariantsImporter
		{
			IEnumerable<string> ImportVariants(
				IBriviVelDocument argDocument, 
				IEnumerable<MayReturnStatus> argVariantsData, 
				IImportedCollections argImportedCollections, 
				ImportSettings argImportSettings, 
				StatesCounter<VariantImportResult> argStateCounter);
		}

		/// <summary>
		/// Complete is the enum's zero value, so a processor reports Complete unless enumeration
		/// was cancelled.
		/// </summary>
		public enum ProcessStatus
		{
			Complete,
			Interrupted
		}

		#endregion Nested Types

		#region Constructors

		public ImportHandler(
			[NotNull] IImportParser argParser, 
			[NotNull] IImageImporter argImageImporter, 
			[NotNull] IVariantPropertiesInjector argPropertiesInjector,
			[NotNull] ICollectionsImportFactory argCollectionsFactory,
			[NotNull] IFileChecker argFileChecker, 
			[NotNull] IThumbnailHandlerFactory argThumbnailHandlerFactory,
			[NotNull] IImportPluginDialogController argDialogController,
			[NotNull] IActivityManager argActivityManager,
			[NotNull] IUserLog argUserLog, 
			[NotNull] IFileUtilities argFileUtils,
			[NotNull] object argActivityDialogsIcon)
		{
			m_importParser = argParser;
			m_imageImporter = argImageImporter;
			m_variantPropertiesInjector = argPropertiesInjector;
			m_collectionsImportFactory = argCollectionsFactory;
			m_fileChecker = argFileChecker;
			m_thumbnailHandlerFactory = argThumbnailHandlerFactory;
			m_dialogController = argDialogController;
			m_activityManager = argActivityManager;
			m_userLog = argUserLog;
			m_fileUtils = argFileUtils;
			m_activityDialogsIcon = argActivityDialogsIcon;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Builds fresh collaborators for this call from the injected services and delegates to the
		/// overload that accepts any processor and importer.
		/// </summary>
		public Task<ImportResult> ImportAsync(
			[NotNull] ICatalogImportPlugin argPlugin, 
			[NotNull] IBriviVelDocument argDocument, 
			[NotNull] ImportSettings argSettings)
		{
			CatalogProcessor processor = new CatalogProcessor(
				argPlugin, 
				m_importParser, 
				m_activityManager, 
				m_userLog, 
				m_activityDialogsIcon);
			
			VariantsImporter importer = new VariantsImporter(
				m_imageImporter, 
				m_variantPropertiesInjector, 
				m_fileChecker, 
				m_importParser, 
				m_thumbnailHandlerFactory, 
				m_userLog);
			
			return ImportAsync(
				argPlugin, 
				argDocument, 
				argSettings, 
				processor, 
				importer);
		}

		/// <summary>
		/// Each early return yields ImportNeverStarted without touching the document; otherwise the
		/// result comes from the session.
		/// </summary>
		internal async Task<ImportResult> ImportAsync(
			[NotNull] ICatalogImportPlugin argPlugin, 
			[NotNull] IBriviVelDocument argDocument, 
			[NotNull] ImportSettings argSettings, 
			[NotNull] ICatalogProcessor argCatalogProcessor, 
			[NotNull] IVariantsImporter argVariantsImporter)
		{
			// The check sits before the try, so a rejected call never reaches the finally and
			// cannot clear the flag of the import already running.
			if (IsImportTaskRunning)
			{
				return ImportResult.ImportNeverStarted;
			}

			IsImportTaskRunning = true;
			
			try
			{
				// The plugin can veto the import before any file is chosen; the finally still
				// clears the flag.
				if (!argPlugin.BeforeOpen())
				{
					return ImportResult.ImportNeverStarted;
				}

				if (!m_dialogController.TryGetCatalogPath(argPlugin, out string catalogFile))
				{
					return ImportResult.ImportNeverStarted;
				}

				// The whole session, including its dialog calls, runs on a thread-pool thread. The
				// flag stays set until that task finishes because the finally runs only after the
				// await.
				return await Task.Run(() => 
					new ImportSession().Import(
					catalogFile, 
					argDocument, 
					m_collectionsImportFactory, 
					argCatalogProcessor, 
					argVariantsImporter, 
					m_dialogController, 
					m_userLog, 
					m_fileUtils, 
					argSettings, 
					argPlugin.HelpUri));
			}
			finally
			{
				IsImportTaskRunning = false;
			}
		}

		#endregion Methods

		#region Fields

		[NotNull]
		private readonly IImportParser m_importParser;
		[NotNull]
		private readonly IImageImporter m_imageImporter;
		[NotNull]
		private readonly IVariantPropertiesInjector m_variantPropertiesInjector;
		[NotNull]
		private readonly ICollectionsImportFactory m_collectionsImportFactory;
		[NotNull]
		private readonly IFileChecker m_fileChecker;
		[NotNull]
		private readonly IThumbnailHandlerFactory m_thumbnailHandlerFactory;
		[NotNull]
		private readonly IImportPluginDialogController m_dialogController;
		[NotNull]
		private readonly IActivityManager m_activityManager;
		[NotNull]
		private readonly IUserLog m_userLog;
		[NotNull]
		private readonly IFileUtilities m_fileUtils;
		/// <summary>
		/// The activity dialogs' icon (a WPF image source), typed object so the class loads where WPF does not.
		/// </summary>
		[NotNull]
		private readonly object m_activityDialogsIcon;

		#endregion Fields

		#region Properties

		public bool IsImportTaskRunning { get; private set; }

		#endregion Properties

		#region Nested Classes

		/// <summary>
		/// Adapts an ICatalogImportPlugin: the plugin returns property strings, and m_importParser
		/// turns them into typed objects.
		/// </summary>
		internal sealed class CatalogProcessor : ICatalogProcessor
		{
			#region Constructors

			internal CatalogProcessor(
				[NotNull] ICatalogImportPlugin argPlugin, 
				[NotNull] IImportParser argParser, 
				[NotNull] IActivityManager argActivityManager, 
				[NotNull] IUserLog argUserLog,
				[NotNull] object argActivityDialogsIcon)
			{
				m_plugin = argPlugin;
				m_importParser = argParser;
				m_activityManager = argActivityManager;
				m_userLog = argUserLog;
				m_activityDialogsIcon = argActivityDialogsIcon;
			}

			#endregion Constructors

			#region Methods

			public string ImporterID => m_plugin.CatalogImporterID;

			public ProcessStatus Status { get; private set; }

			public bool OpenCatalog(string argCatalogFile)
			{
				// A failed open is logged with the file name and reported as false, so the session
				// stops before any other plugin call.
				if (!m_plugin.Open(argCatalogFile))
				{
					m_userLog.LogError(string.Format(I18N.CATALOG_IMPORT_UNABLE_TO_OPEN_CATALOG, argCatalogFile), null, false);
					return false;
				}

				return true;
			}
			
			public void CloseCatalog()
			{
				m_plugin.Close();
			}

			public ImportedCatalogProperties GetCatalogData()
			{
				// A zero-step activity is shown while the plugin reads its document properties,
				// and it is disposed once parsing returns or throws. Exceptions propagate to the
				// session's catch.
				using (DisposableActivity
					.StartActivity(m_activityManager.CreateNewActivity(
						"ImportCatalogPluginInit", 
						new[] { I18N.LOADING_CATALOG_DOCUMENT, I18N.LOADING_CATALOG_DOCUMENT }, 
						0, 
						m_activityDialogsIcon, 
						false,
						true,
						default(TimeSpan),
						true,
						true,
						false)))
				{
					string props = m_plugin.GetDocumentProperties();
					return m_importParser.ParseCatalogProperties(props);
				}

			}

			/// <summary>
			/// The first Cancelled state seen before an item sets Status to Interrupted
			/// and ends the sequence early. Status is written only while the sequence is
			/// enumerated, so it is meaningful only after a full enumeration.
			/// </summary>
			public IEnumerable<MayReturnStatus> GetVariantsData(
				int argVariantsCount)
			{
				// Because this is an iterator, the activity is created only when enumeration
				// starts. The using disposes it when the loop ends, when cancellation breaks it,
				// or when the consumer disposes the enumerator.
				IActivity currentActivity = 	
					m_activityManager.CreateNewActivity(
						"ImportCatalogPluginImport", 
						new[] { I18N.READING_X_CATALOG_ITEMS, I18N.READING_X_CATALOG_ITEMS }, 
						argVariantsCount, 
						m_activityDialogsIcon, 
						true, 
						true,
						default(TimeSpan),
						true,
						true,
						false);
				using (DisposableActivity.StartActivity(currentActivity))
				{
					for (int i = 0; i < argVariantsCount; i++)
					{
						// Cancellation is checked before each item. Example: with 3 items,
						// cancelling while index 1 is being imported lets indices 0 and 1 through,
						// and the check at i = 2 ends the sequence.
						if (currentActivity.State == ActivityState.Cancelled)
						{
							Status = ProcessStatus.Interrupted;
							yield break;
						}

						// Progress shows the zero-based index of the item about to be yielded.
						currentActivity.CurrentStep = i;
						yield return ParseVariantProperties(i);
					}
				}
			}

			/// <summary>
			/// Any exception from the plugin or the parser becomes a Failure with null properties,
			/// so one bad item does not end the sequence.
			/// </summary>
			private MayReturnStatus ParseVariantProperties(int argIdx)
			{
				try
				{
					string props = m_plugin.GetItemPropertiesAtIndex(argIdx);
					ImportedVariantProperties result = m_importParser.ParseVariantProperties(props);
					return new MayReturnStatus(VariantImportResult.Success, result);
				}
				catch (Exception ex)
				{
					m_userLog.LogError(I18N.CATALOG_IMPORT_VARIANT_PARSING_FAILED, ex.Message);
					Log.LogException(Log.TraceLevel.Info, Log.TraceTag.General, ex, "Variant import general failure.");
				}
				return new MayReturnStatus(VariantImportResult.Failure, null);
			}

			#endregion Methods

			#region Fields

			[NotNull]
			private readonly ICatalogImportPlugin m_plugin;
			[NotNull]
			private readonly IImportParser m_importParser;
			[NotNull]
			private readonly IActivityManager m_activityManager;
			[NotNull]
			private readonly IUserLog m_userLog;
			[NotNull]
			private readonly object m_activityDialogsIcon;

			#endregion Fields
		}

		/// <summary>
		/// A new session is created for each import and holds no state; everything arrives through
		/// Import's parameters.
		/// </summary>
		private class ImportSession
		{
			internal ImportResult Import(
				[NotNull] string argCatalogFile, 
				[NotNull] IBriviVelDocument argDocument, 
				[NotNull] ICollectionsImportFactory argCollectionsImportFactory, 
				[NotNull] ICatalogProcessor argProcessor, 
				[NotNull] IVariantsImporter argImporter, 
				[NotNull] IImportPluginDialogController argDialogController, 
				[NotNull] IUserLog argUserLog, 
				[NotNull] IFileUtilities argFileUtils,
				[NotNull] ImportSettings argSettings,
				[CanBeNull] string argHelpUri)
			{
				argUserLog.LogInfo(I18N.CATALOG_IMPORT_STARTED, argCatalogFile);

				// If opening fails, the catalog is not closed, because the try and its finally are
				// never reached.
				if (!argProcessor.OpenCatalog(argCatalogFile))
				{
					return ImportResult.ImportNeverStarted;
				}

				var counter = new StatesCounter<VariantImportResult>();
				IEnumerable<string> failedFiles = null;
				ImportedCatalogProperties catalogProperties = null;
				IImportedCollections importedCollections = null;
				Stopwatch timer = new Stopwatch();

				try
				{
					catalogProperties = argProcessor.GetCatalogData();
					// Declining here returns from inside the try. The finally still closes the
					// catalog, and because importedCollections is still null nothing is removed,
					// but analytics and the summary are skipped.
					if (!argDialogController.ShowPreImportInfo(
					    argCatalogFile,
					    catalogProperties,
					    argHelpUri))
					{
						return ImportResult.ImportNeverStarted;
					}

					// Timing starts after the dialog, so the time the user spends in it is
					// excluded.
					timer.Start();
					importedCollections = argCollectionsImportFactory.CreateCollections(
						argDocument, 
						catalogProperties);

					// Only a lazy sequence is created here; parsing happens as ImportVariants
					// enumerates it, which is why Status is read only afterwards.
					IEnumerable<MayReturnStatus> variantsData = 
						argProcessor.GetVariantsData(catalogProperties.MediaCount);

					failedFiles = argImporter.ImportVariants(
						argDocument, 
						variantsData, 
						importedCollections,
						argSettings, 
						counter);

					if (argProcessor.Status == ImportHandler.ProcessStatus.Complete)
					{
						argUserLog.LogInfo(I18N.CATALOG_IMPORT_COMPLETE);
					}
					else
					{
						argUserLog.LogInfo(I18N.CATALOG_IMPORT_INTERRUPTED);
					}
				}
				catch (Exception ex)
				{
					// An exception anywhere in the try counts as one extra failure, however many
					// items it affected.
					counter.Increment(VariantImportResult.Failure);
					argUserLog.LogError(
						I18N.CATALOG_IMPORT_GENERAL_FAILURE, 
						ex.Message, 
						false);
					Log.LogException(Log.TraceLevel.Info, Log.TraceTag.General, ex, "Catalog import general failure.");
				}
				finally
				{
					try
					{
						// Success and PartialSuccess are tested here. Collections are removed only
						// when no item was imported at all.
						if (counter.GetCount(VariantImportResult.Success) == 0 &&
							counter.GetCount(VariantImportResult.PartialSuccess) == 0 &&
							importedCollections != null)
						{
							importedCollections.RemoveAll();
						}

						// Closing comes after the rollback. Any cleanup exception is logged and
						// swallowed, so the result and summary below are still produced.
						argProcessor.CloseCatalog();
					}
					catch (Exception ex)
					{
						Log.LogException(Log.TraceLevel.Info, Log.TraceTag.General, ex, "Catalog import cleanup failed.");
					}
				}

				// CatalogTotal is 0 when GetCatalogData threw and catalogProperties stayed null.
				ImportResult result = new ImportResult(
					counter.GetCount(VariantImportResult.Success),
					counter.GetCount(VariantImportResult.PartialSuccess),
					counter.GetCount(VariantImportResult.Failure),
					counter.GetCount(VariantImportResult.IncompatibleFileType),
					argCatalogTotal: catalogProperties?.MediaCount ?? 0);

				// One ID ties the six metrics of this import together. Success counts full plus
				// partial imports and Fail counts failures plus incompatible files. For example,
				// 10 successes, 2 partials, 1 failure and 3 incompatible report Success 12 and
				// Fail 4.
				Guid measuringID = Guid.NewGuid();
				string importerName = "Feature|Catalog importer|" + argProcessor.ImporterID;
				UserAnalyticsMonitor.TrackFeature(
					importerName + "|Total", 
					result.CatalogTotal, 
					measuringID);
				UserAnalyticsMonitor.TrackFeature(
					importerName + "|Success", 
					result.ImportedCount + result.PartialImportCount, 
					measuringID);
				UserAnalyticsMonitor.TrackFeature(
					importerName + "|Partial", 
					result.PartialImportCount, 
					measuringID);
				UserAnalyticsMonitor.TrackFeature(
					importerName + "|Fail", 
					result.FailedCount + result.IncompatibleFilesCount, 
					measuringID);
				UserAnalyticsMonitor.TrackFeature(
					importerName + "|Incompatible", 
					result.IncompatibleFilesCount, 
					measuringID);
				// The cast truncates, so 59.9 seconds is reported as 59. If the try failed before
				// timer.Start, the value is 0.
				UserAnalyticsMonitor.TrackFeature(
					importerName + "|Import Time [seconds]", 
					(int)timer.Elapsed.TotalSeconds, 
					measuringID);

				// The result is null when nothing failed or the write failed; the summary receives
				// it either way.
				string unimportedFile = WriteFailuresFile(
					argCatalogFile, 
					argDocument.FolderPath, 
					failedFiles, 
					argFileUtils);

				argDialogController.ShowSummary(result, unimportedFile);
				return result;
			}

			[CanBeNull]
			private string WriteFailuresFile(
				[NotNull] string argCatalogFile, 
				[NotNull] string argDestinationFolder, 
				[CanBeNull] IEnumerable<string> argFailedFiles, 
				[NotNull] IFileUtilities argFileUtils)
			{
				// No file is written for a null or empty list.
				if (argFailedFiles == null || !argFailedFiles.Any())
				{
					return null;
				}

				try
				{
					// For a catalog named Photos.cat this gives unimported-files.Photos.cat.txt in
					// the document folder, which the file utilities then make unique.
					string file = Path.Combine(argDestinationFolder, "unimported-files." + Path.GetFileName(argCatalogFile) + ".txt");
					file = argFileUtils.GetUniqueFilename(file, 100);
					argFileUtils.FileServices.WriteAllLines(file, argFailedFiles);
					return file;
				}
				catch (Exception ex)
				{
					// A failed write only loses the list; the import result is unaffected.
					Log.LogException(Log.TraceLevel.Info, Log.TraceTag.General, ex, "Failed writing failed files log.");
					return null;
				}
			}
		}

		/// <summary>
		/// The importer is stateful: ImportVariants sets the per-run fields and must run before the
		/// private helpers. m_currentImage lets consecutive items with the same path share one
		/// image. Example: paths A, A, B import A once with two variants, and A's album IDs from
		/// both items are added when B arrives.
		/// </summary>
		internal sealed class VariantsImporter : IVariantsImporter
		{
			private class CurrentImage
			{
				public string Path;
				public IImage Image;
				public List<string> AlbumIds = new List<string>();
			}

			#region Constructors

			internal VariantsImporter(
				[NotNull] IImageImporter argImageImporter, 
				[NotNull] IVariantPropertiesInjector argPropertiesInjector, 
				[NotNull] IFileChecker argFileChecker, 
				[NotNull] IImportParser argParser, 
				[NotNull] IThumbnailHandlerFactory argThumbnailHandlerFactory, 
				[NotNull] IUserLog argUserLog)
			{
				m_imageImporter = argImageImporter;
				m_variantPropertiesInjector = argPropertiesInjector;
				m_fileChecker = argFileChecker;
				m_importParser = argParser;
				m_thumbnailHandlerFactory = argThumbnailHandlerFactory;
				m_userLog = argUserLog;
			}

			#endregion Constructors

			#region Methods

			public IEnumerable<string> ImportVariants(
				[NotNull] IBriviVelDocument argDocument, 
				[NotNull] IEnumerable<MayReturnStatus> argVariantsData, 
				[NotNull] IImportedCollections argImportedCollections, 
				[NotNull] ImportSettings argImportSettings, 
				[NotNull] StatesCounter<VariantImportResult> argStateCounter)
			{
				m_document = argDocument;
				m_importedCollections = argImportedCollections;
				m_importSettings = argImportSettings;
				m_thumbnailHandler = m_thumbnailHandlerFactory.Create();

				// The set is case-insensitive, so paths that differ only in letter case are listed
				// once.
				HashSet<string> failedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

				foreach ((VariantImportResult parsedResult, ImportedVariantProperties currentImportVariant) in argVariantsData)
				{
					// Items that already failed parsing keep their Failure and skip ImportVariant.
					VariantImportResult currentResult = parsedResult;
					if (currentResult == VariantImportResult.Success)
					{
						currentResult = ImportVariant(currentImportVariant);
					}

					// Parse failures carry null properties and no path, so they are counted but
					// not listed.
					if ((currentResult == VariantImportResult.Failure ||
						 currentResult == VariantImportResult.IncompatibleFileType) &&
						currentImportVariant != null)
					{
						failedFiles.Add(currentImportVariant.Path);
					}

					// A user-facing item error downgrades an otherwise full success. ImportVariant
					// has already logged that error without stopping the item.
					if (currentResult == VariantImportResult.Success && 
						 !currentImportVariant.ItemErrorUser.IsNullOrEmpty())
					{
						currentResult = VariantImportResult.PartialSuccess;
					}

					argStateCounter.Increment(currentResult);
				}

				// Flushes the last cached image so its album memberships are recorded.
				SaveCurrentImage();

				return failedFiles;
			}
			
			/// <summary>
			/// A technical error fails the item before any image work, while a user error is only
			/// logged. The steps then run image, variant and properties in turn, stopping at the
			/// first result that is not Success.
			/// </summary>
			private VariantImportResult ImportVariant(ImportedVariantProperties argVariantData)
			{
				if (!argVariantData.ItemErrorUser.IsNullOrEmpty())
				{
					m_userLog.LogError(
						string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, Path.GetFileName(argVariantData.Path)),
						argVariantData.ItemErrorUser);
				}
				if (!argVariantData.ItemErrorTechnical.IsNullOrEmpty())
				{
					Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.Catalog, argVariantData.ItemErrorTechnical);
					return VariantImportResult.Failure;
				}

				VariantImportResult result = TryGetImage(argVariantData, out var image);
				if (result != VariantImportResult.Success)
				{
					return result;
				}

				result = TryCreateVariant(image, argVariantData, out var variant);
				if (result != VariantImportResult.Success)
				{
					return result;
				}

				return ImportVariantProperties(variant, argVariantData);
			}
			
			private VariantImportResult TryGetImage(ImportedVariantProperties argVariantData, out IImage argImage)
			{
				argImage = null;

				string path = argVariantData.Path;

				// A blank path fails with the caption in the message, since there is no file name
				// to show.
				if (path.IsNullOrWhiteSpace())
				{
					m_userLog.LogError(
						string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR, argVariantData.Caption),
						I18N.CATALOG_IMPORT_MISSING_IMAGE_PATH);
					return VariantImportResult.Failure;
				}

				// Only the directly preceding successful path is cached. A match reuses that image
				// and appends this item's album IDs to it.
				if (string.Equals(m_currentImage.Path, path))
				{
					argImage = m_currentImage.Image;
					if (argVariantData.AlbumIDs != null)
					{
						m_currentImage.AlbumIds.AddRange(argVariantData.AlbumIDs);
					}
					return VariantImportResult.Success;
				}

				// Flushing before the import means a failed import leaves the cache empty, so a
				// following item with the same path tries the import again.
				SaveCurrentImage();

				// Whether the file is missing is passed to the image importer rather than failing
				// the item here.
				var fileExists = m_fileChecker.FileExists(path);
				var gpsCoordinates = GPSCoordinates.Parse(
					argVariantData.Latitude, 
					argVariantData.Longitude, 
					argVariantData.Altitude);
				
				(ImageImporterResult importResult, IImage image)
					= m_imageImporter.ImportImage(path, m_document, gpsCoordinates, !fileExists);
				argImage = image;

				switch (importResult)
				{
					// Only Ok fills the cache. Every other result maps to Failure except
					// IncompatibleFileType, which is counted and listed separately.
					case ImageImporterResult.Ok:
						m_currentImage.Path = path;
						m_currentImage.Image = argImage;
						if (argVariantData.AlbumIDs != null)
						{
							m_currentImage.AlbumIds.AddRange(argVariantData.AlbumIDs);
						}
						return VariantImportResult.Success;

					case ImageImporterResult.UnknownError:
						m_userLog.LogError(
							string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR, Path.GetFileName(path)), 
							I18N.CATALOG_IMPORT_IMAGE_CREATION_FAILED + Environment.NewLine + path);
						return VariantImportResult.Failure;

					case ImageImporterResult.IncompatibleFileType:
						m_userLog.LogError(
							string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR, Path.GetFileName(path)), 
							I18N.CATALOG_IMPORT_INCOMPATIBLE_FILE_TYPE + Environment.NewLine + path);
						return VariantImportResult.IncompatibleFileType;

					case ImageImporterResult.ImageTrashed:
						m_userLog.LogError(
							string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR, Path.GetFileName(path)), 
							Localize.CATALOG_IMPORT_TRASHED_IMAGE + Environment.NewLine + path);
						return VariantImportResult.Failure;

					default:
						Log.LogLineAndDebugFail("Incorrect use of importer!");
						return VariantImportResult.Failure;
				}
			}
			
			/// <summary>
			/// Album membership for an image is written once, when its run of items ends. Path,
			/// Image and the ID list are then reset together.
			/// </summary>
			private void SaveCurrentImage()
			{
				if (m_currentImage.Image != null)
				{
					m_importedCollections.AddImageToAlbums(
						m_currentImage.Image, 
						m_currentImage.AlbumIds);

					m_currentImage.Path = null;
					m_currentImage.Image = null;
					m_currentImage.AlbumIds.Clear();
				}
			}

			private VariantImportResult TryCreateVariant(
				IImage argImage, 
				ImportedVariantProperties argVariantData, 
				out IVariant argVariant)
			{
				// Creation uses this run's settings; a null variant is a Failure.
				argVariant = argImage.CreateVariant(
					m_importSettings.Engine,
					m_importSettings.VariantDefaultsOverrider, 
					m_importSettings.DisableDefaultLensCorrection,
					m_importSettings.CropAspectRatios);
				if (argVariant == null)
				{
					m_userLog.LogError(
						string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ERROR, argImage.DisplayName),
						I18N.CATALOG_IMPORT_VARIANT_CREATION_FAILED + Environment.NewLine + argImage.FullpathFilename);
					return VariantImportResult.Failure;
				}

				// Variant-based albums get the variant now, while image albums wait for
				// SaveCurrentImage.
				if (argVariantData.AlbumIDs != null)
				{
					m_importedCollections.AddVariantToVariantBasedAlbums(
						argVariant, 
						argVariantData.AlbumIDs);
				}

				return VariantImportResult.Success;
			}
			
			private VariantImportResult ImportVariantProperties(IVariant argVariant, ImportedVariantProperties argVariantData)
			{
				try
				{
					// Once here the variant already exists, so any exception is reported as
					// PartialSuccess rather than Failure.
					m_thumbnailHandler.SetThumbnail(
						argVariant, 
						argVariantData.ThumbnailPath);

					var result = m_variantPropertiesInjector.Inject(
						argVariant, 
						argVariantData, 
						m_importParser);

					// Any keywords present on the variant after injection are added to the
					// document's keyword library.
					var kw = argVariant.Keywords;
					if (kw != null && kw.Count > 0)
					{
						m_document.KeywordLibrary.AddKeywords(kw);
					}

					// Any injection result other than FullSuccess counts as PartialSuccess.
					return result == InjectionResult.FullSuccess ? 
						VariantImportResult.Success : 
						VariantImportResult.PartialSuccess;
				}
				catch (Exception ex)
				{
					m_userLog.LogError(
						string.Format(I18N.CATALOG_IMPORT_SHORT_DESCRIPTION_ISSUE, argVariant.Image.DisplayName),
						I18N.CATALOG_IMPORT_UNABLE_TO_APPLY_VARIANT_ADJUSTMENTS + Environment.NewLine + argVariant.Image.FullpathFilename);
					
					Log.LogException(Log.TraceLevel.Info, Log.TraceTag.Catalog, ex, "Failed to import variant adjustments.");

					return VariantImportResult.PartialSuccess;
				}
			}
			
			#endregion Methods

			#region Fields

			[NotNull]
			private readonly IImageImporter m_imageImporter;
			[NotNull]
			private readonly IVariantPropertiesInjector m_variantPropertiesInjector;
			[NotNull]
			private readonly IFileChecker m_fileChecker;
			[NotNull]
			private readonly IImportParser m_importParser;
			[NotNull]
			private readonly IThumbnailHandlerFactory m_thumbnailHandlerFactory;
			[NotNull]
			private readonly IUserLog m_userLog;

			/// <summary>
			/// Caches the image whose items are being imported. It starts empty and is reset by
			/// SaveCurrentImage.
			/// </summary>
			[NotNull]
			private readonly CurrentImage m_currentImage = new CurrentImage();
			/// <summary>
			/// These four fields are set by each ImportVariants call.
			/// </summary>
			[NotNull]
			private IBriviVelDocument m_document;
			[NotNull]
			private ImportSettings m_importSettings;
			[NotNull]
			private IImportedCollections m_importedCollections;
			[NotNull]
			private IThumbnailHandler m_thumbnailHandler;
			
			#endregion Fields
		}

		#endregion Nested Classes
	}
}
