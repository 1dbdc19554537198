using GARTARO.ResharperAnnotations;

using System;
using System.Linq;

namespace GARTARO.COPE.Core.Metadata
{
    internal class MetadataParserForSingleNumericValue : XmpMetadataParserBase
    {
        public MetadataParserForSingleNumericValue(
            string argTag, uint argExifTagId, MetadataTag.DataType argDataType, string argNamespace) :
                base(argTag, argExifTagId, argDataType, 1, argNamespace)
        {
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            // A missing or empty property gives an empty array rather than a tag, so callers can
            // append the result without a null check.
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            if (!SetExifTagValues(ref retVal, DataType, s))
            {
                return new MetadataTag[0];
            }
            return new[] { retVal };
        }
    }

    internal class MetadataParserForDateAndTime : XmpMetadataParserBase
    {
        public MetadataParserForDateAndTime(
            string argTag, uint argExifTagId, MetadataTag.DataType argDataType, string argNamespace) :
            base(argTag, argExifTagId, argDataType, 1, argNamespace)
        {
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            // DateTime.Parse throws on text it cannot read, and the value is converted to the
            // "yyyy:MM:dd HH:mm:ss" layout for EXIF.
            var dateTime = DateTime.Parse(s);
            if (!SetExifTagValues(ref retVal, DataType, dateTime.ToString("yyyy:MM:dd HH:mm:ss")))
            {
                return new MetadataTag[0];
            }
            return new[] { retVal };
        }
    }

    internal class MetadataParserForExifVersion : XmpMetadataParserBase
    {
        public MetadataParserForExifVersion() : base("ExifVersion", 36864, MetadataTag.DataType.Undefined, 4,
            "http://ns.adobe.com/exif/1.0/")
        {
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            var bytes = System.Text.Encoding.ASCII.GetBytes(s);
            // The tag holds exactly 4 bytes, so longer text is dropped, while shorter text leaves
            // the trailing bytes at zero.
            if (bytes.Length > Count)
            {
                return new MetadataTag[0];
            }

            // set old exif version according to spec
            for (int i = 0; i < bytes.Length; i++)
            {
                retVal.SetValue(bytes[i], i);
            }

            return new[] { retVal };
        }
    }

    internal class MetadataParserForIso : XmpMetadataParserBase
    {
        public MetadataParserForIso() : base("ISOSpeedRatings", 34855, MetadataTag.DataType.Short, 1,
            "http://ns.adobe.com/exif/1.0/")
        {
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetListProperty(Namespace, Tag, out var s))
            {
                return new MetadataTag[0];
            }

            // Only the first list entry is used; a non-numeric value, or one above 65535, gives no
            // tag.
            var strings = s as string[] ?? s?.ToArray();
            var argument = strings != null ? strings.FirstOrDefault() : null;
            if (string.IsNullOrWhiteSpace(argument))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            if (!SetExifTagValues(ref retVal, DataType, argument))
            {
                return new MetadataTag[0];
            }
            return new[] { retVal };
        }
    }

    internal class MetadataParserForFlash : XmpMetadataParserBase
    {
        public MetadataParserForFlash() : base("Flash", 37385, MetadataTag.DataType.Short, 1,
            "http://ns.adobe.com/exif/1.0/")
        {
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            ushort value = 0;

            // Each bit is set only when TryGetStructField returns false, so a field that is read
            // successfully adds nothing to the value.
            if (!argXmpReader.TryGetStructField(Namespace, Tag, "Fired", out var valueAsString) &&
                bool.TryParse(valueAsString, out var fired) && fired)
            {
                value |= 0b0000_0001;
            }
            if (!argXmpReader.TryGetStructField(Namespace, Tag, "Return", out valueAsString) &&
                ushort.TryParse(valueAsString, out var flashReturnMode) && (0 <= flashReturnMode) &&
                (flashReturnMode <= 3))
            {
                // The return mode uses bits 1 and 2: a value of 3 becomes 0b0000_0110.
                value |= (ushort)(flashReturnMode << 1);
            }
            if (!argXmpReader.TryGetStructField(Namespace, Tag, "Mode", out valueAsString) &&
                ushort.TryParse(valueAsString, out var flashMode) && (0 <= flashMode) &&
                (flashMode <= 3))
            {
                // Flash Mode is 2 bit wide starting at the 3rd bit (0b0001_1000),
                // thus shift the value by 3
                value |= (ushort)(flashMode << 3);
            }
            if (!argXmpReader.TryGetStructField(Namespace, Tag, "Function", out valueAsString) &&
                bool.TryParse(valueAsString, out var flashFunction) && flashFunction)
            {
                value |= (ushort)(1 << 5);
            }
            if (!argXmpReader.TryGetStructField(Namespace, Tag, "RedEyeMode", out valueAsString) &&
                bool.TryParse(valueAsString, out var flashReduceRedEyes) && flashReduceRedEyes)
            {
                value |= (ushort)(1 << 6);
            }

            // A Flash tag is always returned, with value 0 when no bit was set.
            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            retVal.SetValue(value, 0);
            return new[] { retVal };
        }
    }

    internal class MetadataParserForGps : XmpMetadataParserBase
    {
        private readonly uint m_exifTagHelperId;

        public MetadataParserForGps(
            string argTag, uint argExifTagId, uint argExifTagHelperId, string argNamespace) :
            base(argTag, argExifTagId, MetadataTag.DataType.Rational, 3, argNamespace)
        {
            m_exifTagHelperId = argExifTagHelperId;
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            // The second tag returned holds the direction letter (N, E, W or S) under the helper
            // id.
            var helper = new MetadataTag(m_exifTagHelperId, MetadataTag.DataType.String, 1);
            var retVal = new MetadataTag(ExifTagId, DataType, Count);

            var values = new uint[3];
            var direction = string.Empty;
            var fraction = 1u;
            var success = true;

            //DDD,MM,SSC or DDD,MM.FFFC
            //format is degree (D), minutes(M) and seconds (S) or minutes(M) and minutes fract(F) and a closing character(C)
            var parts = s.Split(',');
            switch (parts.Length)
            {
                case 3://DDD,MM,SSC
                    success = success && uint.TryParse(parts[0], out values[0]);
                    success = success && uint.TryParse(parts[1], out values[1]);
                    if (parts[2].Length == 1)
                    {
                        // no seconds provided
                        values[2] = 0;
                        direction = parts[2].ToUpperInvariant();
                    }
                    else
                    {
                        // The last character is the direction and everything before it is the
                        // seconds; with a single character, the seconds are 0.
                        direction = parts[2].Substring(parts[2].Length - 1).ToUpperInvariant();
                        success = success && uint.TryParse(parts[2].Substring(0, parts[2].Length - 1), out values[2]);
                    }
                    break;
                case 2://DDD,MM.FFFC
                    success = success && uint.TryParse(parts[0], out values[0]);
                    direction = parts[1].Substring(parts[1].Length - 1).ToUpperInvariant();
                    values[2] = 0;

                    var minutes = parts[1].Substring(0, parts[1].Length - 1).Split('.');
                    if (minutes.Length == 2)
                    {
                        // Fractional minutes become a rational: "30.25" gives numerator 3025 and
                        // denominator 100.
                        fraction = (uint)Math.Pow(10, minutes[1].Length);
                        var minutesComplete = minutes[0] + minutes[1];
                        success = success && uint.TryParse(minutesComplete, out values[1]);
                    }
                    else
                    {
                        success = false;
                    }
                    break;
                default:
                    success = false;
                    break;
            }

            // The parsed direction must be N, E, W or S; any other letter, or none, means no tags
            // are returned.
            if (!(new[] { "N", "E", "W", "S" }).Contains(direction.ToUpperInvariant()))
            {
                success = false;
            }

            if (!success)
            {
                return new MetadataTag[0];
            }

            retVal.SetValue(values[0], 1, 0);
            retVal.SetValue(values[1], fraction, 1);
            retVal.SetValue(values[2], 1, 2);
            helper.SetValue(direction, 0);

            return new[] { retVal, helper };
        }
    }
}
