/*
 * Hands back the rectangle it was built with, whatever mouse point or allowed area arrives.
 */
using System.Windows;

namespace ALLATO.Framework.RectangleManipulations.RectangleManipulators
{
  public class DoNothing : IRectangleManipulator
  {
    private readonly Rect m_rect;

    public DoNothing(Rect argRect)
    {
      m_rect = argRect;
    }

    public Rect Manipulate(Point argMousePoint, Rect argAlloweArea)
    {
      return m_rect;
    }
  }
}
