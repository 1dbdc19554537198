/*
 * Pairs a raw image coordinate with an integer time stamp; the coordinate is fixed at
 * construction, while the time stamp can be changed.
 */
using ALLATO.ImageCoreWrapper.CoordinateSystem;

namespace ALLATO.Core.LocalAdjustments.Drawing;

public struct RawCoordinateWithTimeStamp
{
    public RawCoordinate Coordinate { get; }
    public int TimeStamp { get; set; }

    public RawCoordinateWithTimeStamp(RawCoordinate argCoordinate, int argTimestamp)
    {
        Coordinate = argCoordinate;
        TimeStamp = argTimestamp;
    }
}
