using ImgCore;

namespace ALLATO.Core.LocalAdjustments;

/// <summary>Raw submask kind information read from core.</summary>
public readonly record struct SubmaskInformation(
    string? Name,
    ImgCore.IC_CompositeMaskBlendMode? BlendMode,
    LocalAdjustmentsMask.GeneratedMaskContentsType? GeneratedMaskContents,
    bool IsLumaMask,
    bool IsRadialGradient,
    bool IsLinearGradient,
    bool IsBrushMask);
