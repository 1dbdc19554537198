using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ALLATO.Core.Serialization.Converters;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Serialization
{
  /// <summary>
  /// Represents a Serializable class that is backed by ImageCore's plist files.
  /// 
  /// Based off XmlSerializable with all the unnecessary features removed such as nested objects.
  /// </summary>
  public abstract class PListSerializable : IXmlSerializable
  {
    /// <summary>
    /// The dictionary of standard converters that should be used for certain types in the serialization.
    /// </summary>
    private static Dictionary<Type, TypeConverter> s_standardConverters;

    /// <summary>
    /// Serializers for child objects, reused per type and root element name.
    /// </summary>
    private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> s_serializers =
      new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();

    /// <summary>
    /// Static initializer for that dictionary.
    /// </summary>
    static PListSerializable()
    {
      // Entries here override both the enum converter and the runtime converter, so bool is always
      // written as 1/0.
      s_standardConverters = new Dictionary<Type, TypeConverter>
      {
        [typeof(bool)] = new BoolToPListConverter(),
      };
    }

    /// <summary>
    /// XMLTag to add/expect in this sidecar.
    /// </summary>
    [NotNull]
    public abstract string XMLTag { get; }

    private const string c_xmlTagE = "E";
    private const string c_xmlTagK = "K";
    private const string c_xmlTagV = "V";

    /// <summary>
    /// IgnoreCase lets the lower-cased keys written by WriteXml map back onto mixed-case property
    /// names.
    /// </summary>
    private const BindingFlags c_bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

    /// <summary>
    /// Should return the version of this data object, or null if this version never changes.
    /// </summary>
    /// <value>The version.</value>
    [CanBeNull]
    [XmlIgnore]
    public virtual string Version => null;

    /// <summary>
    /// Return the xml schema
    /// </summary>
    /// <returns></returns>
    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Attempts to find a property from the <paramref name="argKey" />, which is the XML
    /// node name.
    /// 
    /// This function tries to match it with the <see cref="PListChildObjectAttribute" /> or
    /// <see cref="XmlArrayAttribute" /> first, checking for name match, and if that fails, it checks
    /// for a property with that name.
    /// 
    /// If no property is found, it returns <c>null</c>.
    /// </summary>
    /// <param name="argKey">The name of the key we should try to find a corresponding property for.</param>
    /// <returns>PropertyInfo.</returns>
    private PropertyInfo FindPropertyFromKey([NotNull] string argKey)
    {
      // An attribute name wins over a property name, so a child element can use a key unrelated to
      // its property.
      foreach (var p in GetType()
                       .GetProperties(BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance))
      {
        var ca = p.GetCustomAttribute<PListChildObjectAttribute>();
        if (ca != null && ca.Name == argKey) return p;
        if (p.GetCustomAttribute<XmlArrayAttribute>()?.ElementName == argKey) return p;
      }

      return GetType()
            .GetProperty(argKey, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);
    }

    /// <summary>
    /// Gets the converter for type <paramref name="argType" />.
    /// 
    /// First, checks whether the type is one of the <see cref="s_standardConverters" /> (in which case that converter is returned),
    /// followed by a check for Enum, in which case <see cref="EnumToPListConverter" /> is used,
    /// then as a last measure we'll get the standard XML converter from the runtime.
    /// </summary>
    /// <param name="argType">Type of the arg.</param>
    /// <returns>TypeConverter.</returns>
    private TypeConverter GetConverterForType(Type argType)
    {
      // First check if this is an enum, since we need to use a special converter for this:
      var ret = argType.IsEnum
        ? new EnumToPListConverter(argType)
        : TypeDescriptor.GetConverter(argType);

      // The lookup is on the exact type, so a nullable bool does not get the 1/0 converter.
      if (s_standardConverters.TryGetValue(argType, out var val))
      {
        ret = val;
      }

      return ret;
    }

    /// <summary>
    /// Gets a serializer for <paramref name="argType" /> with the given root element name.
    /// </summary>
    private static XmlSerializer GetSerializer(Type argType, string argRootName)
    {
      return s_serializers.GetOrAdd(Tuple.Create(argType, argRootName),
        k => new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2) { Namespace = null }));
    }

    /// <summary>
    /// Reads the XML-formatted nodes into your class.
    /// </summary>
    /// <param name="argReader">The arg reader.</param>
    public void ReadXml(XmlReader argReader)
    {
      // An empty root element has no children and no end tag, so it is stepped over alone; running
      // the loop would consume the next sibling's content.
      if (argReader.IsEmptyElement)
      {
        argReader.Read();
        return;
      }

      var hasData = false;
      // After a child object is deserialized the reader already sits on the next node, so hasData
      // skips the Read that would otherwise jump past it.
      while (hasData || argReader.Read())
      {
        hasData = false;
        // Look for an end element.
        if (argReader.Name == string.Empty) continue;

        // An E element carries its key in K and its text in V; unknown, read-only or ignored keys
        // are skipped silently rather than failing.
        if (argReader.Name == c_xmlTagE)
        {
          // We just found an embedded object, get the key.
          argReader.MoveToAttribute(c_xmlTagK);

          var key = argReader.Value;

          var prop = GetType()
                    .GetProperty(key, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance);

          if (prop == null || !prop.CanWrite) continue;

          if (prop.CustomAttributes.FirstOrDefault(ca => ca.AttributeType == typeof(XmlIgnoreAttribute)) !=
              null) continue;

          argReader.MoveToAttribute(c_xmlTagV);

          var value = argReader.Value;

          // A value the converter cannot parse, such as "yes" for a bool, comes back as null, and
          // SetValue then leaves a reference-typed property null and throws for a non-nullable
          // value type.
          var val = GetConverterForType(prop.PropertyType)
           .ConvertFrom(null, CultureInfo.InvariantCulture, value);

          prop.SetValue(this, val);
        }
        else if (argReader.Name == XMLTag)
        {
          // End of file
          argReader.ReadEndElement();

          // Exit the loop
          return;
        }
        else
        {
          // We're "in" a key. The name of the node is the key itself.
          var ri = FindPropertyFromKey(argReader.Name);

          // Throw exception if key was not found
          var childName = ri?.GetCustomAttribute<PListChildObjectAttribute>()?.Name ?? ri?.GetCustomAttribute<XmlArrayAttribute>()?.ElementName;
          // Any other element must map to a property marked as a child object or an XML array, as
          // WriteXml writes them; plain properties are only accepted in E form.
          if (childName is null)
          {
            throw new XmlException("Unknown tag found: " + argReader.Name + ".");
          }

          // Ok, to avoid having to try to force XmlSerializer to just
          // "not serialize a particular asset", we serialize it separately,
          // thus name it metadata specifically, so a SideCarReader may pick it up.
          // and map it to the correct object.
          var serializer = GetSerializer(ri.PropertyType, childName);

          // Deserialize consumes the whole child element, including its end tag.
          var serializedObject = serializer.Deserialize(argReader);

          ri.SetValue(this, serializedObject);

          hasData = true;
        }
      }
    }

    /// <summary>
    /// Writes the derived object as XML.
    /// </summary>
    /// <param name="argWriter">The arg writer.</param>
    public void WriteXml(XmlWriter argWriter)
    {
      var properties = GetType()
        .GetProperties(BindingFlags.Public | BindingFlags.Instance);

      // Sorting by name, ignoring case, keeps the output order stable, so the same data always
      // writes the same file.
      Array.Sort(properties, (x, y) => string.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase));

      if (Version != null)
      {
        // The version attribute has to be written before any child element, so it comes ahead of
        // the property loop.
        argWriter.WriteAttributeString("version", string.Empty, Version);
      }

      foreach (var p in properties)
      {
        if (!p.CanRead) continue;
        if (p.CustomAttributes.FirstOrDefault(ca => ca.AttributeType == typeof(XmlIgnoreAttribute)) != null) continue;

        var wasSerialized = false;

        // This is done so we can pass along attribute information to the serializer for the type.
        // Annoying as hell, but XmlSerializer (which inherits from IXMLSerializable and does the exact same interface
        // we do here) requires you to serialize the object entirely from within the WriteXml function.
        var val = p.GetValue(this);
        // The first child-object or XmlArray attribute decides the element name; later attributes
        // on the same property are ignored.
        foreach (var ca in p.GetCustomAttributes())
        {
          string childName = null;
          if (ca is PListChildObjectAttribute t) childName = t.Name;
          else if (ca is XmlArrayAttribute txml) childName = txml.ElementName;

          if (childName is null) continue;

          // Namespace for this "child" is blank when serializing.
          var futrueXmlns = new XmlSerializerNamespaces();

          // Set default serializer namespace to blank.
          futrueXmlns.Add(string.Empty, string.Empty);

          // Passing an empty prefix and namespace keeps xmlns declarations off the child element.
          var ser = GetSerializer(p.PropertyType, childName);

          ser.Serialize(argWriter, val, futrueXmlns);
          wasSerialized = true;
          break;
        }

        if (wasSerialized)
        {
          continue;
        }

        // Null references are left out entirely, so reading them back leaves the property at its
        // default.
        if (!p.PropertyType.IsValueType && val is null)
        {
          continue;
        }

        var converter = GetConverterForType(p.PropertyType);

        var valueString = (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, val, typeof(string));

        // The key is lower-cased, for example Exposure becomes "exposure", and relies on
        // IgnoreCase to read back.
        ImagePersistency.WriteElement(p.Name.ToLowerInvariant(), valueString, argWriter);
      }
    }
  }
}
