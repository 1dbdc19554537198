// Stand-in for the model engine's own settings file format (variant settings, styles, recipes): the
// engine that reads and writes those files cannot be had here. A dictionary is written as XML
// elements <E K="id" T="type" V="value"/>; simple values as invariant text, other values as JSON.
// Files are read back by this same code; files of the real engine are not understood.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace GARTARO.ModelCoreWrapper
{
    internal static class McSettingsXml
    {
        private const string c_element = "E";

        private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public static XElement WriteDictionary(string argName, McDictionary argDictionary)
        {
            var element = new XElement(argName);
            foreach (var value in argDictionary.GetSetValues().OrderBy(x => x.Key))
            {
                if (value.Value == null)
                    continue;

                element.Add(new XElement(c_element,
                                         new XAttribute("K", value.Key.ToString(CultureInfo.InvariantCulture)),
                                         new XAttribute("T", TypeName(value.Value.GetType())),
                                         new XAttribute("V", ValueToText(value.Value))));
            }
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
                var type = Type.GetType((string)item.Attribute("T"), true);
                argDictionary.SetUntyped(id, TextToValue((string)item.Attribute("V"), type));
            }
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
            return argType.Assembly == typeof(McSettingsXml).Assembly || argType.Assembly == typeof(object).Assembly
                       ? argType.FullName + ", " + argType.Assembly.GetName().Name
                       : argType.AssemblyQualifiedName;
        }

        private static string ValueToText(object argValue)
        {
            switch (argValue)
            {
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable f when argValue.GetType().IsPrimitive: return f.ToString(argValue is float || argValue is double ? "R" : null, CultureInfo.InvariantCulture);
                case Guid g: return g.ToString("D");
                case McSideCarID id: return id.FileName;
                case PointF p: return Floats(p.X, p.Y);
                case ImmutablePoint p: return Floats(p.X, p.Y);
                case SizeF s: return Floats(s.Width, s.Height);
                case Size s: return Floats(s.Width, s.Height);
                case RectangleF r: return Floats(r.X, r.Y, r.Width, r.Height);
                case McRGB32F c: return Floats(c.R, c.G, c.B);
                case PointF[] points: return string.Join(" ", points.Select(p => Floats(p.X, p.Y)));
                default: return JsonConvert.SerializeObject(argValue, s_jsonSettings);
            }
        }

        private static object TextToValue(string argText, Type argType)
        {
            if (argType == typeof(string))
                return argText;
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

            float[] f = argType == typeof(PointF[]) ? null : ParseFloats(argText);
            if (argType == typeof(PointF))
                return new PointF(f[0], f[1]);
            if (argType == typeof(ImmutablePoint))
                return new ImmutablePoint(f[0], f[1]);
            if (argType == typeof(SizeF))
                return new SizeF(f[0], f[1]);
            if (argType == typeof(Size))
                return new Size((int)f[0], (int)f[1]);
            if (argType == typeof(RectangleF))
                return new RectangleF(f[0], f[1], f[2], f[3]);
            if (argType == typeof(McRGB32F))
                return new McRGB32F(f[0], f[1], f[2]);
            if (argType == typeof(PointF[]))
            {
                var all = ParseFloats(argText);
                var points = new PointF[all.Length / 2];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new PointF(all[2 * i], all[2 * i + 1]);
                return points;
            }
            return JsonConvert.DeserializeObject(argText, argType, s_jsonSettings);
        }

        private static string Floats(params float[] argValues)
        {
            return string.Join(";", argValues.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        private static float[] ParseFloats(string argText)
        {
            return argText.Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                          .Select(x => float.Parse(x, CultureInfo.InvariantCulture))
                          .ToArray();
        }
    }
}
