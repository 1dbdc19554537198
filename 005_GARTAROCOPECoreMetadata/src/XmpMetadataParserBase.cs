/*
 * Base for parsers that each turn one XMP property into MetadataTag objects. A subclass is built
 * with the property name, its XMP namespace, the EXIF tag ID to emit, the value type and the value
 * count. ReadAndParseTags reads the property from a SimpleXMPReader and returns the resulting
 * tags. The shared helper SetExifTagValues parses text values into a tag according to the tag's
 * type.
 */
using GARTARO.ResharperAnnotations;

using System;

namespace GARTARO.COPE.Core.Metadata
{
    internal abstract class XmpMetadataParserBase
    {
        /// <summary>
        /// These readonly fields hold the constructor arguments: Tag is the XMP property name
        /// looked up in Namespace, while ExifTagId, DataType and Count shape the tag that is
        /// created.
        /// </summary>
        public readonly string Tag;
        public readonly uint ExifTagId;
        public readonly MetadataTag.DataType DataType;
        public readonly int Count;
        public readonly string Namespace;

        protected XmpMetadataParserBase(string argTag, uint argExifTagId,
            MetadataTag.DataType argDataType, int argCount, string argNamespace)
        {
            Tag = argTag;
            ExifTagId = argExifTagId;
            DataType = argDataType;
            Count = argCount;
            Namespace = argNamespace;
        }

        /// <summary>
        /// Returns an array that is empty when the property is absent or cannot be parsed; some
        /// subclasses return more than one tag.
        /// </summary>
        [NotNull]
        public abstract MetadataTag[] ReadAndParseTags([NotNull] ModelCoreWrapper.SimpleXMPReader argXmpReader);

        /// <summary>
        /// Fills argOutputTag with one entry per string. There are two kinds of failure: a count
        /// mismatch, or an empty value for a non-string type, throws ArgumentException; text that
        /// does not parse makes it return false, possibly after earlier entries were already
        /// written. The ref parameter is never reassigned.
        /// </summary>
        protected static bool SetExifTagValues(ref MetadataTag argOutputTag, MetadataTag.DataType argType,
            params string[] argValues)
        {
            if (argOutputTag.Count != argValues.Length)
            {
                throw new ArgumentException("Values and Tag must have the same count");
            }

            for (int i = 0; i < argValues.Length; i++)
            {
                var valueAsString = argValues[i];
                // String entries may be empty or null and are stored as given.
                if (string.IsNullOrEmpty(valueAsString) && argType != MetadataTag.DataType.String)
                {
                    throw new ArgumentException("Empty value given");
                }

                switch (argType)
                {
                    case MetadataTag.DataType.String:
                        argOutputTag.SetValue(valueAsString, i);
                        break;
                    case MetadataTag.DataType.Byte:
                        if (byte.TryParse(valueAsString, out var b))
                        {
                            argOutputTag.SetValue(b, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    // Long is parsed as uint and SLong as int, matching the SetValue overloads
                    // that each case calls.
                    case MetadataTag.DataType.Long:
                        if (uint.TryParse(valueAsString, out var l))
                        {
                            argOutputTag.SetValue(l, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    case MetadataTag.DataType.SLong:
                        if (int.TryParse(valueAsString, out var sl))
                        {
                            argOutputTag.SetValue(sl, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    case MetadataTag.DataType.Short:
                        if (ushort.TryParse(valueAsString, out var sh))
                        {
                            argOutputTag.SetValue(sh, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    // Rational text must be two unsigned integers around a single '/'. For
                    // example, "1/250" becomes numerator 1 and denominator 250, while "0.004" or
                    // "1/2/3" returns false.
                    case MetadataTag.DataType.Rational:
                        var valueAsStrings = valueAsString?.Split('/') ?? new string[0];

                        if (valueAsStrings.Length == 2 &&
                            uint.TryParse(valueAsStrings[0], out var ra) &&
                            uint.TryParse(valueAsStrings[1], out var rb))
                        {
                            argOutputTag.SetValue(ra, rb, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    case MetadataTag.DataType.SRational:
                        valueAsStrings = valueAsString?.Split('/') ?? new string[0];

                        if (valueAsStrings.Length == 2 &&
                            int.TryParse(valueAsStrings[0], out var sra) &&
                            int.TryParse(valueAsStrings[1], out var srb))
                        {
                            argOutputTag.SetValue(sra, srb, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    // Undefined uses the same parse as Byte: one decimal number from 0 to 255 per
                    // entry.
                    case MetadataTag.DataType.Undefined:
                        if (byte.TryParse(valueAsString, out var u))
                        {
                            argOutputTag.SetValue(u, i);
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    // A DataType value outside the named members returns false.
                    default:
                        return false;
                }
            }

            return true;
        }
    }
}
