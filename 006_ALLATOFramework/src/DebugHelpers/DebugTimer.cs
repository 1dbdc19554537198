/*
 * Static, DEBUG-only front end over one shared OperationTimer and one shared
 * OperationAverageTimer, both built with an output action that ignores its string. Start pairs
 * with an End method and StartAverage with an EndAverage method; since the instances are static,
 * every caller shares them.
 */
using System.Diagnostics;

namespace ALLATO.Framework.DebugHelpers
{
    [CoverageExclude]
    public static class DebugTimer
    {
        private static readonly OperationTimer        m_timer    = new OperationTimer(s => { });
        private static readonly OperationAverageTimer m_avgTimer = new OperationAverageTimer(s => { });

        /// <summary>
        /// Conditional removes each call to these methods from calling code built without DEBUG, so
        /// the arguments are not even evaluated there.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Start()
        {
            m_timer.Start();
        }

        [Conditional("DEBUG")]
        public static void EndTicks(string outputTemplate)
        {
            m_timer.EndTicks(outputTemplate);
        }

        [Conditional("DEBUG")]
        public static void EndMilliseconds(string outputTemplate)
        {
            m_timer.EndMilliseconds(outputTemplate);
        }

        [Conditional("DEBUG")]
        public static void StartAverage(int iterations)
        {
            m_avgTimer.StartAverage(iterations);
        }

        [Conditional("DEBUG")]
        public static void EndAverageTicks(string outputTemplate)
        {
            m_avgTimer.EndAverageTicks(outputTemplate);
        }

        [Conditional("DEBUG")]
        public static void EndAverageMilliseconds(string outputTemplate)
        {
            m_avgTimer.EndAverageMilliseconds(outputTemplate);
        }
    }
}
