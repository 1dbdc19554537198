/*
 * Shifts a rectangle by how far the mouse has travelled since the press, after Limit adjusts that
 * offset.
 */
using System.Windows;
using ALLATO.Framework.Extensions;

namespace ALLATO.Framework.RectangleManipulations
{
  public class RectangleMover : IRectangleManipulator
  {
    private readonly Point m_mouseDownLocation;
    private readonly Rect m_rect;

    public RectangleMover(Point argMouseDownLocation, Rect argRect)
    {
      m_mouseDownLocation = argMouseDownLocation;
      m_rect = argRect;
    }

    public Rect Manipulate(Point argMousePoint, Rect argAllowedArea)
    {
      // Measured from the press and applied to the stored rectangle: press (10,10), mouse (15,12)
      // gives (5,2).
      var offset = argMousePoint - m_mouseDownLocation;

      offset = offset.Limit(m_rect.Center(), argAllowedArea);

      return m_rect.Move(offset);
    }
  }
}
