using ALLATO.Framework;

namespace ALLATO.Core.LocalAdjustments
{
    /// <summary>
    /// Helper class that represents a mask instance cloned before a path drawing is completed.
    /// </summary>
    public class ClonedLocalAdjustmentsMask
    {
        private readonly LocalAdjustmentsMask m_clonedMask;
        /// <summary>
        /// Fixed at construction. It decides whether GetAsMutableMask warns.
        /// </summary>
        private readonly bool m_wasClonedWhilePathDrawingInProgress;

        /// <summary>
        /// False if cloning while a path was being drawn, because this indicates that the mask is not fully formed yet, and manipulating certain things that expect a fully-formaed mask might lead to errors
        /// <br/>Performing a drawing on this mask from the brush control please use the <see cref="LocalAdjustmentsMask.PathChangeHelper"/> using the <see cref="LocalAdjustmentsMask.PathChangeOnlineStartArguments.PathManagementMode.Resume"/>
        /// </summary>
        public bool CanBeUsedAsMutableMask => !m_wasClonedWhilePathDrawingInProgress;

        /// <inheritdoc cref="ClonedLocalAdjustmentsMask"/>
        public ClonedLocalAdjustmentsMask(LocalAdjustmentsMask argClonedMask, bool argWasClonedWhilePathDrawingInProgress)
        {
            m_clonedMask = argClonedMask;
            m_wasClonedWhilePathDrawingInProgress = argWasClonedWhilePathDrawingInProgress;
        }

        /// <summary>
        /// Returns the <see cref="LocalAdjustmentsMask"/> instance to be used as mutable. Consider using <see cref="LocalAdjustmentsMask.PathChangeHelper"/> to perform proper drawing completion operations if needed. 
        /// </summary>
        /// <seealso cref="GetAsImmutableMask"/>
        /// <param name="argCaller">Method name Calling this method for analytics error reporting</param>
        /// <returns>Clone</returns>
        public LocalAdjustmentsMask GetAsMutableMask(string argCaller)
        {
            // A mask cloned mid-path is still handed out. The only effects are a log line with
            // debug fail and an analytics event that carries the caller's name.
            if (!CanBeUsedAsMutableMask)
            {
                Log.LogLineAndDebugFail("Warning: Cloning this mask might result in errors down the road if trying to persist it or perform any brush mask operations. It can be acceptable to use for any processing or render to preview.");
                MaskAnalyticsReporter.Instance.TrackEditWarningByCloneWhileDrawInProgress(argCaller);
            }
            // The same instance is returned on every call, with no copy made here. Edits through
            // it are seen by any immutable wrapper built later.
            return m_clonedMask;
        }

        /// <summary>
        /// Returns the <see cref="LocalAdjustmentsMask"/> instance to be used as immutable, which can safely provide <see cref="ImmutableLocalAdjustmentsMask"/>. 
        /// </summary>
        /// <seealso cref="GetAsMutableMask(string)"/>
        /// <returns>Clone</returns>
        public ImmutableLocalAdjustmentsMask GetAsImmutableMask() => new(m_clonedMask);
    }
}
