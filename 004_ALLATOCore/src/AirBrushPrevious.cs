/*
 * Bundles a brush, a timestamped point and an enabled flag into one value type that its
 * constructor sets in a single call.
 */
namespace ALLATO.Core
{
    struct AirBrushPrevious
    {
        // Just holds the previous values of the air brush.
        public ImgCore.IC_Brush Brush;
        public ALLATO.Core.LocalAdjustments.Drawing.PointFWithTimeStamp Point;
        public bool AirBrushEnabled;
        /// <summary>
        /// The fields stay writable afterwards; a default instance leaves the flag false.
        /// </summary>
        public AirBrushPrevious(ImgCore.IC_Brush argB, ALLATO.Core.LocalAdjustments.Drawing.PointFWithTimeStamp argP, bool argE)
        {
            this.Brush = argB;
            this.Point = argP;
            this.AirBrushEnabled = argE;
        }
    }
}
