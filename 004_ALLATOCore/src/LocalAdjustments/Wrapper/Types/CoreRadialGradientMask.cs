using ALLATO.Framework;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Mathematics;

namespace ALLATO.Core.LocalAdjustments.Wrapper.Types;

/// <summary>
/// Representation of an ImageCore LocalAdjustmentsMaskHandle as a radial gradient. See IC_RadialGradientParameters for
/// the source of this concept.
/// 
/// This class is currently descriptive/readonly... the monolith will provide a dialog to edit these and pass it
/// back to us, at which point we will convert them to an actual mask handle and send it back.
/// </summary>
public class CoreRadialGradientMask
{
    public const double MinimumSemiMajorRadius = 1.0;           // Do not allow this value to go above 1.0. 1.0 is the
                                                                // lowest allowed value by the automask, and so
                                                                // if a user requests the param mask use that, making
                                                                // the value <1.0 *with image core local adjustments
                                                                // engaged* will result in a mask > 1.0
    public const double MinimumSemiMajorMinorRatio = 100;

    /// <summary>
    /// The raw values are stored as given. Negative radii are logged but still kept.
    /// </summary>
    public readonly System.Windows.Point CenterPointRaw;
    public readonly double RadiusHorizontalRaw;
    public readonly double RadiusVerticalRaw;
    public readonly CoreParametricMaskFillOptions FillOptions; // Fill (center point is clear and goes towards white outwards) vs. Demask (starts white in center and clears as you go out)
    public readonly float FalloffStrength; // This value is here and clamped with the sibling class IC_RadialGradientParameters in image_core,
                                           // however it is not exposed in the UI. Until that is exposed in the UI, logging on it not necessary.
    public readonly AngleInDegrees RotationAngle; // The API for this class senses degrees as the unit of application, we need to convert
    /// <summary>
    /// Each call builds a new instance with zero radii and an Undefined fill. That is the exact
    /// state IsEmpty checks for.
    /// </summary>
    public static CoreRadialGradientMask Empty =>
        new CoreRadialGradientMask(new System.Windows.Point(), 0, 0, CoreParametricMaskFillOptions.Undefined, 0f, AngleInDegrees.Angle0);

    public CoreRadialGradientMask(System.Windows.Point argCenterPointRaw,
                                  double argRadiusHorizontalRaw,
                                  double argRadiusVerticalRaw,
                                  CoreParametricMaskFillOptions argFillOptions,
                                  float argFalloffStrength,
                                  AngleInDegrees argRotationAngle)
    {
        // Negative radii only trigger a warning, and construction continues with them.
        if (argRadiusHorizontalRaw < 0 || argRadiusVerticalRaw < 0)
        {
            Log.LogLineAndDebugFail($"WARNING: One or more radia was negative when creating {nameof(CoreRadialGradientMask)}. "+
                                    $"RadiusHorizontal: '{argRadiusHorizontalRaw}'. RadiusVertical: '{argRadiusVerticalRaw}'");
        }

        CenterPointRaw = argCenterPointRaw;
        RadiusHorizontalRaw = argRadiusHorizontalRaw;
        RadiusVerticalRaw = argRadiusVerticalRaw;
        FillOptions = argFillOptions;
        FalloffStrength = argFalloffStrength;
        RotationAngle = argRotationAngle;
    }

    public bool IsEmpty()
    {
        // All three conditions must hold, so a zero-size mask with a defined fill is not empty.
        return RadiusHorizontalRaw == 0 && RadiusVerticalRaw == 0 && FillOptions == CoreParametricMaskFillOptions.Undefined;
    }

    public static double MinimumRadiusRaw = 0.01;
}
