/*
 * Mirrors ImgCore anchor points along either axis and converts between them and the corner and
 * edge manipulation enums. SwitchAnchorX and SwitchAnchorY reflect a compass anchor across the
 * vertical or horizontal midline. CalculateDefaultAnchor uses them to pick the edge opposite a
 * resized side. The ToCornerManipulation, ToEdgeManipulation and ToIC methods form inverse pairs.
 * Each pair accepts only corners or only edges, plus center, and throws for any other value.
 */
using ALLATO.Framework.Extensions;

using System;

namespace ALLATO.Common
{
    public static class IC_AnchorPointExtensionsMethods
    {
        /// <summary>
        /// Mirrors top to bottom: apNW becomes apSW and apN becomes apS. Anchors on the horizontal
        /// midline (apCenter, apW, apE) are returned as they are.
        /// </summary>
        public static ImgCore.IC_AnchorPoint SwitchAnchorY(this ImgCore.IC_AnchorPoint argAnchor)
        {
            switch (argAnchor)
            {
                case ImgCore.IC_AnchorPoint.apCenter:
                case ImgCore.IC_AnchorPoint.apW:
                case ImgCore.IC_AnchorPoint.apE:
                    return argAnchor;

                case ImgCore.IC_AnchorPoint.apNW: return ImgCore.IC_AnchorPoint.apSW;
                case ImgCore.IC_AnchorPoint.apNE: return ImgCore.IC_AnchorPoint.apSE;
                case ImgCore.IC_AnchorPoint.apSW: return ImgCore.IC_AnchorPoint.apNW;
                case ImgCore.IC_AnchorPoint.apSE: return ImgCore.IC_AnchorPoint.apNE;
                case ImgCore.IC_AnchorPoint.apN: return ImgCore.IC_AnchorPoint.apS;
                case ImgCore.IC_AnchorPoint.apS: return ImgCore.IC_AnchorPoint.apN;

                // Any value not listed above becomes apCenter instead of throwing an exception.
                default:
                    return ImgCore.IC_AnchorPoint.apCenter;
            }
        }

        /// <summary>
        /// Mirrors left to right: apNE becomes apNW and apE becomes apW. Anchors on the vertical
        /// midline (apCenter, apN, apS) are returned as they are.
        /// </summary>
        public static ImgCore.IC_AnchorPoint SwitchAnchorX(this ImgCore.IC_AnchorPoint argAnchor)
        {
            switch (argAnchor)
            {
                case ImgCore.IC_AnchorPoint.apCenter:
                case ImgCore.IC_AnchorPoint.apN:
                case ImgCore.IC_AnchorPoint.apS:
                    return argAnchor;

                case ImgCore.IC_AnchorPoint.apNW: return ImgCore.IC_AnchorPoint.apNE;
                case ImgCore.IC_AnchorPoint.apNE: return ImgCore.IC_AnchorPoint.apNW;
                case ImgCore.IC_AnchorPoint.apSW: return ImgCore.IC_AnchorPoint.apSE;
                case ImgCore.IC_AnchorPoint.apSE: return ImgCore.IC_AnchorPoint.apSW;
                case ImgCore.IC_AnchorPoint.apE: return ImgCore.IC_AnchorPoint.apW;
                case ImgCore.IC_AnchorPoint.apW: return ImgCore.IC_AnchorPoint.apE;

                default:
                    return ImgCore.IC_AnchorPoint.apCenter;
            }
        }

        /// <summary>
        /// Gives the edge opposite the side being resized; for example, apE passes through
        /// SwitchAnchorX and comes back as apW, and apN comes back as apS. Corners, apCenter and
        /// any other value come back unchanged, not flipped to the opposite corner.
        /// </summary>
        public static ImgCore.IC_AnchorPoint CalculateDefaultAnchor(this ImgCore.IC_AnchorPoint argResizingSide)
        {
            switch (argResizingSide)
            {
                case ImgCore.IC_AnchorPoint.apN:
                case ImgCore.IC_AnchorPoint.apS:
                    return argResizingSide.SwitchAnchorY();

                case ImgCore.IC_AnchorPoint.apE:
                case ImgCore.IC_AnchorPoint.apW:
                    return argResizingSide.SwitchAnchorX();

                default:
                    return argResizingSide;
            }
        }

        /// <summary>
        /// Only the four corners and apCenter map; an edge such as apN throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static AnchorPointCornerManipulation ToCornerManipulation(this ImgCore.IC_AnchorPoint argAnchor)
        {
            switch (argAnchor)
            {
                case ImgCore.IC_AnchorPoint.apNW: return AnchorPointCornerManipulation.TopLeft;
                case ImgCore.IC_AnchorPoint.apNE: return AnchorPointCornerManipulation.TopRight;
                case ImgCore.IC_AnchorPoint.apSE: return AnchorPointCornerManipulation.BottomRight;
                case ImgCore.IC_AnchorPoint.apSW: return AnchorPointCornerManipulation.BottomLeft;
                case ImgCore.IC_AnchorPoint.apCenter: return AnchorPointCornerManipulation.Center;
            }

            throw new ArgumentOutOfRangeException(nameof(argAnchor), argAnchor, null);
        }

        /// <summary>
        /// The edge counterpart: the four edges and apCenter map, and any corner throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static AnchorPointEdgeManipulation ToEdgeManipulation(this ImgCore.IC_AnchorPoint argAnchor)
        {
            switch (argAnchor)
            {
                case ImgCore.IC_AnchorPoint.apN: return AnchorPointEdgeManipulation.Top;
                case ImgCore.IC_AnchorPoint.apS: return AnchorPointEdgeManipulation.Bottom;
                case ImgCore.IC_AnchorPoint.apE: return AnchorPointEdgeManipulation.Right;
                case ImgCore.IC_AnchorPoint.apW: return AnchorPointEdgeManipulation.Left;
                case ImgCore.IC_AnchorPoint.apCenter: return AnchorPointEdgeManipulation.Center;
            }

            throw new ArgumentOutOfRangeException(nameof(argAnchor), argAnchor, null);
        }

        /// <summary>
        /// Inverse of ToEdgeManipulation, so ToEdgeManipulation followed by ToIC returns the
        /// starting value for each edge and for apCenter.
        /// </summary>
        public static ImgCore.IC_AnchorPoint ToIC(this AnchorPointEdgeManipulation argAnchor)
        {
            switch (argAnchor)
            {
                case AnchorPointEdgeManipulation.Left: return ImgCore.IC_AnchorPoint.apW;
                case AnchorPointEdgeManipulation.Right: return ImgCore.IC_AnchorPoint.apE;
                case AnchorPointEdgeManipulation.Top: return ImgCore.IC_AnchorPoint.apN;
                case AnchorPointEdgeManipulation.Bottom: return ImgCore.IC_AnchorPoint.apS;
                case AnchorPointEdgeManipulation.Center: return ImgCore.IC_AnchorPoint.apCenter;
            }

            throw new ArgumentOutOfRangeException(nameof(argAnchor), argAnchor, null);
        }

        /// <summary>
        /// Inverse of ToCornerManipulation; a round trip from any corner or from apCenter returns
        /// the same value.
        /// </summary>
        public static ImgCore.IC_AnchorPoint ToIC(this AnchorPointCornerManipulation argAnchor)
        {
            switch (argAnchor)
            {
                case AnchorPointCornerManipulation.TopRight: return ImgCore.IC_AnchorPoint.apNE;
                case AnchorPointCornerManipulation.TopLeft: return ImgCore.IC_AnchorPoint.apNW;
                case AnchorPointCornerManipulation.BottomRight: return ImgCore.IC_AnchorPoint.apSE;
                case AnchorPointCornerManipulation.BottomLeft: return ImgCore.IC_AnchorPoint.apSW;
                case AnchorPointCornerManipulation.Center: return ImgCore.IC_AnchorPoint.apCenter;
            }

            throw new ArgumentOutOfRangeException(nameof(argAnchor), argAnchor, null);
        }
    }
}
