using ALLATO.Core.LocalAdjustments.Mask;
using Xunit;

namespace ALLATO.Tests.Editing;

public class LuminosityMaskTests
{
    [Fact]
    public void LumaRangeStaysOrderedAndReachesTheEngineParameters()
    {
        var builder = new LuminosityParameterBuilder();
        // A shadow above the highlight is held at the highlight.
        builder.Shadow = 240;
        Assert.Equal(235, builder.Shadow);

        // Range and falloff move together; out-of-range values are clipped to 0..255.
        builder.SetShadows(50, 30);
        builder.SetHighlights(200, 300);
        builder.Softness = 12;
        builder.InvertRange = true;
        LuminosityParameter parameter = builder.Create();
        Assert.True(parameter.IsValid);

        var engine = parameter.ToIcParameter();
        Assert.Equal((30f, 50f, 200f, 255f, 12f, true), (engine.FalloffLo, engine.RangeLo, engine.RangeHi, engine.FalloffHi, engine.Radius, engine.Invert));

        var reread = new LuminosityParameterBuilder(engine).Create();
        Assert.Equal(parameter, reread);
    }
}
