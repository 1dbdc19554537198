/*
 * Checks NextCaptureManager, which holds the settings for the next capture: keywords kept as
 * strings and rebuilt as a hierarchy, metadata taken over from a source property set, and a stack
 * of styles changed by the set actions of StyleSetter.
 */
using System;
using System.IO;
using System.Linq;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core;
using ALLATO.Core.Capture;
using ALLATO.Core.Keyword;
using ALLATO.Core.StylesSupport;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Import
{
    public class NextCaptureTests
    {
        [Fact]
        public void NextCaptureKeepsItsKeywordsAndTakesOnlyTheCaptureMetadataOfASource()
        {
            var nextCapture = new NextCaptureManager(new VariantSettings(), null);

            // Commas separate keywords and a bar separates parent from child, so the string gives
            // "Studio" and "Clients|Summer", stored as written.
            nextCapture.SetKeywords(KeywordHelpers.GetKeywordHierarchyFromString("Studio,Clients|Summer").ToList());
            Assert.Equal(new[] { "Studio", "Clients|Summer" }, nextCapture.GetValue<System.Collections.Generic.List<string>>("Keywords"));
            var keywords = nextCapture.GetKeywords();
            // GetKeywords returns the leaf keywords only; Clients appears as the parent of Summer,
            // not as an entry of its own.
            Assert.Equal(new[] { "Studio", "Summer" }, keywords.Select(k => k.Value).OrderBy(v => v));
            Assert.Equal("Clients", keywords.Single(k => k.Value == "Summer").Parent.Value);

            // The program's colour profile library, as the host sets it at start (here an empty one).
            string empty = Path.Combine(Path.GetTempPath(), "nextcapture-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            EnvironmentCommon.Default.Initialize(new ColorProfileLibrary(empty, empty, empty));
            // The folder is still empty, so a plain delete removes it straight away.
            Directory.Delete(empty);

            var source = new PropertySet();
            source.SetValue("Rating", 4);
            source.SetValue("IptcStatusTitle", "Spring collection");
            source.SetValue("Exposure", 1.5f);
            nextCapture.ApplyMetadataFromSource(source);

            Assert.Equal(4, nextCapture.GetValue<int>("Rating"));
            Assert.Equal("Spring collection", nextCapture.GetValue<string>("IptcStatusTitle"));
            // Exposure is an adjustment, not capture metadata, so it is not among the keys set in
            // the metadata.
            Assert.DoesNotContain("Exposure", nextCapture.GetMetadata().GetSetKeys());
        }

        [Fact]
        public void NextCaptureReplacesOnlyTheStylesOfTheNewStylesFile()
        {
            var nextCapture = new NextCaptureManager(new VariantSettings(), null);
            string dir = Path.GetTempPath();
            // A style's name is its file name without the .costyle extension, as the assertions
            // show.
            IStyle Style(string argFile) => new StyleInLibrary(new McVariantLayer(), Path.Combine(dir, argFile), StyleOrigins.UserStyleFolderFromCO5, new string[0]);
            // Names in stack order, bottom first, so the last name is the top.
            string[] Stack() => nextCapture.GetStyles().Select(s => s.StyleName).ToArray();

            // AddToStack accepts the same file twice, so two Warm styles sit in the stack.
            foreach (var file in new[] { "Warm.costyle", "Punch.costyle", "Warm.costyle" })
                nextCapture.HandleSetStyleAction(StyleSetter.SetAction.AddToStack, Style(file), false);

            // The top is Warm: a newer Warm takes its place, the rest stay.
            nextCapture.HandleSetStyleAction(StyleSetter.SetAction.ReplaceTopIfSameType, Style("Warm.costyle"), false);
            Assert.Equal(new[] { "Warm", "Punch", "Warm" }, Stack());
            // The top is not Matte: Matte goes on the stack.
            nextCapture.HandleSetStyleAction(StyleSetter.SetAction.ReplaceTopIfSameType, Style("Matte.costyle"), false);
            Assert.Equal(new[] { "Warm", "Punch", "Warm", "Matte" }, Stack());
            // Every Warm comes off before the new one goes on.
            nextCapture.HandleSetStyleAction(StyleSetter.SetAction.ReplaceAllOfSameType, Style("Warm.costyle"), false);
            Assert.Equal(new[] { "Punch", "Matte", "Warm" }, Stack());
        }
    }
}
