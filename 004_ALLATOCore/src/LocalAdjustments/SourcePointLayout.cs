/*
 * Builds four-corner outlines from image dimensions, rectangles or crops, and picks a default
 * clone source point from a target point and such an outline. The three corner helpers list their
 * corners in different orders, and CalculateSourcePoint depends on that order only when corners
 * tie.
 */
using System.Drawing;
using ALLATO.Common.ImageCore;
using System.Linq;
using ALLATO.Framework;
using ALLATO.Framework.Drawing;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.LocalAdjustments
{
  public static class SourcePointLayout
  {

    /// <summary>
    /// Returns the corners in the order (0,0), (0,H), (W,H), (W,0).
    /// </summary>
    public static PointF[] GetCornersAsPointsFromImageDimensions(Size argImageDimensions)
    {
      return new[]
      {new PointF(0f, 0f), new PointF(0f, argImageDimensions.Height), new PointF(argImageDimensions.Width, argImageDimensions.Height), new PointF(argImageDimensions.Width, 0f)};

    }

    /// <summary>
    /// Returns the corners in the order top-left, top-right, bottom-right, bottom-left.
    /// </summary>
    public static PointF[] GetCornersAsPointsFromRectangle(RectangleF argRect)
    {
      return new[]
      {
        new PointF(argRect.Left, argRect.Top), new PointF(argRect.Right, argRect.Top), new PointF(argRect.Right, argRect.Bottom),
        new PointF(argRect.Left, argRect.Bottom)
      };
    }

    /// <summary>
    /// Returns the corners in the order top-left, bottom-left, bottom-right, top-right.
    /// </summary>
    public static PointF[] GetCornersAsPointsFromCrop(CropRectangle argCrop)
    {
      return new[]
      {
        new PointF(argCrop.Left, argCrop.Top),
        new PointF(argCrop.Left, argCrop.Bottom),
        new PointF(argCrop.Right, argCrop.Bottom),
        new PointF(argCrop.Right, argCrop.Top)
      };
    }


    /// <summary>
    /// An empty array is logged and yields PointF.Empty. Otherwise the result lies 10% of the way
    /// from the target toward the point with the largest DistanceToSquared. Example: with target
    /// (10,10) and furthest corner (100,100), X = 0.9*10 + 0.1*100 = 19, so the result is (19,19).
    /// </summary>
    public static PointF CalculateSourcePoint(PointF argTargetPoint,  [GARTARO.ResharperAnnotations.NotNull] PointF[] argAreaBoundaryPoints)
    {
      if( argAreaBoundaryPoints.Length == 0)
      {
        Log.LogLineAndDebugFail( $"No area boundary points was given when {nameof(CalculateSourcePoint)}().");
        return PointF.Empty;
      }

      float furthestDistance = argAreaBoundaryPoints.Max( p => p.DistanceToSquared( argTargetPoint));

      // The tolerance below 1 absorbs float error when the maximum is matched again; among tied
      // points, First takes the earliest one in array order.
      PointF furthestPoint = argAreaBoundaryPoints.First( p => System.Math.Abs(p.DistanceToSquared(argTargetPoint) - furthestDistance) < 1);

      const float maintainSourcePointRatio = 0.1f;
      return new PointF( (1f - maintainSourcePointRatio) * argTargetPoint.X + (maintainSourcePointRatio) * (furthestPoint.X), 
                                (1f - maintainSourcePointRatio) * argTargetPoint.Y + (maintainSourcePointRatio) * (furthestPoint.Y));
    }

  }
}
