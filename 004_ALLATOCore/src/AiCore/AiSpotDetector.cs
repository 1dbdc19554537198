/*
 * Detects dust spots in a variant's image with a native dust detector and turns the native result
 * into an immutable list of Spot values. Each instance owns one detector handle and one processor,
 * and a shared default instance is built lazily on first use. Detection and tile export both set
 * the variant as the processor's source and then run the detector inside one lock, so another call
 * cannot swap the source in between. Disposal takes the same lock before releasing both native
 * objects.
 */
using System.Collections.Generic;
using ImgCore;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.ImageCore;
using GARTARO.ModelCoreWrapper;
using static ALLATO.Core.SpotRemovalList;

namespace ALLATO.Core.AiCore
{
    /// <summary>
    /// This class wraps the auto dust removal pipeline in image core with 
    /// the required disposal of managed artifacts.
    /// </summary>
    public class AiSpotDetector : Disposable
    {
        /// <summary>
        /// Default instance. Since ImageCore requires some initialization (ML model loading) which takes a second or so, 
        /// we should avoid repeatly re-initializing this dust detction system
        /// </summary>
        public static readonly System.Lazy<AiSpotDetector> DefaultInstance = new(() => new AiSpotDetector());

        private readonly ImgCore.DustDetectorHandle m_spotDetector = ImgCoreDll.IC_CreateDustDetector();
        private readonly ImageCoreProcessor m_processor = new("Dust detection processor");
        /// <summary>
        /// Guards the detector handle and the processor together, because setting the source and
        /// running detection must happen as one step.
        /// </summary>
        private readonly object m_detectorAndProcessorLock = new();

        public AiSpotDetector()
        {
        }

        public bool AutoDetectSpots(ICoreVariant argVariant, out ImmutableList<Spot> argSpots)
        {
            // Set first so that every false return leaves the caller with an empty list rather
            // than an unassigned one.
            argSpots = ImmutableList<Spot>.Empty;

            if (IsDisposed)
            {
                Log.LogLineAndDebugFail($"Warning: {nameof(AutoDetectSpots)} is called on a disposed AiSpotDetector");
                return false;
            }

            if (!m_processor.IsInitialized)
            {
                Log.LogLineAndDebugFail($"Warning: {nameof(AutoDetectSpots)} is called on a uninitialized ImageCoreProcessor");
                return false;
            }

            // A variant with no native image handle gives false without logging, unlike the two
            // checks above.
            if (argVariant.CoreImage.Handle?.Handle == null)
            {
                return false;
            }

            var processSettings = argVariant.GetICProcessSettings();

            IC_SpotRemovalList result;
            lock (m_detectorAndProcessorLock)
            {
                argVariant.CoreImage.SetAsSource(m_processor);
                if (!m_processor.GetAutoDust(m_spotDetector, ref processSettings, 5, 100, out result))
                {
                    return false;
                }
            }

            var generatedSpots = new List<Spot>();
            // Reads only the first result.count entries of the parallel size, position and type
            // arrays; the type is cast through int to IC_SpotRemovalType.
            for (var num = 0; num < result.count; num++)
            {
                generatedSpots.Add(
                    new Spot(
                        result.spot_size[num],
                        result.spot_pos[num].x,
                        result.spot_pos[num].y,
                        (IC_SpotRemovalType)(int)result.spot_type[num]));
            }

            argSpots = ImmutableList<Spot>.Create(generatedSpots);
            return true;
        }

        /// <summary>
        /// Unlike AutoDetectSpots, this path does not check disposal or processor initialization
        /// before using the processor.
        /// </summary>
        public List<IC_DustTileInformation> ExportProcessedTilesForTrainingAndDebug(ICoreVariant argVariant, int argTileSize, string argProcessedTilePathAndFilenameWithoutExtention)
        {
            var processSettings = argVariant.GetICProcessSettings();

            lock (m_detectorAndProcessorLock)
            {
                argVariant.CoreImage.SetAsSource(m_processor);
                return m_processor.DustTrainingExportProcessedTiles(m_spotDetector, ref processSettings, argTileSize,
                    argProcessedTilePathAndFilenameWithoutExtention);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Taking the detection lock means the handles are not released while a detection or
            // export is still using them.
            lock (m_detectorAndProcessorLock)
            {
                m_spotDetector?.Dispose();
                m_processor?.Dispose();
            }

            base.ReleaseManagedResources();
        }
    }
}
