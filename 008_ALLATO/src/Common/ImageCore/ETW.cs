using System.Diagnostics.Tracing;

namespace ALLATO.Common.ImageCore
{
    /// <summary>
    /// Trace events around the engine's long calls (proxy creation, rendering, histograms), for
    /// profiling with an event listener.
    /// </summary>
    [EventSource(Name = "ALLATO-ImageCore")]
    public sealed class ETW : EventSource
    {
        /// <summary>
        /// This is the single instance. EventSource allows only one live source per name.
        /// </summary>
        public static readonly ETW Log = new ETW();

        private ETW()
        {
        }

        /// <summary>
        /// Each ID must equal the number passed to WriteEvent. Odd IDs start an operation and the
        /// next even ID stops it.
        /// </summary>
        [Event(1)]
        public void ProxyCreateStart(string argProxyFileName) => WriteEvent(1, argProxyFileName);

        [Event(2)]
        public void ProxyCreateStop() => WriteEvent(2);

        [Event(3)]
        public void ProcessToBitmapStart(string argFileName, string argQuality) => WriteEvent(3, argFileName, argQuality);

        [Event(4)]
        public void ProcessToBitmapStop() => WriteEvent(4);

        [Event(5)]
        public void HistogramStart(string argProxyPath, string argHistogramType) => WriteEvent(5, argProxyPath, argHistogramType);

        [Event(6)]
        public void HistogramStop() => WriteEvent(6);
    }
}
