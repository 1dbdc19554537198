/*
 * Disposes objects and, for the ref overloads, sets the caller's variable to null, so a repeated
 * call on the same variable finds null and does nothing.
 */
using System;

namespace ALLATO.Common
{
    public static class DisposeHelper
    {
        /// <summary>
        /// A null argument returns at once, so calling twice disposes only once.
        /// </summary>
        public static void SafeDispose<T>(ref T argObj) where T : class, IDisposable
        {
            if (argObj == null)
            {
                return;
            }
            argObj.Dispose();
            argObj = null;
        }

        /// <summary>
        /// Disposes the object when it is disposable and clears the caller's reference.
        /// </summary>
        public static void SafeDisposeIfDisposable<T>(ref T argObj) where T : class
        {
            (argObj as IDisposable)?.Dispose();
            argObj = null;
        }

        /// <summary>
        /// Checks IsValueCreated so disposing does not force creation; the Lazy itself still holds
        /// its value afterwards.
        /// </summary>
        public static void SafeDispose<T>(Lazy<T> argObj) where T : class, IDisposable
        {
            if (argObj != null && argObj.IsValueCreated)
            {
                argObj.Value?.Dispose();
            }
        }
    }
}
