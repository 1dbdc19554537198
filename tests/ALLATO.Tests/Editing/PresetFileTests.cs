/*
 * Checks that PresetBase subclasses survive a round trip through XmlSerializer, with the root
 * element named by the preset's XMLTag, and that PresetDirectory keeps presets in named
 * subfolders.
 */
using System.Xml.Serialization;
using ALLATO.Core.Presets;
using Xunit;

namespace ALLATO.Tests.Editing;

public class PresetFileTests
{
    /// <summary>
    /// A preset with a string, a boolean and a float, so that the written form and the read-back of
    /// each kind can be checked.
    /// </summary>
    public class LookPreset : PresetBase
    {
        public override string XMLTag => "LookPreset";
        public string Look { get; set; }
        public bool Mono { get; set; }
        public float Amount { get; set; }
    }

    public class TaggedPreset : PresetBase
    {
        public override string XMLTag => "TaggedPreset";
        /// <summary>
        /// XmlArray renames the list element to Words; the test below shows the array still reads
        /// back in order.
        /// </summary>
        [XmlArray("Words")]
        public string[] Tags { get; set; }
    }

    [Fact]
    public void AListMarkedAsAnXmlArrayIsReadBack()
    {
        var serializer = new XmlSerializer(typeof(TaggedPreset), new XmlRootAttribute("TaggedPreset"));
        var text = new StringWriter();
        serializer.Serialize(text, new TaggedPreset { Tags = new[] { "warm", "film" } });

        var read = (TaggedPreset)serializer.Deserialize(new StringReader(text.ToString()));
        Assert.Equal(new[] { "warm", "film" }, read.Tags);
    }

    [Fact]
    public void PresetIsWrittenAsAPListAndReadBackWithoutItsFileNameAndFolders()
    {
        var preset = new LookPreset
        {
            UID = Guid.NewGuid(), Look = "Warm film", Mono = true, Amount = 0.75f,
            Filename = "Warm.copreset", RelativeSourceDirectory = new[] { "Film" },
        };
        // The root element takes its name from XMLTag, so one tag names both the written root and
        // the root the reader expects.
        var serializer = new XmlSerializer(typeof(LookPreset), new XmlRootAttribute(preset.XMLTag));
        var text = new StringWriter();
        serializer.Serialize(text, preset);

        // Keys are written lower-case and booleans as 1/0; the file name and folders stay out of the file.
        Assert.Contains("K=\"mono\" V=\"1\"", text.ToString());
        Assert.DoesNotContain("Warm.copreset", text.ToString());

        var read = (LookPreset)serializer.Deserialize(new StringReader(text.ToString()));
        Assert.Equal(preset.UID, read.UID);
        Assert.Equal("Warm film", read.Look);
        Assert.True(read.Mono);
        Assert.Equal(0.75f, read.Amount);
        Assert.Null(read.Filename);

        // Presets are kept in a tree of folders, found by name and made when asked.
        var root = new PresetDirectory<LookPreset>("Looks");
        // With false, GetSubDir only looks and returns null when the folder is absent; with true
        // it creates the folder.
        Assert.Null(root.GetSubDir("Film", false));
        var film = root.GetSubDir("Film", true);
        film.Presets.Add(read);
        Assert.Same(film, root.GetSubDir("Film", false));
        // Lookup is by exact name: "film" does not find "Film".
        Assert.Null(root.GetSubDir("film", false));
        Assert.Same(read, Assert.Single(Assert.Single(root.SubDirs).Presets));
    }
}
