using System.Diagnostics;

namespace ALLATO.Framework.DebugHelpers
{
	/// <summary>
	/// Utility for measuring a scope using using(){} blocks.
	/// This version logs to System.Diagnostics.Trace
	/// </summary>
	[CoverageExclude]
	public sealed class StopwatchTimerWithTrace : StopwatchTimerBase
	{
		public StopwatchTimerWithTrace(string message) : base(message) {}

		public override void Dispose()
		{
			sw.Stop();
			// For example "Load : 42ms". This is written on every Dispose call.
			Trace.WriteLine(message + " : " + sw.ElapsedMilliseconds + "ms");
		}
	}
}
