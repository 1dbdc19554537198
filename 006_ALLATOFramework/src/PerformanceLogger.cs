namespace ALLATO.Framework
{
	/// <summary>Writes the user-visible milestones that performance is measured between to the trace log.</summary>
	public sealed class PerformanceLogger
	{
		public enum EventTypes
		{
			UserChange, FileOperationBegin, FileOperationEnd, AddLocalAdjustmentsLayer, CreatePanorama, HdrCancelled,
			DeleteImageExecuted, DuplicateCheckComplete, ImportKeywordLibrary, ExportKeywordLibrary, UpdateFileSystemObjectStates,
		}

		public static PerformanceLogger DefaultInstance { get; } = new PerformanceLogger();

		public void AddEvent(EventTypes argEvent)
		{
			Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.Performance, "Performance event : " + argEvent);
		}
	}
}
