/*
 * Load state that tells a full load from a partial one; it is disposable and observable.
 */
using System;
using System.ComponentModel;

namespace ALLATO.Core.Interfaces {
   public interface ILoadSettings : IDisposable, INotifyPropertyChanged {
      bool IsFullyLoaded { get; }
      bool IsPartiallyLoaded { get; }
   }
}
