using ImgCore;

namespace ALLATO.Core.LocalAdjustments;

/// <summary>
/// This class represents an immutable local adjustments mask. This is achieved by cloning the original mask, and most critically by ensuring that the cloned mask is never exposed to the
/// outside world.
/// </summary>
public class ImmutableLocalAdjustmentsMask
{
    private readonly LocalAdjustmentsMask m_clonedMask;

    /// <summary>
    /// The mask is stored as given, not copied; the caller passes a clone it keeps no other
    /// reference to.
    /// </summary>
    public ImmutableLocalAdjustmentsMask(LocalAdjustmentsMask argClonedMask)
    {
        m_clonedMask = argClonedMask;
    }

    /// <summary>
    /// The returned handle should NEVER be returned to the outside world (e.g. passed to other methods outside this class).
    /// Any operation invoked on the mask handle has to be thought about in terms of purity.
    /// </summary>
    public LocalAdjustmentsMaskHandle GetHandle()
    {
        return m_clonedMask.GetHandle();
    }
}
