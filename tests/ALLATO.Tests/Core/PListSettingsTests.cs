/*
 * Round-trips guide settings through XmlSerializer. A guide is expected to be written as key/value
 * E elements and read back with its coordinate, unit and anchor unchanged. An empty guide element
 * inside a list must not stop the reader from taking the next one.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ALLATO.Core.Guides;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class PListSettingsTests
    {
        [Fact]
        public void GuideIsWrittenAsKeyValueElementsAndReadBack()
        {
            var guide = new GuideData(GuideUnit.Pixels, GuideAnchor.Right) { Coordinate = 12.5f };
            var serializer = new XmlSerializer(typeof(GuideData));

            var text = new StringWriter();
            serializer.Serialize(text, guide);
            Assert.Contains("<E K=\"coordinate\" V=\"12.5\" />", text.ToString());
            // The unit is written as its numeric value, not as its enum name.
            Assert.Contains("<E K=\"unit\" V=\"4\" />", text.ToString());

            var read = (GuideData)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(12.5f, read.Coordinate);
            Assert.Equal(GuideUnit.Pixels, read.Unit);
            Assert.Equal(GuideAnchor.Right, read.RelativeTo);
        }

        /// <summary>
        /// A wrapper that lets XmlSerializer read several GD elements into one list, so an empty GD
        /// can be followed by a filled one.
        /// </summary>
        public class GuideList
        {
            [XmlElement("GD")]
            public List<GuideData> Guides { get; set; } = new List<GuideData>();
        }

        [Fact]
        public void AnEmptyGuideElementLeavesTheNextGuideToBeRead()
        {
            var xml = "<GuideList><GD /><GD><E K=\"coordinate\" V=\"12.5\" /></GD></GuideList>";

            var read = (GuideList)new XmlSerializer(typeof(GuideList)).Deserialize(new StringReader(xml));

            // A count of two shows the empty GD was read as an entry. The second entry's
            // coordinate shows that reading resumed at the right element.
            Assert.Equal(2, read.Guides.Count);
            Assert.Equal(12.5f, read.Guides[1].Coordinate);
        }
    }
}
