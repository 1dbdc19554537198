/*
 * Holds the concrete XMP property parsers and the static XmpParser that runs them.
 * RetrieveExifMetadata builds one SimpleXMPReader over the packet, runs every parser in
 * ExifParsers and then every parser in IfdParsers, and appends whatever tags each returns to the
 * EXIF or IFD list. Each parser class covers one shape of property: a single number or string, a
 * date, the EXIF version bytes, the ISO list, the flash struct packed into bits, or a GPS
 * coordinate split into a rational triple plus a direction tag. A property that is missing or
 * fails to parse contributes no tag rather than an error, except for flash, which always
 * contributes one.
 */
using GARTARO.ResharperAnnotations;

using System;
using System.Linq;

namespace GARTARO.COPE.Core.Metadata
{
    /// <summary>
    /// Reads one simple property into a one-value tag of the given type. With DataType String the
    /// text is copied as it is, as the Make, Model and LensModel entries use.
    /// </summary>
    internal class MetadataParserForSingleNumericValue : XmpMetadataParserBase
    {
        public MetadataParserForSingleNumericValue(
            string argTag, uint argExifTagId, MetadataTag.DataType argDataType, string argNamespace) :
                base(argTag, argExifTagId, argDataType, 1, argNamespace)
        {
        }

        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            // An absent or empty property yields no tag, which also keeps SetExifTagValues from
            // throwing on an empty numeric value.
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            // Text that does not parse for the type, such as "2.8" for a Rational, drops the
            // property.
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

        /// <summary>
        /// DateTime.TryParse follows the current culture's rules, so which texts are accepted
        /// depends on the culture the process runs under.
        /// </summary>
        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            // Text that DateTime cannot read, such as a year alone, gives no tag; the value is
            // converted to the "yyyy:MM:dd HH:mm:ss" layout for EXIF.
            if (!DateTime.TryParse(s, out var dateTime) ||
                !SetExifTagValues(ref retVal, DataType, dateTime.ToString("yyyy:MM:dd HH:mm:ss")))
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

        /// <summary>
        /// Stores the property's ASCII bytes, one per Undefined slot, in a 4-byte tag.
        /// </summary>
        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            // Characters outside ASCII become '?' bytes under Encoding.ASCII.
            var bytes = System.Text.Encoding.ASCII.GetBytes(s);
            // Text longer than 4 bytes gives no tag. Shorter text fills the leading slots and
            // leaves the rest 0; for example, three characters leave byte 3 as 0.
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

        /// <summary>
        /// ISO is read as a list property and only its first item is used. A missing or null list,
        /// or a blank first item, gives no tag.
        /// </summary>
        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetListProperty(Namespace, Tag, out var s))
            {
                return new MetadataTag[0];
            }

            // The sequence is reused when it already is a string array; otherwise it is copied
            // into one.
            var strings = s as string[] ?? s?.ToArray();
            var argument = strings != null ? strings.FirstOrDefault() : null;
            if (string.IsNullOrWhiteSpace(argument))
            {
                return new MetadataTag[0];
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            // The first item must parse as a ushort, so values above 65535 give no tag.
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

        /// <summary>
        /// Unlike the other parsers, this one always returns one Short tag, with value 0 when none
        /// of the struct fields are present or true.
        /// </summary>
        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            ushort value = 0;

            // Each bit is set from a struct field that is present and reads as true or as a mode
            // in range.
            if (argXmpReader.TryGetStructField(Namespace, Tag, "Fired", out var valueAsString) &&
                bool.TryParse(valueAsString, out var fired) && fired)
            {
                value |= 0b0000_0001;
            }
            if (argXmpReader.TryGetStructField(Namespace, Tag, "Return", out valueAsString) &&
                ushort.TryParse(valueAsString, out var flashReturnMode) && (0 <= flashReturnMode) &&
                (flashReturnMode <= 3))
            {
                // Return mode fills bits 1 and 2. Example: Fired true, Return 3 and Mode 1 give 1
                // | 6 | 8 = 15.
                value |= (ushort)(flashReturnMode << 1);
            }
            if (argXmpReader.TryGetStructField(Namespace, Tag, "Mode", out valueAsString) &&
                ushort.TryParse(valueAsString, out var flashMode) && (0 <= flashMode) &&
                (flashMode <= 3))
            {
                // Flash Mode is 2 bit wide starting at the 3rd bit (0b0001_1000),
                // thus shift the value by 3
                value |= (ushort)(flashMode << 3);
            }
            if (argXmpReader.TryGetStructField(Namespace, Tag, "Function", out valueAsString) &&
                bool.TryParse(valueAsString, out var flashFunction) && flashFunction)
            {
                // Bit 5 comes from Function and bit 6 from RedEyeMode; each is set only when the
                // field reads as true.
                value |= (ushort)(1 << 5);
            }
            if (argXmpReader.TryGetStructField(Namespace, Tag, "RedEyeMode", out valueAsString) &&
                bool.TryParse(valueAsString, out var flashReduceRedEyes) && flashReduceRedEyes)
            {
                value |= (ushort)(1 << 6);
            }

            var retVal = new MetadataTag(ExifTagId, DataType, Count);
            retVal.SetValue(value, 0);
            return new[] { retVal };
        }
    }

    internal class MetadataParserForGps : XmpMetadataParserBase
    {
        /// <summary>
        /// ID of the extra String tag that carries the direction letter, emitted next to the
        /// coordinate tag.
        /// </summary>
        private readonly uint m_exifTagHelperId;

        public MetadataParserForGps(
            string argTag, uint argExifTagId, uint argExifTagHelperId, string argNamespace) :
            base(argTag, argExifTagId, MetadataTag.DataType.Rational, 3, argNamespace)
        {
            m_exifTagHelperId = argExifTagHelperId;
        }

        /// <summary>
        /// On success, returns two tags in this order: a Rational tag of three values (degrees,
        /// minutes, seconds) and the helper String tag holding N, E, W or S.
        /// </summary>
        public override MetadataTag[] ReadAndParseTags(ModelCoreWrapper.SimpleXMPReader argXmpReader)
        {
            if (!argXmpReader.TryGetSimpleProperty(Namespace, Tag, out var s) ||
                string.IsNullOrEmpty(s))
            {
                return new MetadataTag[0];
            }

            var helper = new MetadataTag(m_exifTagHelperId, MetadataTag.DataType.String, 1);
            var retVal = new MetadataTag(ExifTagId, DataType, Count);

            var values = new uint[3];
            var direction = string.Empty;
            var fraction = 1u;
            var success = true;

            //DDD,MM,SSC or DDD,MM.FFFC
            //format is degree (D), minutes(M) and seconds (S) or minutes(M) and minutes fract(F) and a closing character(C)
            var parts = s.Split(',');
            // Example with three parts: "48,51,30N" gives 48, 51 and 30 with direction N. In
            // "48,51,N" the last part is one character, so seconds are 0 and that character is the
            // direction.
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
                        // The last character is the direction, and the characters before it must
                        // parse as unsigned seconds.
                        direction = parts[2].Substring(parts[2].Length - 1).ToUpperInvariant();
                        success = success && uint.TryParse(parts[2].Substring(0, parts[2].Length - 1), out values[2]);
                    }
                    break;
                // Example with two parts: "48,51.5N" splits the minutes into "51" and "5", so
                // fraction is 10 and the minutes value is 515, written as 515/10; seconds stay 0.
                case 2://DDD,MM.FFFC
                    success = success && uint.TryParse(parts[0], out values[0]);
                    direction = parts[1].Substring(parts[1].Length - 1).ToUpperInvariant();
                    values[2] = 0;

                    var minutes = parts[1].Substring(0, parts[1].Length - 1).Split('.');
                    // Minutes without exactly one '.' fail in this form. The number of digits
                    // after the dot sets the denominator; for example, three digits give 1000.
                    if (minutes.Length == 2)
                    {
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

            // Any direction other than N, E, W or S rejects the whole value, including the empty
            // direction left when the comma count matched neither form.
            if (!(new[] { "N", "E", "W", "S" }).Contains(direction.ToUpperInvariant()))
            {
                success = false;
            }

            // Nothing has been written to either tag before this check, so a rejected value leaves
            // no partly filled tag behind.
            if (!success)
            {
                return new MetadataTag[0];
            }

            // Degrees and seconds use denominator 1; minutes use the fraction from the decimal
            // form, or 1 otherwise.
            retVal.SetValue(values[0], 1, 0);
            retVal.SetValue(values[1], fraction, 1);
            retVal.SetValue(values[2], 1, 2);
            helper.SetValue(direction, 0);

            return new[] { retVal, helper };
        }
    }

    /// <summary>
    /// Turns the EXIF, TIFF and GPS properties of an XMP packet into tags: TIFF properties go to the
    /// IFD list, the others (GPS included) to the EXIF list.
    /// </summary>
    public static class XmpParser
    {
        /// <summary>
        /// Namespaces that the parsers look their properties up in. BodySerialNumber and LensModel
        /// use ExifExNamespace, and ModifyDate is read from XmpNamespace even though it lands in
        /// the IFD list.
        /// </summary>
        private const string ExifNamespace = "http://ns.adobe.com/exif/1.0/";
        private const string ExifExNamespace = "http://cipa.jp/exif/1.0/";
        private const string TiffNamespace = "http://ns.adobe.com/tiff/1.0/";
        private const string XmpNamespace = "http://ns.adobe.com/xap/1.0/";

        /// <summary>
        /// The order here fixes the order of tags in the EXIF list. Each GPS entry passes the
        /// coordinate tag ID, then the helper ID, so latitude yields tags 2 and 1 and longitude
        /// yields 4 and 3.
        /// </summary>
        private static readonly XmpMetadataParserBase[] ExifParsers =
        {
            new MetadataParserForSingleNumericValue("ExposureTime", 33434, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("FNumber", 33437, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("ExposureProgram", 34850, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForIso(),
            new MetadataParserForExifVersion(),
            new MetadataParserForDateAndTime("DateTimeOriginal", 36867, MetadataTag.DataType.String, ExifNamespace),
            new MetadataParserForDateAndTime("DateTimeDigitized", 36868, MetadataTag.DataType.String, ExifNamespace),
            new MetadataParserForSingleNumericValue("ShutterSpeedValue", 37377, MetadataTag.DataType.SRational, ExifNamespace),
            new MetadataParserForSingleNumericValue("ApertureValue", 37378, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("BrightnessValue", 37379, MetadataTag.DataType.SRational, ExifNamespace),
            new MetadataParserForSingleNumericValue("ExposureBiasValue", 37380, MetadataTag.DataType.SRational, ExifNamespace),
            new MetadataParserForSingleNumericValue("MaxApertureValue", 37381, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("SubjectDistance", 37382, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("MeteringMode", 37383, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("LightSource", 37384, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForFlash(),
            new MetadataParserForSingleNumericValue("FocalLength", 37386, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("ColorSpace", 40961, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("PixelXDimension", 40962, MetadataTag.DataType.Long, ExifNamespace),
            new MetadataParserForSingleNumericValue("PixelYDimension", 40963, MetadataTag.DataType.Long, ExifNamespace),
            new MetadataParserForSingleNumericValue("FocalPlaneXResolution", 41486, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("FocalPlaneYResolution", 41487, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("FocalPlaneResolutionUnit", 41488, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("ExposureMode", 41986, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("WhiteBalance", 41987, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("DigitalZoomRatio", 41988, MetadataTag.DataType.Rational, ExifNamespace),
            new MetadataParserForSingleNumericValue("FocalLengthIn35mmFilm", 41989, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("SceneCaptureType", 41990, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("Contrast", 41992, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("Saturation", 41993, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("Sharpness", 41994, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("SubjectDistanceRange", 41996, MetadataTag.DataType.Short, ExifNamespace),
            new MetadataParserForSingleNumericValue("BodySerialNumber", 42033, MetadataTag.DataType.String, ExifExNamespace),
            new MetadataParserForSingleNumericValue("LensModel", 42036, MetadataTag.DataType.String, ExifExNamespace),
            new MetadataParserForGps("GPSLatitude", 2, 1, ExifNamespace),
            new MetadataParserForGps("GPSLongitude", 4, 3, ExifNamespace),
            new MetadataParserForSingleNumericValue("GPSAltitudeRef", 5, MetadataTag.DataType.Byte, ExifNamespace),
            new MetadataParserForSingleNumericValue("GPSAltitude", 6, MetadataTag.DataType.Rational, ExifNamespace),
        };

        /// <summary>
        /// Produces the IFD tags. Make, Model and Software here are the IDs that MetadataInfo fills
        /// from other metadata when these parsers return nothing.
        /// </summary>
        private static readonly XmpMetadataParserBase[] IfdParsers =
        {
            new MetadataParserForSingleNumericValue("Make", 271, MetadataTag.DataType.String, TiffNamespace),
            new MetadataParserForSingleNumericValue("Model", 272, MetadataTag.DataType.String, TiffNamespace),
            new MetadataParserForSingleNumericValue("Orientation", 274, MetadataTag.DataType.Short, TiffNamespace),
            new MetadataParserForSingleNumericValue("XResolution", 282, MetadataTag.DataType.Rational, TiffNamespace),
            new MetadataParserForSingleNumericValue("YResolution", 283, MetadataTag.DataType.Rational, TiffNamespace),
            new MetadataParserForSingleNumericValue("ResolutionUnit", 296, MetadataTag.DataType.Short, TiffNamespace),
            new MetadataParserForSingleNumericValue("Software", 305, MetadataTag.DataType.String, TiffNamespace),
            new MetadataParserForDateAndTime("ModifyDate", 306, MetadataTag.DataType.String, XmpNamespace),
        };

        /// <summary>
        /// An empty packet gives empty lists.
        /// </summary>
        public static void RetrieveExifMetadata(string argXmp, out List<MetadataTag> argExifTags, out List<MetadataTag> argIfdTags)
        {
            // Both lists are created before the blank check, so the out values are never null.
            argExifTags = new List<MetadataTag>();
            argIfdTags = new List<MetadataTag>();
            if (string.IsNullOrWhiteSpace(argXmp))
            {
                return;
            }

            // One reader serves every parser. All EXIF parsers run before the IFD ones, and each
            // adds zero, one or two tags.
            var reader = new ModelCoreWrapper.SimpleXMPReader(argXmp);
            foreach (var parser in ExifParsers)
            {
                argExifTags.AddRange(parser.ReadAndParseTags(reader));
            }
            foreach (var parser in IfdParsers)
            {
                argIfdTags.AddRange(parser.ReadAndParseTags(reader));
            }
        }
    }
}
