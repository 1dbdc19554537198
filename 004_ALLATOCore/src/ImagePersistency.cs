using System.Xml;

namespace ALLATO.Core
{
    /// <summary>
    /// Reads and writes the settings of images in their XML form, where each value is an element
    /// &lt;E K="key" V="value"/&gt;. This part holds the element writer that the plist sidecars
    /// (<see cref="Serialization.PListSerializable"/>) share.
    /// </summary>
    public static partial class ImagePersistency
    {
        /// <summary>
        /// Writes one value as &lt;E K="argKey" V="argValue"/&gt;, the form PListSerializable.ReadXml reads.
        /// </summary>
        public static void WriteElement(string argKey, string argValue, XmlWriter argWriter)
        {
            argWriter.WriteStartElement("E");
            argWriter.WriteAttributeString("K", argKey);
            argWriter.WriteAttributeString("V", argValue);
            argWriter.WriteEndElement();
        }
    }
}
