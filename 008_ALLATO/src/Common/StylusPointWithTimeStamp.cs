/*
 * Pairs a stylus point with an integer timestamp in two public mutable fields. The tuple
 * constructor unpacks Item1 and Item2, and GetPointFloatRep narrows the coordinates to float.
 */
using System.Windows.Input;
using System.Drawing;

namespace ALLATO.Common
{
    public struct StylusPointWithTimeStamp
    {
        public StylusPointWithTimeStamp(System.Tuple<StylusPoint, int> t)
            : this(t.Item1, t.Item2)
        {
        }

        public StylusPointWithTimeStamp(StylusPoint p, int i)
        {
            point = p; timeStamp = i;
        }

        public StylusPoint point;

        public int timeStamp;

        public PointF GetPointFloatRep()
        {
            return new System.Drawing.PointF((float)this.point.X, (float)this.point.Y);
        }

    }
}
