using System;
using System.Collections.Concurrent;

namespace ALLATO.Framework.Threading {
   public class ActionQueue : OperationQueueBase<Action>, IActionQueue {
      public ActionQueue(string argQueueName, TimeSpan argDisposeTimeout) : base(argQueueName, argDisposeTimeout) { }

      /// <summary>
      /// A queue under the class's name that waits a second for its last action when disposed.
      /// </summary>
      public ActionQueue() : this(nameof(ActionQueue), TimeSpan.FromSeconds(1)) { }

      /// <summary>
      /// Runs the actions one at a time in order; one failing action is logged and does not stop
      /// the rest.
      /// </summary>
      protected override void DispatchActions() {
         try {
            foreach (var action in m_actionList.GetConsumingEnumerable()) {
               try {
                  action();
               }
               catch (Exception ex) {
                  Log.LogLineAndDebugFail("Action queue '" + m_queueName + "' failed to process job. Error: " + ex.Message + Environment.NewLine + ex.StackTrace);
               }
            }
         }
         catch {
         }
      }
   }
}
