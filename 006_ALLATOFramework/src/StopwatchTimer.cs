/*
 * Measures elapsed wall-clock time over a using-scope. The base class starts a stopwatch as soon
 * as it is constructed. Each subclass stops it in Dispose, and then either only freezes the
 * reading or writes the message and elapsed milliseconds to the framework log or to
 * System.Diagnostics.Trace.
 */
namespace ALLATO.Framework {
    public abstract class StopwatchTimerBase : System.IDisposable {
        protected string                              message;
        public    abstract    void                       Dispose();
        /// <summary>
        /// The field initializer runs before the constructor body, so the stopwatch already exists
        /// when Start is called.
        /// </summary>
        protected             System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        protected StopwatchTimerBase(string message) {
            this.message = message;
            sw.Start();
        }
        /// <summary>
        /// Before Dispose this reads the running time; after Dispose it stays at the stopped value.
        /// </summary>
        public long            ElapsedMilliseconds => sw.ElapsedMilliseconds;
        public System.TimeSpan Elapsed             => sw.Elapsed;
    }
    [CoverageExclude]
    public sealed class StopwatchTimer : StopwatchTimerBase {
        public StopwatchTimer(string message) : base(message) { }
        public override void Dispose() {
            sw.Stop();
        }
    }
    [CoverageExclude]
    public sealed class StopwatchTimerWithLog : StopwatchTimerBase {
        private Log.TraceLevel traceLevel;
        private Log.TraceTag   traceTag;
        public StopwatchTimerWithLog(string message, Log.TraceTag tag, Log.TraceLevel level = Log.TraceLevel.Normal) : base(message) {
            this.traceLevel = level;
            this.traceTag   = tag;
        }
        /// <summary>
        /// This constructor leaves traceLevel and traceTag at their enum default values.
        /// </summary>
        public StopwatchTimerWithLog(string message) : base(message) { }
        public override void Dispose() {
            sw.Stop();
            // For message "load" and 42 ms this logs "load : 42", with no unit suffix.
            Log.LogLine(traceLevel, traceTag, message + " : " + sw.ElapsedMilliseconds);
        }
    }
    [CoverageExclude]
    public sealed class StopwatchTimerWithTrace : StopwatchTimerBase {
        public StopwatchTimerWithTrace(string message) : base(message) { }
        public override void Dispose() {
            sw.Stop();
            // Unlike the log variants, this appends the unit, as in "load : 42ms".
            System.Diagnostics.Trace.WriteLine(message + " : " + sw.ElapsedMilliseconds + "ms");
        }
    }
    [CoverageExclude]
    public sealed class ProfilerStopwatchTimerWithLog : StopwatchTimerBase {
        private Log.TraceLevel traceLevel;

        /// <summary>
        /// The message-only constructor keeps this Performance tag, while traceLevel stays at its
        /// enum default.
        /// </summary>
        private Log.TraceTag traceTag = Log.TraceTag.Performance;

        public ProfilerStopwatchTimerWithLog(string message, Log.TraceTag tag, Log.TraceLevel level = Log.TraceLevel.Normal) : base(message) {
            this.traceLevel = level;
            this.traceTag   = tag;
        }

        public ProfilerStopwatchTimerWithLog(string message) : base(message) { }

        public override void Dispose() {
            sw.Stop();
            Log.LogLine(traceLevel, traceTag, message + " : " + sw.ElapsedMilliseconds);
        }
    }
}
