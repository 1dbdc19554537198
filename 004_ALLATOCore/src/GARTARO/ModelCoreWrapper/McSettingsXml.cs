// Stand-in for the model engine's own settings file format (variant settings, styles, recipes): the
// engine that reads and writes those files cannot be had here. A dictionary is written as XML
// elements <E K="id" T="type" V="value"/>; simple values as invariant text, values that serialise
// themselves in their own form, other values as JSON.
// Files are read back by this same code; files of the real engine are not understood.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Turns McDictionary values into XML elements and back, and gives the JSON form used for
    /// values without a fixed text form and for mask descriptors and AI references. ToJson,
    /// FromJson and the value conversion share one JSON setting, so what one side writes the other
    /// can read.
    /// </summary>
    internal static class McSettingsXml
    {
        private const string c_element = "E";

        /// <summary>
        /// TypeNameHandling.Auto adds a $type entry only where a value's runtime type differs from
        /// its declared type, such as object entries of a dictionary, so those come back as their
        /// own type. The resolver handles constructor-built types, the converter the model's
        /// immutable lists.
        /// </summary>
        private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new ConstructorMatchingResolver(),
            Converters = { new ImmutableListConverter() }
        };

        public static string ToJson(object argValue)
        {
            return JsonConvert.SerializeObject(argValue, s_jsonSettings);
        }

        public static T FromJson<T>(string argText)
        {
            return JsonConvert.DeserializeObject<T>(argText, s_jsonSettings);
        }

        public static XElement WriteDictionary(string argName, McDictionary argDictionary)
        {
            var element = new XElement(argName);
            // Ascending id order makes the same values always give the same text. Null values are
            // skipped and so read back as unset.
            foreach (var value in argDictionary.GetSetValues().OrderBy(x => x.Key))
            {
                if (value.Value == null)
                    continue;

                // For example id 12 holding 0.5f gives K="12", a T naming System.Single and
                // V="0.5".
                element.Add(new XElement(c_element,
                                         new XAttribute("K", value.Key.ToString(CultureInfo.InvariantCulture)),
                                         new XAttribute("T", TypeName(value.Value.GetType())),
                                         new XAttribute("V", ValueToText(value.Value))));
            }
            // A variant layer's LCC and ICC profiles are written as their own elements, bytes as
            // Base64 and name as attribute; ICC also carries Local as "1" or "0". Null bytes are
            // written as empty text and read back as an empty array, which McLCCProfile.Empty
            // still counts as empty.
            if (argDictionary is McVariantLayer layer)
            {
                if (layer.TryGetLCC(out var lcc))
                    element.Add(new XElement("LCC", new XAttribute("Name", lcc.displayName ?? string.Empty), Convert.ToBase64String(lcc.rawData ?? new byte[0])));
                if (layer.TryGetICC(out var icc))
                    element.Add(new XElement("ICC", new XAttribute("Name", icc.displayName ?? string.Empty), new XAttribute("Local", icc.isLocal ? "1" : "0"),
                                             Convert.ToBase64String(icc.rawData ?? new byte[0])));
            }
            return element;
        }

        /// <summary>
        /// Reads the values of argElement into argDictionary; a null element leaves it as it is.
        /// </summary>
        public static T ReadDictionary<T>(XElement argElement, T argDictionary) where T : McDictionary
        {
            if (argElement == null)
                return argDictionary;

            foreach (var item in argElement.Elements(c_element))
            {
                int id = int.Parse((string)item.Attribute("K"), CultureInfo.InvariantCulture);
                // With throwOnError true an unknown type name throws instead of yielding null.
                var type = Type.GetType((string)item.Attribute("T"), true);
                argDictionary.SetUntyped(id, TextToValue((string)item.Attribute("V"), type));
            }
            // Mirrors WriteDictionary: only variant layers get LCC and ICC read back.
            if (argDictionary is McVariantLayer layer)
            {
                var lcc = argElement.Element("LCC");
                if (lcc != null)
                    layer.SetLCC(new McLCCProfile(Convert.FromBase64String(lcc.Value), (string)lcc.Attribute("Name")));
                var icc = argElement.Element("ICC");
                if (icc != null)
                    layer.SetICC(new McICCProfile(Convert.FromBase64String(icc.Value), (string)icc.Attribute("Name"), (string)icc.Attribute("Local") == "1"));
            }
            return argDictionary;
        }

        private static string TypeName(Type argType)
        {
            // Types of this assembly and of the core library are named by full name and simple
            // assembly name, without version, culture or key; others, such as the System.Drawing
            // points and sizes, carry their assembly-qualified name.
            return argType.Assembly == typeof(McSettingsXml).Assembly || argType.Assembly == typeof(object).Assembly
                       ? argType.FullName + ", " + argType.Assembly.GetName().Name
                       : argType.AssemblyQualifiedName;
        }

        private static string ValueToText(object argValue)
        {
            // A value takes the first case that fits, so enums become numbers before the primitive
            // check, and an ISerializable value falls to plain JSON only without a serialisation
            // constructor. TextToValue tests types in the matching order.
            switch (argValue)
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                // An enum is written as its number, so a value equal to 3 becomes "3"; TextToValue
                // turns it back with Enum.ToObject.
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // float and double use the round-trip format R, so 0.1f is written "0.1" and
                // parses back to the same float; other primitives use their default format, all in
                // the invariant culture.
                case IFormattable f when argValue.GetType().IsPrimitive: return f.ToString(argValue is float || argValue is double ? "R" : null, CultureInfo.InvariantCulture);
                case Guid g: return g.ToString("D");
                case McSideCarID id: return id.FileName;
                // Points, sizes, rectangles and colours are their numbers joined by ';', so
                // PointF(1.5, 2) becomes "1.5;2"; Size's integers are written the same way and
                // cast back to int when read.
                case PointF p: return Floats(p.X, p.Y);
                case ImmutablePoint p: return Floats(p.X, p.Y);
                case SizeF s: return Floats(s.Width, s.Height);
                case Size s: return Floats(s.Width, s.Height);
                case RectangleF r: return Floats(r.X, r.Y, r.Width, r.Height);
                case McRGB32F c: return Floats(c.R, c.G, c.B);
                // Points are separated by a space, so [(1,2),(3,4)] becomes "1;2 3;4"; ParseFloats
                // splits on both signs, giving the flat 1,2,3,4 that TextToValue pairs up again.
                case PointF[] points: return string.Join(" ", points.Select(p => Floats(p.X, p.Y)));
                // The value's own GetObjectData fills a SerializationInfo whose entries are
                // written as a JSON object of names and values, which the reading side feeds back
                // to the serialisation constructor.
                case ISerializable serializable when SerializationConstructor(argValue.GetType()) != null:
                    var info = new SerializationInfo(argValue.GetType(), new FormatterConverter());
                    serializable.GetObjectData(info, new StreamingContext(StreamingContextStates.Persistence));
                    var entries = new Dictionary<string, object>();
                    foreach (SerializationEntry entry in info)
                        entries[entry.Name] = entry.Value;
                    return JsonConvert.SerializeObject(entries, s_jsonSettings);
                default: return JsonConvert.SerializeObject(argValue, s_jsonSettings);
            }
        }

        private static object TextToValue(string argText, Type argType)
        {
            // The type comes from the T attribute, not from the text.
            if (argType == typeof(string))
                return argText;
            // Any text other than "1" reads as false.
            if (argType == typeof(bool))
                return argText == "1";
            if (argType.IsEnum)
                return Enum.ToObject(argType, long.Parse(argText, CultureInfo.InvariantCulture));
            if (argType.IsPrimitive)
                return Convert.ChangeType(argText, argType, CultureInfo.InvariantCulture);
            if (argType == typeof(Guid))
                return Guid.Parse(argText);
            if (argType == typeof(McSideCarID))
                return new McSideCarID(argText);

            if (argType == typeof(PointF))
                return ParseFloats(argText, f => new PointF(f[0], f[1]));
            if (argType == typeof(ImmutablePoint))
                return ParseFloats(argText, f => new ImmutablePoint(f[0], f[1]));
            if (argType == typeof(SizeF))
                return ParseFloats(argText, f => new SizeF(f[0], f[1]));
            if (argType == typeof(Size))
                return ParseFloats(argText, f => new Size((int)f[0], (int)f[1]));
            if (argType == typeof(RectangleF))
                return ParseFloats(argText, f => new RectangleF(f[0], f[1], f[2], f[3]));
            if (argType == typeof(McRGB32F))
                return ParseFloats(argText, f => new McRGB32F(f[0], f[1], f[2]));
            if (argType == typeof(PointF[]))
            {
                return ParseFloats(argText, f =>
                {
                    // Two floats make a point; f.Length / 2 rounds down, so an odd trailing number
                    // is dropped.
                    var points = new PointF[f.Length / 2];
                    for (int i = 0; i < points.Length; i++)
                        points[i] = new PointF(f[2 * i], f[2 * i + 1]);
                    return points;
                });
            }
            var serializationConstructor = SerializationConstructor(argType);
            if (serializationConstructor != null)
            {
                var info = new SerializationInfo(argType, new FormatterConverter());
                // Entries go back into a SerializationInfo under their names; simple JSON values
                // come back in Json.NET's own types, whole numbers for example as long.
                foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, object>>(argText, s_jsonSettings))
                    info.AddValue(entry.Key, entry.Value);
                return serializationConstructor.Invoke(new object[] { info, new StreamingContext(StreamingContextStates.Persistence) });
            }
            // Everything else is read as JSON with the shared settings, so constructor-built types
            // and immutable lists come back through the resolver and the converter.
            return JsonConvert.DeserializeObject(argText, argType, s_jsonSettings);
        }

        /// <summary>
        /// A value that serialises itself (ISerializable, such as a colour correction list) is
        /// written in its own form and read back through its serialisation constructor.
        /// </summary>
        private static ConstructorInfo SerializationConstructor(Type argType)
        {
            // Non-public constructors are searched too; an ISerializable type without a
            // (SerializationInfo, StreamingContext) constructor gets null and is handled as plain
            // JSON both ways.
            return typeof(ISerializable).IsAssignableFrom(argType)
                       ? argType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                                                new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)
                       : null;
        }

        private static string Floats(params float[] argValues)
        {
            return string.Join(";", argValues.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        private static object ParseFloats(string argText, Func<float[], object> argCreate)
        {
            // Empty entries are dropped, so repeated separators do no harm; text with fewer
            // numbers than the creator indexes throws IndexOutOfRangeException.
            return argCreate(argText.Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(x => float.Parse(x, CultureInfo.InvariantCulture))
                                    .ToArray());
        }

        /// <summary>
        /// Values whose properties can only be given through a constructor (the model's immutable
        /// points, faces, ...) are read back through that constructor; its parameters are named
        /// like the properties with the "arg" prefix of this code base.
        /// </summary>
        private sealed class ConstructorMatchingResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type argObjectType)
            {
                var contract = base.CreateObjectContract(argObjectType);
                // A struct always has a parameterless constructor, so a value type uses a
                // constructor only when every property is read-only, as in McRGB32F; a class needs
                // one when it has no public parameterless constructor.
                bool needsConstructor = argObjectType.IsValueType
                                            ? contract.Properties.All(x => !x.Writable)
                                            : argObjectType.GetConstructor(Type.EmptyTypes) == null;
                // The constructor whose parameters name the most properties, the fewest others.
                var constructor = argObjectType.GetConstructors()
                                               .Where(c => c.GetParameters().Length > 0)
                                               .OrderByDescending(c => c.GetParameters().Count(x => contract.Properties.GetClosestMatchProperty(PropertyName(x)) != null))
                                               .ThenBy(c => c.GetParameters().Count(x => contract.Properties.GetClosestMatchProperty(PropertyName(x)) == null))
                                               .FirstOrDefault();
                // McRGB32F(argR, argG, argB) matches R, G and B with none left over, so it wins
                // over constructors matching fewer. Without the need or such a constructor
                // Json.NET's default contract stays.
                if (!needsConstructor || constructor == null)
                    return contract;

                // Json.NET collects the values of CreatorParameters in order and hands them to
                // OverrideCreator, so the list must follow the chosen constructor's parameters
                // exactly; clearing it drops any Json.NET had set up.
                contract.OverrideCreator = argArgs => constructor.Invoke(argArgs);
                contract.CreatorParameters.Clear();
                foreach (var parameter in constructor.GetParameters())
                {
                    string name = PropertyName(parameter);
                    var member = contract.Properties.GetClosestMatchProperty(name);
                    // A matched parameter takes its property's JSON name, so the entry R feeds
                    // argR; an unmatched one keeps its stripped name.
                    contract.CreatorParameters.Add(new JsonProperty
                    {
                        PropertyName = member?.PropertyName ?? name,
                        PropertyType = parameter.ParameterType,
                        DeclaringType = argObjectType,
                        ValueProvider = member?.ValueProvider,
                        Readable = true,
                        Writable = true
                    });
                }
                return contract;
            }

            private static string PropertyName(ParameterInfo argParameter)
            {
                // Only a leading "arg" of a longer name is cut, so argBoundingBox maps to
                // BoundingBox while a parameter named arg stays arg.
                return argParameter.Name.StartsWith("arg", StringComparison.Ordinal) && argParameter.Name.Length > 3
                           ? argParameter.Name.Substring(3)
                           : argParameter.Name;
            }
        }

        /// <summary>
        /// The model's <see cref="ImmutableList{T}"/> as a JSON array.
        /// </summary>
        private sealed class ImmutableListConverter : JsonConverter
        {
            public override bool CanConvert(Type argObjectType)
            {
                // Only closed types built from ImmutableList<> are handled.
                return argObjectType.IsGenericType && argObjectType.GetGenericTypeDefinition() == typeof(ImmutableList<>);
            }

            public override void WriteJson(JsonWriter argWriter, object argValue, JsonSerializer argSerializer)
            {
                var itemType = argValue.GetType().GetGenericArguments()[0];
                var items = ((System.Collections.IEnumerable)argValue).Cast<object>().ToArray();
                // Copying into a T[] rather than object[] makes T the declared item type, so under
                // TypeNameHandling.Auto items of exactly type T carry no $type entry.
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                argSerializer.Serialize(argWriter, array, array.GetType());
            }

            public override object ReadJson(JsonReader argReader, Type argObjectType, object argExistingValue, JsonSerializer argSerializer)
            {
                var itemType = argObjectType.GetGenericArguments()[0];
                var items = argSerializer.Deserialize(argReader, itemType.MakeArrayType());
                // The JSON array is read as T[] and passed as the single argument of the list
                // type's static Create method.
                return argObjectType.GetMethod(nameof(ImmutableList<object>.Create)).Invoke(null, new[] { items });
            }
        }
    }
}
