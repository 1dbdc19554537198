using ImgCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using GARTARO.ModelCoreWrapper;
using System;
using System.IO;

namespace ALLATO.Core.AiCore
{
    /// <summary>
    /// Public interface for representing automatic segmentation masking.
    /// </summary>
    public class AutoMasking : Disposable
    {
        /// <summary>
        /// Long-edge size in pixels at which masks are cached. For example, a 6000×4000 image gets
        /// a scale factor of 1024/6000 ≈ 0.1707.
        /// </summary>
        public const int MASK_LONG_EDGE_RESOLUTION = 1024;

        /// <summary>
        /// Shared processor, used for pre-encoding the variant for the segmentation model
        /// </summary>
        private static readonly ImageCoreProcessor s_imageCoreProcessor = new("AiMasking");

        /// <summary>
        /// Ensures that we don't have multiple segmentations running at the same time.
        /// Because pre-flight (converting raw to rgb) needs to happen in serial, also serializing all of this is fine
        /// </summary>
        private static readonly object s_onlyCreateOneSegmentationAtATime = new();

        /// <summary>
        /// The underlying ICSegmentation object
        /// </summary>
        private readonly SegmentationSession m_segmentationSession;

        /// <summary>
        /// The underlying process settings object.
        /// </summary>
        private IC_ProcessSettings m_processSettings; // non-readonly to make closer to C syntax

        /// <summary>
        /// The underlying image core object.  This one is actually mutable (because we need to pre-algo it to this variant's buffer)
        /// </summary>
        public ICoreVariant Variant;

        /// <summary>
        /// Offer visibility on whether this mask had its segmentation terminated.
        /// </summary>
        public bool WasTerminated { get; set; }
        /// <summary>
        /// Tells the estimation wrapper to process the entire image, rather than just the crop
        /// </summary>
        public bool IsWholeImageEncoding { get; }

        /// <summary>
        /// Based on the current process settings of this processor, does this have a chance of being denoise-based
        /// </summary>
        public bool IsBasedOnDenoise { get; }

        private AutoMasking(SegmentationSession argSegmentationSession, ICoreVariant argVariant, ref IC_ProcessSettings argProcessSettings, bool argIsWholeImageEncoding)
        {
            m_segmentationSession = argSegmentationSession;
            Variant = argVariant;
            m_processSettings = argProcessSettings;
            IsWholeImageEncoding = argIsWholeImageEncoding;
            // AI denoise counts only when its model file exists on disk; if the method is set but
            // the file is missing, the mask is not treated as denoise-based.
            IsBasedOnDenoise = argProcessSettings.imageProcessSettings.denoiseParams.denoiseMethod == IC_DenoiseMethod.IC_DENOISE_AI
                && File.Exists(argProcessSettings.imageProcessSettings.denoiseParams.aiDenoiseFilePath.ToString());
        }

        protected override void ReleaseManagedResources()
        {
            // The lock makes disposal wait for any generation call in progress, since every
            // generation method holds this lock.
            lock (m_segmentationSession)
            {
                m_segmentationSession.Dispose();
            }

            base.ReleaseManagedResources();
        }

        public static double GetPreviewMaskScaleFactor(System.Drawing.SizeF argInputImage)
        {
            // all masks are regenerated at the same resolution as IC_AUTO_MASK_CACHE_TARGET_RESOLUTION if needed so that they are consistent
            //  unfortunately this is different from just generating them in non-cache mode at a smaller resolution because IC_AutoMaskCreate
            //  does centre-cropping first! So they don't always overlap correctly when they're created smaller, and we need to resample them
            double imageLongEdge = Math.Max(argInputImage.Width, argInputImage.Height);
            const float IC_AUTO_MASK_CACHE_TARGET_RESOLUTION = MASK_LONG_EDGE_RESOLUTION;

            // A zero-sized input gives infinity here.
            return IC_AUTO_MASK_CACHE_TARGET_RESOLUTION / imageLongEdge;
        }

        public bool IsValidForVariant(ICoreVariant argVariant) => Variant.Equals(argVariant);

        /// <summary>
        /// Static factory method for creating a IC_AutoMaskCreate function
        /// </summary>
        /// <param name="argVariant"></param>
        /// <param name="argSettings"></param>
        /// <param name="argIsWholeImageEncoding"></param>
        /// <returns></returns>
        public static AutoMasking CreateSegmentation(ICoreVariant argVariant, IC_ProcessSettings argSettings, bool argIsWholeImageEncoding)
        {
            ImgCoreDll.SegmentationSessionHandle segmentationHandle;
            // Session creation happens under the static lock, so only one session is built at a
            // time; the wrapper object is constructed after the lock is released.
            lock (s_onlyCreateOneSegmentationAtATime)
            {
                segmentationHandle = ImgCoreDll.IC_SegmentationSessionCreateV1(ref argSettings);

                if (segmentationHandle == null)
                {
                    return null;
                }

                if (segmentationHandle.IsInvalid)
                {
                    return null;
                }

            }
            // The settings are copied into the instance, so later changes by the caller do not
            // affect this mask.
            return new AutoMasking(new SegmentationSession(segmentationHandle), argVariant, ref argSettings, argIsWholeImageEncoding);
        }

        /// <summary>
        /// Walks the segmentation object through the provided stages
        /// </summary>
        /// <param name="argSegmentationType"></param>
        /// <param name="argCallback"></param>
        /// <returns></returns>
        public IC_Result PreflightSegmentation(IC_SegmentationType argSegmentationType, ICPStatusCallback argCallback)
        {
            // The shared processor's source is set for this call and cleared in finally, so the
            // next user never sees a stale source.
            lock (s_imageCoreProcessor)
            {
                Variant?.CoreImage.SetAsSource(s_imageCoreProcessor);

                try
                {
                    return s_imageCoreProcessor.Preflight(m_segmentationSession, argSegmentationType, argCallback);
                }
                catch (IcException e)
                {
                    // Failures from the native layer are reported as FAILURE rather than thrown to
                    // the caller.
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Information, e.Message + " AI Mask not available");
                    return IC_Result.resError;
                }
                finally
                {
                    s_imageCoreProcessor.ClearSource();
                }
            }
        }

        /// <summary>
        /// Re-invocations of terminate do nothing, so this guarantees that work done terminates
        /// </summary>
        public void TerminateSegmentation()
        {
            // Sessions created for whole-image encoding are never terminated here, and
            // WasTerminated stays false for them.
            lock (m_segmentationSession)
            {
                // This check results in intended behavior for segmentations that are cached, which are not usually terminated through this pathway.
                if (IsWholeImageEncoding == false)
                {
                    ImgCoreDll.IC_SegmentationSessionTerminate(m_segmentationSession.Session);
                    WasTerminated = true;
                }
            }

        }

        /// <summary>
        /// Generates a preview sized mask based on the provided first point, which should be a RAW
        /// coordinate
        /// </summary>
        /// <param name="argRawPoint"></param>
        /// <param name="argMaskTouchesEdges"></param>
        /// <returns></returns>
        public LocalAdjustmentsMaskHandle GeneratePreviewMaskAtPoint(RawCoordinate argRawPoint, out bool argMaskTouchesEdges)
        {
            lock (m_segmentationSession)
            {
                // The same thread takes the session lock again inside this call; C# monitors are
                // re-entrant, so this does not deadlock.
                using SegmentationMaskHandle currentGeneratedMask = GenerateSegmentationAtPoint(argRawPoint, out argMaskTouchesEdges);

                if (currentGeneratedMask == null)
                {
                    return null;
                }

                // The raw segmentation handle stays owned by this code and is disposed when this
                // scope ends, per the conversion's ownership note.
                return ConvertSegmentationHandleToLocalAdjustmentsHandle(currentGeneratedMask, false);
            }
        }

        /// <summary>
        /// Generates an unprocessed segmentation mask at the given point
        /// </summary>
        /// <param name="argRawPoint"></param>
        /// <param name="argMaskTouchesEdges"></param>
        /// <returns></returns>
        public SegmentationMaskHandle GenerateSegmentationAtPoint(RawCoordinate argRawPoint, out bool argMaskTouchesEdges)
        {
            lock (m_segmentationSession)
            {
                // argMaskTouchesEdges is assigned first, because every path, including the
                // exception path, must set the out parameter.
                argMaskTouchesEdges = false;

                try
                {
                    var handle = Variant?.CoreImage?.Handle?.Handle;
                    if (handle is null)
                    {
                        return null;
                    }

                    return m_segmentationSession.GenerateMaskAtPoint(argRawPoint, handle, out argMaskTouchesEdges);
                }
                catch (IcException e)
                {
                    // After logging, the exception falls through and the method returns null.
                    Log.LogExceptionAndDebugFailApplication(e, "Unexpected error. ");
                }
            }

            return null;
        }


        /// <summary>
        /// Convert the segmentation mask handle to a LocalAdjustmentsOutput handle
        /// </summary>
        /// <param name="argSegmentationHandle">
        /// Maintains ownership of the segmentation handle, does not persist reference
        /// </param>
        /// <param name="argUseRefine"></param>
        /// <returns></returns>
        public LocalAdjustmentsMaskHandle ConvertSegmentationHandleToLocalAdjustmentsHandle(SegmentationMaskHandle argSegmentationHandle, bool argUseRefine)
        {
            lock (m_segmentationSession)
            {
                var handle = Variant?.CoreImage?.Handle?.Handle;
                if (handle is null)
                {
                    return null;
                }

                // m_processSettings is passed by ref, so conversions can update the settings kept
                // for this session.
                return m_segmentationSession.ConvertSegmentationHandleToLocalAdjustmentsHandle(handle, ref m_processSettings, argUseRefine, argSegmentationHandle);
            }
        }


        /// <summary>
        /// Generates a mask that should be broadly representative of the whole
        /// subject of the primary detected "object" in the image,
        /// to the extent that object detection determines that an object is present in the image.
        /// </summary>
        /// <returns></returns>
        public LocalAdjustmentsMaskHandle GenerateSubjectMask(bool argMaskBackground)
        {
            lock (m_segmentationSession)
            {
                try
                {
                    if (Variant?.CoreImage?.Handle is not IImageCoreImage imageCoreHandle)
                    {
                        return null;
                    }

                    // Lock order is the session lock first, then the processor lock. The skin-mask
                    // path uses the same order, and any new path should keep it to avoid deadlock.
                    lock (s_imageCoreProcessor)
                    {
                        Variant?.CoreImage?.SetAsSource(s_imageCoreProcessor);
                        return m_segmentationSession.GenerateSubjectMask(imageCoreHandle.Handle, ref m_processSettings,
                            argMaskBackground, s_imageCoreProcessor.Handle);
                    }
                }
                catch (IcException e)
                {
                    Log.LogExceptionAndDebugFailApplication(e, "Unexpected error. ");
                }
            }

            return null;
        }

        /// <summary>
        /// Generates a mask for all skin tones found in the image.
        /// </summary>
        /// <returns></returns>
        public LocalAdjustmentsMaskHandle GenerateSkinMask(IC_SkinMaskOptions argSkinMaskOptions)
        {
            lock (m_segmentationSession)
            {
                try
                {
                    if (Variant?.CoreImage?.Handle is not IImageCoreImage imageCoreHandle)
                    {
                        return null;
                    }

                    lock (s_imageCoreProcessor)
                    {
                        Variant?.CoreImage?.SetAsSource(s_imageCoreProcessor);
                        return m_segmentationSession.GenerateSkinMask(imageCoreHandle.Handle, ref m_processSettings,
                            argSkinMaskOptions, s_imageCoreProcessor.Handle);
                    }

                }
                catch (IcException e)
                {
                    Log.LogExceptionAndDebugFailApplication(e, "Unexpected error. ");
                }
            }

            return null;
        }

        /// <summary>
        /// Generates an unprocessed segmentation mask from the provided rectangle
        /// </summary>
        /// <param name="argRawFirstPoint"></param>
        /// <param name="argRawSecondPoint"></param>
        /// <param name="argMaskTouchesEdges"></param>
        /// <returns></returns>
        public LocalAdjustmentsMaskHandle GeneratePreviewMaskFromRectangle(RawCoordinate argRawFirstPoint, RawCoordinate argRawSecondPoint,
           out bool argMaskTouchesEdges)
        {
            lock (m_segmentationSession)
            {
                // Rectangle counterpart of GeneratePreviewMaskAtPoint; the refine step is skipped
                // here as well.
                using SegmentationMaskHandle currentGeneratedMask = GenerateMaskFromRectangle(argRawFirstPoint, argRawSecondPoint, out argMaskTouchesEdges);

                if (currentGeneratedMask == null)
                {
                    return null;
                }

                return ConvertSegmentationHandleToLocalAdjustmentsHandle(currentGeneratedMask, false);
            }
        }

        /// <summary>
        /// Generates an unprocessed segmentation mask from the provided rectangle
        /// </summary>
        /// <param name="argRawFirstPoint"></param>
        /// <param name="argRawSecondPoint"></param>
        /// <param name="argMaskTouchesEdges"></param>
        /// <returns></returns>
        public SegmentationMaskHandle GenerateMaskFromRectangle(RawCoordinate argRawFirstPoint, RawCoordinate argRawSecondPoint,
            out bool argMaskTouchesEdges)
        {
            lock (m_segmentationSession)
            {
                argMaskTouchesEdges = false;

                try
                {
                    var handle = Variant?.CoreImage?.Handle?.Handle;
                    if (handle is null)
                    {
                        return null;
                    }

                    return m_segmentationSession.GenerateMaskFromRectangle(argRawFirstPoint, argRawSecondPoint, handle, out argMaskTouchesEdges);
                }
                catch (IcException e)
                {
                    Log.LogExceptionAndDebugFailApplication(e, "Unexpected error. ");
                }
            }
            return null;
        }
        /// <summary>
        /// allows callers to probe this segmentation object to determine if specific modes of segmentation are
        /// fully initialized
        /// </summary>
        /// <param name="argSegmentationType"></param>
        /// <returns></returns>
        public bool IsReadyForSegmentationType(IC_SegmentationType argSegmentationType)
        {
            return m_segmentationSession.IsReadyForSegmentationType(argSegmentationType);
        }

        /// <summary>
        /// Adds the given mask to that of a layer. Consumes the mask if successful
        /// </summary>
        /// <param name="argTargetLayer"></param>
        /// <param name="argMaskToAdd"></param>
        /// <param name="argErase"></param>
        /// <returns></returns>
        public static bool AddMaskToExistingLayer(CoreLocalAdjustmentsLayer argTargetLayer, LocalAdjustmentsMaskHandle argMaskToAdd, bool argErase)
        {
            LocalAdjustmentsMaskHandle outputMaskHandle;
            // A layer with no mask yet takes the new mask as it is, and no combine step is run.
            var originalLayerMask = argTargetLayer.Mask.GetHandle();
            if (originalLayerMask == null)
            {
                outputMaskHandle = argMaskToAdd;
            }
            else
            {
                try
                {
                    // If the combine fails, the layer is left unchanged and the method returns
                    // false.
                    IcException.ThrowOnError(originalLayerMask.PerformOperationOnMainMask("CombineMasks",
                        out outputMaskHandle, (LocalAdjustmentsMaskHandle argOriginalMask, out LocalAdjustmentsMaskHandle argOutput) =>
                            SegmentationSession.CombineMasks(argOriginalMask, argMaskToAdd, argErase, out argOutput), false),
                        "PerformOperationOnMainMask", "AddMaskToExistingLayer");
                }
                catch (IcException e)
                {
                    Log.LogExceptionAndDebugFailApplication(e, "Error: CombineMasks failed");
                    return false;
                }
            }

            // The mask is cloned before the layer is given it, and the layer's generated contents,
            // skin options and name carry over to the new mask.
            var outputMetadataMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(outputMaskHandle,
                argTargetLayer.Mask.GeneratedMaskContents, argTargetLayer.Mask.SkinMaskOptions,
                argTargetLayer.Mask.Name);

            // The submask selection is copied explicitly so that replacing the mask keeps the
            // user's current submask.
            outputMetadataMask.SelectedSubmaskIndex = argTargetLayer.Mask.SelectedSubmaskIndex;

            argTargetLayer.Mask = outputMetadataMask;

            return true;
        }
    }
}
