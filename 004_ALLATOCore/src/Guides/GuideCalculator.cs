using ALLATO.Core.DestinationProcessing;
using GARTARO.ModelCoreWrapper;
using System;
using System.Drawing;
using GARTARO.ResharperAnnotations;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ALLATO.Core.Serialization;

namespace ALLATO.Core.Guides
{
  /// <summary>
  /// Calculates target coordinates from guide data, given a target rectangle
  /// </summary>
  public class GuideCalculator
  {
    /// <summary>
    /// The used scale calculator
    /// </summary>
    public ScaleCalc UsedScaleCalc { get; }
    private readonly IDestinationProcessingSettings m_destinationProcessing;
    private readonly bool m_relativeToCrop;

    public GuideCalculator(ScaleCalc argScaleCalc, IDestinationProcessingSettings argProcessingSettings, bool argRelativeToCrop)
    {
      UsedScaleCalc = argScaleCalc;
      m_destinationProcessing = argProcessingSettings;
      m_relativeToCrop = argRelativeToCrop;
    }

    /// <summary>
    /// Linear interpolation from the 0% edge to the 100% edge. With a Left anchor and a rect
    /// spanning 100..300, 25% gives 0.75*100 + 0.25*300 = 150. With a Right anchor the same 25%
    /// gives 250.
    /// </summary>
    private static float GetTargetCoordinateFromPercentage(float argGuideCoordinate, GuideAnchor argGuideRelativeTo, Rectangle argCropRect)
    {
      FindLimits(argCropRect, argGuideRelativeTo, out float e1, out float e2);
      float fraction = 0.01f * argGuideCoordinate;
      float x = (1 - fraction) * e1 + fraction * e2;
      return x;
    }

    /// <summary>
    /// Left/Right guides are vertical lines measured across the width. Top/Bottom guides use the
    /// height.
    /// </summary>
    private int GetImageDimensionInPixels(GuideAnchor argGuideRelativeTo)
    {
      if (!IsVertical(argGuideRelativeTo))
      {
        return UsedScaleCalc.ScaledPixelHeight;
      }

      return UsedScaleCalc.ScaledPixelWidth;
    }

    private double GetImageDimension(GuideAnchor argGuideRelativeTo)
    {
      if (!IsVertical(argGuideRelativeTo))
      {
        return UsedScaleCalc.ScaledHeight;
      }

      return UsedScaleCalc.ScaledWidth;
    }

    /// <summary>
    /// Pixels become a percentage of the scaled pixel size. For example, 500 px on a 2000 px width
    /// is 25%. A zero dimension gives an infinite or NaN coordinate.
    /// </summary>
    private float GetTargetCoordinateFromPixels(float argGuideCoordinate, GuideAnchor argGuideRelativeTo, Rectangle argCropRect)
    {
      int imageDimensionInPixels = GetImageDimensionInPixels(argGuideRelativeTo);
      return GetTargetCoordinateFromPercentage(100f * (argGuideCoordinate / imageDimensionInPixels), argGuideRelativeTo, argCropRect);
    }

    private float GetTargetCoordinateFromMetric(float argGuideCoordinate, GuideAnchor argGuideRelativeTo, GuideUnit argTargetGuideUnit, Rectangle argCropRect)
    {
      //Convert from the unit of the guide to the unit of the UsedScaleCalc (destination settings)
      ScalingUnit guideScalingUnit = GuideToScaling(argTargetGuideUnit);
      ScalingUnit usedScaleCalcUnit = UsedScaleCalc.MeasurementUnit;
      float guideCoordinateInDstUnit = argGuideCoordinate;
      // Without processing settings no conversion happens. The value is then used as if it were
      // already in the scale calculator's unit.
      if (guideScalingUnit != usedScaleCalcUnit && m_destinationProcessing != null)
      {
        guideCoordinateInDstUnit = (float)m_destinationProcessing.CalculateNewScalingUnit(guideScalingUnit, usedScaleCalcUnit, argGuideCoordinate);
      }

      // The dimension must be in the same unit as guideCoordinateInDstUnit, so the pixel size is
      // used when the scale calculator measures in pixels.
      double dimension = UsedScaleCalc.MeasurementUnit == ScalingUnit.Pixels ? GetImageDimensionInPixels(argGuideRelativeTo) : GetImageDimension(argGuideRelativeTo);
      return GetTargetCoordinateFromPercentage((float)(100.0 *  (guideCoordinateInDstUnit / dimension)), argGuideRelativeTo, argCropRect);
    }

    /// <summary>
    /// Converts the specified ScalingUnit into the equivalent GuideUnit.
    /// </summary>
    /// <param name="argUnit">The ScalingUnit to convert.</param>
    /// <returns>The corresponding GuideUnit value.</returns>
    /// <exception cref="System.InvalidOperationException">Thrown when the provided unit cannot be converted to a GuideUnit.</exception>
    public static GuideUnit ScalingToGuide(ScalingUnit argUnit)
    {
      // Percentage has no ScalingUnit counterpart. Callers handle it before converting.
      switch (argUnit)
      {
        case ScalingUnit.Millimeters: return GuideUnit.Millimeters;
        case ScalingUnit.Centimeters: return GuideUnit.Centimeters;
        case ScalingUnit.Inches: return GuideUnit.Inches;
        case ScalingUnit.Pixels: return GuideUnit.Pixels;
      }

      throw new InvalidOperationException($"{argUnit} cannot be converted to ScalingUnit");
    }

    /// <summary>
    /// Converts the specified GuideUnit into the equivalent ScalingUnit.
    /// </summary>
    /// <param name="argUnit">The GuideUnit to convert.</param>
    /// <returns>The corresponding ScalingUnit value.</returns>
    /// <exception cref="System.InvalidOperationException">Thrown when the provided unit cannot be converted to a ScalingUnit.</exception>
    public static ScalingUnit GuideToScaling(GuideUnit argUnit)
    {
      // Percentage and any other unlisted unit throw. GetTargetCoordinate and
      // IsInsideTargetRectangle branch on Percentage first.
      switch (argUnit)
      {
        case GuideUnit.Millimeters: return ScalingUnit.Millimeters;
        case GuideUnit.Centimeters: return ScalingUnit.Centimeters;
        case GuideUnit.Inches: return ScalingUnit.Inches;
        case GuideUnit.Pixels: return ScalingUnit.Pixels;
      }

      throw new InvalidOperationException($"{argUnit} cannot be converted to ScalingUnit");
    }

    private float GetPercentageCoordinateFromTarget(float argViewerCoordinate, Rectangle argCropRect, GuideAnchor argAnchor)
    {
      FindLimits(argCropRect, argAnchor, out float e1, out float e2);
      // Inverse of the interpolation. With a Left anchor on 100..300, a viewer coordinate of 150
      // gives 25. Points outside the rect give values below 0 or above 100, and a zero-size rect
      // divides by zero.
      float x = 100f * (argViewerCoordinate - e1) / (e2 - e1);
      return x;
    }

    private float GetPixelsCoordinateFromTarget(float argViewerCoordinate, Rectangle argCropRect, GuideAnchor argAnchor)
    {
      float asPercentage = GetPercentageCoordinateFromTarget(argViewerCoordinate, argCropRect, argAnchor) / 100.0f;
      // For example, 25% of a 2000 px width gives 500.
      return GetImageDimensionInPixels(argAnchor) * asPercentage;
    }

    private float GetMetricCoordinateFromTarget(float argViewerCoordinate, Rectangle argCropRect, GuideAnchor argAnchor, GuideUnit argUnit)
    {
      float asPercentage = GetPercentageCoordinateFromTarget(argViewerCoordinate, argCropRect, argAnchor) / 100.0f;
      double dimension = UsedScaleCalc.MeasurementUnit == ScalingUnit.Pixels ? GetImageDimensionInPixels(argAnchor) : GetImageDimension(argAnchor);

      //Convert from the unit used for processing to the unit of the guide
      ScalingUnit processingUnit = GuideToScaling(argUnit);
      ScalingUnit usedScaleCalcUnit = UsedScaleCalc.MeasurementUnit;
      float dimInDstUnit = (float)dimension;
      if (processingUnit != usedScaleCalcUnit && m_destinationProcessing != null)
      {
        // Converts in the opposite direction to the forward path: from the scale calculator's unit
        // into the guide's unit.
        dimInDstUnit = (float)m_destinationProcessing.CalculateNewScalingUnit(usedScaleCalcUnit, processingUnit, dimension);
      }

      return dimInDstUnit * asPercentage;
    }

    /// <summary>
    /// Determines whether the guide anchor is vertical (left or right).
    /// </summary>
    /// <param name="argAnchor">The guide anchor</param>
    /// <returns>True if the anchor is left or right, false otherwise</returns>
    public static bool IsVertical(GuideAnchor argAnchor)
    {
      return argAnchor == GuideAnchor.Left || argAnchor == GuideAnchor.Right;
    }

    /// <summary>
    /// Finds the limits
    /// </summary>
    /// <param name="argCropRect">The rectangle</param>
    /// <param name="argAnchor">The anchor</param>
    /// <param name="argE1">On return contains the 0% limit</param>
    /// <param name="argE2">On return contains the 100% limit</param>
    private static void FindLimits(Rectangle argCropRect, GuideAnchor argAnchor, out float argE1, out float argE2)
    {
      // Right and Bottom swap the limits, so their percentages are measured from that edge inward.
      switch (argAnchor)
      {
        case GuideAnchor.Left:
          argE1 = argCropRect.Left;
          argE2 = argCropRect.Right;
          break;
        case GuideAnchor.Right:
          argE1 = argCropRect.Right;
          argE2 = argCropRect.Left;
          break;
        case GuideAnchor.Top:
          argE1 = argCropRect.Top;
          argE2 = argCropRect.Bottom;
          break;
        case GuideAnchor.Bottom:
          argE1 = argCropRect.Bottom;
          argE2 = argCropRect.Top;
          break;
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Gets the target coordinate.
    /// </summary>
    /// <param name="argGuide">The guide.</param>
    /// <param name="argTarget">The target.</param>
    /// <returns>The target guide coordinate</returns>
    public float GetTargetCoordinate(GuideData argGuide, Rectangle argTarget)
    {
      // Every unit except Percentage is first turned into a percentage, then interpolated within
      // the target rect.
      switch (argGuide.Unit)
      {
        case GuideUnit.Percentage:
          return GetTargetCoordinateFromPercentage(argGuide.Coordinate, argGuide.RelativeTo, argTarget);
        case GuideUnit.Pixels:
          return GetTargetCoordinateFromPixels(argGuide.Coordinate, argGuide.RelativeTo, argTarget);
        case GuideUnit.Millimeters:
        case GuideUnit.Centimeters:
        case GuideUnit.Inches:
          return GetTargetCoordinateFromMetric(argGuide.Coordinate, argGuide.RelativeTo, argGuide.Unit, argTarget);
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Determines whether the guide position is within the target rectangle.
    /// </summary>
    /// <param name="argGuide">The guide data.</param>
    /// <returns>True if the guide is positioned within the image</returns>
    public bool IsInsideTargetRectangle(GuideData argGuide)
    {
      // Percentages are inside on 0..100 inclusive. Other units include 0 but exclude the full
      // dimension.
      if (argGuide.Unit == GuideUnit.Percentage)
      {
        return argGuide.Coordinate >= 0 && argGuide.Coordinate <= 100;
      }

      //Convert from guide scaling unit to the unit used for processing
      ScalingUnit guideScalingUnit = GuideToScaling(argGuide.Unit);
      ScalingUnit usedScaleCalcUnit = UsedScaleCalc.MeasurementUnit;
      float guideCoordInDstUnit = argGuide.Coordinate;
      if (guideScalingUnit != usedScaleCalcUnit && m_destinationProcessing != null)
      {
        guideCoordInDstUnit = (float)m_destinationProcessing.CalculateNewScalingUnit(guideScalingUnit, usedScaleCalcUnit, argGuide.Coordinate);
      }

      double dimension = GetImageDimension(argGuide.RelativeTo);
      return guideCoordInDstUnit >= 0.0f && guideCoordInDstUnit < dimension;
    }

    /// <summary>
    /// Gets the coordinate from target coordinate.
    /// </summary>
    /// <param name="argViewerCoordinate">The coordinate.</param>
    /// <param name="argTargetUnit">The target unit.</param>
    /// <param name="argAnchor">The anchor.</param>
    /// <param name="argTarget">The target.</param>
    /// <returns>The guide coordinate.</returns>
    public float GetCoordinateFromTarget(float argViewerCoordinate, GuideUnit argTargetUnit, GuideAnchor argAnchor, Rectangle argTarget)
    {
      // Inverse of GetTargetCoordinate: turns a viewer position back into a coordinate in the
      // requested unit.
      switch (argTargetUnit)
      {
        case GuideUnit.Percentage:
          return GetPercentageCoordinateFromTarget(argViewerCoordinate, argTarget, argAnchor);
        case GuideUnit.Pixels:
          return GetPixelsCoordinateFromTarget(argViewerCoordinate, argTarget, argAnchor);
        case GuideUnit.Millimeters:
        case GuideUnit.Centimeters:
        case GuideUnit.Inches:
          return GetMetricCoordinateFromTarget(argViewerCoordinate, argTarget, argAnchor, argTargetUnit);
        default:
          throw new NotImplementedException();
      }
    }
  }
}
