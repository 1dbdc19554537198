/*
 * Pairs a thumbnail cache handle with the version it was made from and its requested quality, so a
 * cached thumbnail can be checked for staleness. VersionInfo keeps its own copy of the process
 * counters plus an overlays counter and compares them two ways.
 */
using System;

namespace ALLATO.Core
{
    public struct CachedThumbHandleAndVersionNumber
    {
        /// <summary>
        /// The default value has a null handle and a null version, so HasImage is false and
        /// ThumbnailLookVersion uses the fallback below.
        /// </summary>
        public static readonly CachedThumbHandleAndVersionNumber Empty = default(CachedThumbHandleAndVersionNumber);

        public readonly ThumbnailCacheHandle ThumbnailHandle;
        private readonly VersionInfo m_thumbnailLookVersion;
        /// <summary>
        /// With no stored version, a fresh VersionInfo with default counters and overlays counter
        /// -1 is built on each read.
        /// </summary>
        public VersionInfo ThumbnailLookVersion => m_thumbnailLookVersion ?? new VersionInfo(new VariantSettings.ProcessCounters(), -1L); // return some number always less than a cached version
        public readonly ThumbnailQualitiesEnum DesiredQuality;

        public CachedThumbHandleAndVersionNumber(ThumbnailCacheHandle argThumbnail, VersionInfo argThumbnailLookVersion, ThumbnailQualitiesEnum argDesiredQuality)
        {
            ThumbnailHandle = argThumbnail;
            m_thumbnailLookVersion = argThumbnailLookVersion;
            DesiredQuality = argDesiredQuality;
        }

        public bool HasImage => (ThumbnailHandle != null) && !ThumbnailHandle.IsEmpty;

        /// <summary>
        /// Enum to describe what quality of thumbnail we are processing
        /// </summary>
        public enum ThumbnailQualitiesEnum
        {
            /// <summary>
            /// processed is explicitly 0, so it is the quality of a default struct.
            /// </summary>
            processed = default(int),
            fromDiskCache,
            embedded
        }

        public class ThumbnailCacheHandle
        {
            public ThumbnailCacheHandle(long argHandle)
            {
                Handle = argHandle;
            }

            public readonly long Handle;

            /// <summary>
            /// A handle at or below zero counts as no image.
            /// </summary>
            public bool IsEmpty => Handle <= 0;
        }

        public class VersionInfo
        {
            [GARTARO.ResharperAnnotations.NotNull]
            public readonly VariantSettings.ProcessCounters VariantProcessCounters;
            public readonly long OverlaysCounter;

            public VersionInfo(VariantSettings.ProcessCounters argVariantProcessCounters, long argOverlaysCounter)
            {
                if (argVariantProcessCounters != null)
                {
                    // Builds a new instance from the three counters instead of keeping the
                    // caller's object. A null argument becomes default counters, which keeps the
                    // NotNull field set.
                    VariantProcessCounters = new VariantSettings.ProcessCounters(argVariantProcessCounters.HighResCounter, argVariantProcessCounters.LowResCounter, argVariantProcessCounters.SyncCounter);
                }
                else
                {
                    VariantProcessCounters = new VariantSettings.ProcessCounters();
                }
                OverlaysCounter = argOverlaysCounter;
            }

            public bool IsOverlayOutOfDate(VersionInfo argNeededVersion)
            {
                // True only when strictly older. Overlays 3 against a needed 5 is out of date,
                // while 5 against a needed 3 is not.
                return OverlaysCounter.CompareTo(argNeededVersion.OverlaysCounter) < 0;
            }

            public bool IsThumbnailOutOfDate(VersionInfo argNeededVersion)
            {
                // Any difference, older or newer, marks the thumbnail out of date.
                return VariantProcessCounters.CompareTo(argNeededVersion.VariantProcessCounters) != 0;
            }

            public int CompareTo(VersionInfo argVersionInfo)
            {
                var comp = VariantProcessCounters.CompareTo(argVersionInfo.VariantProcessCounters);
                // Process counters decide first, and the overlays counter only breaks ties.
                return comp == 0 ? OverlaysCounter.CompareTo(argVersionInfo.OverlaysCounter) : comp;
            }
        }
    }
}
