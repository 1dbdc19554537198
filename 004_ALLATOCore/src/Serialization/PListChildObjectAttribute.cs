using System;

namespace ALLATO.Core.Serialization
{
  /// <summary>
  /// Any child objects in a serialized class should be marked by this attribute,
  /// stating their Name they should have as `key` in the resulting plist file.
  /// 
  /// Only needed if the part is unnamed or properly named ("SomeProperty" should be `someproperty`) 
  /// and nicified.
  /// </summary>
  [AttributeUsage( AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false )]
  public class PListChildObjectAttribute : Attribute
  {
    /// <summary>
    /// Gets the name used for serialization `key`.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PListChildObjectAttribute" /> class.
    /// </summary>
    /// <param name="argName">Name of serialized.</param>
    public PListChildObjectAttribute( string argName )
    {
      // The name is stored as given; lookups compare it with an exact, case-sensitive match
      // against the XML node name.
      Name = argName;
    }
  }
}
