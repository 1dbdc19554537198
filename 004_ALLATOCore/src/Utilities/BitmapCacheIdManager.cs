using System.Threading;

namespace ALLATO.Core.Utilities
{
    /// <summary>
    /// Hands out cache ids from a process-wide counter.
    /// </summary>
    public static class BitmapCacheIdManager
    {
        private static int s_watermarkId;

        /// <summary>
        /// Provides a unique Id for cache bitmap.
        /// </summary>
        public static int GetNextFreeCacheId()
        {
            // Interlocked makes concurrent callers get distinct ids; the first id is 1.
            return Interlocked.Increment(ref s_watermarkId);
        }
    }
}
