using System.Reflection;
using ALLATO.Common.OpenCore;
using Xunit;

namespace ALLATO.Tests.Editing;

public class ColorCorrectionParserTests
{
    // The parser is internal to the core; it is reached as the core reaches it, by its name.
    private static bool Parse(string text, List<string> errors, out ColorCorrection[][] lists)
    {
        Type parser = typeof(ALLATO.Core.StylesSupport.StyleSetter).Assembly.GetType("ALLATO.Core.ColorCorrections.ColorCorrectionParser", true);
        MethodInfo parse = parser.GetMethod("ParseFromStringAll", BindingFlags.Static | BindingFlags.NonPublic);
        object[] args = { text, new Action<string>(errors.Add), null, null, null, null };
        bool ok = (bool)parse.Invoke(null, args);
        lists = args.Skip(2).Select(l => ((IEnumerable<ColorCorrection>)l).ToArray()).ToArray();
        return ok;
    }

    [Fact]
    public void CorrectionsAreSortedByTypeAndOneBadEntryDropsThemAll()
    {
        var basic = new ColorCorrection(ColorCorrection.CorrectionType.Basic);
        var advanced = new ColorCorrection(ColorCorrection.CorrectionType.Adv);
        var skin = new ColorCorrection(ColorCorrection.CorrectionType.Skin);
        string text = advanced.Serialize() + basic.Serialize() + skin.Serialize() + advanced.Serialize();
        var errors = new List<string>();

        Assert.True(Parse(text, errors, out var lists));
        Assert.Equal(new[] { 1, 2, 1, 0 }, lists.Select(l => l.Length));
        Assert.Equal(ColorCorrection.CorrectionType.Basic, lists[0][0].Type);
        Assert.Equal(ColorCorrection.CorrectionType.Skin, lists[2][0].Type);
        Assert.Empty(errors);

        // An entry of an unknown pie type (7) makes the whole string fail, with one error and no lists.
        string bad = string.Join(",", skin.Serialize().TrimEnd(';').Split(',').Select((f, i) => i == 2 ? "7" : f)) + ";";
        Assert.False(Parse(basic.Serialize() + bad, errors, out lists));
        Assert.All(lists, Assert.Empty);
        Assert.Single(errors);

        // Nothing to parse is no error.
        Assert.True(Parse(";", errors, out lists));
        Assert.All(lists, Assert.Empty);
    }
}
