using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ImgCore
{
    /// <summary>
    /// What a local adjustment mask holds: painted pixels, a parametric shape, a luminosity range
    /// or a composite of sub masks.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_MaskType
    {
        Rasterized = 0,
        LinearGradient = 1,
        RadialGradient = 2,
        Luma = 3,
        Composite = 4,
        Parametric = 5,
        IC_MaskType_UNIFORM = 6
    }

    /// <summary>
    /// How a sub mask joins the ones before it in a composite.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_CompositeMaskBlendMode
    {
        Normal = 0,
        Union = 1,
        Subtract = 2,
        Intersect = 3,
        AsRequested = 4,
        IC_COMPOSITE_MASK_BLEND_LUMA = 5
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_MaskCompositionParameters
    {
        public IC_CompositeMaskBlendMode BlendMode;
        public bool Enable;
        public float Opacity;
        public uint UserFlags;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_ParametricMaskFillOptions
    {
        CenterFromFullToNone = 0,
        CenterFromNoneToFull = 1,
    }

    /// <summary>
    /// A linear gradient from full at start to none at stop; midpoint (0..1) moves the half-way
    /// line between them.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LinearGradientParameters
    {
        public IC_POINTF start;
        public IC_POINTF stop;
        public float midpoint;
    }

    /// <summary>
    /// An elliptic gradient around center, its axes given by the two loci; innerScale (0..1) sizes
    /// the fully covered inner ellipse.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RadialGradientParameters
    {
        public IC_POINTF center;
        public IC_POINTF locus0;
        public IC_POINTF locus1;
        public float innerScale;
        public IC_ParametricMaskFillOptions fill;
    }

    /// <summary>
    /// A luminosity range mask: full between RangeLo and RangeHi, falling off over FalloffLo and
    /// FalloffHi.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_MaskRangeParametersLuma
    {
        public float RangeLo;
        public float RangeHi;
        public float FalloffLo;
        public float FalloffHi;
        public bool Invert;
        public float Radius;
        public float Sensitivity;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_MaskRefineParam
    {
        public float radius;
    }

    /// <summary>
    /// The body parts a skin mask covers.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_SkinMaskOptions
    {
        public bool face;
        public bool body;
        public bool irisAndPupil;
        public bool sclera;
        public bool eyebrows;
        public bool lips;
        public bool hair;
        public bool clothes;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_DrawBufUserBlockType
    {
        Type1 = 1,
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_BrushShape
    {
        IC_BRUSH_CIRCULAR = 0,
        IC_BRUSH_BLURRED_CIRCULAR = 1,
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RectF
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_RectI
    {
        public int left;
        public int top;
        public int width;
        public int height;
    }

    /// <summary>
    /// A guide line drawn into an exported file: position along the image, direction and colour.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_Guide
    {
        public float position;
        public int direction;
        public IC_RGB32 color;
    }

    /// <summary>
    /// The kinds of AI crop composition.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_AutoCropCompositionType
    {
        AUTO = 0,
        PORTRAIT = 1,
        BACKUP = 2,
        Faces = 3,
        Subject = 4
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_AutoCropMethod
    {
        AUTO = 0,
        GEOMETRIC = 1,
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_AutoCropSizePriority
    {
        PREFERENCE = 0,
        AutoFit = 1,
        FixedMargins = 2,
        FlexibleWidth = 3,
        FlexibleHeight = 4,
    }

    /// <summary>
    /// What an AI crop keeps of a composition: aspect ratio, anchor and the subject's place and
    /// size, relative to the image.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_AutoCropGuides
    {
        public float aspectRatio;
        public float anchorPointX;
        public float anchorPointY;
        public float subjectCenterX;
        public float subjectCenterY;
        public float subjectWidth;
        public float subjectHeight;
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    public enum IC_SegmentationType
    {
        Subject = 0,
        Sky = 1,
        Background = 2,
        Skin = 3,
    }

    /// <summary>
    /// The lens and its settings an LCC was shot with.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_LensSettingLCC
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string lensID;
        public IC_LensType lensType;
        public IC_LensSetting lensSettings;
    }

    /// <summary>
    /// The look of a reference image, as match-look keeps it to apply to others.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_Look
    {
    }

    /// <summary>
    /// One image tile the dust detector processed, as exported for training.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = false)]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IC_DustTileInformation
    {
    }
}
