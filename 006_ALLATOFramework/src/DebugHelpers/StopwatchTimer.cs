using System;
using System.Diagnostics;

namespace ALLATO.Framework.DebugHelpers
{
	/// <summary>
	/// Utility for measuring a scope using using(){} blocks
	/// </summary>
	public abstract class StopwatchTimerBase : IDisposable
	{
		protected string message;

		public abstract void Dispose();
		protected Stopwatch sw = new Stopwatch();

		/// <summary>
		/// Timing starts at construction, so the measured span runs from construction to Dispose.
		/// </summary>
		protected StopwatchTimerBase(string message)
		{
			this.message = message;
			sw.Start();
		}

		public long ElapsedMilliseconds
		{
			get { return sw.ElapsedMilliseconds; }
		}

		public TimeSpan Elapsed
		{
			get { return sw.Elapsed; }
		}
	}

	/// <summary>
	/// Utility for measuring a scope using using(){} blocks.
	/// This version only stops the measurement.
	/// </summary>
	[CoverageExclude]
	public sealed class StopwatchTimer : StopwatchTimerBase
	{
		public StopwatchTimer(string message) : base(message) {}

		/// <summary>
		/// Elapsed stays readable after Dispose and no longer grows.
		/// </summary>
		public override void Dispose()
		{
			sw.Stop();
		}
	}
}
