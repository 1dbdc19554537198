/*
 * Represents one scheduled file-system operation on an item, with its optional parameters,
 * cancellation token and a completion handle that callers can poll or block on. Setting
 * IsExecuting to true raises ExecutionStarted, and setting IsCompleted to true releases WaitOne
 * callers and raises ExecutionFinished; the two flags are stored separately and neither resets the
 * other.
 */
namespace ALLATO.FileSystem.Core
{
    using System;
    using System.Threading;
    using ALLATO.Framework.Extensions;
    using ALLATO.Framework.UserAnalytics;

    internal class ScheduledTask : IExtendedAsyncResult
    {
        /// <summary>
        /// Volatile so a flag or state written on one thread is seen by readers on others.
        /// </summary>
        private volatile bool mIsExecuting;
        private volatile object mAsyncState;

        /// <summary>
        /// The shorter constructors chain down to the full one, supplying IntPtr.Zero for the
        /// window and null for the bool and custom parameters where not given.
        /// </summary>
        public ScheduledTask(DateTime? requestTime, CoreFileSystemItemBase item, OperationType operation, CancellationToken token)
            : this(requestTime, item, operation, IntPtr.Zero, string.Empty, token)
        {
        }

        public ScheduledTask(DateTime? requestTime, CoreFileSystemItemBase item, OperationType operation, IntPtr hwnd, CancellationToken token)
            : this(requestTime, item, operation, hwnd, string.Empty, token)
        {            
        }

        public ScheduledTask(DateTime? requestTime, CoreFileSystemItemBase item, OperationType operation, IntPtr hwnd, string stringParam, CancellationToken token)
            : this(item, operation, hwnd, stringParam, null, null, token, requestTime)
        {            
        }

        public ScheduledTask(DateTime? requestTime, CoreFileSystemItemBase item, OperationType operation, IntPtr hwnd, string stringParam, bool booleanParam, CancellationToken token)
            : this(item, operation, hwnd, stringParam, booleanParam, null, token, requestTime)
        {            
        }

        
        public ScheduledTask(CoreFileSystemItemBase item, OperationType operation, IntPtr hwnd, string stringParam, bool? boolParam, object customParam, CancellationToken token, DateTime? requestTime)
        {
            // Both lookup flags together are rejected: GetFileFromPath alone or with other flags
            // passes, but GetFileFromPath | GetDirectoryFromPath throws.
            if ((operation & (OperationType.GetFileFromPath | OperationType.GetDirectoryFromPath)) == (OperationType.GetFileFromPath | OperationType.GetDirectoryFromPath))
            {
                throw new ArgumentException("Can't perform GetFileFromPath and GetDirectoryFromPath as a single task", "operation");
            }

            RequestTime = requestTime;
            Type = operation;
            Item = item;
            // Created unsignalled, so IsCompleted is false and WaitOne blocks until completion is
            // set.
            TaskFinishedWaitEvent = new ManualResetEventSlim(false);
            CancellationToken = token;
            HWND = hwnd;
            StringParam = stringParam;
            BoolParam = boolParam;
            CustomParam = customParam;
        }

        public DateTime? RequestTime { get; private set; }

        public OperationType Type { get; private set; }

        public CoreFileSystemItemBase Item { get; private set; }

        private ManualResetEventSlim TaskFinishedWaitEvent { get; set; }

        public CancellationToken CancellationToken { get; private set; }

        public IntPtr HWND { get; private set; }

        
        public string StringParam { get; private set; }

        public bool? BoolParam { get; private set; }

        public object CustomParam { get; private set; }

        public bool IsExecuting 
        {
            get
            {
                return mIsExecuting;
            }
            set
            {                
                // Assigning the current value is ignored, so ExecutionStarted fires only on a
                // false-to-true change; returning to false raises nothing.
                if (mIsExecuting == value)
                {
                    return;
                }

                mIsExecuting = value;
                if (mIsExecuting)
                {
                    ExecutionStarted.RaiseEvent(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ExecutionStarted;

        public event EventHandler ExecutionFinished;

        public bool IsCancelled
        {
            // Reads the token live; cancelling does not mark the task completed or release
            // waiters.
            get { return CancellationToken.IsCancellationRequested; }
        }

        public object AsyncState
        {
            get
            {
                return mAsyncState;   
            }
            set
            {
                mAsyncState = value;
            }
        }

        /// <summary>
        /// Timeout is in milliseconds as ManualResetEventSlim.Wait takes it, with -1 waiting
        /// indefinitely; returns whether completion was set in time.
        /// </summary>
        public bool WaitOne(int argTimeout)
        {
            var result = TaskFinishedWaitEvent.Wait(argTimeout);

            return result;
        }

        public bool IsCompleted
        {
            get
            {
                return TaskFinishedWaitEvent.IsSet;
            }
            set
            {   
                // Each assignment of true raises ExecutionFinished, even if the event was already
                // set; false rearms the wait handle without raising anything.
                if (value)
                {
                    TaskFinishedWaitEvent.Set();                    
                    EventHandlerEx.RaiseEvent(ExecutionFinished, this, EventArgs.Empty);
                }
                else
                {
                    TaskFinishedWaitEvent.Reset();
                }
            }
        }
    }
}
