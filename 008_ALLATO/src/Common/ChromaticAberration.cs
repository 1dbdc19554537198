/*
 * Holds a chromatic-aberration correction as a blue point curve, a red point curve and an on/off
 * flag, and converts it to and from ImgCore's IC_ChromAberCurve struct. Equality converts both
 * operands to IC_ChromAberCurve and passes them to ImageCore.CompareChromaticAberration, and ==
 * and != both go through that same Equals. Converting to IC_ChromAberCurve copies point pairs into
 * fixed 16-slot arrays. Converting back sizes new arrays from the struct's count. The enum at the
 * end lists three origin values.
 */
using System;
using System.Drawing;
using ImgCore;

namespace ALLATO.Common
{
    [Serializable]
    public struct ChromaticAberration
    {
        /// <summary>
        /// No property exposes this flag, and inside the struct only the conversion from
        /// IC_ChromAberCurve sets it. A value built through the curve setters therefore keeps false
        /// and converts with enable 0.
        /// </summary>
        private bool apply;
        private PointF[] blueCurve;
        private PointF[] redCurve;

        public PointF[] BlueCurve
        {
            get { return blueCurve; }
            set { blueCurve = value; }
        }

        public PointF[] RedCurve
        {
            get { return redCurve; }
            set { redCurve = value; }
        }

        /// <summary>
        /// Counts only the blue points, so a null blue curve gives 0 even when the red curve has
        /// points.
        /// </summary>
        public int Count
        {
            get { return blueCurve != null ? blueCurve.Length : 0; }
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            ChromaticAberration a = (ChromaticAberration) obj;
            return ImageCore.ImageCore.CompareChromaticAberration((IC_ChromAberCurve)this, (IC_ChromAberCurve)a);
        }

        /// <summary>
        /// Sums X*10 and Y*10 of each blue point, each truncated toward zero. Points (1.25, 2) and
        /// (0.5, 0.75) give 12 + 20 + 5 + 7 = 44. Red points and the flag are not included.
        /// </summary>
        public override int GetHashCode()
        {
            long v = 0;
            if (blueCurve != null)
            {
                foreach (PointF t in blueCurve)
                {
                    v += (long) (t.X * 10);
                    v += (long) (t.Y * 10);
                }
            }
            return (int)v;
        }

       public static bool operator ==(ChromaticAberration a, ChromaticAberration b)
       {
           return a.Equals(b);
       }

       public static bool operator !=(ChromaticAberration a, ChromaticAberration b)
       {
            return !a.Equals(b);
       }

        #region Conversion operators
        public static explicit operator IC_ChromAberCurve(ChromaticAberration chromaticAberration)
        {
            IC_ChromAberCurve icChromAberCurve = new IC_ChromAberCurve()
                {
                    count = 0,
                    BlueShift = new IC_POINTF[16],
                    RedShift = new IC_POINTF[16]
                };

            // Points are copied only when both curves are non-null; otherwise count stays 0. The
            // length comes from blueCurve, so redCurve needs at least as many points. Neither
            // curve may go past the 16 slots, or the indexing throws IndexOutOfRangeException.
            if (chromaticAberration.blueCurve != null && chromaticAberration.redCurve != null)
            {
                int length = chromaticAberration.blueCurve.Length;
                icChromAberCurve.count = length;

                for (int i = 0; i < length; i++)
                {
                    icChromAberCurve.BlueShift[i].x = chromaticAberration.blueCurve[i].X;
                    icChromAberCurve.BlueShift[i].y = chromaticAberration.blueCurve[i].Y;
                    icChromAberCurve.RedShift[i].x = chromaticAberration.redCurve[i].X;
                    icChromAberCurve.RedShift[i].y = chromaticAberration.redCurve[i].Y;
                }
            }

            // The flag is copied even when no points were.
            icChromAberCurve.enable = chromaticAberration.apply ? 1 : 0;

            return icChromAberCurve;
        }

        public static explicit operator ChromaticAberration(IC_ChromAberCurve icChromAberCurve)
        {
            // Both arrays are sized from count, and a negative count makes the array creation
            // throw OverflowException.
            ChromaticAberration chromaticAberration = new ChromaticAberration()
                {
                    blueCurve = new PointF[icChromAberCurve.count],
                    redCurve = new PointF[icChromAberCurve.count]
                };

            for (int i = 0; i < icChromAberCurve.count; i++)
            {
                chromaticAberration.blueCurve[i] = new PointF(icChromAberCurve.BlueShift[i].x,
                    icChromAberCurve.BlueShift[i].y);
                chromaticAberration.redCurve[i] = new PointF(icChromAberCurve.RedShift[i].x,
                    icChromAberCurve.RedShift[i].y);
            }

            // Only an enable of exactly 1 maps to true, so 2 or -1 both give false.
            chromaticAberration.apply = icChromAberCurve.enable == 1;

            return chromaticAberration;
        }
        #endregion
    }

    [Serializable]
    public enum ChromaticAberrationOrigin
    {
        None,
        FromLensDB,
        Custom
    }
}
