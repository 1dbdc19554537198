using ImgCore;
using GARTARO.ModelCoreWrapper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ALLATO.Core.LocalAdjustments.Mask
{
    /// <summary>
    /// Wrapper class for creating a C1 mask in the core layers
    /// Used in CreateMask()
    /// - MaskType: the type of mask to create
    /// - IsFilled: whether the mask will be filled in completely or not
    /// - BlendMode: the type of blending that the mask will have when applied
    /// - LumaParameters: optional parameter for setting the range of luminance values to which the adjustment will be applied (in destructive edits only)
    /// - SkinOptions: optional parameter for setting the effect of the mask during destructive edits to skin tones (in destructive edits only)
    /// - SubmaskName: side-channel piece of text to set on the created mask (e.g. to indicate the effect it applies)
    /// - MaskDensity: part of the pixel channel data of the mask; controls the strength of the mask effect
    /// </summary>
    public class CoreMaskDescriptor
    {
        /// <summary>
        /// Contains the gradient parameters data if this mask was a linear gradient
        /// </summary>
        public LinearGradientParameters? LinearParameters { get; set; }

        /// <summary>
        /// Contains the gradient parameters data if this mask was a radial gradient
        /// </summary>
        public RadialGradientParameters? RadialParameters { get; set; }

        /// <summary>
        /// Density defaults to 0 and MaskType to UndefinedMask. Luma and skin options stay null
        /// unless they are passed.
        /// </summary>
        public CoreMaskDescriptor(
            IC_CompositeMaskBlendMode argBlendMode,
            string argSubmaskName,
            MaskType argMaskType = MaskType.UndefinedMask,
            McLumaParameters argLumaParameters = null,
            McSkinOptions argSkinOptions = null,
            float argMaskDensity = 0)
        {

            MaskType = argMaskType;
            Density = argMaskDensity;
            LumaParameters = argLumaParameters;
            SkinOptions = argSkinOptions;

            BlendMode = argBlendMode;
            SubmaskName = argSubmaskName;
        }

        /// <summary>
        /// Only chooses between FilledMask and UndefinedMask. Gradient mask types are set through
        /// CreateLinear or CreateRadial.
        /// </summary>
        public CoreMaskDescriptor(
            IC_CompositeMaskBlendMode argBlendMode,
            string argSubmaskName,
            bool argIsFilled,
            McLumaParameters argLumaParameters = null,
            McSkinOptions argSkinOptions = null,
            float argMaskDensity = 0)
        {
            MaskType = argIsFilled ? MaskType.FilledMask : MaskType.UndefinedMask;
            Density = argMaskDensity;
            LumaParameters = argLumaParameters;
            SkinOptions = argSkinOptions;

            BlendMode = argBlendMode;
            SubmaskName = argSubmaskName;
        }

        /// <summary>
        /// Builds a LinearMask descriptor carrying its gradient. Luma, skin options and density
        /// keep the constructor defaults (null, null, 0).
        /// </summary>
        public static CoreMaskDescriptor CreateLinear(
            IC_CompositeMaskBlendMode blendMode,
            string submaskName,
            LinearGradientParameters parameters)
        {

            var maskDescriptor = new CoreMaskDescriptor(
                blendMode,
                submaskName,
                MaskType.LinearMask);
            // Both the type and the parameters are needed: HasLinearParameters is false if either
            // is missing.
            maskDescriptor.LinearParameters = parameters;

            return maskDescriptor;
        }

        /// <summary>
        /// Radial counterpart of CreateLinear. HasRadialParameters needs both MaskType.RadialMask
        /// and the parameters set here.
        /// </summary>
        public static CoreMaskDescriptor CreateRadial(
            IC_CompositeMaskBlendMode blendMode,
            string submaskName,
            RadialGradientParameters parameters)
        {
            var maskDescriptor = new CoreMaskDescriptor(
                blendMode,
                submaskName,
                MaskType.RadialMask);
                maskDescriptor.RadialParameters = parameters;
            return maskDescriptor;
        }

        // Properties
        public MaskType MaskType { get; set; }
        public McLumaParameters LumaParameters { get; set; }
        public McSkinOptions SkinOptions { get; set; }
        public IC_CompositeMaskBlendMode BlendMode { get; set; }
        public string SubmaskName { get; set; }
        public float Density { get; set; }
        public bool IsFilled => MaskType == MaskType.FilledMask;
        /// <summary>
        /// Parameters set on a descriptor of another MaskType are ignored here and in ToString.
        /// </summary>
        public bool HasLinearParameters => MaskType == MaskType.LinearMask && LinearParameters.HasValue;
        public bool HasRadialParameters => MaskType == MaskType.RadialMask && RadialParameters.HasValue;


        /// <summary>
        /// Prints at most one gradient block, chosen by MaskType. For example, a linear mask adds
        /// Start, Stop and Mid to two decimals.
        /// </summary>
        public override string ToString()
        {
            string baseInfo = $"MaskType={MaskType} " +
                              $"SubmaskName='{SubmaskName}' " +
                              $"BlendMode={BlendMode} " +
                              $"Density={Density:0.###}";

            string linearInfo = HasLinearParameters
                ? $" Linear(Start=({LinearParameters.Value.StartX:0.##},{LinearParameters.Value.StartY:0.##}) " +
                  $"Stop=({LinearParameters.Value.StopX:0.##},{LinearParameters.Value.StopY:0.##}) " +
                  $"Mid={LinearParameters.Value.Midpoint:0.##})"
                : string.Empty;

            string radialInfo = HasRadialParameters
                ? $" Radial(C=({RadialParameters.Value.CenterX:0.##},{RadialParameters.Value.CenterY:0.##}) " +
                  $"L0=({RadialParameters.Value.Locus0X:0.##},{RadialParameters.Value.Locus0Y:0.##}) " +
                  $"L1=({RadialParameters.Value.Locus1X:0.##},{RadialParameters.Value.Locus1Y:0.##}) " +
                  $"Inner={RadialParameters.Value.InnerScale:0.##} " +
                  $"Fill={RadialParameters.Value.Fill})"
                : string.Empty;

            return baseInfo + linearInfo + radialInfo;
        }

        /// <summary>
        /// Struct for bundling up and sending linear gradient parameters across the web service boundary
        /// </summary>
        public struct LinearGradientParameters
        {
            public float StartX;
            public float StartY;
            public float StopX;
            public float StopY;
            public float Midpoint;
        }

        /// <summary>
        /// Struct for bundling up and sending radial gradient parameters across the web service boundary
        /// </summary>
        public struct RadialGradientParameters
        {
            public float CenterX;
            public float CenterY;
            public float Locus0X;
            public float Locus0Y;
            public float Locus1X;
            public float Locus1Y;
            public float InnerScale;
            /// <summary>
            /// Holds the core fill option as an int. MapRadial and UnmapRadial cast between the
            /// two.
            /// </summary>
            public int Fill;
        }
    }

    /// <summary>
    /// Utility class capable of mapping between Core gradient parameters and UI gradient parameter space
    /// </summary>
    internal sealed class GradientParametersMapper
    {
        private readonly double m_width;
        private readonly double m_height;
        /// <summary>
        /// In degrees, and always one of 0, 90, 180 or 270 once ComputeBaseRotation has run.
        /// </summary>
        private readonly double m_baseRotation;

        // Transform matrices for linear gradients, absolute point to UI (and back again)
        private readonly Matrix m_absolutePointTransform;
        private readonly Matrix m_inverseAbsolutePointTransform;

        // General transformation matrices - relative and inverse relative point to UI (and back again)
        private readonly Matrix m_relativePointTransform;
        private readonly Matrix m_inverseRelativePointTransform;

        // Transform matrices transforming linear and radial gradient points to regularized UI space
        private readonly Matrix m_relativePointTransformFixedAspectRatio;
        /// <summary>
        /// These scale both axes by the larger image side, so a direction keeps its angle on a
        /// non-square image.
        /// </summary>
        private readonly Matrix m_inverseRelativePointTransformFixedAspectRatio;

        /// <summary>
        /// Constructs the utility class.
        /// Note that the gradient is always represented in UI space in the normal orientation (i.e. at zero rotation).
        /// Applying the base rotation is used to map it to the correct location/rotation for the image with which the gradient parameters will be used,
        /// so the size and rotation are needed to compute that correctly.  The size is not rotated because the other rotation steps pull out any 90 degree
        /// rotations from the mask rotation parameter.
        /// </summary>
        /// <param name="argSize">The size of the image onto which the masks are to be mapped</param>
        /// <param name="argRotation">The rotation of the image (i.e. mask rotation parameter)</param>
        internal GradientParametersMapper(Size argSize, double argRotation)
        {
            // Non-positive sizes fall back to 1, so the 1/width and 1/height scales never divide
            // by zero.
            m_width = argSize.Width <= 0 ? 1 : argSize.Width;
            m_height = argSize.Height <= 0 ? 1 : argSize.Height;
            m_baseRotation = ComputeBaseRotation(argRotation);

            // Each pair is built from the same width, height and rotation, so each inverse undoes
            // its forward transform.
            m_absolutePointTransform = BuildAbsolutePointTransform();
            m_inverseAbsolutePointTransform = BuildInverseAbsolutePointTransform();

            m_relativePointTransform = BuildRelativePointTransform();
            m_inverseRelativePointTransform = BuildInverseRelativePointTransform();

            m_relativePointTransformFixedAspectRatio = BuildRelativePointTransformFixedAspect();
            m_inverseRelativePointTransformFixedAspectRatio = BuildInverseRelativePointTransformFixedAspect();
        }

        /// <summary>
        /// Determines how many 90 degree rotations the gradient needs to apply to remain stationary relative to how the image rotates.
        /// Uses round to even because the mask orientation isn't strictly 0/90/180/270 - it is more like 0/89.93/... so some care needs to be taken
        /// to make that map back correctly.  It's stale anyway at that point since it gets updated every time the user makes a change in the UI
        /// and we apply the new mask assuming that the current state is as was rendered before the last change, so rounding down for the last little
        /// bit before each step is enough to cover it since the UI itself will have rounded down each time the image rotates.
        /// </summary>
        /// <param name="argRotation">The rotation from the mask orientation parameter</param>
        /// <returns>The number of 90 degree rotations to orient the gradient in its "normal" position relative to the rotation angle</returns>
        private static float ComputeBaseRotation(double argRotation)
        {
            // C# % keeps the sign of the dividend, so -90 stays -90 here and becomes 270 after the
            // shift.
            double wrappedRotation = argRotation % 360.0;
            if (wrappedRotation < 0.0)
            {
                wrappedRotation += 360.0;
            }

            // Math.Round sends halves to the even neighbour. So 89.93 gives 90 and 45 gives 0, but
            // 135 gives 180 and 350 gives 360.
            float result = (float)(Math.Round(wrappedRotation / 90.0) * 90.0);
            // Values just under 360, such as 350, round up to 360. They are folded to 0 so the
            // result stays in 0..270.
            if (result >= 360f)
            {
                result = 0f;
            }

            return result;
        }

        /// <summary>
        /// Builds a transformation matrix that will transform points from Core space to UI space including the base rotation and centering
        /// </summary>
        private Matrix BuildAbsolutePointTransform()
        {
            // With Prepend, the last call runs first on a point: scale to 0..1, move the centre to
            // the origin, rotate, then move back. For a 4000x3000 image at 90 degrees, (4000, 0)
            // becomes (1, 0), then (0.5, -0.5), then (0.5, 0.5), then (1, 1).
            Matrix transform = Matrix.Identity;
            transform.TranslatePrepend(0.5, 0.5);
            transform.RotatePrepend(m_baseRotation);
            transform.TranslatePrepend(-0.5, -0.5);
            transform.ScalePrepend(1.0 / m_width, 1.0 / m_height);
            return transform;
        }

        /// <summary>
        /// Builds a transformation matrix that will transform points from UI space to Core space including undoing the base rotation and centering
        /// </summary>
        /// <returns>A matrix that will transform from UI space to Core space accounting for base rotation and centering</returns>
        private Matrix BuildInverseAbsolutePointTransform()
        {
            // Runs the forward steps in reverse order with the opposite angle. In the example
            // above, (1, 1) maps back to (4000, 0).
            Matrix transform = Matrix.Identity;
            transform.ScalePrepend(m_width, m_height);
            transform.TranslatePrepend(0.5, 0.5);
            transform.RotatePrepend(-m_baseRotation);
            transform.TranslatePrepend(-0.5, -0.5);
            return transform;
        }

        /// <summary>
        /// Builds a transformation matrix that will transform points from Core space to UI space including the base rotation but no centering
        /// </summary>
        private Matrix BuildRelativePointTransform()
        {
            // There is no translation: the input is treated as a displacement, so it is only
            // scaled per axis and rotated, never re-centred.
            Matrix transform = Matrix.Identity;
            transform.RotatePrepend(m_baseRotation);
            transform.ScalePrepend(1.0 / m_width, 1.0 / m_height);
            return transform;
        }

        /// <summary>
        /// Builds a transformation matrix that will transform points from UI space to Core space including the base rotation but no centering
        /// </summary>
        private Matrix BuildInverseRelativePointTransform()
        {
            Matrix transform = Matrix.Identity;
            transform.ScalePrepend(m_width, m_height);
            transform.RotatePrepend(-m_baseRotation);
            return transform;
        }

        /// <summary>
        /// Builds a transformation matrix that will transform points from Core space to UI space including the base rotation but no centering or offsetting,
        /// and regularizes points so that the UI is treated as a square for radial computations when it is not naturally square
        /// </summary>
        private Matrix BuildRelativePointTransformFixedAspect()
        {
            // Uses a uniform scale by the larger side. On a 4000x3000 image the offset (300, 300)
            // becomes (0.075, 0.075) rather than (0.075, 0.1), so its angle is kept.
            Matrix transform = Matrix.Identity;

            double maxDim = 1.0 / Math.Max(m_width, m_height);
            transform.RotatePrepend(m_baseRotation);
            transform.ScalePrepend(maxDim, maxDim);

            return transform;
        }

        /// <summary>
        /// Builds a transformation matrix that will transform points from UI space to Core space including the base rotation but no centering or offsetting,
        /// and regularizes points so that the core image is treated as a square for radial computations when it is not naturally square
        /// </summary>
        private Matrix BuildInverseRelativePointTransformFixedAspect()
        {
            // Undoes the rotation first and then scales up by the larger side, the reverse of the
            // forward fixed-aspect transform.
            Matrix transform = Matrix.Identity;

            double maxDim = Math.Max(m_width, m_height);
            transform.ScalePrepend(maxDim, maxDim);
            transform.RotatePrepend(-m_baseRotation);

            return transform;
        }

        /// <summary>
        /// Converts Core linear gradient parameters into UI space, accounting for offsets and rotations and centering
        /// </summary>
        /// <param name="argLinearParams">Core-space linear gradient parameters</param>
        /// <returns>UI space linear gradient parameters</returns>
        internal CoreMaskDescriptor.LinearGradientParameters MapLinear(IC_LinearGradientParameters argLinearParams)
        {
            Point coreStart = new Point(argLinearParams.start.x, argLinearParams.start.y);
            Point coreStop = new Point(argLinearParams.stop.x, argLinearParams.stop.y);

            // The endpoints are split into their midpoint and two offsets from it. The midpoint
            // goes through the per-axis, centred transform. The offsets use the uniform scale, so
            // the gradient's direction is kept on non-square images. Example, 4000x3000 at 0
            // degrees: start (0, 0) and stop (4000, 3000) give centre (0.5, 0.5) and offsets of
            // plus or minus (0.5, 0.375). The UI start is then (0, 0.125) and the stop is (1,
            // 0.875).
            Point center = new Point(
                (coreStart.X + coreStop.X) * 0.5,
                (coreStart.Y + coreStop.Y) * 0.5);

            Point startOffset = new Point(coreStart.X - center.X, coreStart.Y - center.Y);
            Point stopOffset = new Point(coreStop.X - center.X, coreStop.Y - center.Y);

            Point mappedCenter = m_absolutePointTransform.Transform(center);
            Point relativeStart = m_relativePointTransformFixedAspectRatio.Transform(startOffset);
            Point relativeStop = m_relativePointTransformFixedAspectRatio.Transform(stopOffset);


            Point mappedStart = mappedCenter + (Vector)relativeStart;
            Point mappedStop = mappedCenter + (Vector)relativeStop;

            // Midpoint is not a position, so it is copied unchanged.
            return new CoreMaskDescriptor.LinearGradientParameters
            {
                StartX = (float)mappedStart.X,
                StartY = (float)mappedStart.Y,
                StopX = (float)mappedStop.X,
                StopY = (float)mappedStop.Y,
                Midpoint = argLinearParams.midpoint
            };
        }

        /// <summary>
        /// Converts UI linear gradient parameters into Core space, accounting for offsets and rotations and centering
        /// </summary>
        /// <param name="argLinearParams">UI space linear gradient parameters</param>
        /// <returns>Core space linear gradient parameters</returns>
        internal IC_LinearGradientParameters UnmapLinear(CoreMaskDescriptor.LinearGradientParameters argLinearParams)
        {
            // Mirrors MapLinear. Affine transforms keep midpoints, so the UI midpoint maps to the
            // core midpoint. A map followed by an unmap returns the input up to float rounding.
            Point uiStart = new Point(argLinearParams.StartX, argLinearParams.StartY);
            Point uiStop = new Point(argLinearParams.StopX, argLinearParams.StopY);

            Point center = new Point(
                (uiStart.X + uiStop.X) * 0.5,
                (uiStart.Y + uiStop.Y) * 0.5);

            Point startOffset = new Point(uiStart.X - center.X, uiStart.Y - center.Y);
            Point stopOffset = new Point(uiStop.X - center.X, uiStop.Y - center.Y);

            Point transformedCenter = m_inverseAbsolutePointTransform.Transform(center);
            Point relativeStart = m_inverseRelativePointTransformFixedAspectRatio.Transform(startOffset);
            Point relativeStop = m_inverseRelativePointTransformFixedAspectRatio.Transform(stopOffset);

            Point mappedStart = transformedCenter + (Vector)relativeStart;
            Point mappedStop = transformedCenter + (Vector)relativeStop;

            return new IC_LinearGradientParameters
            {
                start = new IC_POINTF { x = (float)mappedStart.X, y = (float)mappedStart.Y },
                stop = new IC_POINTF { x = (float)mappedStop.X, y = (float)mappedStop.Y },
                midpoint = argLinearParams.Midpoint
            };
        }

        /// <summary>
        /// Converts Core radial gradient parameters into UI space, accounting for offsets and rotations and centering
        /// </summary>
        /// <param name="argRadialParams">Core space radial gradient parameters</param>
        /// <returns>UI space radial gradient parameters</returns>
        internal CoreMaskDescriptor.RadialGradientParameters MapRadial(IC_RadialGradientParameters argRadialParams)
        {
            // Unlike the linear offsets, the loci use the per-axis relative transform without
            // centering. Each axis is therefore scaled by its own image side, not by the larger
            // one.
            Point center = m_absolutePointTransform.Transform(
                new Point(argRadialParams.center.x, argRadialParams.center.y));

            Point locus0 = m_relativePointTransform.Transform(
                new Point(argRadialParams.locus0.x, argRadialParams.locus0.y));

            Point locus1 = m_relativePointTransform.Transform(
                new Point(argRadialParams.locus1.x, argRadialParams.locus1.y));

            return new CoreMaskDescriptor.RadialGradientParameters
            {
                CenterX = (float)center.X,
                CenterY = (float)center.Y,
                Locus0X = (float)locus0.X,
                Locus0Y = (float)locus0.Y,
                Locus1X = (float)locus1.X,
                Locus1Y = (float)locus1.Y,
                InnerScale = argRadialParams.innerScale,
                Fill = (int)argRadialParams.fill
            };
        }

        /// <summary>
        /// Converts UI radial gradient parameters into Core space, accounting for offsets and rotations and centering
        /// </summary>
        /// <param name="argRadialParams">UI space radial gradient parameters</param>
        /// <returns>Core space radial gradient parameters</returns>
        internal IC_RadialGradientParameters UnmapRadial(CoreMaskDescriptor.RadialGradientParameters argRadialParams)
        {
            // Undoes MapRadial with the matching inverse transforms. InnerScale passes through
            // unchanged and Fill is cast back to the core enum.
            Point center = m_inverseAbsolutePointTransform.Transform(
                new Point(argRadialParams.CenterX, argRadialParams.CenterY));

            Point locus0 = m_inverseRelativePointTransform.Transform(
                new Point(argRadialParams.Locus0X, argRadialParams.Locus0Y));

            Point locus1 = m_inverseRelativePointTransform.Transform(
                new Point(argRadialParams.Locus1X, argRadialParams.Locus1Y));

            return new IC_RadialGradientParameters
            {
                center = new IC_POINTF { x = (float)center.X, y = (float)center.Y },
                locus0 = new IC_POINTF { x = (float)locus0.X, y = (float)locus0.Y },
                locus1 = new IC_POINTF { x = (float)locus1.X, y = (float)locus1.Y },
                innerScale = argRadialParams.InnerScale,
                fill = (IC_ParametricMaskFillOptions)argRadialParams.Fill
            };
        }
    }
}
