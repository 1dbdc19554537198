using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading
{
    public static class ThreadRunner
    {
        /// <summary>
        /// Runs the function on a new STA thread and blocks until it finishes. An exception on that
        /// thread is rethrown to the caller.
        /// </summary>
        public static TRes RunOnSTAThread<TRes>([NotNull] Func<TRes> argFunc)
        {
            var result = default(TRes);
            ExceptionDispatchInfo error = null;

            var thread = new Thread(() =>
            {
                try
                {
                    result = argFunc.Invoke();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
            });

            thread.SetApartmentState(ApartmentState.STA);

            thread.Start();

            thread.Join();

            error?.Throw();

            return result;
        }
    }
}
