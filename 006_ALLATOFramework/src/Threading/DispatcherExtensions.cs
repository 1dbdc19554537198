/*
 * Queues the action through BeginInvoke only from a foreign thread; it returns false and runs
 * nothing when the dispatcher is null or already accessible.
 */
using System.Windows.Threading;

namespace ALLATO.Framework.Threading {
   public static class DispatcherExtensions {
      public static bool InvokeIfNeededAsync(this Dispatcher argDispatcher, System.Action argMethod) {
         if (argDispatcher == null || argDispatcher.CheckAccess()) {
            return false;
         }

         argDispatcher.BeginInvoke(argMethod);
         return true;
      }
   }
}
