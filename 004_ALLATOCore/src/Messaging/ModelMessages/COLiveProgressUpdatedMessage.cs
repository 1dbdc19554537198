/*
 * Immutable message pairing a progress value with a flag for abandoned variants.
 */
using System;

namespace ALLATO.Core.Messaging.ModelMessages
{
    public sealed class COLiveProgressUpdatedMessage
    {
        public COLiveProgressUpdatedMessage(int? argProgress, bool argHasAbandonedVariants)
        {
            Progress = argProgress;
            HasAbandonedVariants = argHasAbandonedVariants;
        }

        /// <summary>
        /// Nullable: a message may carry no progress value.
        /// </summary>
        public int? Progress { get; }

        public bool HasAbandonedVariants { get; }
    }
}
