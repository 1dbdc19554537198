/*
 * Reads the older XML layout of a destination name and turns it into a
 * Common.DestinationNaming.DestinationName. DeserializeLegacy walks the shared reader from its
 * current node. It takes the Name text and hands the Tokens element to ReadTokensLegacy, which
 * maps each known child element to a name token in document order. It stops just after the closing
 * DestinationName tag, and each method advances the same reader in place.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ALLATO.Common.DestinationNaming.Legacy
{
    public static class DestinationNameLegacySerialization
    {
        /// <summary>
        /// The three tag names are compared with LocalName, so namespace prefixes on the elements
        /// do not affect matching.
        /// </summary>
        public const string LegacyStartToken = "DestinationName";
        public const string LegacyTokensTag = "Tokens";
        public const string LegacyNameTag = "Name";

        /// <summary>
        /// Returns false with both outputs null when the reader is null or no Tokens element was
        /// seen. A missing Name still succeeds, with an empty name. Example:
        /// &lt;DestinationName&gt;&lt;Name&gt;Job&lt;/Name&gt;&lt;Tokens&gt;&lt;NamingOriginalName/&gt;&lt;/Tokens&gt;&lt;/DestinationName&gt;
        /// yields name "Job" and one OriginalName token.
        /// </summary>
        public static bool DeserializeLegacy(XmlReader argReader, out Common.DestinationNaming.DestinationName argDestinationName,
            out string argName)
        {
            argDestinationName = null;
            argName = null;
            if (argReader == null)
            {
                return false;
            }

            string name = null;
            List<NameTokenBase> tokens = null;
            // A do-while examines the current node before advancing, so a reader already
            // positioned on Name or Tokens does not skip it.
            do
            {
                if (argReader.NodeType == XmlNodeType.Element)
                {
                    switch (argReader.LocalName)
                    {
                        case LegacyNameTag:
                            // ReadString returns the element's text content; an empty Name element
                            // gives an empty string.
                            name = argReader.ReadString();
                            break;
                        case LegacyTokensTag:
                            ReadTokensLegacy(argReader, out tokens);
                            break;
                    }
                }

                // Stopping on the closing DestinationName tag and reading once more leaves the
                // reader just past this object, where an enclosing reader continues. Without this
                // stop the loop would run on to the end of the input.
                if (argReader.NodeType == XmlNodeType.EndElement && argReader.LocalName == LegacyStartToken)
                {
                    argReader.Read();
                    break;
                }
            } while (argReader.Read());

            // Tokens is the only required part. An empty <Tokens/> still gives an empty list and a
            // successful result.
            if (tokens == null)
            {
                return false;
            }

            name = name ?? string.Empty;

            argDestinationName = new Common.DestinationNaming.DestinationName(tokens.ToArray());
            argName = name;

            return true;
        }

        /// <summary>
        /// The list is always created, so the caller can tell a present Tokens element from an
        /// absent one. Child elements with unknown names are passed over and add nothing.
        /// </summary>
        private static void ReadTokensLegacy(XmlReader argReader, out List<NameTokenBase> argTokens)
        {
            argTokens = new List<NameTokenBase>();

            // An empty <Tokens/> has no end tag. Without this return, the loop below would read on
            // through sibling elements until a later Tokens end tag or the end of input.
            if (argReader.NodeType == XmlNodeType.Element && argReader.LocalName == LegacyTokensTag &&
                argReader.IsEmptyElement)
            {
                return;
            }

            // Reads until the matching Tokens end tag and leaves the reader on it;
            // DeserializeLegacy's loop then steps past it.
            while (argReader.Read())
            {
                if (argReader.NodeType == XmlNodeType.EndElement && argReader.LocalName == LegacyTokensTag)
                {
                    break;
                }

                if (argReader.NodeType == XmlNodeType.Element)
                {
                    switch (argReader.LocalName)
                    {
                        case "NamingOriginalName":
                            argTokens.Add(new NameToken(NameTokenType.OriginalName));
                            break;
                        case "NamingCustomName":
                            argTokens.Add(new NameToken(NameTokenType.JobName));
                            break;
                        case "NamingCaptureID":
                            argTokens.Add(new NameToken(NameTokenType.CameraCounter));
                            break;
                        case "NamingCameraSerial":
                            argTokens.Add(new NameToken(NameTokenType.MetadataCameraSerial));
                            break;
                        case "NamingCaptureCustomName":
                            argTokens.Add(new NameToken(NameTokenType.CaptureCustomName));
                            break;
                        case "NamingSubName":
                            argTokens.Add(new NameToken(NameTokenType.SubName));
                            break;
                        case "NamingFolderName":
                            argTokens.Add(new NameToken(NameTokenType.DestinationFolderName));
                            break;
                        case "NamingCounter":
                            // Expects a child element holding a number inside NamingCounter.
                            // ReadStartElement enters the counter, MoveToContent skips whitespace,
                            // and ReadElementContentAsInt reads the child's value, so a
                            // non-integer value throws from the reader.
                            argReader.ReadStartElement();
                            argReader.MoveToContent();
                            argTokens.Add(new NameTokenCounter(argReader.ReadElementContentAsInt()));
                            break;
                        case "NamingString":
                            argReader.ReadStartElement();
                            // The user string comes from a CustomString child; a child with
                            // another name makes ReadElementString throw.
                            argTokens.Add(new NameTokenUserString(argReader.ReadElementString("CustomString")));
                            break;
                        case "NamingDateTime":
                            argReader.ReadStartElement("NamingDateTime");
                            argReader.ReadStartElement("Format");
                            string format = argReader.ReadElementString("DateTimeFormat");
                            // Image dates are stored as the enum name with an "Image" prefix.
                            // "ImageDateFormat2" becomes "DateFormat2" with Image origin, while
                            // "TimeFormat3" keeps Current origin. This layout cannot produce
                            // Import or Export origins.
                            bool value = format.StartsWith("Image");
                            if (value)
                            {
                                format = format.Substring(5);
                            }
                            NameTokenDateTimeOrigin origin = value ? NameTokenDateTimeOrigin.Image : NameTokenDateTimeOrigin.Current;

                            NameTokenDateTime.DateTimeFormat dateTimeFormat;
                            // A format name that does not parse adds no token. Enum.TryParse also
                            // accepts numeric strings, so "12" parses to DateFormat2.
                            if (!Enum.TryParse(format, out dateTimeFormat))
                            {
                                break;
                            }

                            argTokens.Add(new NameTokenDateTime(dateTimeFormat, origin));
                            break;
                        case "NamingMetaData":
                            argReader.ReadStartElement();
                            argReader.ReadStartElement("Type");
                            // Only four metadata kinds are mapped. Any other MetaDataType text
                            // adds no token, but ReadEndElement still closes the Type element.
                            switch (argReader.ReadElementString("MetaDataType"))
                            {
                                case "ISO":
                                    argTokens.Add(new NameToken(NameTokenType.MetadataISO));
                                    break;
                                case "ShutterSpeed":
                                    argTokens.Add(new NameToken(NameTokenType.MetadataShutterSpeed));
                                    break;
                                case "FocalLength":
                                    argTokens.Add(new NameToken(NameTokenType.MetadataFocalLength));
                                    break;
                                case "Aperture":
                                    argTokens.Add(new NameToken(NameTokenType.MetadataAperture));
                                    break;
                            }
                            argReader.ReadEndElement();
                            break;
                    }
                }
            }
        }
    }
}
