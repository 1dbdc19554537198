using System.Diagnostics;
using ALLATO.Framework;

namespace ALLATO.Core
{
    /// <summary>
    /// This class does simple timing of what it's associated with
    /// </summary>
    /// <example>
    /// using (StopwatchTimer sw1 = new StopwatchTimer("Time"))
    ///     {
    ///     }
    /// </example>
    public abstract class StopwatchTimerBase : System.IDisposable
    {
        /// <summary>
        /// Timing starts in the constructor, so the measured span covers everything from
        /// construction to Dispose.
        /// </summary>
        protected string message;
        public abstract void Dispose();

        protected Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Constructor of the timer
        /// </summary>
        /// <param name="message">Message to print out </param>
        protected StopwatchTimerBase(string message)
        {
            this.message = message;
            // The watch keeps running while the elapsed properties are read, so reads before
            // Dispose give the live value.
            sw.Start();
        }

        /// <summary>
        /// Elapsed milisecounds
        /// </summary>
        public long ElapsedMilliseconds
        {
            get { return sw.ElapsedMilliseconds; }
        }

        /// <summary>
        /// Elapsed time
        /// </summary>
        public System.TimeSpan Elapsed
        {
            get { return sw.Elapsed; }
        }
    }

    /// <summary>
    /// Timer without logging function
    /// </summary>
    [CoverageExcludeAttribute]
    public sealed class StopwatchTimer : StopwatchTimerBase
    {
        public StopwatchTimer(string message)
            : base(message)
        { }

        /// <summary>
        /// Only stops the watch, so Elapsed still returns the final value after Dispose.
        /// </summary>
        public override void Dispose()
        {
            sw.Stop();
        }
    }

    /// <summary>
    /// Timer with logging
    /// </summary>
    [CoverageExcludeAttribute]
    public sealed class StopwatchTimerWithLog : StopwatchTimerBase
    {
        private Log.TraceLevel traceLevel;
        private Log.TraceTag traceTag;

        /// <summary>
        /// Defaults to the Error level, so messages are logged even when verbose tracing is off,
        /// unless a level is passed.
        /// </summary>
        public StopwatchTimerWithLog(string message, Log.TraceTag tag, Log.TraceLevel level = Log.TraceLevel.Error )
            : base(message)
        {
            this.traceLevel = level;
            this.traceTag = tag;
        }

        /// <summary>
        /// Leaves the tag and level at their enum defaults, which are used when the time is logged.
        /// </summary>
        public StopwatchTimerWithLog(string message) : base(message)
        {
        }

        /// <summary>
        /// Logs each time it is called; a second Dispose writes the same elapsed milliseconds
        /// again, because the watch is already stopped.
        /// </summary>
        public override void Dispose()
        {
            // stop the timer
            sw.Stop();

            // log the message with the elapsed milliseconds
            Log.LogLine(traceLevel,traceTag, message + " : " + sw.ElapsedMilliseconds);
           
        }
    }
}
