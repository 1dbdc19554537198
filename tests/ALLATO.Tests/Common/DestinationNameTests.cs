/*
 * Builds destination names from tokens, from their text template, from their serialized form and
 * from legacy XML, and checks the strings they produce for fixed naming data. Data supplies the
 * folder name "Folder", the job name "Job:A", an image date and the given counter value. One test
 * wraps a name in an object written by XmlSerializer to check that reading the name leaves the
 * member after it intact.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ALLATO.Common.DestinationNaming;
using DestinationNameLegacySerialization = ALLATO.Common.DestinationNaming.Legacy.DestinationNameLegacySerialization;
using Xunit;

namespace ALLATO.Tests.Common
{
    public class DestinationNameTests
    {
        private static NameGenerationData Data(int argCounter)
        {
            var metadata = new NamingMetadataContainer<NameTokenType, string>();
            var dates = new NamingMetadataContainer<NameTokenDateTimeOrigin, DateTime?>();
            dates.Add(NameTokenDateTimeOrigin.Image, new DateTime(2014, 3, 9, 16, 12, 22));
            return new NameGenerationData("Folder", argCounter, metadata, dates, "Job:A", "Recipe", "JPEG", "Session");
        }

        [Fact]
        public void NameSurvivesSerializationAndTemplateAndFillsItsTokens()
        {
            var name = new DestinationName(
                new NameToken(NameTokenType.JobName), new NameTokenUserString("_"), new NameTokenCounter(4),
                new NameTokenUserString(" "), new NameTokenDateTime(NameTokenDateTime.DateTimeFormat.YearLong, NameTokenDateTimeOrigin.Image));

            var read = DestinationName.Deserialize(name.Serialize());
            var fromTemplate = new DestinationName(read.TokenNameRepresentation);

            Assert.True(read.HasCounter);
            Assert.Equal(name.TokenNameRepresentation, fromTemplate.TokenNameRepresentation);
            // Trace: the colon in "Job:A" becomes "-" under filename validation, the four-digit
            // counter pads 7 to "0007", and the long-year token gives the year of the image date.
            Assert.Equal("Job-A_0007 2014", fromTemplate.RetrieveString(Data(7), InputValidation.Filename));
        }

        [Fact]
        public void LegacyNameIsReadIntoTokens()
        {
            const string legacy = "<DestinationName><Name>Old</Name><Tokens>"
                + "<NamingFolderName /><NamingString><CustomString>-</CustomString></NamingString>"
                + "<NamingCounter><Digits>2</Digits></NamingCounter>"
                + "<NamingDateTime><Format><DateTimeFormat>ImageMonthDigitsLong</DateTimeFormat></Format></NamingDateTime>"
                + "</Tokens></DestinationName>";

            var name = DestinationName.Deserialize(legacy);

            // Trace: the folder name "Folder", then the custom "-", then the two-digit counter
            // turning 5 into "05", then the month of the image date as two digits.
            Assert.Equal("Folder-0503", name.RetrieveString(Data(5), InputValidation.None));
        }

        /// <summary>
        /// DestinationName sits before After here, so reading the name must not consume the After
        /// element that follows it.
        /// </summary>
        public class Holder
        {
            public DestinationName DestinationName;
            public string After;
        }

        [Fact]
        public void NameHeldByASavedObjectKeepsItsCounterAndTheMemberAfterIt()
        {
            var serializer = new XmlSerializer(typeof(Holder));
            var text = new StringWriter();
            serializer.Serialize(text, new Holder { DestinationName = new DestinationName(new NameTokenCounter(3)), After = "next" });

            var read = (Holder)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.True(read.DestinationName.HasCounter);
            // Getting "next" back shows the name's reading stopped at the end of its own element.
            Assert.Equal("next", read.After);
        }

        [Fact]
        public void IndentedLegacyNameWithACounterIsRead()
        {
            // The newlines and spaces between elements check that whitespace nodes do not keep the
            // legacy reader from finding the counter.
            const string legacy = "<DestinationName>\n <Tokens>\n  <NamingCounter>\n   <Digits>3</Digits>\n  </NamingCounter>\n </Tokens>\n</DestinationName>";

            Assert.True(DestinationNameLegacySerialization.DeserializeLegacy(XmlReader.Create(new StringReader(legacy)), out var name, out _));
            // Three digits pad the counter value 5 to "005".
            Assert.Equal("005", name.RetrieveString(Data(5), InputValidation.None));
        }
    }
}
