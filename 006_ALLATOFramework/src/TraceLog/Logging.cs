/*
 * Asynchronous trace logger: LogLine filters by trace level and queues a snapshot of the message,
 * its thread and its time, and a background parser thread turns each snapshot into prefixed text
 * lines. The parser hands those lines to a LogFileWriter, whose own background thread appends them
 * to a file. Until CreateLogFile installs that writer, the parser keeps a bounded buffer of recent
 * lines and flushes it on the first message after the writer appears. All mutable state of Logging
 * is guarded by the parse queue used as a lock, and each thread is woken by a ManualResetEventSlim
 * that it resets before draining. Terminate stops the parser first, letting it drain, and then the
 * writer, so lines that were already queued reach the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.TraceLog;

   public class Logging {
      /// <summary>
      /// Snapshot taken on the calling thread at LogLine time, so the time stamp and thread
      /// identity belong to the caller and not to the parser. A default instance has IsValid false,
      /// which ParseLogLines treats as nothing to write.
      /// </summary>
      private struct LogLineData
      {
         private const int c_invalidThreadId = -1;

         public readonly Exception Exception;
         public readonly bool      IsValid;

         public bool SkipOutputWindow;

         public readonly bool     LogExceptions;
         public readonly bool     LogStackTrace;
         public readonly string   Message;
         public readonly Log.TraceTag Tag;
         public readonly int      ThreadId;
         public readonly string   ThreadName;
         public readonly DateTime TimeStamp;

         public LogLineData( string argMessage, Log.TraceTag argTag, Thread argThread, Exception argException, bool argLogExceptions, bool argLogStackTraces, bool argSkipOutput = false )
            : this()
         {
            LogExceptions = argLogExceptions;
            Message = argMessage;
            LogStackTrace = argLogStackTraces;
            Exception = argException;
            TimeStamp = DateTime.Now;
            Tag = argTag;
            IsValid = true;
            SkipOutputWindow = argSkipOutput;

            // With no thread, ThreadId stays -1 and ThreadName null; a thread without a name gives
            // an empty string.
            ThreadName = null;
            ThreadId = c_invalidThreadId;
            if( argThread != null )
            {
               ThreadName = argThread.Name ?? string.Empty;
               ThreadId = argThread.ManagedThreadId;
            }
         }
      }

      /// <summary>
      /// Owns one file and one background thread. WriteLines queues text under the queue's lock and
      /// signals, the thread appends and flushes, and Terminate lets it drain and joins it.
      /// </summary>
      private class LogFileWriter {
         public LogFileWriter( string argThreadName, string argLogFilePath ) {
            m_logFileFileSystemPath = argLogFilePath;

            m_fileWritingThread = new Thread( FileWritingThreadFunction ) {
               Name = argThreadName ?? string.Empty,
               Priority = ThreadPriority.BelowNormal,
               IsBackground = true
            };
            m_fileWritingThread.Start();

            // Blocks the caller until the thread has opened the file and flushed its separator, or
            // has failed; a failure is rethrown here, so no writer is returned for a file that
            // could not be opened.
            m_eventInitializationFinished.Wait();
            m_eventInitializationFinished.Dispose();
            m_eventInitializationFinished = null;
            if (m_initializationException != null) {
               throw new InvalidOperationException("Unable to initialize log writer at path : " + argLogFilePath,
                                                   m_initializationException);
            }
         }

         public string LogFilePath => m_logFileFileSystemPath;

         private void FileWritingThreadFunction() {
            try {
               // The file is opened for appending and stays open for the whole life of the thread.
               using (var sw = new System.IO.StreamWriter( m_logFileFileSystemPath, true )) {
                  sw.WriteLine();
                  sw.WriteLine( "********************************************************************************" );

                  sw.Flush();

                  // Released only after the separator has been flushed; Set is skipped if the
                  // constructor has already cleared the field.
                  m_eventInitializationFinished?.Set();

                  bool isTerminating;
                  do {
                     // Resetting right after waking and before draining means a WriteLines that
                     // signals during the drain wakes the loop again, so its lines are not
                     // stranded.
                     m_eventNewDataToWrite.Wait();
                     m_eventNewDataToWrite.Reset();

                     isTerminating = false;

                     while (true) {
                        var lineToWrite = string.Empty;
                        lock (m_linesToWrite) {
                           // The flag is read under the same lock as the queue, so once
                           // termination is seen, the lines queued before it are still written in
                           // this pass before the loop ends.
                           isTerminating = isTerminating || m_isTerminated;
                           if (m_linesToWrite.Count == 0) {
                              break;
                           }

                           lineToWrite = m_linesToWrite.Dequeue() ?? string.Empty;
                        }

                        // A failed write loses that one line, and the drain carries on with the
                        // next.
                        try {
                           sw.WriteLine( lineToWrite ?? string.Empty );
                        }
                        catch (Exception ex) {
                           TrackException( ex, "Log : File Writer : Write Line Failed." );
                        }
                     }

                     try {
                        sw.Flush();
                     }
                     catch (Exception ex) {
                        TrackException( ex, "Log : File Writer : Flush failed." );
                     }
                  } while (!isTerminating);
               }
            }
            catch (Exception ex) {
               // While the constructor still waits, the exception is stored and the wait released
               // so the constructor can throw it; after that, the failure goes only to
               // TrackException and the thread ends.
               if (m_eventInitializationFinished != null) {
                  m_initializationException = ex;
                  m_eventInitializationFinished.Set();
               }
               else {
                  TrackException( ex, "Log : Writer thread going down!" );
               }
            }
         }

         private void TrackException( Exception argException, string argContext ) {
         }

         /// <summary>
         /// Lines are ignored after Terminate, and null entries become empty strings. A whole batch
         /// is enqueued under one lock, so batches from different callers never interleave.
         /// </summary>
         public void WriteLines( IEnumerable<string> argLines ) {
            lock (m_linesToWrite) {
               if (m_isTerminated) {
                  return;
               }

               foreach (var line in argLines) {
                  m_linesToWrite.Enqueue( line ?? string.Empty );
               }
            }

            m_eventNewDataToWrite.Set();
         }

         /// <summary>
         /// Sets the flag under the queue lock, wakes the thread and waits for it to finish its
         /// final drain and close the file.
         /// </summary>
         public void Terminate() {
            lock( m_linesToWrite ) {
               m_isTerminated = true;
            }

            m_eventNewDataToWrite.Set();
            m_fileWritingThread.Join();
         }

         private readonly Thread m_fileWritingThread;
         private readonly string m_logFileFileSystemPath;

         private Exception m_initializationException;
         private bool      m_isTerminated;

         private readonly ManualResetEventSlim m_eventInitializationFinished = new ManualResetEventSlim(false); // NOTE : only written to by init thread, so no need to lock.
         private readonly ManualResetEventSlim m_eventNewDataToWrite = new ManualResetEventSlim(false);
         private readonly Queue<string>        m_linesToWrite = new Queue<string>( 500 );
      }

      /// <summary>
      /// A blank name becomes "Unnamed" and labels the thread names. The parser starts at once, so
      /// LogLine may be called before CreateLogFile and its output is held until a file exists.
      /// </summary>
      public Logging(string argName)
      {
         m_name = string.IsNullOrWhiteSpace(argName) ? "Unnamed" : argName;

         m_linesParsingThread = new Thread( LinesParsingThreadFunction ) {
            Name = "[" + m_name + "] Log : Parser",
            Priority = ThreadPriority.BelowNormal,
            IsBackground = true
         };
         m_linesParsingThread.Start();
      }

      /// <summary>
      /// The parse queue object is also the single lock for the trace level, both exception flags,
      /// the writer reference and the termination flag.
      /// </summary>
      private object StateLock => m_linesToParse;

      public Log.TraceLevel ApplicationTraceLevel
      {
         get
         {
            lock( StateLock )
            {
               return m_traceLevel;
            }
         }

         set
         {
            lock( StateLock )
            {
               if( m_traceLevel == value )
               {
                  return;
               }

               m_traceLevel = value;
               // Logged at the new level itself, so the notice always passes the level filter.
               // LogLine takes the same lock again, which the reentrant Monitor allows.
               LogLine(ApplicationTraceLevel, Log.TraceTag.Log, null, $"Trace level (ApplicationTraceLevel) has changed to : {value}");
            }
         }
      }

      public bool LogExceptions
      {
         get
         {
            lock( StateLock )
            {
               return m_logExceptions;
            }
         }

         set
         {
            lock( StateLock )
            {
               // Assigning the current value is a no-op and logs nothing; a change logs a notice
               // at MinimalInformation, subject to the trace level.
               if( m_logExceptions == value )
               {
                  return;
               }

               m_logExceptions = value;
               LogLine(Log.TraceLevel.MinimalInformation, Log.TraceTag.Log, null, $"Exceptions : Log exceptions set to : {value}");
            }
         }
      }

      /// <summary>
      /// Turning this on also makes exceptions get logged, because LogLine passes m_logExceptions
      /// || m_logDetailedExceptions as the LogExceptions snapshot.
      /// </summary>
      public bool LogStackTrace
      {
         get
         {
            lock( StateLock )
            {
               return m_logDetailedExceptions;
            }
         }

         set
         {
            lock( StateLock )
            {
               if( m_logDetailedExceptions == value )
               {
                  return;
               }

               m_logDetailedExceptions = value;
               LogLine(Log.TraceLevel.MinimalInformation, Log.TraceTag.Log, null, $"Exceptions : Log stack traces set to : {value}");
            }
         }
      }

      /// <summary>
      /// Environment.NewLine is listed first, so on Windows a "\r\n" pair splits as one break and a
      /// lone "\n" also splits; "a\r\nb\nc" gives a, b and c.
      /// </summary>
      private static readonly string[] s_newLineSplitters = new[] { Environment.NewLine, "\n" };

      /// <summary>
      /// Parser loop: it drains queued entries, turns each into prefixed lines, and either hands
      /// them to the current file writer or buffers them until a writer exists.
      /// </summary>
      private void LinesParsingThreadFunction()
      {
         // Local buffer for lines produced before CreateLogFile publishes a writer; it goes back
         // to null once flushed.
         Queue<string> queueOfLinesNotWritten = null;

         // The gap printed in each prefix is measured from the previous message that was
         // formatted, and from logger creation for the first one.
         var previousMessageTimeStamp = m_startedTime;
         bool isTerminating;
         do
         {
            m_eventNewDataToParse.Wait();
            m_eventNewDataToParse.Reset();

            isTerminating = false;
            while( true )
            {
               LogLineData firstLineData;
               lock( StateLock )
               {
                  // Termination is read together with the dequeue under the lock, so everything
                  // still queued is drained before the outer loop ends.
                  isTerminating = isTerminating || m_isTerminated;

                  if( m_linesToParse.Count == 0 )
                  {
                     break;
                  }

                  firstLineData = m_linesToParse.Dequeue();
               }

               var linesToWrite = ParseLogLines( firstLineData );
               // Invalid entries, and blank messages with no exception to print, produce nothing
               // and leave the previous time stamp unchanged.
               if( linesToWrite == null || linesToWrite.Length == 0 )
               {
                  continue;
               }

               string[] lines;
               try
               {
                  // If formatting throws, the message is dropped; because previousMessageTimeStamp
                  // is not advanced, the next gap is measured from the last message that was
                  // formatted.
                  lines = PrefixLines(firstLineData.TimeStamp, previousMessageTimeStamp, firstLineData.Tag, firstLineData.ThreadId, firstLineData.ThreadName ?? string.Empty, linesToWrite );
               }
               catch (Exception )
               {
                  continue;
               }

               previousMessageTimeStamp = firstLineData.TimeStamp;

               DebugPrintLines( lines );

               LogFileWriter logFileWriter;
               lock( StateLock )
               {
                  // The writer is read under the lock because CreateLogFile publishes it from
                  // another thread; the calls to it then happen outside StateLock.
                  logFileWriter = m_logFileWriter;
               }

               if( logFileWriter != null )
               {
                  // Buffered lines go out first, so the order of lines is kept across the moment
                  // the file appears.
                  if( queueOfLinesNotWritten != null )
                  {
                     if( queueOfLinesNotWritten.Count > 0 )
                     {
                        try
                        {
                           logFileWriter.WriteLines( queueOfLinesNotWritten );
                        }
                        catch (Exception )
                        {
                        }
                     }

                     queueOfLinesNotWritten = null;
                  }

                  try
                  {
                     logFileWriter.WriteLines( lines );
                  }
                  catch (Exception )
                  {
                  }
               }
               else
               {
                  // Without a writer the buffer is bounded: while it holds 200 or more lines, the
                  // oldest are dropped down to 199, then every line of this message is appended.
                  // For example, 200 buffered lines and a 3-line message leave 202.
                  queueOfLinesNotWritten = queueOfLinesNotWritten ?? new Queue<string>( 200 );

                  var numberOfLinesRemoved = 0;
                  while( queueOfLinesNotWritten.Count >= 200 && queueOfLinesNotWritten.Count > 0 )
                  {
                     queueOfLinesNotWritten.Dequeue();
                     numberOfLinesRemoved++;
                  }

                  foreach( var line in lines )
                  {
                     queueOfLinesNotWritten.Enqueue( line );
                  }
               }
            }
         } while( !isTerminating );
      }

      /// <summary>
      /// Conditional on DEBUG, so in other builds the compiler removes every call to it, including
      /// the one in the parser loop.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG")]
      private static void DebugPrintLines(IEnumerable<string> argLines)
      {
         foreach (var line in argLines)
         {
         }
      }

      /// <summary>
      /// Returns null for an invalid entry, or for a blank message when no exception is to be
      /// logged; otherwise it returns the message, unless it is blank or whitespace, followed by
      /// the exception lines.
      /// </summary>
      private string[] ParseLogLines( LogLineData argData )
      {
         if( !argData.IsValid )
         {
            return null;
         }

         string logMessage = null;
         if( !string.IsNullOrWhiteSpace( argData.Message ) )
         {
            logMessage = argData.Message;
         }

         // An exception is printed only when the LogExceptions snapshot was true; otherwise only
         // the message is kept.
         if( argData.Exception == null || !argData.LogExceptions )
         {
            return logMessage == null ? null : new[] { logMessage };
         }

         var lines = new List<string>();

         if( logMessage != null )
         {
            lines.Add( logMessage );
         }

         PrintException( lines, argData.Exception, argData.LogStackTrace );

         return lines.ToArray();
      }

      /// <summary>
      /// Appends the type and message of argEx and, with argPrintStack, its stack trace, then
      /// recurses into the inner exception. Inner exceptions are reached only when stacks are
      /// printed, because the early return comes first. Each gets a header numbered by depth: the
      /// inner exception of an inner exception is "Inner Exception 2".
      /// </summary>
      private static void PrintException( List<string> argLines, Exception argEx, bool argPrintStack, int argLevel = 0 )
      {
         if( argEx == null )
         {
            return;
         }

         if( argLevel > 0 )
         {
            argLines.Add(string.Empty);
            argLines.Add($"----------------- Inner Exception {argLevel} : ");
            argLines.Add(string.Empty);
         }

         argLines.Add($"Exception of Type : {argEx.GetType()}");

         if( !string.IsNullOrWhiteSpace( argEx.Message ) )
         {
            argLines.Add( "Message : " +  argEx.Message );
         }

         if( !argPrintStack )
         {
            return;
         }

         if( string.IsNullOrWhiteSpace( argEx.StackTrace ) )
         {
            argLines.Add( "[No stack trace available]" );
         }
         else
         {
            argLines.Add( "Stack :" );

            argLines.Add( argEx.StackTrace );
         }

         PrintException(argLines, argEx.InnerException, true, argLevel + 1 );
      }

      /// <summary>
      /// Returns false after Terminate or on any failure, including a file that cannot be opened.
      /// If a writer already exists, it is never replaced, and the result is true only when the
      /// same path is requested again.
      /// </summary>
      public bool CreateLogFile( string argFilename, string argApplicationName, string argApplicationVersion, string argApplicationPath )
      {
         try
         {
            lock( StateLock )
            {
               if( m_isTerminated )
               {
                  return false;
               }

               if( m_logFileWriter != null )
               {
                  return PathHelper.PathEquals( m_logFileWriter.LogFilePath, argFilename );
               }

               // The constructor blocks until the file is open while StateLock is held, so LogLine
               // calls from other threads wait for it.
               var logWriter = new LogFileWriter("[" + m_name + "] Log : Parser", argFilename);

               // The three header lines go straight to the new writer before it is published,
               // stamped with the logger's start time and the calling thread, so they come before
               // any lines the parser buffered.
               logWriter.WriteLines( PrefixLines( m_startedTime, m_startedTime, Log.TraceTag.Application, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name ?? string.Empty,
                  "Application started, version " + argApplicationName + " " + argApplicationVersion + " - Located at: " + argApplicationPath ) );

               logWriter.WriteLines( PrefixLines( m_startedTime, m_startedTime, Log.TraceTag.Application, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name ?? string.Empty,
                  "Running on " + Environment.OSVersion ) );

               logWriter.WriteLines( PrefixLines( m_startedTime, m_startedTime, Log.TraceTag.Application, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name ?? string.Empty,
                  "Computer name " + ComputerName ) );

               m_logFileWriter = logWriter;
            }

            // Queued through the normal path after the lock is released; when the parser handles
            // it, provided the trace level lets it through, it finds the writer and flushes any
            // lines it buffered earlier.
            LogLine(Log.TraceLevel.None, Log.TraceTag.Log, null, "Log file initialized.");
            return true;
         }
         catch (Exception )
         {
         }

         return false;
      }

      /// <summary>
      /// Splits every message into lines and prefixes them. The first line gets the date, the time
      /// with milliseconds, the gap to the previous message, the thread id and name, and the tag;
      /// the other lines get a marker right-aligned to 60 columns. A message at 10:00:01.250 after
      /// one at 10:00:00.900 shows [350], and because only TimeSpan.Milliseconds is used, a 2.350 s
      /// gap also shows 350.
      /// </summary>
      private static string[] PrefixLines( DateTime argMessageTime, DateTime argPreviousMessageTime, Log.TraceTag argTag, int argManagedThreadId, string argThreadName, params string[] argMessageLines )
      {
         var traceSpan = argMessageTime.Subtract(argPreviousMessageTime);
         var lines = new List<string>( argMessageLines.SelectMany( SplitTextIntoLines ) );

         for( var i = 0 ; i < lines.Count ; ++i )
         {
            var line = lines[ i ];
            var prefixedLine = new System.Text.StringBuilder( 60 + line.Length );

            if (i == 0) {
               prefixedLine.AppendFormat("[{0:0000}-{1:00}-{2:00} {3}.{4:000}][{5:000}]", argMessageTime.Year, argMessageTime.Month,
                                         argMessageTime.Day, argMessageTime.ToString("HH:mm:ss"),
                                         argMessageTime.Millisecond, traceSpan.Milliseconds);
               // Names longer than 10 characters are cut to their first 10, and shorter ones are
               // right-aligned in a 10-character field; ids are padded to at least three digits.
               prefixedLine.AppendFormat("[ID:{0:000}, {1,10}]", argManagedThreadId,
                                         argThreadName.Substring(0, argThreadName.Length >= 10 ? 10 : argThreadName.Length));
               prefixedLine.Append('{');
               // Every tag name, including the "-----" fallback, has at most five characters, so
               // this left-aligned width-5 field keeps the separator in one column.
               prefixedLine.AppendFormat("{0,-5}", GetTraceTagName(argTag));
               prefixedLine.Append('}');
               prefixedLine.Append(" | ");
            }
            else {
               prefixedLine.AppendFormat( "{0,60}", "**| " );
            }

            prefixedLine.Append( line );

            lines[ i ] = prefixedLine.ToString();
         }

         return lines.ToArray();
      }
      /// <summary>
      /// Null, empty or whitespace-only text yields one empty line, so every message produces at
      /// least one line. Other text is split without dropping empty entries, so "a\n\nb" gives
      /// three lines.
      /// </summary>
      private static IEnumerable<string> SplitTextIntoLines( string argText ) {
         if (string.IsNullOrWhiteSpace(argText)) {
            yield return string.Empty;
            yield break;
         }

         var lines = argText.Split( s_newLineSplitters, StringSplitOptions.None );
         foreach( var line in lines ) {
            yield return line ?? string.Empty;
         }
      }

      /// <summary>
      /// Falls back to an empty string when the machine name cannot be read.
      /// </summary>
      private static string ComputerName {
         get
         {
            try
            {
               return Environment.MachineName;
            }
            catch
            {
               return string.Empty;
            }
         }
      }

      /// <summary>
      /// A second call returns at once. The parser is woken and joined first, so every queued entry
      /// is parsed and handed to the writer, and only then is the writer terminated; lines still
      /// buffered because no file was created are lost with the thread.
      /// </summary>
      public void Terminate()
      {
         lock( StateLock )
         {
            if( m_isTerminated )
            {
               return;
            }

            m_isTerminated = true;
         }

         m_eventNewDataToParse.Set();
         m_linesParsingThread.Join();

         m_logFileWriter?.Terminate();
      }

      /// <summary>
      /// Maps each tag to the short name shown between braces; tags without a case print as
      /// "-----".
      /// </summary>
      private static string GetTraceTagName(Log.TraceTag argTag)
      {
         switch (argTag)
         {
            case Log.TraceTag.Application:
               return "APPL";
            case Log.TraceTag.NUnitTest:
               return "NUnit";
            case Log.TraceTag.Base:
               return "BASE";
            case Log.TraceTag.DataModel:
               return "DMODL";
            case Log.TraceTag.ErrorHandling:
               return "ERROR";
            case Log.TraceTag.Capture:
               return "CAP";
            case Log.TraceTag.Log:
               return "LOG";
            case Log.TraceTag.Marshal:
               return "MSHAL";
            case Log.TraceTag.FileBrowser:
               return "FILBR";
            case Log.TraceTag.FileSystem:
               return "FS";
            case Log.TraceTag.ThumbnailBrowser:
               return "THUMB";
            case Log.TraceTag.Persistency:
               return "PSIST";
            case Log.TraceTag.ImageCore:
               return "IC";
            case Log.TraceTag.Organizer:
               return "ORGNZ";
            case Log.TraceTag.Viewer:
               return "VIEWE";
            case Log.TraceTag.OutputProcessing:
               return "OUTPR";
            case Log.TraceTag.ToolFunctionSelectionVariant:
               return "SELVA";
            case Log.TraceTag.ColorProfileTool:
               return "COLPR";
            case Log.TraceTag.MonitorCalibration:
               return "EIZCL";
            case Log.TraceTag.Tangent:
               return "TNGT";
            case Log.TraceTag.UndoRedo:
               return "URDO";
            case Log.TraceTag.Threading:
               return "THRD";
            case Log.TraceTag.Performance:
               return "PFORM";
            case Log.TraceTag.ShellCoreData:
               return "SCORE";
            case Log.TraceTag.ProxyGeneration:
               return "PRXYG";
            case Log.TraceTag.WebContactSheet:
               return "WCNTS";
            case Log.TraceTag.DocumentPersistency:
               return "SESPS";
            case Log.TraceTag.Histogram:
               return "HISTO";
            case Log.TraceTag.DocumentManager:
               return "SESMN";
            case Log.TraceTag.Filtering:
               return "FLTR";
            case Log.TraceTag.Importer:
               return "IMPR";
            case Log.TraceTag.Print:
               return "PRNT";
            case Log.TraceTag.ThreadHangDetector:
               return "THD";
            case Log.TraceTag.WaitDetection:
               return "WAIT";
            case Log.TraceTag.CapturePilot:
               return "CPLT";
            case Log.TraceTag.DataBase:
               return "DBPS";
            case Log.TraceTag.Plugins:
               return "PLUG";
            case Log.TraceTag.APTCOW:
               return "ACOW";
            case Log.TraceTag.EndToEndTests:
               return "E2E";
            default:
               return "-----";
         }
      }

      /// <summary>
      /// Filters and enqueues under StateLock: a message is dropped when its level compares greater
      /// than the current trace level. Exceptions are marked for logging when either flag is on.
      /// All text work happens later on the parser thread, so this call never touches the file.
      /// </summary>
      [StringFormatMethod( "argText" )]
      public void LogLine( Log.TraceLevel argMessageLevel, Log.TraceTag argTag, Exception argException, string argText )
      {
         lock( StateLock )
         {
            if( m_traceLevel < argMessageLevel )
            {
               return;
            }

            var lineData = new LogLineData( argText, argTag, Thread.CurrentThread, argException, m_logExceptions || m_logDetailedExceptions, m_logDetailedExceptions );
            m_linesToParse.Enqueue( lineData );
            m_eventNewDataToParse.Set();
         }
      }

      /// <summary>
      /// Same as the other overload, except that argSkipOutput is recorded in the entry's
      /// SkipOutputWindow.
      /// </summary>
      [StringFormatMethod( "argText" )]
      public void LogLine(Log.TraceLevel argMessageLevel, Log.TraceTag argTag, Exception argException, string argText, bool argSkipOutput)
      {
         lock( StateLock )
         {
            if( m_traceLevel < argMessageLevel )
            {
               return;
            }

            var lineData = new LogLineData( argText, argTag, Thread.CurrentThread, argException, m_logExceptions || m_logDetailedExceptions, m_logDetailedExceptions, argSkipOutput );
            m_linesToParse.Enqueue( lineData );
            m_eventNewDataToParse.Set();
         }
      }

      private readonly Thread       m_linesParsingThread;
      private readonly ManualResetEventSlim m_eventNewDataToParse = new ManualResetEventSlim(false);
      private readonly Queue<LogLineData>   m_linesToParse = new Queue<LogLineData>( 500 );

      private readonly string      m_name;
      private readonly DateTime    m_startedTime = DateTime.Now;

      /// <summary>
      /// Set only by Terminate; after it, CreateLogFile returns false and the parser ends after its
      /// final drain.
      /// </summary>
      private bool                     m_isTerminated;
      private bool                     m_logDetailedExceptions;
      private bool                     m_logExceptions;
      /// <summary>
      /// Null until CreateLogFile succeeds; it is set once and never replaced or cleared.
      /// </summary>
      private LogFileWriter            m_logFileWriter;
      /// <summary>
      /// Holds the enum's default value until ApplicationTraceLevel is assigned.
      /// </summary>
      private Log.TraceLevel           m_traceLevel;
   }
