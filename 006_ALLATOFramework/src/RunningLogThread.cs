/*
 * Serialises log lines onto a TextWriter from a single consumer. AddLine queues lines from any
 * thread, and DoWork blocks on the queue, writing and flushing each line in order until it takes
 * the sentinel queued by Stop.
 */
namespace ALLATO.Framework
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    
    public class RunningLogThread
    {
        private BlockingCollection<string> lines = new BlockingCollection<string>();
        /// <summary>
        /// DoWork ends when it takes a line equal to this text, and lines queued after it are never
        /// written.
        /// </summary>
        private const string StopRunningString = "!@Stop the RunningLogThread now now now!!!";

        private readonly TextWriter TFile;

        public RunningLogThread(TextWriter tFile){
            TFile = tFile;
        }

        public void Stop() {
            AddLine(StopRunningString);            
        }

        public void AddLine(string line) {
            lines.Add(line);
        }

        public void DoWork() {
            string message;
            try {

                foreach (var takeFirst in lines.GetConsumingEnumerable()) {
                    var aLine = takeFirst;

                    if (aLine == StopRunningString)
                        return;

                    TFile.WriteLine(aLine);

                    TFile.Flush();
                }
            }
            catch (Exception e) {
                message = e.Message + " in CreateLogFile (2)";
            }
        }
    }
}
