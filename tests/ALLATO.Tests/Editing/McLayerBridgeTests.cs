/*
 * Writes four values of different kinds into variant settings and copies them into an engine
 * layer. Each value is read back both from that layer and from settings rebuilt from it. The test
 * then unsets two values through a wrapper and checks which keys are left.
 */
using System.Drawing;
using ALLATO.Common;
using ALLATO.Core;
using ALLATO.Core.CrossPlatformWrapping;
using GARTARO.ModelCoreWrapper;
using Xunit;

namespace ALLATO.Tests.Editing;

public class McLayerBridgeTests
{
    [Fact]
    public void AVariantsValuesGoThroughTheEngineLayerAndComeBack()
    {
        // As the settings files do: the variant's values are written into a copy of the engine's variant
        // (McVariantLayerWrapper's properties), and a variant read from it takes every key the layer lists.
        var settings = new VariantSettings();
        var icc = new McICCProfile(new byte[] { 1, 2, 3 }, "Input profile", true);
        settings.SetValue("Exposure", 0.5f);
        settings.SetValue("Keywords", new List<string> { "sky", "sea" });
        settings.SetValue("ChromaticAberrationCustom", new ChromaticAberration { RedCurve = new[] { new PointF(1, 2) }, BlueCurve = new[] { new PointF(3, 4) } });
        settings.SetValue("ColorProfile", icc);

        McVariantManagedHandle copy = settings.GetMcVariantDeepCopy();
        McVariantLayer mc = copy.Layer;
        Assert.True(mc.TryGetFloat((int)McPropertyEnum.EXPOSURE, out float exposure));
        Assert.Equal(0.5f, exposure);
        Assert.True(mc.TryGetString((int)McVariantPropertyEnum.Keywords, out string keywords));
        // The keyword list is held in the layer as one comma-joined string, "sky,sea", and comes
        // back as a list.
        Assert.Equal("sky,sea", keywords);
        Assert.True(mc.TryGetPointList((int)McVariantPropertyEnum.ChromaticAberrationCustomRed, out PointF[] red));
        // The custom chromatic aberration is held in the layer as separate red and blue point
        // lists.
        Assert.Equal(new PointF(1, 2), red.Single());
        Assert.True(mc.TryGetICC(out McICCProfile storedIcc));
        // The profile is kept by reference: the same instance comes back here and from the reread
        // settings.
        Assert.Same(icc, storedIcc);

        var reread = new VariantSettings(new McVariant(copy));
        Assert.Equal(0.5f, reread.GetValue<float>("Exposure"));
        Assert.Equal(new[] { "sky", "sea" }, reread.GetValue<List<string>>("Keywords"));
        Assert.Equal(new PointF(3, 4), reread.GetValue<ChromaticAberration>("ChromaticAberrationCustom").BlueCurve.Single());
        Assert.Same(icc, reread.GetValue<McICCProfile>("ColorProfile"));

        // Unsetting through the layer's properties takes the values out of the engine's layer.
        var layer = new McVariantLayerWrapper(mc);
        // Setting NoValue clears the property just as UnsetValue does for the profile.
        layer.SetValue("Exposure", ALLATO.ModelEntities.PropertySet.NoValue);
        layer.UnsetValue("ColorProfile");
        Assert.False(mc.IsPropertySet((int)McPropertyEnum.EXPOSURE));
        Assert.False(mc.HasICCId());
        // Only the two values not unset remain, sorted by name.
        Assert.Equal(new[] { "ChromaticAberrationCustom", "Keywords" }, layer.GetSetKeys().OrderBy(k => k));
    }
}
