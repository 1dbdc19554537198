using System;

using ALLATO.Framework.TraceLog;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
	/// <summary>
	/// Application-wide trace log: every call goes to one <see cref="TraceLog.Logging"/>, which
	/// writes to the file set with <see cref="TraceLog.Logging.CreateLogFile"/>.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// Lower values are more important; a line is written when its level is at most
		/// <see cref="TraceLog.Logging.ApplicationTraceLevel"/>. None always passes.
		/// </summary>
		public enum TraceLevel
		{
			None = 0, Always = None, Zero = None, Unmaskable = None,
			CriticalError = 1, Critical = CriticalError, Fatal = CriticalError, kFatal = CriticalError, FatalAppShutdown = CriticalError,
			Error = 2, ERROR = Error, E_ERROR = Error, Exception = Error, Fail = Error, SERIOUS_CONTINUABLE = Error,
			Warning = 3, WARNING = Warning, c_warning = Warning,
			MinimalInformation = 4, Release = MinimalInformation, Message = MinimalInformation, Normal = MinimalInformation, Default = MinimalInformation,
			Info = 5, INFO = Info, Information = Info, Log = Info,
			Debug = 6, DEBUG = Debug, Verbose = Debug, TRC_0 = Debug,
			Trace = 7,
		}

		public enum TraceTag
		{
			None, Application, NUnitTest, Base, DataModel, ErrorHandling, Capture, Log, Marshal, FileBrowser, FileSystem,
			ThumbnailBrowser, Persistency, ImageCore, Organizer, Viewer, OutputProcessing, ToolFunctionSelectionVariant,
			ColorProfileTool, MonitorCalibration, Tangent, UndoRedo, Threading, Performance, ShellCoreData, ProxyGeneration,
			WebContactSheet, DocumentPersistency, Histogram, DocumentManager, Filtering, Importer, Print, ThreadHangDetector,
			WaitDetection, CapturePilot, DataBase, Plugins, APTCOW, EndToEndTests,
			AMC, AdjUiInfra, Always, App, BlemishRemoval, CORE_FILTERS, CORE_VARIANT_MODIFIED, Catalog, CatalogTool,
			CollectionCreate, ColorCorrection, Common, CoreError, CorePreset, CoreRetouchingFailure, DOCUMENT, DataCore,
			DataPersistency, Database, DatabaseLoading, DatabaseLogging, DatabaseOperations, Default, Dehaze, Developer,
			DevelopperRecipes, DiskSpace, Doc, E_SERIOUS_ERROR, Engine, Events, Exceptions, ExternalDocument, FILTERS,
			FTRACE_APP, FTRACE_IMAGECORE, File, Framework, GENERAL, GENERIC, General, Global, IMAGE_CORE, IMGDATA, INFO, Image,
			ImageCoreManager, ImageFileAccess, Import, Importing, Info, Information, Input, Keywords, LA, Lcc, LensData,
			Licensing, LocalAdjustments, Local_Adjustments, Logging, Mask, Masking, Migration, MigrationProgress, Misc, Model,
			ModelEntities, Origin, PENDING_IMPORT, PersistencyScheduler, Plugin, Profiling, RETOUCH, Save, Search, Selection,
			SelectionUndo, Serialize, Session, Settings, SmartAdjustments, TRACETAG_COMMON, TRACE_IMPORT_EXPORT_EDIT, TaskQueue,
			Thumb, Undefined, Undo, UndoManager, Unexpected, Unknown, Unspecified, User, UserAnalytics, VERBOSE_IMG,
			VariantCreation, VersionB1, VideoColorProfile, Warning, Zero, kPersistency,
		}

		/// <summary>The log all calls write to; the host sets its file and level.</summary>
		public static Logging Logging { get; } = new Logging("Application");

		public static TraceLevel CurrentTraceLevel => Logging.ApplicationTraceLevel;

		private static string Format(string argText, object[] argData) =>
			argData == null || argData.Length == 0 ? argText : string.Format(argText, argData);

		[StringFormatMethod("argText")]
		public static void LogLine(TraceLevel argCategory, TraceTag argTag, string argText, params object[] argData) =>
			Logging.LogLine(argCategory, argTag, null, Format(argText, argData));

		public static void LogLineApplication(string argText) =>
			LogLine(TraceLevel.None, TraceTag.Application, argText);

		[StringFormatMethod("argText")]
		public static void LogLineAndDebugFail(TraceLevel argCategory, TraceTag argTag, string argText, params object[] argData)
		{
			var text = Format(argText, argData);
			Logging.LogLine(argCategory, argTag, null, text);
			DebugExtensions.Fail(text);
		}

		[StringFormatMethod("argText")]
		public static void LogLineAndDebugFail(string argText, params object[] argData) =>
			LogLineAndDebugFail(TraceLevel.Error, TraceTag.General, argText, argData);

		[StringFormatMethod("argText")]
		public static void LogError(TraceTag argTag, string argText, params object[] argData) =>
			LogLine(TraceLevel.Error, argTag, argText, argData);

		[StringFormatMethod("argText")]
		public static void Debug(string argText, params object[] argData) =>
			LogLine(TraceLevel.Debug, TraceTag.General, argText, argData);

		/// <summary>Written when argAssert is false, like an assertion that failed.</summary>
		public static void DebugLine(bool argAssert, TraceLevel argCategory, TraceTag argTag, string argText)
		{
			if (!argAssert)
			{
				LogLineAndDebugFail(argCategory, argTag, argText);
			}
		}

		public static void DebugLine(TraceLevel argCategory, TraceTag argTag, string argText) =>
			LogLine(argCategory, argTag, argText);

		[StringFormatMethod("argLogMessage")]
		public static void LogException(TraceLevel argTraceLevel, TraceTag argTraceTag, Exception argEx, string argLogMessage, params object[] argData) =>
			Logging.LogLine(argTraceLevel, argTraceTag, argEx, Format(argLogMessage, argData));

		public static void LogException(TraceLevel argTraceLevel, TraceTag argTraceTag, Exception argEx, string argUserAnalyticsContextMessage, bool argIsCrash, string argLogMessage) =>
			Logging.LogLine(argTraceLevel, argTraceTag, argEx, argLogMessage + (argIsCrash ? " (crash) " : " ") + argUserAnalyticsContextMessage);

		public static void LogExceptionAndDebugFail(Exception argException, TraceLevel argTraceLevel = TraceLevel.Error, TraceTag argTraceTag = TraceTag.General, string message = "Unexpected error. ")
		{
			Logging.LogLine(argTraceLevel, argTraceTag, argException, message + argException?.Message);
			DebugExtensions.Fail(message + argException?.Message);
		}

		public static void LogExceptionAndDebugFailApplication(Exception argException, string argTextBeforeException = "Unexpected error. ") =>
			LogExceptionAndDebugFail(argException, TraceLevel.Error, TraceTag.Application, argTextBeforeException);
	}
}
