/*
 * Adapts the legacy destination-name XML to XML serialization. ReadXml hands the reader to
 * DestinationNameLegacySerialization.DeserializeLegacy and keeps the name and destination name it
 * returns. WriteXml writes nothing, so instances are only ever read.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ALLATO.Common.DestinationNaming.Legacy
{
    // For de-serialization only
    public class DestinationName : IXmlSerializable
    {
        public string LegacyItemName { get; private set; }

        public Common.DestinationNaming.DestinationName DeserializedDestinationName { get; private set; }

        public bool IsValid { get; private set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Common.DestinationNaming.DestinationName destinationName;
            string name;
            if (DestinationNameLegacySerialization.DeserializeLegacy(reader, out destinationName, out name))
            {
                LegacyItemName = name;
                DeserializedDestinationName = destinationName;
                IsValid = true;
            }
            else
            {
                // On failure LegacyItemName and DeserializedDestinationName keep whatever they
                // held before, so IsValid must be checked before they are used.
                IsValid = false;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Nothing to be done here.
        }
    }
}
