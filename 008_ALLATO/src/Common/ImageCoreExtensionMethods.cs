/*
 * Converts between ImgCore's IC_POINTF and the System.Drawing and WPF point types. It also adds
 * distance, an emptiness test, addition and subtraction for IC_POINTF. Every DistanceTo overload
 * converts its points to PointF and ends in the private PointF version.
 */
using System;
using System.Drawing;


namespace ALLATO.Common
{
  public static class ImageCoreExtensionMethods
  {
    public static PointF ToPointF(this ImgCore.IC_POINTF point)
    {
      return new PointF(point.x, point.y);
    }


    public static ImgCore.IC_POINTF ToIC_POINTF(this PointF point)
    {
      return new ImgCore.IC_POINTF { x = point.X, y = point.Y };
    }


    public static ImgCore.IC_POINTF ToIC_POINTF(this System.Windows.Point argPoint)
    {
      // WPF points hold doubles, so the coordinates are narrowed to float and may lose precision.
      return new ImgCore.IC_POINTF { x = (float)argPoint.X, y = (float)argPoint.Y };
    }


    public static float DistanceTo(this PointF argPoint, ImgCore.IC_POINTF argIC_POINT)
    {
      // Converts the IC_POINTF and then resolves to the private PointF overload.
      return DistanceTo(ToPointF(argIC_POINT), argPoint);
    }


    public static float DistanceTo(this ImgCore.IC_POINTF argIC_POINT, PointF argPoint)
    {
      return DistanceTo(argPoint, argIC_POINT);
    }


    public static float DistanceTo(this ImgCore.IC_POINTF argPoint1, ImgCore.IC_POINTF argPoint2)
    {
      var p1 = ToPointF(argPoint1);
      var p2 = ToPointF(argPoint2);

      return DistanceTo(p1, p2);
    }


    public static bool IsEmpty(this ImgCore.IC_POINTF argPointF)
    {
      // Only an exact (0, 0) counts as empty, and -0f also compares equal to 0f.
      return argPointF.x.Equals(0f) && argPointF.y.Equals(0f);
    }


    private static float DistanceTo(this PointF self, PointF point)
    {
      // Computes the Euclidean distance in double and then narrows it to float. For example, (0,
      // 0) to (3, 4) gives 5, and the order of the arguments does not matter.
      return
        (float)Math.Sqrt(
          Math.Pow(point.Y - self.Y, 2) +
          Math.Pow(point.X - self.X, 2));
    }


    public static ImgCore.IC_POINTF Add(this ImgCore.IC_POINTF argIC_POINT, float argX, float argY)
    {
      return new ImgCore.IC_POINTF() { x = argIC_POINT.x + argX, y = argIC_POINT.y + argY };
    }


    public static ImgCore.IC_POINTF Add(this ImgCore.IC_POINTF argIC_POINT1, PointF argPoint2)
    {
      return new ImgCore.IC_POINTF() { x = argIC_POINT1.x + argPoint2.X, y = argIC_POINT1.y + argPoint2.Y };
    }


    public static ImgCore.IC_POINTF Subtract(this ImgCore.IC_POINTF argIC_POINT1, ImgCore.IC_POINTF argIC_POINT2)
    {
      return new ImgCore.IC_POINTF() { x = argIC_POINT1.x - argIC_POINT2.x, y = argIC_POINT1.y - argIC_POINT2.y };
    }
  }
}
