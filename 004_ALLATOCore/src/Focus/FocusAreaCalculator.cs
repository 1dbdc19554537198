/*
 * Finds a focus point for an image variant from the largest confidently detected face: that face's
 * center and its nearest eye center. CalculateAsync first checks a cache keyed by the core image
 * UUID. On a miss it makes sure a proxy exists for the variant, then runs face detection through
 * the injected delegate, both on the thread pool. FindCorrectFace filters and ranks the faces, and
 * CalculateFaceArea stores the outcome in the cache, including a null when no face qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ALLATO.Core.FaceDetection;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using ALLATO.Framework.Collections.Concurrent;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.Focus
{
    public class FocusAreaCalculator : IFocusAreaCalculator
    {
        private readonly IVariantProcessHelper m_variantProcessHelper;
        private readonly Func<ICoreImage, IEnumerable<McFace>> m_getOrDetectFaces;
        private readonly ILog m_logger;

        private const FocusAreaResult? c_noFace = null;
        /// <summary>
        /// The cache is keyed by ICoreImage.UUID rather than the variant's UUID, so all variants of
        /// one image share one entry.
        /// </summary>
        private readonly Cache<Guid, FocusAreaResult?> m_imageToFocusAreaResultCache = new(
            MaximumNumberOfResults,
            null);

        /// <summary>
        /// The comparison is inclusive: a face with exactly 0.8 confidence is kept.
        /// </summary>
        private const float c_minimumFaceConfidence = 0.8f;
        private const uint MaximumNumberOfResults = 100000;

        public FocusAreaCalculator(
            IVariantProcessHelper argVariantProcessHelper,
            Func<ICoreImage, IEnumerable<McFace>> argGetOrDetectFaces,
            ILog argLogger)
        {
            m_variantProcessHelper = argVariantProcessHelper;
            m_getOrDetectFaces = argGetOrDetectFaces;
            m_logger = argLogger;
        }

        public async Task<FocusAreaResult?> CalculateAsync(ICoreVariant argVariant)
        {
            // A cached null also counts as a hit, so an image already found to have no face
            // returns at once without running detection again.
            if (m_imageToFocusAreaResultCache.TryGet(argVariant.CoreImage.UUID, false, out FocusAreaResult? cachedFocusArea))
            {
                return cachedFocusArea;
            }
            try
            {
                // When proxy creation returns false or throws, null is returned without touching
                // the cache, so a later call for the same image tries again.
                if (!await Task.Run(() => m_variantProcessHelper.CreateProxyForVariantIfNeeded(argVariant)))
                {
                    return c_noFace;
                }
            }
            catch (Exception e)
            {
                m_logger.LogExceptionAndDebugFailApplication(e, $"Failed to get a proxy file as part of calculating the focus area for variant '{argVariant.UUID}' '{argVariant.CoreImage.FileName}'");
                return c_noFace;
            }

            try
            {
                // An exception from detection escapes before CalculateFaceArea's cache Add runs,
                // so that failure is not cached either.
                return await Task.Run(() => CalculateFaceArea(argVariant.CoreImage));
            }
            catch (Exception e)
            {
                m_logger.LogExceptionAndDebugFailApplication(e, $"Failed to calculate focus area for variant '{argVariant.UUID}' '{argVariant.CoreImage.FileName}'");
                return c_noFace;
            }
        }

        private FocusAreaResult? CalculateFaceArea(ICoreImage argImage)
        {
            McFace? mcFace = FindCorrectFace(argImage);

            if (mcFace is null)
            {
                m_imageToFocusAreaResultCache.Add(argImage.UUID, c_noFace);
                return null;
            }

            var focusArea = new FocusAreaResult(mcFace.Value.FaceCenter(), mcFace.Value.GetNearestEyeCenter());
            m_imageToFocusAreaResultCache.Add(argImage.UUID, focusArea);
            return focusArea;
        }

        private McFace? FindCorrectFace(ICoreImage argImage)
        {
            // Faces below 0.8 confidence are dropped and the rest are ordered by bounding-box
            // area, largest first. For example, faces of 0.7 at 200x200, 0.9 at 100x100 and 0.95
            // at 50x50 yield the 100x100 face. OrderByDescending is stable, so among equal areas
            // the face the delegate returned first wins.
            var faces = m_getOrDetectFaces(argImage)
              .Where(f => f.Confidence >= c_minimumFaceConfidence)
              .OrderByDescending(f => f.BoundingBox.Width * f.BoundingBox.Height)
              .ToList();

            return faces.Count == 0 ? null : faces.First();
        }

        public record FocusAreaResult(Point FaceCenter, Point NearestEyeCenter);
    }
}
