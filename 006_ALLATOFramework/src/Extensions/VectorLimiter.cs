/*
 * Adjusts a step vector taken from a start point so it respects a limiting rectangle. Limit keeps
 * the step's end point inside by clamping it on each axis separately. MakeSureMiddleIsWithinLimit
 * instead shortens the step along its own direction so its midpoint lands on the edge it crossed.
 */
using System;
using System.Linq;
using System.Windows;

namespace ALLATO.Framework.Extensions;

public static class VectorLimiter
{
    public static Vector Limit( this Vector argVector, Point argStartPoint, Rect argLimit )
    {
        Point pResult = argStartPoint + argVector;

        // Contains includes the edges, so an end point exactly on the border is returned
        // unchanged.
        if ( argLimit.Contains( pResult ) )
        {
            return argVector;
        }

        pResult = new Point( pResult.X.Clamp( argLimit.Left, argLimit.Right ), pResult.Y.Clamp( argLimit.Top, argLimit.Bottom ) );

        return pResult - argStartPoint;
    }

    public static Vector MakeSureMiddleIsWithinLimit( this Vector argVector, Point argStartPoint, Rect argLimit )
    {
        Point pStepMiddle = argStartPoint + argVector / 2;

        if ( argLimit.Contains( pStepMiddle ) )
        {
            return argVector;
        }

        double dDeltaX = 0;
        double dDeltaY = 0;

        // Each axis takes the start-to-edge distance, follows the vector's slope for the other
        // axis, then doubles it so the new midpoint sits on that edge. Example: start (0,0),
        // vector (10,4), right edge 3 gives dDeltaX 3, dDeltaY 1.2, result (6,2.4) with midpoint
        // (3,1.2).
        if ( pStepMiddle.X > argLimit.Right )
        {
            dDeltaX = argLimit.Right - argStartPoint.X;
        }
        else if ( pStepMiddle.X < argLimit.Left )
        {
            dDeltaX = argLimit.Left - argStartPoint.X;
        }

        Vector vOut = argVector;

        if ( dDeltaX != 0 )
        {
            dDeltaY = dDeltaX / ( argVector.X / argVector.Y );
            vOut = new Vector( dDeltaX * 2, dDeltaY * 2 );
        }

        dDeltaX = 0;
        dDeltaY = 0;

        if ( pStepMiddle.Y < argLimit.Top )
        {
            dDeltaY = argLimit.Top - argStartPoint.Y;
        }
        else if ( pStepMiddle.Y > argLimit.Bottom )
        {
            dDeltaY = argLimit.Bottom - argStartPoint.Y;
        }

        if ( dDeltaY != 0 )
        {
            dDeltaX = dDeltaY * ( argVector.X / argVector.Y );

            Vector vTemp = new Vector( dDeltaX * 2, dDeltaY * 2 );

            // vOut still equal to argVector means the X pass changed nothing; otherwise both axes
            // overshoot and the shorter candidate is kept, stopping the midpoint at the edge
            // reached first.
            if ( vOut == argVector )
            {
                vOut = vTemp;
            }
            else
            {
                if ( vTemp.Length < vOut.Length )
                {
                    vOut = vTemp;
                }
            }
        }

        return vOut;
    }
}
