/*
 * Reshapes WPF Vector values against a reference diagonal. ProjectOnDiagonal moves a vector onto
 * the diagonal's line by stretching its relatively smaller component. ProjectOnDiagonalWithLimit
 * first steers a misaligned vector toward that line, projects it, then bounds its length by the
 * diagonal and a maximum. AlignOrientation copies one vector's sign pattern onto another.
 */
using System;
using System.Data.SqlTypes;
using System.Windows;

using ALLATO.Framework.Mathematics;

namespace ALLATO.Framework.Extensions;

public static class VectorExtensions
{
    /// <summary>
    /// This way we could put a rectangle in another rectangle then the maximum steps are not possible
    /// </summary>
    public static Vector ProjectOnDiagonal( this Vector argVector, Vector argDiag )
    {
        // Both ratios are absolute width-to-height slopes; comparing them decides which component
        // of the vector is kept and which is stretched to reach the diagonal's line.
        double dBigSide = Math.Abs( argDiag.X / argDiag.Y );
        double dSmallDiag = Math.Abs( argVector.X / argVector.Y );
        bool bHit = dSmallDiag > dBigSide;
        double dx = argVector.X;
        double dy = argVector.Y;

        // Example: diagonal (4,2) has ratio 2 and vector (3,1) has ratio 3, so X is kept and dy
        // becomes 3 / 2 = 1.5, giving (3,1.5).
        if ( bHit )
        {
            dy = argVector.X / dBigSide;
        }
        else
        {
            dx = argVector.Y * dBigSide;
        }

        // The ratio work drops signs, so they are restored here: within 90 degrees of the diagonal
        // each component takes the diagonal's sign, beyond that the opposite sign.
        double dAngle = VectorMath.AngleBetween( argVector, argDiag );

        if ( dAngle < -90 ||
             dAngle > 90 )
        {
            if ( dx * argDiag.X > 0 )
            {
                dx = -dx;
            }

            if ( dy * argDiag.Y > 0 )
            {
                dy = -dy;
            }
        }
        else
        {
            if ( dx * argDiag.X < 0 )
            {
                dx = -dx;
            }

            if ( dy * argDiag.Y < 0 )
            {
                dy = -dy;
            }
        }

        return new Vector( dx, dy );
    }

    /// <summary>
    /// This way we could put a rectangle in another rectangle then the maximum steps are not possible
    /// </summary>
    public static Vector ProjectOnDiagonalWithLimit( this Vector argVector, Vector argDiag, double argMaxLength )
    {
        bool bPosX = argVector.X * argDiag.X > 0;
        bool bPosY = argVector.Y * argDiag.Y > 0;
        double dRatio = argDiag.X / argDiag.Y;

        // A component counts as aligned only when it has the diagonal's strict sign; a single
        // aligned component is rebuilt onto the diagonal line from that component alone, and no
        // aligned component returns the diagonal itself.
        if ( bPosY && !bPosX )
        {
            argVector = new Vector( argVector.Y * dRatio, argVector.Y );
        }
        else if ( bPosX && !bPosY )
        {
            argVector = new Vector( argVector.X, argVector.X / dRatio );
        }
        else if ( !bPosY && !bPosX )
        {
            return argDiag;
        }

        argVector = ProjectOnDiagonal( argVector, argDiag );

        // The projection is never allowed shorter than the diagonal; a longer one is cut to
        // argMaxLength keeping its direction, which can end below the diagonal length when the
        // maximum is smaller.
        if ( argVector.Length < argDiag.Length )
        {
            return argDiag;
        }

        if ( argVector.Length > argMaxLength )
        {
            argVector.Normalize();
            argVector *= argMaxLength;
        }

        return argVector;
    }

    public static Vector AlignOrientation( this Vector argToChange, Vector argSource )
    {
        Vector vOut = argToChange;
        // Zero counts as positive here, so a zero component is flipped only when the source's
        // matching component is negative.
        int iY1 = argToChange.Y < 0 ? -1 : 1;
        int iX1 = argToChange.X < 0 ? -1 : 1;
        int iY2 = argSource.Y < 0 ? -1 : 1;
        int iX2 = argSource.X < 0 ? -1 : 1;

        if ( iY1 != iY2 )
        {
            vOut.Y *= -1;
        }

        if ( iX1 != iX2 )
        {
            vOut.X *= -1;
        }

        return vOut;
    }
}
