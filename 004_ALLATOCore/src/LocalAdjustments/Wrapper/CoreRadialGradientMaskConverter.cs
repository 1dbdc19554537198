/*
 * Converts radial gradient masks between ImgCore's form, a center plus two axis vectors, and the
 * wrapper's form of a center, two radii and a rotation angle in degrees.
 */
using System;
using System.Drawing;
using ImgCore;
using ALLATO.Core.LocalAdjustments.Wrapper.Types;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Mathematics;
using ALLATO.ImageCoreWrapper;

namespace ALLATO.Core.LocalAdjustments.Wrapper;

// This class converts between the wrapper types and their native image_core equivalents.
internal static class CoreRadialGradientMaskConverter
{
    internal static CoreRadialGradientMask ConvertFromImageCore(IC_RadialGradientParameters argIcMaskParameters)
    {
        var centerPointPixels = argIcMaskParameters.center.ToPointF().ToWPFPoint();
        var xAxis = argIcMaskParameters.locus0.ToVector();
        var yAxis = argIcMaskParameters.locus1.ToVector();
        // The radii are the lengths of the axis vectors. Only locus0 sets the angle, so the
        // direction of locus1 is dropped on the way in.
        double radiusX = xAxis.Length;
        double radiusY = yAxis.Length;
        var angle = new AngleInDegrees(-VectorMath.CalculateAngle(xAxis)).GetNormalized();

        return new CoreRadialGradientMask(centerPointPixels, radiusX, radiusY,
            argIcMaskParameters.fill.ToCoreType(), argIcMaskParameters.innerScale, angle);
    }

    internal static IC_RadialGradientParameters ToImageCore(CoreRadialGradientMask argRadialMask)
    {
        PointF cp = argRadialMask.CenterPointRaw.ToPointF();
        double cosine, sine;
        var radians = argRadialMask.RotationAngle.ToRadians();
        cosine = Math.Cos(radians.Value);
        sine = Math.Sin(radians.Value);

        // Rebuilds perpendicular axes from the angle. With angle 0, horizontal radius 10 and
        // vertical radius 5, locus0 is (10, 0) and locus1 is (0, -5). FalloffStrength passes
        // through unchanged as innerScale.
        var parameters = new IC_RadialGradientParameters
        {
            center = new IC_POINTF {x = cp.X, y = cp.Y},
            locus0 = {x = (float)(cosine * argRadialMask.RadiusHorizontalRaw), y = (float)(sine * argRadialMask.RadiusHorizontalRaw)},
            locus1 = {x = (float)(sine * argRadialMask.RadiusVerticalRaw), y = (float)(-cosine * argRadialMask.RadiusVerticalRaw)},
            fill = argRadialMask.FillOptions.ToImageCore(),
            innerScale = argRadialMask.FalloffStrength
        };

        return parameters;
    }
}
