/*
 * Picks the IRectangleManipulator for a drag from its ManipulationMode: None keeps the rectangle,
 * Move shifts it from the starting point, and the four corner modes build a KeepRatioResizer with
 * the width limits and the matching corner.
 */
using System;
using ALLATO.Framework.RectangleManipulations.RectangleManipulators;
using System.Runtime.Versioning;
using System.Windows;

namespace ALLATO.Framework.RectangleManipulations
{
  public class RectangleManipulatorFactory
  {
    /// <summary>
    /// The starting point is used only by Move and the width limits only by the resize modes.
    /// </summary>
    public IRectangleManipulator Get
    (
      Rect argRectangle,
      Point argManipulationStartingPoint,
      double argMinWidth,
      double argMaxWidth,
      ManipulationMode argManipulationMode
    )
    {
      switch (argManipulationMode)
      {
        case ManipulationMode.None:
          return new DoNothing(argRectangle);

        case ManipulationMode.Move:
          return new RectangleMover(argManipulationStartingPoint, argRectangle);

        // One resizer class serves all four corners; only the ResizeMode tells it which, e.g.
        // ResizeSw becomes BottomLeft.
        case ManipulationMode.ResizeNe:
        case ManipulationMode.ResizeSe:
        case ManipulationMode.ResizeSw:
        case ManipulationMode.ResizeNw:
          return new KeepRatioResizer
          (
            argRectangle,
            argMinWidth,
            argMaxWidth,
            ToResizeMode(argManipulationMode)
          );
      }

      throw new ArgumentOutOfRangeException(nameof(argManipulationMode), argManipulationMode, null);
    }

    /// <summary>
    /// Called only from the resize branch, so its throw guards values that cannot arrive there.
    /// </summary>
    private static ResizeMode ToResizeMode(ManipulationMode argManipulationMode)
    {
      switch (argManipulationMode)
      {
        case ManipulationMode.ResizeNe:
          return ResizeMode.TopRight;
        case ManipulationMode.ResizeSe:
          return ResizeMode.BottomRight;
        case ManipulationMode.ResizeSw:
          return ResizeMode.BottomLeft;
        case ManipulationMode.ResizeNw:
          return ResizeMode.TopLeft;

        case ManipulationMode.None:
        default:
          throw new ArgumentOutOfRangeException(nameof(argManipulationMode), argManipulationMode, null);
      }
    }
  }
}
