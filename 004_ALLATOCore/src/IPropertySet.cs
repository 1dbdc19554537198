using System.ComponentModel;

namespace ALLATO.Core
{

  /// <summary>
  /// A set of define properties that can be previewed end committed. Used in Crop Tool and Lens Correction Tool.
  /// </summary>
  public interface IPropertySet : IReadOnlyPropertySet, INotifyPropertyChanged
  {
    void SetValue<TValue>( string argKey, TValue argValue);
    /// <summary>
    /// Copies every value from the given set into this one.
    /// </summary>
    void SetValues( IReadOnlyPropertySet argValues);
    /// <summary>
    /// Removes the key's value, which differs from setting it to a default.
    /// </summary>
    void UnsetValue( string argKey);
    void Clear();
  }
}
