/*
 * Raises the given handler with a null sender and EventArgs.Empty, but only once
 * TestFrameworkServiceLocator is initialized; a null handler is ignored.
 */
using System;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.TestFrameworkServiceLocator
{
    public static class TestFrameworkServiceEventHandler
    {
        public static void Invoke([NotNull] EventHandler argEventHandler)
        {
            if (!TestFrameworkServiceLocator.IsInitialized)
            {
                return;
            }
            argEventHandler?.Invoke(null, EventArgs.Empty);
        }
    }
}
