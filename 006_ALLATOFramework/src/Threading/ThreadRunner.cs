using System;
using System.Threading;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Threading
{
    public static class ThreadRunner
    {
        /// <summary>
        /// Runs the function on a new STA thread and blocks until it finishes. An exception on that
        /// thread is not passed back to the caller.
        /// </summary>
        public static TRes RunOnSTAThread<TRes>([NotNull] Func<TRes> argFunc)
        {
            var result = default(TRes);

            var thread = new Thread(() =>
            {
                result = argFunc.Invoke();
            });

            thread.SetApartmentState(ApartmentState.STA);

            thread.Start();

            thread.Join();

            return result;
        }
    }
}
