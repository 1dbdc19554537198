/*
 * Bundles a brush, a time-stamped raw coordinate and an airbrush flag into one value type.
 */
#pragma warning disable 1591    // Disable missing xml comments for public API's

using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing
{
    internal struct AirBrushPrevious
    {
        public readonly IC_Brush Brush;
        /// <summary>
        /// Unlike the brush and the flag, this field is not readonly, so whoever holds the struct
        /// can replace the coordinate after construction.
        /// </summary>
        public RawCoordinateWithTimeStamp CoordinateWithTimeStamp;
        public readonly bool AirBrushEnabled;

        public AirBrushPrevious
        (
            IC_Brush argBrush,
            RawCoordinateWithTimeStamp argCoordinateWithTimeStamp,
            bool argAirBrushEnabled
        )
        {
            Brush = argBrush;
            CoordinateWithTimeStamp = argCoordinateWithTimeStamp;
            AirBrushEnabled = argAirBrushEnabled;
        }
    }
}
