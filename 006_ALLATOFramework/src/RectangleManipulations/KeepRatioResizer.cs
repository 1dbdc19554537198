/*
 * Computes a resized rectangle that keeps its aspect ratio while the mouse drags a handle. The
 * mouse position is taken relative to the anchor point for the resize mode. It is then reduced to
 * a displacement along the rectangle's diagonal, bounded by the minimum and maximum widths and by
 * the allowed area, and that displacement is applied through Resize with the same mode. The
 * resizer stores the starting rectangle, so each Manipulate call is computed from it rather than
 * from the previous result.
 */
using System.Windows;
using ALLATO.Framework.Extensions;

namespace ALLATO.Framework.RectangleManipulations
{
    public class KeepRatioResizer : IRectangleManipulator
    {
        private readonly Rect m_rect;
        private readonly double m_minWidth;
        private readonly double m_maxWidth;
        private readonly ResizeMode m_mode;

        public KeepRatioResizer(Rect argRect, double argMinWidth, double argMaxWidth, ResizeMode argMode)
        {
            m_rect = argRect;
            m_minWidth = argMinWidth;
            m_mode = argMode;
            m_maxWidth = argMaxWidth;
        }

        public Rect Manipulate(Point argMousePoint, Rect argAllowedArea)
        {
            var displacementVector = CalculateDisplacementVector(
                m_rect,
                argMousePoint,
                m_minWidth,
                m_maxWidth,
                argAllowedArea,
                m_mode);

            return m_rect.Resize(m_mode, displacementVector);
        }

        private static Vector CalculateDisplacementVector(
            Rect argRect,
            Point argPoint,
            double argMinWidth,
            double argMaxWidth,
            Rect argLimit,
            ResizeMode argMode)
        {
            var mousePoint = argPoint;
            var relativeMousePoint = mousePoint - argRect.GetAnchorPoint(argMode);

            // Width limits become scale factors of the current diagonal; for example, a 200-wide
            // rectangle with minimum 50 and maximum 400 gives factors of 0.25 and 2.
            var minDivider = argMinWidth / argRect.Width;
            var maxDivider = argMaxWidth / argRect.Width;

            var diagVector = argRect.GetDiagVector(argMode);

            var maxDiagVector = (diagVector * maxDivider).Length;
            var minDiagVector = diagVector * minDivider;

            var diagVectorDimension = relativeMousePoint.ProjectOnDiagonalWithLimit(minDiagVector, maxDiagVector);

            var limitedDiagVectorDimension =
                diagVectorDimension.MakeSureMiddleIsWithinLimit(argRect.GetAnchorPoint(argMode), argLimit);

            return limitedDiagVectorDimension;
        }
    }
}
