using System;
using System.IO;
using ALLATO.Core;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Core
{
    public class VariantSettingsFileTests
    {
        /// <summary>
        /// A session's variants are read back from their image's settings file: they keep their id
        /// and their list-valued metadata (keywords, IPTC lists), which the settings file holds
        /// through the variant layer.
        /// </summary>
        [Fact]
        public void SettingsFileKeepsTheVariantsIdAndKeywords()
        {
            // A GUID in the folder name keeps each run's files apart.
            string directory = Path.Combine(Path.GetTempPath(), "allato-variant-id-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string file = Path.Combine(directory, "photo.jpg");
                File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });

                var image = Image.CreateTemporary(file, null);
                image.LoadSettings();
                var variant = (Variant)image.CreateCoreVariant(CoProcessingEngine.engine9);
                variant.AddKeyword("beach");
                variant.AddKeyword("family|kids");
                variant.AddIptcSubjectCode("01000000");
                variant.AddGettyPersonality("Jane Doe");
                variant.IptcCopyrightNotice = "Studio";
                // The reopened image below can only see what this call has written.
                ImagePersistency.WriteToFile(image, "test");

                var reopened = Image.CreateTemporary(file, null);
                reopened.LoadSettings();
                var read = (Variant)Assert.Single(reopened.CoreVariants);
                Assert.Equal(variant.UUID, read.UUID);
                // A keyword containing a pipe comes back as one entry, in the order it was added.
                Assert.Equal(new[] { "beach", "family|kids" }, read.Keywords);
                Assert.Equal(new[] { "01000000" }, read.IptcSubjectCode);
                Assert.Equal(new[] { "Jane Doe" }, read.IptcGettyPersonality);
                // An IPTC list that was never set reads back as empty, not null, since
                // Assert.Empty needs a collection.
                Assert.Empty(read.IptcImageScene);
                Assert.Equal("Studio", read.IptcCopyrightNotice);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
