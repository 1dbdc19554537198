using System;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ALLATO.Framework.Drawing
{
    /// <summary>
    /// Represents a font that can be serialized with the default .NET serializer.
    /// </summary>
    /// <remarks>
    /// This class exists because <see cref="Font"/> is not serializable.
    /// </remarks>
    [Serializable]
    public class SerializableFont : IXmlSerializable
    {
        // Perfect round-trip between serializer and deserializer necessary to avoid data corruption!
        // Hence native .NET Framework deserializer / serializer of System.Drawing.Font being used

        private string mFontDescription;
        [NonSerialized, XmlIgnore] private Font mCachedFont;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableFont"/> without a description, so that <see cref="Font"/> falls back to the system default font.
        /// </summary>
        public SerializableFont() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableFont"/> with the <see cref="Font"/> mapped to the given font description format, such as Segoe UI Semibold, 9.0pt.
        /// </summary>
        public SerializableFont(string fontDescription)
        {
            // A blank description leaves the field null, so the Font getter falls back to the
            // system default font.
            if (!string.IsNullOrWhiteSpace(fontDescription))
            {
                FontDescription = fontDescription;
            }
        }

        public SerializableFont(Font font)
        {
            Font = font;
        }

        public string FontDescription
        {
            get { return mFontDescription; }
            set
            {
                // Any change of description clears the cached Font so the next read parses the new
                // text.
                mCachedFont = null;
                mFontDescription = value;
            }
        }
        
        public static Font FontFromDescription(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                return null;
            }
            try
            {
                // Parsing uses the invariant culture so descriptions written on one locale read
                // back the same on another.
                return new FontConverter().ConvertFromInvariantString(description) as Font;
            }
            catch (Exception)
            {
            }
            // A blank description returns null, but one that cannot be parsed returns the default
            // font instead.
            return SystemFonts.DefaultFont;
        }

        [XmlIgnore]
        public Font Font
        {
            // The cache is filled on first read. A missing or unparsable description falls back to
            // SystemFonts.DefaultFont, so this never returns null.
            get { return mCachedFont = mCachedFont ?? FontFromDescription(FontDescription) ?? SystemFonts.DefaultFont; }
            private set
            {
                mCachedFont = value;
                // Setting FontDescription clears the cache, so the next read parses the new
                // invariant description again instead of returning the font just set.
                FontDescription = new FontConverter().ConvertToInvariantString(Font);
            }
        }
        
        public override string ToString()
        {
            Font font = Font;
            return (font != null && !string.IsNullOrEmpty(font.Name)) ? $"{font.Name} ({font.SizeInPoints} pts)" : base.ToString();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The description is the element's whole text content. ReadEndElement then consumes
            // the closing tag, as IXmlSerializable requires.
            FontDescription = reader.ReadString();
            reader.ReadEndElement();
            // A blank or unparsable description still yields a usable Font, because the getter
            // falls back to the default.
            mCachedFont = FontFromDescription(FontDescription);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(FontDescription);
        }
    }
}
