/*
 * Dispatcher that reports access from any thread and hands each action to the thread pool without
 * waiting for it.
 */
using System;
using System.Threading.Tasks;

namespace ALLATO.Framework.Threading
{
    public sealed class NeverDispatcher : IBasicDispatcher
    {
        public bool CheckAccess()
        {
            return true;
        }

        public void InvokeAsync(Action argAction)
        {
            Task.Run(argAction);
        }
    }
}
