/*
 * Read-only keyed property set: callers test for a key, list the keys holding values, read a value
 * typed or untyped (with an optional fallback, or through TryGetValue) and take a subset by keys.
 */
using GARTARO.ResharperAnnotations;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ALLATO.Core {
   public interface IReadOnlyPropertySet : INotifyPropertyChanged {
      IReadOnlyPropertySet GetValues(params string[] argKeys);
      bool Contains(string argKey);
      [NotNull]
      ReadOnlyCollection<string> GetSetKeys();
      bool IsEmpty { get; }
      TValue GetValue<TValue>(string argKey);
      TValue GetValue<TValue>(string argKey, TValue argDefault);
      object GetValueUntyped(string argKey);
      object GetValueUntyped(string argKey, object argDefault);
      bool TryGetValue<TValue>(string argKey, out TValue argValue);
   }
}
