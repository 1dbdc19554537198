namespace ALLATO.Common.Helpers
{
    using System;
    using ALLATO.Common.Win32;
    using ALLATO.Framework;

    /// <summary>
    /// Helper class to activate low thread priority for background tasks - see http://blogs.msdn.com/b/e7/archive/2009/03/05/backgroundmode.aspx
    /// </summary>
    public class LowIOPriorityHelper : Disposable
    {
        /// <summary>
        /// Remembers whether background mode was actually entered so disposal only ends a mode that
        /// began.
        /// </summary>
        private bool runningAtLowPriority;
        /// <summary>
        /// GetCurrentThread returns a pseudo-handle meaning whichever thread uses it, so disposal
        /// must run on the same thread that constructed this helper.
        /// </summary>
        private IntPtr hThread;

        /// <summary>
        /// Constructor
        /// </summary>
        public LowIOPriorityHelper()
        {
            //Get a handle to the current running thread
            hThread = Kernel32.GetCurrentThread();

            //Set this thread to operating in background (like the Settings App)
            runningAtLowPriority = Kernel32.SetThreadPriority(
                hThread,
                Kernel32.ThreadPriority.THREAD_MODE_BACKGROUND_BEGIN);
        }

        /// <inheritDoc/>
        protected override void ReleaseUnmanagedResources()
        {
            //Once done with background processing, set thread back to normal priority
            if (runningAtLowPriority)
            {
                // Background-mode begin and end are thread-wide, so nesting helpers on one thread
                // ends low priority at the first disposal.
                Kernel32.SetThreadPriority(hThread, Kernel32.ThreadPriority.THREAD_MODE_BACKGROUND_END);
            }

            base.ReleaseUnmanagedResources();
        }
    }
}
