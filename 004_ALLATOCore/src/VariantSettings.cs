using System;

namespace ALLATO.Core
{
    /// <summary>
    /// The settings of a variant as the model keeps them. This part holds the types nested in it:
    /// the processing counters and the lens layer flags.
    /// </summary>
    public partial class VariantSettings
    {
        /// <summary>
        /// Counts the changes that need a new high-resolution render, a new low-resolution render
        /// and a new sync. Counters compare in that order.
        /// </summary>
        public sealed class ProcessCounters : IComparable<ProcessCounters>
        {
            public ProcessCounters()
            {
            }

            public ProcessCounters(long argHighResCounter, long argLowResCounter, long argSyncCounter)
            {
                HighResCounter = argHighResCounter;
                LowResCounter = argLowResCounter;
                SyncCounter = argSyncCounter;
            }

            public long HighResCounter { get; }

            public long LowResCounter { get; }

            public long SyncCounter { get; }

            public int CompareTo(ProcessCounters argOther)
            {
                if (argOther == null)
                {
                    return 1;
                }

                int result = HighResCounter.CompareTo(argOther.HighResCounter);
                if (result == 0)
                {
                    result = LowResCounter.CompareTo(argOther.LowResCounter);
                }

                return result == 0 ? SyncCounter.CompareTo(argOther.SyncCounter) : result;
            }
        }

        /// <summary>
        /// Which lens layer settings a stored variant field affects.
        /// </summary>
        [Flags]
        public enum LensLayerSettingsAffectingCurves
        {
            None = 0
        }
    }
}
