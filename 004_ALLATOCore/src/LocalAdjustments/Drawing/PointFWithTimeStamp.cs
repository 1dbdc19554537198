/*
 * Bundles a floating-point position with an integer time stamp and a flag into one mutable value.
 */
using System.Drawing;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
  public struct PointFWithTimeStamp
  {
    public PointF P;
    public int T;
    public bool IsTimerStroke;

    /// <summary>
    /// The flag defaults to false when a caller passes only a point and a time.
    /// </summary>
    public PointFWithTimeStamp(PointF argPoint, int argTimestamp, bool argIsTimerStroke = false)
    {
      P = argPoint;
      T = argTimestamp;
      IsTimerStroke = argIsTimerStroke;
    }
  }
}
