namespace ALLATO.Framework.DebugHelpers
{
	/// <summary>
	/// Utility for measuring a scope using using(){} blocks.
	/// This version logs to C1 Log.LogLine
	/// </summary>
	[CoverageExclude]
	public sealed class StopwatchTimerWithLog : StopwatchTimerBase
	{
		private readonly Log.TraceLevel traceLevel;
		private readonly Log.TraceTag traceTag;

		public StopwatchTimerWithLog(string message, Log.TraceTag tag, Log.TraceLevel level = Log.TraceLevel.Normal) : base(message)
		{
			traceLevel = level;
			traceTag = tag;
		}
		/// <summary>
		/// Level and tag stay at their enum default values here.
		/// </summary>
		public StopwatchTimerWithLog(string message) : base(message) {}

		public override void Dispose()
		{
			sw.Stop();
			// Whole milliseconds with no unit, for example "Load : 42".
			Log.LogLine(traceLevel, traceTag, message + " : " + sw.ElapsedMilliseconds);
		}
	}
}
