using System;
using System.IO;
using System.Linq;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.Capture;
using ALLATO.Core.Keyword;
using ALLATO.ModelEntities;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class NextCaptureTests
    {
        [Fact]
        public void NextCaptureKeepsItsKeywordsAndTakesOnlyTheCaptureMetadataOfASource()
        {
            // The manager is built from default variant settings, with nothing passed as its
            // second argument.
            var nextCapture = new NextCaptureManager(new VariantSettings(), null);

            nextCapture.SetKeywords(KeywordHelpers.GetKeywordHierarchyFromString("Studio,Clients|Summer").ToList());
            // The stored list keeps each keyword path as one string, so "Clients|Summer" is a
            // single entry and not two.
            Assert.Equal(new[] { "Studio", "Clients|Summer" }, nextCapture.GetValue<System.Collections.Generic.List<string>>("Keywords"));
            var keywords = nextCapture.GetKeywords();
            // GetKeywords returns only the leaf keywords. "Clients" appears only as the parent of
            // "Summer". The values are sorted because their order is not part of the rule.
            Assert.Equal(new[] { "Studio", "Summer" }, keywords.Select(k => k.Value).OrderBy(v => v));
            Assert.Equal("Clients", keywords.Single(k => k.Value == "Summer").Parent.Value);

            // The program's colour profile library, as the host sets it at start (here an empty one).
            string empty = Path.Combine(Path.GetTempPath(), "nextcapture-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            EnvironmentCommon.Default.Initialize(new ColorProfileLibrary(empty, empty, empty));
            Directory.Delete(empty);

            var source = new PropertySet();
            source.SetValue("Rating", 4);
            source.SetValue("IptcStatusTitle", "Spring collection");
            source.SetValue("Exposure", 1.5f);
            nextCapture.ApplyMetadataFromSource(source);

            Assert.Equal(4, nextCapture.GetValue<int>("Rating"));
            Assert.Equal("Spring collection", nextCapture.GetValue<string>("IptcStatusTitle"));
            // Only capture metadata crosses over. The assertion checks the set keys, so Exposure
            // must stay unset; a default value would still pass, but a copied one would fail.
            Assert.DoesNotContain("Exposure", nextCapture.GetMetadata().GetSetKeys());
        }
    }
}
