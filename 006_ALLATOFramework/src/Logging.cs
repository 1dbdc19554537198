/*
 * Formats trace lines and hands them to a background writer that appends them to a log file.
 * CreateLogFile stops any running writer, opens the file in append mode, wraps it in a
 * RunningLogThread and starts a long-running task that drains its queue. LogLine filters each call
 * against ApplicationTraceLevel, then builds a line from the timestamp, the delay since the
 * previous logged line, the thread identity and a short tag, and queues it when a writer exists.
 * Closing always stops the writer before the shared TextWriter is closed.
 */
namespace ALLATO.Framework {
    using System;
    using System.Linq;
    using System.Threading;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;

    using System.IO;

    /// <summary>
    /// ALLATO core class that controls all local logging in a process.
    /// </summary>
    [CLSCompliant(false)]
    public class Logging {
        #region MEMBERS
        private Log.TraceLevel applicationTraceLevel;
        private TextWriter tFile;
        /// <summary>
        /// Time of the last line that passed the filter; it starts at construction, so the first
        /// delay is measured from then.
        /// </summary>
        private DateTime previouslyTimeStamp = DateTime.Now;
        private RunningLogThread writerObject;
        private Task writerTask;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets or sets the application trace level.
        /// </summary>
        /// <value>The application trace level.</value>
        public Log.TraceLevel ApplicationTraceLevel
        {
            get { return this.applicationTraceLevel; }
            set
            {
                // The field is set before logging, so LogLine filters against the new level; the
                // new level is also the category, so a change to Error or Trace is recorded and
                // any other change is filtered out.
                if (this.applicationTraceLevel != value)
                {
                    this.applicationTraceLevel = value;
                    this.LogLine(this.ApplicationTraceLevel, Log.TraceTag.Log, "Trace level (ApplicationTraceLevel) has changed to : {0}", value.ToString());
                }
            }
        }

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Creates the log file.
        /// </summary>
        /// <param name="filename">The filename to be created.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="applicationVersion">The application version.</param>
        public void CreateLogFile(string filename, string applicationName, string applicationVersion) {
            try {
                // Drains and ends any previous writer before its file is replaced.
                this.StopWriterThread();
                this.CreatePhysicalLogFile(filename);

                // The writer shares tFile; LongRunning gives DoWork its own thread because it
                // blocks on the queue for the life of the log.
                writerObject = new RunningLogThread(tFile);
                writerTask = Task.Factory.StartNew(WriterThreadExecute, null, TaskCreationOptions.LongRunning);

                // The category is the current application level, so this line passes the filter
                // whenever that level is Error or Trace.
                this.LogLine(this.ApplicationTraceLevel, Log.TraceTag.Application, "Application started, version {0} {1}", applicationName, applicationVersion);
            }
            catch (Exception e) {
                // Any exception, such as the file failing to open, ends the call without
                // rethrowing, so the caller gets no signal.
                string message = e.Message + " in CreateLogFile";
            }
        }

        #endregion
        
        #region INTERNAL METHODS
        /// <summary>
        /// Gets the name of the trace tag.
        /// </summary>
        /// <param name="tag">The log tag.</param>
        /// <returns></returns>
        private static string GetTraceTagName(Log.TraceTag tag) {
            // Every abbreviation is at most five characters, so with its braces it fits the
            // seven-wide tag column, e.g. "{CAMCO}"; unlisted tags map to "-----".
            switch (tag) {
                case Log.TraceTag.Application: return "APPL"; // Application, (Start/Stop)
                case Log.TraceTag.NUnitTest: return "NUnit"; // NUnitTest messages

                case Log.TraceTag.Base: return "BASE"; // Base settings, (initial/changes)
                case Log.TraceTag.DataModel: return "DMODL"; // Datamodel
                case Log.TraceTag.ErrorHandling: return "ERROR"; // Errorhandling
                case Log.TraceTag.Capture: return "CAP"; // Capture specific
                case Log.TraceTag.Log: return "LOG";
                case Log.TraceTag.Marshal: return "MSHAL"; //Marshal
                case Log.TraceTag.FileBrowser: return "FILBR"; // File Browser
                case Log.TraceTag.FileSystem: return "FS"; //File system
                case Log.TraceTag.ThumbnailBrowser: return "THUMB"; // ThumbnailBrowser
                case Log.TraceTag.Persistency: return "PSIST"; // Persistency
                case Log.TraceTag.ImageCore: return "CAMCO"; // Image Core library
                case Log.TraceTag.Organizer: return "ORGNZ"; // Organizer
                case Log.TraceTag.Viewer: return "VIEWE"; // Viewer
                case Log.TraceTag.OutputProcessing: return "OUTPR"; // Output Processing
                case Log.TraceTag.ToolFunctionSelectionVariant: return "SELVA";
                case Log.TraceTag.ColorProfileTool: return "COLPR";
                case Log.TraceTag.UndoRedo: return "URDO";//URDO
                case Log.TraceTag.Threading: return "THRD";
                case Log.TraceTag.Performance: return "PFORM";//PFORM
                case Log.TraceTag.ShellCoreData: return "SCORE";
                case Log.TraceTag.ProxyGeneration: return "PRXYG";
                case Log.TraceTag.WebContactSheet: return "WCNTS";
                case Log.TraceTag.DocumentPersistency: return "SESPS";
                case Log.TraceTag.Histogram: return "HISTO";
                case Log.TraceTag.DocumentManager: return "SESMN";
                case Log.TraceTag.Filtering: return "FLTR";
                case Log.TraceTag.Importer: return "IMPR";
                case Log.TraceTag.Print: return "PRNT";
                default: return "-----";
                
            }
        }

        internal string LogLine(Log.TraceLevel category, Log.TraceTag tag, string text, params object[] data)
        {
            try
            {
                // Only two cases pass: an application level of Trace logs every category, and an
                // application level of Error logs only Error lines. With the level at Error, a
                // Trace call returns null and queues nothing.
                if (!(this.ApplicationTraceLevel == Log.TraceLevel.Error && category == Log.TraceLevel.Error)
                    && this.ApplicationTraceLevel != Log.TraceLevel.Trace)
                    return null;

                DateTime curTime = DateTime.Now;
                // Only lines that pass the filter move the timestamp; diff.Milliseconds below is
                // just the millisecond part, so a 1.25 s gap prints as 250.
                TimeSpan diff = curTime.Subtract(previouslyTimeStamp);
                previouslyTimeStamp = curTime;

                var managedName = String.Empty;
                if (!string.IsNullOrEmpty(Thread.CurrentThread.Name)) {
                    managedName = Thread.CurrentThread.Name;
                }
                
                string tagPart = GetTraceTagName(tag);
                // A thread 7 named "BackgroundWorker" gives "[ID:07, Background]"; shorter names
                // are right-aligned in ten characters, and unnamed threads show blanks.
                string threadIdentification = string.Format("[ID:{0:00}, {1,10}]",
                    Thread.CurrentThread.ManagedThreadId, managedName.Substring(0, Math.Min(10, managedName.Length)));


                // The time part from ToLongTimeString follows the current culture; milliseconds
                // are padded to three digits.
                string line = string.Format("[{0}-{1:00}-{2:00} {3}.{4:000}][{5:000}]{6} {7,-7} {8}",
                    curTime.Year, curTime.Month, curTime.Day,
                    curTime.ToLongTimeString(), curTime.Millisecond,
                    diff.Milliseconds,
                    threadIdentification,
                    "{" + tagPart + "}",
                    string.Format(text, (object[])data));

                // Before CreateLogFile runs there is no writer, so the line is built and returned
                // but not written.
                if (this.writerObject != null) 
                    writerObject.AddLine(line);
                return line;
            } 
            catch (Exception e) {
                var message = e.Message + " in Logging.LogLine";
                // error not handled via Logging class due to that possibility that it gives 
                // at this point some circular reference 
            }

            return null;
        }

        /// <summary>
        /// Create the physical log file.
        /// </summary>
        /// <param name="filename">The filename of the log file.</param>
        private void CreatePhysicalLogFile(string filename) {
            this.CloseLogFile();
            // Append mode keeps earlier runs; the separator is written and flushed directly,
            // before any writer thread uses the file.
            tFile = new StreamWriter(filename, true);
            tFile.WriteLine("");
            tFile.WriteLine("********************************************************************************");
            tFile.Flush();
    }

        /// <summary>
        /// Closes the log file.
        /// </summary>
        private void CloseLogFile() {
            // The writer must finish before Close, because it writes to the same TextWriter.
            this.StopWriterThread();
            if (this.tFile != null)
                this.tFile.Close();
            
            tFile = null;
        }

        private void StopWriterThread() {
            if (writerTask != null) {
                // Stop queues the sentinel behind pending lines, so Wait returns only after those
                // lines are written.
                writerObject.Stop();
                writerTask.Wait();
            }
            writerTask = null;
}

        /// <summary>
        /// The object parameter matches the Action&lt;object&gt; overload of StartNew; the state
        /// passed is null.
        /// </summary>
        private void WriterThreadExecute(object o) {
            writerObject.DoWork();
        }

        #endregion

    }
}
