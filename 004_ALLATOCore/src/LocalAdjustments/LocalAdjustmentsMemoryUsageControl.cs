using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ALLATO.Core.LocalAdjustments.Persistency;
using ALLATO.Framework;
using ALLATO.Core.ModelEntities.Internals;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments
{
    /// <summary>
    /// Keeps a most-recently-used list of images and, once more than 16 are tracked, hands the
    /// oldest unloadable ones to the thread pool to write their masks to disk and free the handles.
    /// </summary>
    internal class LocalAdjustmentsMemoryUsageControl : ILocalAdjustmentsMemoryUsageControl
    {
        /// <summary>
        /// The shared instance saves through TrySaveImageMasks; the constructor lets another save
        /// function be passed in instead.
        /// </summary>
        public static readonly LocalAdjustmentsMemoryUsageControl Instance = new LocalAdjustmentsMemoryUsageControl(TrySaveImageMasks);
        public static bool DisabledBecauseOfUnitTesting;

        private readonly Func<ICoreImage, bool> m_trySaveImageMasks;
        private readonly List<ICoreImage> m_mostRecentlyUsedImages = new List<ICoreImage>();
        /// <summary>
        /// Limit on tracked images, counted per image rather than per mask.
        /// </summary>
        private const int c_maxImagesWithHandlesInMemory = 16;

        public LocalAdjustmentsMemoryUsageControl([NotNull] Func<ICoreImage, bool> argTrySaveImageMasks)
        {
            m_trySaveImageMasks = argTrySaveImageMasks;
        }

        /// <summary>
        /// The purpose here - is since the local adjustment mask handle expands a lot of memory, we
        /// want to keep memory usage down by writing only the most recently used handles to the memory and by
        /// doing so only keeping the rest of the memory stuff in memory. But still and quite obvious - just before
        /// using a mask handle - it must first be allocated with its handle
        /// If the image is not supporting local adjustments and thereby have a mask handle - then it will be ignored.
        /// </summary>
        public void JustUsedAHandleFromThisImage(ICoreImage argImg)
        {
            // When set, nothing is tracked and no masks are ever flushed.
            if (DisabledBecauseOfUnitTesting)
            {
                return;
            }

            if (argImg == null)
            {
                return;
            }

            // Temporary task images are never tracked, so their masks are never flushed by this
            // class.
            if (argImg.TempImageForTask)
            {
                return;
            }

            var imagesToFlush = new List<ICoreImage>();
            // Only the list update happens under the lock; the disk writes are queued after the
            // lock is released, so slow saves never block callers.
            lock (m_mostRecentlyUsedImages)
            {
                // Images are matched by UUID, not by reference, so a different instance of the
                // same image moves the existing entry to the end instead of adding a second one.
                var i = m_mostRecentlyUsedImages.FindIndex(listImg => listImg.UUID == argImg.UUID);
                if (i > -1)
                {
                    m_mostRecentlyUsedImages.RemoveAt(i);
                }

                m_mostRecentlyUsedImages.Add(argImg);
                // Index 0 is the least recently used, so scanning from the front flushes the
                // oldest image that can be unloaded. With 17 entries, one is removed and the count
                // drops back to 16.
                while (m_mostRecentlyUsedImages.Count > c_maxImagesWithHandlesInMemory)
                {
                    var didRemove = true;
                    for (var j = 0; j < m_mostRecentlyUsedImages.Count; ++j)
                    {
                        var imageToFlush = m_mostRecentlyUsedImages[j];
                        if (!CanMasksBeUnloaded(imageToFlush))
                        {
                            // An image can be disposed, and if it happens to be the selected image too, then we must
                            // avoid that the currently selected image is released
                            continue;
                        }

                        // Remove this image for now - and queue it for writing the masks to disk
                        m_mostRecentlyUsedImages.RemoveAt(j);
                        imagesToFlush.Add(imageToFlush);
                        // Despite its name, didRemove stays true only when no entry could be
                        // unloaded, which ends the loop so it cannot spin forever.
                        didRemove = false;
                        break;
                    }

                    if (didRemove)
                    {
                        Log.LogLineAndDebugFail("Error: We can't swap any masks to disk to free up memory - that seems odd");
                        break;
                    }
                }
            }

            foreach (var imageToFlush in imagesToFlush)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (!WriteImageHandlesToDiskAndFreeThemFromMemory(imageToFlush))
                    {
                        // There was an error in flushing the masks to disk - we round robin through the
                        // list of images - so later it will be tried again.
                        lock (m_mostRecentlyUsedImages)
                        {
                            // A failed save puts the image back at the most recently used end, so
                            // it is the last to be picked again. The list may then hold more than
                            // 16 entries until the next call trims it.
                            m_mostRecentlyUsedImages.Add(imageToFlush);
                        }
                    }
                });
            }
        }

        private static bool CanMasksBeUnloaded([NotNull] ICoreImage argImage)
        {
            // A mask being drawn must not have its handle freed under the drawing code.
            if (argImage.CoreVariants.Any(v => v.LocalAdjustmentsLayers.Any(la => la.Mask.IsDrawingInProgress)))
            {
                // Currently in use - so wait with unloading it to the next JustUsedAHandleFromImage
                return false;
            }

            if (argImage is BriviVelImage briviVelImage)
            {
                // The primary selected image keeps its masks in memory even when it is the oldest
                // entry.
                if (ReferenceEquals(briviVelImage, briviVelImage.Document_dontUseMe.PrimarySelectedCollectionSelection.PrimaryVariant?.Image))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles are freed only after a successful save; otherwise the mask data would be lost.
        /// </summary>
        private bool WriteImageHandlesToDiskAndFreeThemFromMemory([NotNull] ICoreImage argImg)
        {
            if (!m_trySaveImageMasks(argImg))
            {
                return false;
            }

            foreach (var variant in argImg.CoreVariants)
            {
                foreach (var adjustment in variant.LocalAdjustmentsLayers)
                {
                    adjustment.Mask.FreeCachedHandle();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false on any failure, including exceptions, so the caller only has to check the
        /// result. Every failure is logged and reported to analytics.
        /// </summary>
        private static bool TrySaveImageMasks([NotNull] ICoreImage argImage)
        {
            var errorMessage = "";
            try
            {
                if (SideCarsPersistency.SaveMasks(argImage, verify: true))
                {
                    // Saved masks, life is good
                    return true;
                }
            }
            catch (SideCarsPersistencyException exc)
            {
                // Drawing in progress gets its own retry message, because the save can succeed
                // later.
                if (exc.Error == SideCarsPersistencyException.ErrorType.DrawingInProgressWhileSavingMask)
                {
                    errorMessage = "Warning: Cannot save mask, due to mask path drawing is in progress. Wait and retry the save at a later point.";
                }
                else
                {
                    errorMessage = exc.Message;
                }
            }
            catch (Exception exc)
            {
                errorMessage = exc.Message;
            }

            Log.LogLineAndDebugFail("Failed to save masks as part of freeing memory for image. Image: '" + argImage.FullpathFilename + "' Error: " + errorMessage);
            MaskAnalyticsReporter.Instance.TrackEditFailedBySwapMaskToDiskToFreeMemory(errorMessage);
            return false;
        }
    }
}
