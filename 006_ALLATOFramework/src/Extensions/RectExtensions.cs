using System;
using System.Collections.Generic;
using System.Windows;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework.Extensions
{
  public static class RectExtensions
  {
    #region Resizing
    #region Moving
    /// <summary>
    /// Returns a copy shifted by the vector. The size is unchanged.
    /// </summary>
    public static Rect Move(this Rect argRect, Vector argVector)
    {
      Point lPoint = argRect.Location;
      lPoint.Offset(argVector.X, argVector.Y);
      return new Rect(lPoint, argRect.Size);
    }
    #endregion

    #region Resizing
    /// <summary>
    /// This method returns a new <see cref="Rect"/> which resizes
    /// <paramref name="argRect"/> with the given sizemode <paramref name="argMode"/>
    /// and the end-point <paramref name="argPoint"/>. The anchor point of the new
    /// <see cref="Rect"/> is the opposite of the sizing mode given. That is,
    /// a sizing mode of <see cref="ResizeMode.TopLeft"/> defines an anchor point on the bottom-right
    /// and grows towards the top-left.
    /// 
    /// The point <paramref name="argPoint"/> will always define the dimensions of the resulting
    /// <see cref="Rect"/>.
    /// </summary>
    /// <param name="argRect">The initial <see cref="Rect"/> which should be resized</param>
    /// <param name="argMode">The mode to be performed.</param>
    /// <param name="argPoint">The end-point</param>
    public static Rect Resize(this Rect argRect, ResizeMode argMode, Point argPoint)
    {
      // The vector runs from the fixed opposite corner to the dragged point. For TopLeft on
      // (0,0,10,10) with point (2,3), it is (2,3)-(10,10) = (-8,-7).
      Vector lDiagVector = argPoint - argRect.GetAnchorPoint(argMode);
      return Resize(argRect, argMode, lDiagVector);
    }

    /// <summary>
    /// This method defines an anchor point which is the opposite of the values
    /// given in <paramref name="argMode"/> (see <seealso cref="Resize(System.Windows.Rect,ResizeMode,System.Windows.Point)"/>).
    /// The end-point of the new <see cref="Rect"/> is defined by using
    /// the diagonal vector <paramref name="argVector"/>, starting from the anchor point.
    /// </summary>
    /// <param name="argRect">The initial <see cref="Rect"/> which should be resized</param>
    /// <param name="argMode">The mode to be performed.</param>
    /// <param name="argVector">The diagonal vector from anchor to end-point</param>
    public static Rect Resize(this Rect argRect, ResizeMode argMode, Vector argVector)
    {
      // Rect(Point, Vector) spans from the anchor to anchor+vector and normalises negative
      // components. Dragging past the anchor therefore flips the rect rather than giving a
      // negative size.
      return new Rect(argRect.GetAnchorPoint(argMode), argVector);
    }

    /// <summary>
    /// This method returns the anchor point of a <see cref="Rect"/>
    /// which is the opposite of the arising point of the given manipulation mode.
    /// E.g. the given mode <see cref="ResizeMode.TopLeft"/> will result in
    /// a anchor point in the bottom right corner.
    /// </summary>
    public static Point GetAnchorPoint(this Rect argRect, ResizeMode argMode)
    {
      switch (argMode)
      {
        case ResizeMode.TopLeft:
          return argRect.BottomRight;
        case ResizeMode.BottomLeft:
          return argRect.TopRight;
        case ResizeMode.TopRight:
          return argRect.BottomLeft;
        case ResizeMode.BottomRight:
          return argRect.TopLeft;
        default:
          throw new ArgumentOutOfRangeException(nameof(argMode), argMode, null);
      }
    }

    /// <summary>
    /// The vector from the anchor corner to the corner named by the mode. Passing it to Resize with
    /// the same mode gives back the original rect.
    /// </summary>
    public static Vector GetDiagVector(this Rect argRect, ResizeMode argMode)
    {
      switch (argMode)
      {
        case ResizeMode.TopLeft:
          return argRect.TopLeft - argRect.BottomRight;
        case ResizeMode.BottomLeft:
          return argRect.BottomLeft - argRect.TopRight;
        case ResizeMode.TopRight:
          return argRect.TopRight - argRect.BottomLeft;
        case ResizeMode.BottomRight:
          return argRect.BottomRight - argRect.TopLeft;
        default:
          throw new ArgumentOutOfRangeException(nameof(argMode), argMode, null);
      }
    }

    public static double GetRatio(this Rect argRect)
    {
      // Width over height. A zero height gives infinity, or NaN when the width is also zero.
      return argRect.Width / argRect.Height;
    }

    /// <summary>
    /// For (10,20,4,6) this gives (12,23).
    /// </summary>
    public static Point Center(this Rect argSelf)
    {
      return new Point(argSelf.X + argSelf.Width * 0.5, argSelf.Y + argSelf.Height * 0.5);
    }
    #endregion
    #endregion

    #region Ratio and Anchor
    /// <summary>
    /// This method returns the point of a <see cref="Rect"/>
    /// named by the given anchor, i.e. one of its corners or its center.
    /// E.g. the given anchor <see cref="AnchorPointCornerManipulation.TopLeft"/> will result in
    /// the top left corner.
    /// </summary>
    public static Point GetAnchorPoint(this Rect argRect, AnchorPointCornerManipulation argAnchor)
    {
      switch (argAnchor)
      {
        case AnchorPointCornerManipulation.TopLeft:
          return argRect.TopLeft;
        case AnchorPointCornerManipulation.TopRight:
          return argRect.TopRight;
        case AnchorPointCornerManipulation.BottomLeft:
          return argRect.BottomLeft;
        case AnchorPointCornerManipulation.BottomRight:
          return argRect.BottomRight;
        case AnchorPointCornerManipulation.Center:
          return argRect.Center();
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Keeps the width and derives height = width / ratio, holding the chosen anchor point fixed.
    /// For example, width 16 at ratio 16/9 gives height 9.
    /// </summary>
    public static Rect EnsureRatio(this Rect argRect, double argRatio, AnchorPointCornerManipulation argAnchor)
    {
      Point lStartPoint = new Point(0, 0);
      double lWidth = argRect.Width,
        lHeight = lWidth / argRatio;

      switch (argAnchor)
      {
        case AnchorPointCornerManipulation.TopLeft:
          lStartPoint = argRect.TopLeft;
          break;
        case AnchorPointCornerManipulation.TopRight:
          lStartPoint = new Point(argRect.TopRight.X - lWidth, argRect.TopRight.Y);
          break;
        case AnchorPointCornerManipulation.BottomLeft:
          lStartPoint = new Point(argRect.BottomLeft.X, argRect.BottomLeft.Y - lHeight);
          break;
        case AnchorPointCornerManipulation.BottomRight:
          lStartPoint = new Point(argRect.BottomRight.X - lWidth, argRect.BottomRight.Y - lHeight);
          break;
        case AnchorPointCornerManipulation.Center:
          Point lCenter = argRect.Center();
          lStartPoint = new Point(lCenter.X - lWidth * 0.5, lCenter.Y - lHeight * 0.5);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(argAnchor), argAnchor, null);
      }
      return new Rect(lStartPoint, new Size(lWidth, lHeight));
    }

    /// <summary>
    /// Swaps width and height while holding the chosen anchor point fixed. For example, (0,0,4,2)
    /// anchored at BottomRight (4,2) becomes (2,-2,2,4).
    /// </summary>
    public static Rect InvertRatio(this Rect argRect, AnchorPointCornerManipulation argAnchor)
    {
      Point lStartPoint = new Point(0, 0);
      switch (argAnchor)
      {
        case AnchorPointCornerManipulation.TopLeft:
          lStartPoint = argRect.TopLeft;
          break;
        case AnchorPointCornerManipulation.TopRight:
          lStartPoint = new Point(argRect.TopRight.X - argRect.Height, argRect.TopRight.Y);
          break;
        case AnchorPointCornerManipulation.BottomLeft:
          lStartPoint = new Point(argRect.BottomLeft.X, argRect.BottomLeft.Y - argRect.Width);
          break;
        case AnchorPointCornerManipulation.BottomRight:
          lStartPoint = new Point(argRect.BottomRight.X - argRect.Height, argRect.BottomRight.Y - argRect.Width);
          break;
        case AnchorPointCornerManipulation.Center:
          Point lCenter = argRect.Center();
          lStartPoint = new Point(lCenter.X - argRect.Height * 0.5, lCenter.Y - argRect.Width * 0.5);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(argAnchor), argAnchor, null);
      }
      return new Rect(lStartPoint, new Size(argRect.Height, argRect.Width));
    }

    /// <summary>
    /// Midpoints of the four sides keyed by compass edge: W is left, N is top, E is right and S is
    /// bottom. The dictionary always has exactly four entries.
    /// </summary>
    [NotNull]
    public static IDictionary<Edge, Point> GetMidpoints(this Rect argRect)
    {
      Point lCenter = argRect.Center();
      Point lW = new Point(argRect.Left, lCenter.Y),
        lN = new Point(lCenter.X, argRect.Top),
        lE = new Point(argRect.Right, lCenter.Y),
        lS = new Point(lCenter.X, argRect.Bottom);

      return new Dictionary<Edge, Point> { { Edge.W, lW }, { Edge.N, lN }, { Edge.E, lE }, { Edge.S, lS } };
    }
    #endregion
  }
}
