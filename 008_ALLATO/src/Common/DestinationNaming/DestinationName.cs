/*
 * Holds an ordered sequence of name tokens that together build a destination name, and converts it
 * between a bracketed token string, generated text and XML. A tokenized string is split, and each
 * piece is mapped to a token through StringToken. RetrieveString joins each token's output for the
 * given NameGenerationData and then replaces illegal characters. WriteXml emits a TokenName
 * element with a Version attribute and one Token element per non-null token, plus child elements
 * for date-time, user-string and counter tokens. Deserialize reads that format back and hands
 * DestinationName, Name or Tokens roots to the legacy reader instead. mHasCounter must be
 * recomputed whenever mTokens is replaced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ALLATO.Common.DestinationNaming.Legacy;
using ALLATO.Common.StringToken;
using ALLATO.Framework;

namespace ALLATO.Common.DestinationNaming
{
    public class DestinationName : IXmlSerializable
    {
        /// <summary>
        /// This is computed at construction and again when ReadXml replaces mTokens.
        /// </summary>
        private bool mHasCounter;
        /// <summary>
        /// Element and attribute names shared by the writer and the reader; renaming one means XML
        /// written with the old name is no longer recognised.
        /// </summary>
        private const string ElementDestinationName = "DestinationName";
        private const string ElementTokens = "TokenName";
        private const string ElementToken = "Token";
        private const string AttributeTokenType = "Type";
        private const string AttributeTokensVersion = "Version";
        private const string ElementCustomStringValue = "Value";
        private const string ElementCounterDigits = "DigitsCount";
        private const string ElementDateTimeValueOrigin = "ValueOrigin";
        private const string ElementDateTimeFormat = "Format";
        /// <summary>
        /// Written as the Version attribute on every TokenName element; a higher version found on
        /// read only logs a warning, and reading continues.
        /// </summary>
        private const short SupportedTokensSerializationVersion = 2;// date, counter + custom string

        /// <summary>
        /// Token order is output order: RetrieveString, TokenNameRepresentation and WriteXml all
        /// walk this array front to back.
        /// </summary>
        private NameTokenBase[] mTokens;
        public IEnumerable<NameTokenBase> Tokens
        {
            get { return mTokens; }
        }

        /// <summary>
        /// Leaves mTokens null, so an instance made this way has tokens only after ReadXml runs.
        /// </summary>
        private DestinationName()
        {
        }

        /// <summary>
        /// Parses the bracketed string first and passes the resulting array to the token
        /// constructor; allowedTokens goes to StringToken.GetToken for each piece.
        /// </summary>
        public DestinationName(string tokenizedValue, IEnumerable<string> allowedTokens = null) 
            : this(ParseString(tokenizedValue , allowedTokens))
        {
        }
        /// <summary>
        /// ToArray copies the array, so later changes to the caller's array do not reach mTokens,
        /// though the token objects are shared. HasCounter is fixed here from whether any token is
        /// a NameTokenCounter.
        /// </summary>
        public DestinationName(params NameTokenBase[] tokens)
        {
            mTokens = tokens.ToArray();
            mHasCounter = mTokens.Any(t => t is NameTokenCounter);
        }

        public bool HasCounter
        {
            get { return mHasCounter; }
        }

        /// <summary>
        /// Starts from an empty string and appends each token's text in order, so tokens yielding
        /// "Job" and "_0007" give "Job_0007". A result that is empty or only whitespace is returned
        /// as is, without the illegal-character replacement.
        /// </summary>
        public string RetrieveString(NameGenerationData data, InputValidation argInputValidation)
        {
            string retVal = Tokens.Aggregate(string.Empty, (current, name) => current + name.RetrieveString(data));
            if (string.IsNullOrWhiteSpace(retVal))
                return retVal;
            return retVal.ReplaceIllegalCharacters(argInputValidation);
        }

        /// <summary>
        /// Each piece from SplitToTokens becomes exactly one token, so the array length equals the
        /// piece count.
        /// </summary>
        private static NameTokenBase[] ParseString(string str, IEnumerable<string> allowedTokens)
        {
            return StringToken.StringToken
                    .SplitToTokens(str)
                    .Select(token => StringToken.StringToken.GetToken(token, allowedTokens))
                    .ToArray();
        }

        /// <summary>
        /// Joins each token's StringToken; tokens built without a string token add nothing, because
        /// NameTokenBase stores an empty string for them.
        /// </summary>
        public string TokenNameRepresentation
        {
            get { return string.Join(string.Empty, Tokens.Select(x => x.StringToken).ToArray()); }
        }

        #region Serialization

        /// <summary>
        /// Returns null for empty or whitespace input, for a first element with an unrecognised
        /// name, and for any exception. Only the first element decides the path: TokenName is read
        /// in this pass, while DestinationName, Name or Tokens trigger a second pass over the same
        /// input with the legacy reader, whose result replaces retVal or becomes null on failure.
        /// </summary>
        public static DestinationName Deserialize(string input)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(input))
                    return null;
                DestinationName retVal = null;
                
                // Set only for the three root names handed to the legacy reader below.
                bool detectedNonLegacyTokens = false;
                // Whitespace nodes are kept in this pass and ignored in the legacy pass below.
                using (var textReader = new StringReader(input))
                using (var reader = XmlReader.Create(textReader, new XmlReaderSettings {IgnoreWhitespace = false}))
                {
                    List<NameTokenBase> tokens = null;
                    // Skips the XML declaration, comments and any other leading nodes until the
                    // first element or the end of input.
                    while (reader.NodeType != XmlNodeType.Element && !reader.EOF)
                        reader.Read();

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case ElementTokens:
                                Deserialize(reader, out tokens);
                                break;
                            case ElementDestinationName:
                            case "Name":
                            case "Tokens":
                                // legacy content is read by the legacy deserializer below
                                detectedNonLegacyTokens = true;
                                break;
                        }
                    }

                    // tokens stays null when the root is not TokenName, so retVal stays null here
                    // unless the legacy pass sets it.
                    if (tokens != null)
                        retVal = new DestinationName(tokens.ToArray());
                }
                if (detectedNonLegacyTokens)
                {
                    using (var textReader = new StringReader(input))
                    using (var reader = XmlReader.Create(textReader, new XmlReaderSettings {IgnoreWhitespace = true}))
                    {
                        string errorStringToken;
                        if (!DestinationNameLegacySerialization.DeserializeLegacy(reader, out retVal, out errorStringToken))
                            retVal = null;
                    }
                }
                return retVal;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a TokenName element into a list; tokens is null only when the reader is not on
        /// that element. On return the reader sits just past the closing or self-closing TokenName.
        /// Token elements that ReadToken rejects are skipped, so a bad token shortens the list
        /// instead of failing the whole name.
        /// </summary>
        private static void Deserialize(XmlReader reader, out List<NameTokenBase> tokens)
        {
            tokens = null;
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != ElementTokens)
                return;

            // NumberStyles.None accepts only plain digits, so a missing or signed Version leaves
            // versionMaybe false and no warning is logged.
            var versionMaybe = int.TryParse(
                reader.GetAttribute(AttributeTokensVersion),
                System.Globalization.NumberStyles.None,
                CultureInfo.InvariantCulture, out var version);
            if (versionMaybe && version > SupportedTokensSerializationVersion)
            {
                Log.LogLine(Log.TraceLevel.Info, Log.TraceTag.Warning, "Warning : Newer version of token naming {0} than supported {1}. There might be some unsupported tokens",
                    version, SupportedTokensSerializationVersion);
            }
            tokens = new List<NameTokenBase>();
            // A self-closing TokenName yields an empty list, and the reader is moved past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            // Nodes other than Token elements are skipped; if input ends before the closing tag,
            // the tokens read so far are kept.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.LocalName == ElementTokens)
                {
                    reader.Read();
                    return;
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                         reader.LocalName == ElementToken)
                {
                    var t = ReadToken(reader);
                    if (t != null)
                        tokens.Add(t);
                }
            }
        }

        /// <summary>
        /// The Type attribute must be a plain non-negative integer defined in NameTokenType, else
        /// null. Date-time, user-string and counter tokens read their children from a subtree
        /// reader; any other type becomes a plain NameToken with no child data. An exception while
        /// reading yields null, so the caller drops only this token.
        /// </summary>
        private static NameTokenBase ReadToken(XmlReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != ElementToken)
                return null;

            int type;
            if (!int.TryParse(reader.GetAttribute(AttributeTokenType), System.Globalization.NumberStyles.None,
                CultureInfo.InvariantCulture, out type))
                return null;
            if (!Enum.IsDefined(typeof(NameTokenType), type))
                return null;
            var tokenType = (NameTokenType)type;
            try
            {
                switch (tokenType)
                {
                    case NameTokenType.DateTime:
                        // The subtree reader starts in the Initial state, and
                        // ValidateSpectialTokenReaderState advances it onto the Token element.
                        return ReadDateTimeTokenData(reader.ReadSubtree());
                    case NameTokenType.UserString:
                        return ReadUserStringTokenData(reader.ReadSubtree());
                    case NameTokenType.Counter:
                        return ReadCounterTokenData(reader.ReadSubtree());
                    default:
                        return new NameToken(tokenType);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Needs both ValueOrigin and Format children, each a plain integer defined in its enum; a
        /// missing child, a non-number or an undefined value gives null. When a child repeats with
        /// valid values, the later one wins.
        /// </summary>
        private static NameTokenDateTime ReadDateTimeTokenData(XmlReader reader)
        {
            if (!ValidateSpectialTokenReaderState(reader))
                return null;

            NameTokenDateTimeOrigin? origin = null;
            NameTokenDateTime.DateTimeFormat? format = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.LocalName == ElementToken)
                    break;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                string elementName = reader.LocalName;
                int val;
                switch (elementName)
                {
                    case ElementDateTimeValueOrigin:
                        if (!int.TryParse(reader.ReadString(), System.Globalization.NumberStyles.None,
                            CultureInfo.InvariantCulture, out val))
                            return null;
                        if (!Enum.IsDefined(typeof(NameTokenDateTimeOrigin), val))
                            return null;
                        origin = (NameTokenDateTimeOrigin)val;
                        break;
                    case ElementDateTimeFormat:
                        if (!int.TryParse(reader.ReadString(), System.Globalization.NumberStyles.None,
                            CultureInfo.InvariantCulture, out val))
                            return null;
                        if (!Enum.IsDefined(typeof(NameTokenDateTime.DateTimeFormat), val))
                            return null;
                        format = (NameTokenDateTime.DateTimeFormat)val;
                        break;
                }
            }

            if (!format.HasValue)
                return null;
            if (!origin.HasValue)
                return null;

            return new NameTokenDateTime(format.Value, origin.Value);
        }

        /// <summary>
        /// Keeps the last DigitsCount child that parses as a plain integer; children that fail to
        /// parse are ignored instead of rejecting the token. With no valid DigitsCount the result
        /// is null.
        /// </summary>
        private static NameTokenCounter ReadCounterTokenData(XmlReader reader)
        {
            if (!ValidateSpectialTokenReaderState(reader))
                return null;

            int? counterDigits = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.LocalName == ElementToken)
                    break;
                int digits;
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName == ElementCounterDigits &&
                    int.TryParse(reader.ReadString(), System.Globalization.NumberStyles.None, CultureInfo.InvariantCulture,
                        out digits))
                    counterDigits = digits;
            }
            if (!counterDigits.HasValue)
                return null;

            return new NameTokenCounter(counterDigits.Value);
        }

        /// <summary>
        /// The token counts as valid once any Value child is seen, even an empty one, so an empty
        /// Value gives an empty custom string; the last Value wins. With no Value child the result
        /// is null.
        /// </summary>
        private static NameTokenUserString ReadUserStringTokenData(XmlReader reader)
        {
            if (!ValidateSpectialTokenReaderState(reader))
                return null;

            string customStringValue = null;
            bool valid = false;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.LocalName == ElementToken)
                    break;
                if (reader.NodeType != XmlNodeType.Element ||
                    reader.LocalName != ElementCustomStringValue)
                    continue;
                valid = true;
                customStringValue = reader.ReadString();
            }
            if (!valid)
                return null;
            return new NameTokenUserString(customStringValue);
        }

        /// <summary>
        /// A subtree reader starts before its first node, so one Read moves it onto the Token
        /// element. An empty Token element is refused, because these three token types need child
        /// data.
        /// </summary>
        private static bool ValidateSpectialTokenReaderState(XmlReader reader)
        {
            if (reader.ReadState == ReadState.Initial)
                reader.Read();

            if (reader.NodeType != XmlNodeType.Element ||
                reader.LocalName != ElementToken)
                return false;
            if (reader.IsEmptyElement)
                return false;
            return true;
        }

        /// <summary>
        /// The string begins with the TokenName element, which is what Deserialize looks for first.
        /// The inner using disposes the writer, flushing it before the text is taken from
        /// stringWriter.
        /// </summary>
        public string Serialize()
        {
            using (var stringWriter = new StringWriter())
            {
                using (var writer = new XmlTextWriter(stringWriter))
                {
                    WriteXml(writer);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Writes the child elements that the matching Read...Data method expects; other token
        /// types get no children. A token whose Type does not match its class is logged and left
        /// with no children, and its empty Token element is then refused when read back.
        /// </summary>
        private static void WriteAdditionalData(NameTokenBase item, XmlWriter writer)
        {
            switch (item.Type)
            {
                case NameTokenType.DateTime:
                    var tDate = item as NameTokenDateTime;
                    if (tDate == null)
                    {
                        Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Unspecified,
                            "Item could not be cast to type NameTokenDateTime.");
                        return;
                    }

                    writer.WriteStartElement(ElementDateTimeValueOrigin);
                    writer.WriteString(
                        ((int)tDate.DateTimeOrigin).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    writer.WriteStartElement(ElementDateTimeFormat);
                    writer.WriteString(((int)tDate.Format).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    break;

                case NameTokenType.UserString:
                    var tStr = item as NameTokenUserString;
                    if (tStr == null)
                    {
                        Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Unspecified,
                            "Item could not be cast to type NameTokenUserString.");
                        return;
                    }
                    writer.WriteStartElement(ElementCustomStringValue);
                    // A null custom string is written as an empty Value element, so the reader
                    // still finds a Value child and accepts the token.
                    writer.WriteString(tStr.CustomString ?? string.Empty);
                    writer.WriteEndElement();
                    break;
                case NameTokenType.Counter:
                    var tCounter = item as NameTokenCounter;
                    if (tCounter == null)
                    {
                        Log.LogLineAndDebugFail(Log.TraceLevel.Error, Log.TraceTag.Unspecified,
                            "Item could not be cast to type NameTokenCounter.");
                        return;
                    }
                    writer.WriteStartElement(ElementCounterDigits);
                    writer.WriteString(tCounter.Digits.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    break;
            }
        }

        // not supported
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Accepts a bare TokenName element or one wrapped in DestinationName. After Deserialize
        /// the reader is past TokenName; MoveToContent skips whitespace so that the wrapper's end
        /// tag can be consumed.
        /// </summary>
        public void ReadXml(XmlReader argReader)
        {
            bool wrapped = argReader.LocalName == ElementDestinationName;
            if (wrapped)
                argReader.Read(); // skip destination naming element

            List<NameTokenBase> tokens;
            Deserialize(argReader, out tokens);
            mTokens = tokens.ToArray();
            // Recomputed because mTokens was just replaced; otherwise HasCounter would describe
            // the old tokens.
            mHasCounter = mTokens.Any(t => t is NameTokenCounter);
            if (wrapped)
            {
                argReader.MoveToContent();
                if (argReader.NodeType == XmlNodeType.EndElement && argReader.LocalName == ElementDestinationName)
                    argReader.ReadEndElement();
            }
        }

        /// <summary>
        /// Produces a TokenName element with Version 2 and one Token per non-null token, whose Type
        /// attribute holds the enum's integer value.
        /// </summary>
        public void WriteXml(XmlWriter argWriter)
        {
            argWriter.WriteStartElement(ElementTokens);
            argWriter.WriteAttributeString(AttributeTokensVersion,
                SupportedTokensSerializationVersion.ToString(CultureInfo.InvariantCulture));

            foreach (var item in Tokens.Where(item => item != null))
            {
                argWriter.WriteStartElement(ElementToken);
                argWriter.WriteAttributeString(AttributeTokenType,
                    ((int) item.Type).ToString(CultureInfo.InvariantCulture));
                if (item.Type == NameTokenType.UserString)
                {
                    // xml:space="preserve" tells XML readers to keep the spacing inside the user
                    // string's value.
                    argWriter.WriteAttributeString("xml", "space", null, "preserve");
                }
                WriteAdditionalData(item, argWriter);
                argWriter.WriteEndElement();
            }
            argWriter.WriteEndElement();
        }

        #endregion
    }
}
