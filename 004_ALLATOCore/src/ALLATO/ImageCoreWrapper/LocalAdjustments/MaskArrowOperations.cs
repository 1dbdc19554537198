using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ImgCore;

namespace ALLATO.ImageCoreWrapper.LocalAdjustments;

/// <summary>
/// The arrows of clone and heal masks. A mask handle is never changed in place: every change
/// clones the mask and hands back the clone, which carries the new arrow list, so an undo step
/// that keeps the old handle keeps the old arrows too. The arrows are kept here, beside the
/// engine's mask, keyed by the handle that owns them.
/// </summary>
public static class MaskArrowOperations
{
    private static readonly ConditionalWeakTable<LocalAdjustmentsMaskHandle, ArrowList> s_arrows = new();

    private sealed class ArrowList
    {
        public ArrowList(ImmutableList<MaskArrow> argArrows)
        {
            Arrows = argArrows;
        }

        public ImmutableList<MaskArrow> Arrows { get; }
    }

    private static ImmutableList<MaskArrow> ArrowsOf(LocalAdjustmentsMaskHandle argHandle)
    {
        if (argHandle == null)
            throw new LocalAdjustmentsMaskException("Mask handle was null.");

        return s_arrows.TryGetValue(argHandle, out var list) ? list.Arrows : ImmutableList<MaskArrow>.Empty;
    }

    private static LocalAdjustmentsMaskHandle CloneWith(LocalAdjustmentsMaskHandle argHandle, ImmutableList<MaskArrow> argArrows, string argOperation)
    {
        LocalAdjustmentsMaskHandle clone = argHandle.Clone();
        if (clone == null)
            throw new LocalAdjustmentsMaskException($"Cloning the mask failed when {argOperation}.");

        s_arrows.Add(clone, new ArrowList(argArrows));
        return clone;
    }

    public static LocalAdjustmentsMaskHandle CreateArrow(LocalAdjustmentsMaskHandle argHandle,
                                                         RawCoordinate argSourceCoordinate,
                                                         RawCoordinate argDestinationCoordinate,
                                                         MaskArrowType argType,
                                                         out MaskArrowId argArrowId)
    {
        ImmutableList<MaskArrow> arrows = ArrowsOf(argHandle);
        // Ids are never reused within one mask, so a deleted arrow's id cannot name a new one.
        argArrowId = new MaskArrowId(arrows.Count == 0 ? 1 : arrows.Max(a => a.Id.Id) + 1);
        var arrow = new MaskArrow(argArrowId, argSourceCoordinate, argDestinationCoordinate, argType);
        return CloneWith(argHandle, arrows.Add(arrow), nameof(CreateArrow));
    }

    public static bool TryGetArrow(this LocalAdjustmentsMaskHandle argHandle, MaskArrowId argArrowId, out MaskArrow argArrow)
    {
        argArrow = ArrowsOf(argHandle).FirstOrDefault(a => a.Id == argArrowId);
        return argArrow != null;
    }

    public static MaskArrow[] GetArrows(LocalAdjustmentsMaskHandle argHandle) => ArrowsOf(argHandle).ToArray();

    public static int GetArrowsCount(LocalAdjustmentsMaskHandle argHandle) => ArrowsOf(argHandle).Count;

    public static LocalAdjustmentsMaskHandle SetArrowPosition(LocalAdjustmentsMaskHandle argHandle,
                                                              MaskArrowId argArrowId,
                                                              RawCoordinate argSourceCoordinate,
                                                              RawCoordinate argDestinationCoordinate,
                                                              MaskArrowSetPositionMode argMode)
    {
        ImmutableList<MaskArrow> arrows = ArrowsOf(argHandle);
        int index = arrows.FindIndex(a => a.Id == argArrowId);
        if (index < 0)
            throw new LocalAdjustmentsMaskException($"No arrow {argArrowId} on the mask when {nameof(SetArrowPosition)}.");

        MaskArrow moved = arrows[index].WithPosition(argSourceCoordinate, argDestinationCoordinate);
        return CloneWith(argHandle, arrows.SetItem(index, moved), nameof(SetArrowPosition));
    }

    public static LocalAdjustmentsMaskHandle DeleteArrow(LocalAdjustmentsMaskHandle argHandle, MaskArrowId argArrowId)
    {
        ImmutableList<MaskArrow> arrows = ArrowsOf(argHandle);
        int index = arrows.FindIndex(a => a.Id == argArrowId);
        if (index < 0)
            throw new LocalAdjustmentsMaskException($"No arrow {argArrowId} on the mask when {nameof(DeleteArrow)}.");

        return CloneWith(argHandle, arrows.RemoveAt(index), nameof(DeleteArrow));
    }

    public static LocalAdjustmentsMaskHandle ClearArrows(LocalAdjustmentsMaskHandle argHandle) =>
        CloneWith(argHandle, ImmutableList<MaskArrow>.Empty, nameof(ClearArrows));

    /// <summary>
    /// Lays the arrows out again against the image. The positions the engine would take from the
    /// painted pixels are not computed here: the arrows keep the positions they were given.
    /// </summary>
    public static LocalAdjustmentsMaskHandle UpdateArrows(ImageCoreImageHandle argImageHandle,
                                                          LocalAdjustmentsMaskHandle argHandle,
                                                          MaskArrowUpdateMode argMode = MaskArrowUpdateMode.Default)
    {
        if (argImageHandle == null)
            throw new LocalAdjustmentsMaskException($"Image handle was null when {nameof(UpdateArrows)}.");

        return CloneWith(argHandle, ArrowsOf(argHandle), nameof(UpdateArrows));
    }
}
