/*
 * Keeps a list, guarded by its own lock, of the cancellation token sources it creates, so that one
 * call can cancel all sources still remembered. A source joins the list when created and leaves it
 * when passed to ForgetCancellationTokenSource.
 */
using System.Collections.Generic;
using System.Threading;

namespace ALLATO.Framework.Threading {
   public class CancellationTokenSourceGrouping {
      private readonly List<CancellationTokenSource> m_activeCancellationTokens = new List<CancellationTokenSource>();

      public CancellationTokenSource CreateAndRememberCancellationTokenSource() {
         var cancel = new CancellationTokenSource();

         lock (m_activeCancellationTokens) {
            m_activeCancellationTokens.Add(cancel);
         }

         return cancel;
      }

      public void ForgetCancellationTokenSource(CancellationTokenSource argCancel) {
         lock (m_activeCancellationTokens) {
            m_activeCancellationTokens.Remove(argCancel);
         }
      }

      /// <summary>
      /// Skips sources that are already cancelled, then empties the list, so a later call no longer
      /// reaches any of them.
      /// </summary>
      public void CancelAllActiveCancellationTokens() {
         lock (m_activeCancellationTokens) {
            foreach (var cts in m_activeCancellationTokens) {
               if (!cts.IsCancellationRequested) {
                  cts.Cancel();
               }
            }

            m_activeCancellationTokens.Clear();
         }
      }
   }
}
