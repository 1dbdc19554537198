/*
 * Copies a PointF array through an extension method that returns null for a null input instead of
 * throwing.
 */
using System.Linq;
using System.Drawing;

namespace ALLATO.Core.Adjustments
{
    public static class PointFArrayExtensions
    {
        public static PointF[] ToArraySafe(this PointF[] self)
        {
            if (self != null)
            {
                // ToArray builds a new array of the struct values, so edits to the copy leave the
                // caller's array unchanged.
                return self.ToArray();
            }
            else
            {
                return null;
            }
        }
    }
}
