using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ImgCore;

namespace ALLATO.Core.LocalAdjustments;

/// <summary>
/// SubmaskList is a wrapper class for the ImageCore composite mask. The underlying mask
/// represents several submasks, some of which may be composited together as linear or radial
/// gradients, luminance masks, or a bitmap mask of the paint brush strokes in the MaskedBitmap tab.
/// 
/// This class provides access to the raw list of all the submasks of the composite mask and can be
/// iterated over with foreach.
/// </summary>
public class SubmaskList : IEnumerable<LocalAdjustmentsMaskHandle>
{
    /// <summary>
    /// The "classic" behavior when submasks were first introduced - submasks would be added on top of each other
    /// </summary>
    public const IC_CompositeMaskBlendMode BlendModeForAdd = IC_CompositeMaskBlendMode.Union;

    /// <summary>
    /// The "classic" behavior when submasks were first introduced - submasks would be erased from preceding submasks
    /// </summary>
    public const IC_CompositeMaskBlendMode BlendModeForSubtract = IC_CompositeMaskBlendMode.Subtract;

    /// <summary>
    /// Submask crop this submask with the previous one
    /// </summary>
    public const IC_CompositeMaskBlendMode BlendModeForIntersect = IC_CompositeMaskBlendMode.Intersect;

    private readonly LocalAdjustmentsMask m_owner = null;
    private readonly LocalAdjustmentsMaskHandle m_handle = null;
    
    /// <summary>
    /// The owner's current handle takes priority, so a list built from an owner follows later
    /// changes to its mask.
    /// </summary>
    private LocalAdjustmentsMaskHandle RootMask => m_owner?.GetHandle() ?? m_handle;

    /// <summary>
    /// Gives the first submask, or the root mask when it is not a composite or has no submasks.
    /// </summary>
    public LocalAdjustmentsMaskHandle HandleToWorkOn =>
        this.FirstOrDefault() ?? RootMask;
    
    private readonly object m_lock = new object();
    
    public SubmaskList(LocalAdjustmentsMask argOwner)
    {
        m_owner = argOwner;
    }

    public SubmaskList(LocalAdjustmentsMaskHandle argHandle)
    {
        m_handle = argHandle;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<LocalAdjustmentsMaskHandle> GetEnumerator()
    {
        // Each enumeration extracts the submasks again. The lock is held until enumeration ends or
        // is disposed, so each pass blocks any other pass on the same list.
        lock (m_lock)
        {
            var current = RootMask;
            // A mask that is not a composite yields an empty list, so callers treat it as having
            // no submasks.
            if (current?.GetImageCoreMaskType() != IC_MaskType.Composite)
                yield break;

            if (ImgCoreDll.IC_MaskCompositeExtract(current, out var subMasks) != IC_Result.resOK)
                yield break;
            if (subMasks == null)
                yield break;

            foreach (var mask in subMasks)
                yield return mask;
        }
    }
}
