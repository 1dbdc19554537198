/*
 * Dispatcher that reports access from any thread and runs each action at once on the calling
 * thread, before InvokeAsync returns.
 */
using System;

namespace ALLATO.Framework.Threading
{
    public class SynchronousTestDispatcher : IBasicDispatcher
    {
        public bool CheckAccess()
        {
            return true;
        }

        public void InvokeAsync(Action argAction)
        {
            argAction.Invoke();
        }
    }
}
