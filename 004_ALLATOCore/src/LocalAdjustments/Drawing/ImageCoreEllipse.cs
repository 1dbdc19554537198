/*
 * Holds an ellipse as three readonly native points, a center plus a primary and a secondary point,
 * fixed when constructed.
 */
using ImgCore;

namespace ALLATO.Core.LocalAdjustments.Drawing;

internal class ImageCoreEllipse
{
    public readonly IC_POINTF Center;
    public readonly IC_POINTF PrimaryPoint;
    public readonly IC_POINTF SecondaryPoint;

    public ImageCoreEllipse(IC_POINTF argCenter, IC_POINTF argPrimaryPoint, IC_POINTF argSecondaryPoint)
    {
        Center = argCenter;
        PrimaryPoint = argPrimaryPoint;
        SecondaryPoint = argSecondaryPoint;
    }
}
