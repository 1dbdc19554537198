using System;

namespace ALLATO.Core.ModelEntities
{
    /// <summary>
    /// Determines the level of silent operation in which the operastions kicked off by user is invoked. When Silent mode is selected the
    /// specified actions are disabled (no confirmation, no progress bar, etc.)
    /// </summary>
    [Flags]
    public enum SilentModeOptions {
        
        None = 0, //Not silent at all
        /// <summary>
        /// Bit 0, value 1; independent of SilenceConfirmations, so either may be set without the
        /// other.
        /// </summary>
        SilenceProgress = 1 << 0, //Shows no progress bar, semantical user is notified but does not wait - done decision is assumed to be reached, but could still fail.
        SilenceConfirmations = 1 << 1, //Deletion confirmation or optoin selection is being skipped, and assumed selections are auto-chosen.
        /// <summary>
        /// Equals 3, both bits set. Check each flag separately, since a value may carry either bit
        /// alone.
        /// </summary>
        SilenceAll = SilenceProgress | SilenceConfirmations
    }
}
