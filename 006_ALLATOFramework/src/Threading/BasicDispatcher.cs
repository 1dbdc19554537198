/*
 * Wraps a WPF Dispatcher behind IBasicDispatcher, passing each access check and asynchronous
 * invocation straight through to the one dispatcher given at construction.
 */
using System;
using System.Windows.Threading;

namespace ALLATO.Framework.Threading {
   public sealed class BasicDispatcher : IBasicDispatcher {
      private readonly Dispatcher m_dispatcher;

      public BasicDispatcher(Dispatcher argDispatcher) {
         m_dispatcher = argDispatcher;
      }

      public bool CheckAccess() {
         return m_dispatcher.CheckAccess();
      }

      public void InvokeAsync(Action argAction) {
         m_dispatcher.InvokeAsync(argAction);
      }
   }
}
