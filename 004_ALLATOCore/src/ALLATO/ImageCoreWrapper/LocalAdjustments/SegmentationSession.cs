using System.Drawing;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// An AI segmentation session of one image (<see cref="Session"/>, made by
/// IC_SegmentationSessionCreateV1) and the masks asked of it. Finding the subject, the skin or
/// what lies at a point is the engine's trained analysis, which its stand-in does not do: the
/// session is never ready, gives no segmentation and no converted or combined mask. A bitmap of
/// a segmentation becomes a mask of the bitmap's size.
/// </summary>
public sealed class SegmentationSession : IDisposable
{
    public SegmentationSession(ImgCoreDll.SegmentationSessionHandle argSession)
    {
        Session = argSession;
    }

    public ImgCoreDll.SegmentationSessionHandle Session { get; }

    public bool IsReadyForSegmentationType(IC_SegmentationType argSegmentationType) => false;

    public SegmentationMaskHandle GenerateMaskAtPoint(RawCoordinate argRawPoint, ImageCoreImageHandle argImage, out bool argMaskTouchesEdges)
    {
        argMaskTouchesEdges = false;
        return null;
    }

    public SegmentationMaskHandle GenerateMaskFromRectangle(RawCoordinate argRawFirstPoint, RawCoordinate argRawSecondPoint, ImageCoreImageHandle argImage, out bool argMaskTouchesEdges)
    {
        argMaskTouchesEdges = false;
        return null;
    }

    public LocalAdjustmentsMaskHandle ConvertSegmentationHandleToLocalAdjustmentsHandle(ImageCoreImageHandle argImage, ref IC_ProcessSettings argProcessSettings, bool argUseRefine, SegmentationMaskHandle argSegmentation) => null;

    public LocalAdjustmentsMaskHandle GenerateSubjectMask(ImageCoreImageHandle argImage, ref IC_ProcessSettings argProcessSettings, bool argMaskBackground, ImageCoreProcessorHandle argProcessor) => null;

    public LocalAdjustmentsMaskHandle GenerateSkinMask(ImageCoreImageHandle argImage, ref IC_ProcessSettings argProcessSettings, IC_SkinMaskOptions argSkinMaskOptions, ImageCoreProcessorHandle argProcessor) => null;

    /// <summary>
    /// Adds (or erases) one mask to another; the engine's pixel work.
    /// </summary>
    public static IC_Result CombineMasks(LocalAdjustmentsMaskHandle argOriginalMask, LocalAdjustmentsMaskHandle argMaskToAdd, bool argErase, out LocalAdjustmentsMaskHandle argOutput)
    {
        argOutput = null;
        return IC_Result.resUnsupported;
    }

    /// <summary>
    /// Null for a missing or empty bitmap.
    /// </summary>
    public static LocalAdjustmentsMaskHandle GetLocalAdjustmentsMaskHandleFromBitmapRef(ImageCoreBitmapHandle argBitmap)
    {
        if (argBitmap == null || argBitmap.IsInvalid)
            return null;
        int width = ImgCoreDll.ICB_GetWidth(argBitmap);
        int height = ImgCoreDll.ICB_GetHeight(argBitmap);
        return width > 0 && height > 0 ? LocalAdjustmentsMaskHandle.Create(new Size(width, height)) : null;
    }

    public void Dispose()
    {
        Session?.Dispose();
    }
}
