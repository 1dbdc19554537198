/*
 * Drives the native panorama stitcher through one shared instance. AddImages feeds it each
 * variant's core image and processing settings, and GeneratePreview renders a preview from those
 * images. StitchPanoramaAsync stitches to a file on a long-running task, imports the file into the
 * document and copies adjustments and metadata from the first variant. State records the current
 * stage and is reset to Idle on every exit. IsStopRequested is polled between steps; when it is
 * set, the accumulated images are cleared and the work ends early. The stitch clears the
 * stitcher's images in its finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ImgCore;
using ALLATO.Core.Adjustments;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Utilities;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.MultiImaging;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.MultiImaging
{
    public class PanoramaExecuter
    {
        private readonly MultiImagingAdjustmentTransferer m_multiImagingAdjustmentTransferer =
            new MultiImagingAdjustmentTransferer(MultiImageType.Panorama);

        /// <summary>
        /// Volatile, so a stop request or state change made on one thread is seen by the stitching
        /// task and by State readers on other threads.
        /// </summary>
        private volatile PanoramaState m_panoramaState = PanoramaState.Idle;
        private volatile bool m_isStopRequested = false;

        public static PanoramaExecuter Instance { get; } = new PanoramaExecuter();

        public PanoramaState State
        {
            get => m_panoramaState;
            private set => m_panoramaState = value;
        }

        public bool IsStopRequested
        {
            get => m_isStopRequested;
            set => m_isStopRequested = value;
        }

        /// <summary>
        /// Each variant's core image must have a handle. Any failure, including that check or the
        /// casts, is logged and rethrown as a PanoramaStitchingException of type
        /// UnknownNativeError. On a stop request, the images added so far are cleared and the
        /// method returns without error.
        /// </summary>
        public void AddImages(IEnumerable<IVariant> argVariants)
        {
            State = PanoramaState.AddingImages;
            try
            {
                foreach (var variant in argVariants)
                {
                    if (m_isStopRequested)
                    {
                        State = PanoramaState.Idle;
                        ClearImages();
                        return;
                    }
                    // Settings are read without local adjustment layers and passed to the stitcher
                    // together with the image handle.
                    var settings = ((ICoreVariant)variant).GetProcessSettingsNoLocalAdjLayers(true);
                    if (((ICoreVariant)variant).CoreImage.Handle == null)
                    {
                        throw new Exception("Handle was null when trying to add Image: " + ((ICoreVariant)variant).CoreImage.FileName);
                    }
                    PanoramaStitcher.AddImageToPanorama(((ICoreVariant)variant).CoreImage.Handle.Handle, settings);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(Log.TraceLevel.Error, Log.TraceTag.App, ex, "Panorama AddImages threw exception while adding one of the images");
                throw new PanoramaStitchingException(PanoramaStitchingException.ExceptionType.UnknownNativeError);
            }
            finally
            {
                State = PanoramaState.Idle;
            }
        }

        public PanoramaPreviewResult GeneratePreview(ICProcessSettings argProcessSettings, WarpType argWarpType, Size argPreviewMaxICSize)
        {
            // Returned when a stop request is seen before or after the native preview call: no
            // image and Size.Empty.
            var emptyResult = new PanoramaPreviewResult(null, Size.Empty);

            if (m_isStopRequested)
            {
                State = PanoramaState.Idle;
                ClearImages();
                return emptyResult;
            }

            State = PanoramaState.GeneratingPreview;

            var mergerSettings = new PreviewPanoramaMergeSettings()
            {
                Warptype = argWarpType,
                MaxSize = argPreviewMaxICSize
            };

            var raw = argProcessSettings.Get();
            try
            {
                // The stop flag is checked again after this call, so a request made while it ran
                // discards its output.
                PanoramaStitcher.GeneratePreview(mergerSettings, ref raw, out var estimatedStitchSize, out var outputSource);

                if (m_isStopRequested)
                {
                    State = PanoramaState.Idle;
                    ClearImages();
                    return emptyResult;
                }

                return new PanoramaPreviewResult(outputSource, estimatedStitchSize);
            }
            catch (PanoramaStitchingException)
            {
                // A stitching failure during a stop still clears the images before the exception
                // propagates. Other exception types propagate without clearing.
                if (m_isStopRequested)
                {
                    State = PanoramaState.Idle;
                    ClearImages();
                }
                throw;
            }
            finally
            {
                State = PanoramaState.Idle;
            }
        }

        public void StitchPanoramaAsync(
            IEnumerable<IVariant> argVariants,
            WarpType argWarpType,
            Size argMaxSize,
            Func<IActivity> argCreatePanoramaActivity,
            Action<IBriviVelDocument, ICollection, IImage, bool> argOnCompleted,
            IBriviVelDocument argDocument,
            MaskRegenerationManagers argAiMaskingManager)
        {
            // Runs on a long-running task, so argOnCompleted is invoked on that task's thread, not
            // the caller's. The primary collection is read before stitching starts, and that value
            // is handed to the callback along with the result.
            Task.Factory.StartNew(() =>
            {
                ICollection originalCollection = argDocument.PrimarySelectedCollection;
                bool panoramaSuccessful = TryStitchPanorama(argVariants, argWarpType, argMaxSize,
                    argCreatePanoramaActivity, argDocument, argAiMaskingManager, out IImage panoramaImage);

                argOnCompleted.Invoke(argDocument, originalCollection, panoramaImage, panoramaSuccessful);
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Returns true only after the file is written, imported as an image with a variant, given
        /// the first variant's adjustments and added to the primary collection. Every failure
        /// returns false with argPanoramaImage null, including a thrown exception or an empty
        /// variant list, where First throws.
        /// </summary>
        private bool TryStitchPanorama(IEnumerable<IVariant> argVariants, WarpType argWarpType, Size argMaxSize,
            Func<IActivity> argCreatePanoramaActivity, IBriviVelDocument argDocument, MaskRegenerationManagers argAiMaskingManager, out IImage argPanoramaImage)
        {
            argPanoramaImage = null;
            if (m_isStopRequested)
            {
                State = PanoramaState.Idle;
                ClearImages();
                return false;
            }

            State = PanoramaState.StitchingToFile;
            IActivity stitchingActivity = argCreatePanoramaActivity();
            // Cancelling the activity reaches CancelPanoramaIfStitching through
            // OnActivityStateChanged, which cancels the native stitch while State is
            // StitchingToFile.
            stitchingActivity.ActivityStateChanged += OnActivityStateChanged;
            stitchingActivity.Start();
            IDisposable itemLock = null;

            try
            {
                ICollection collection = argDocument.PrimarySelectedCollection;
                if (collection == null)
                {
                    return false;
                }

                // The first variant supplies the XMP info, the processing settings and, later, the
                // adjustments copied onto the panorama.
                var firstVariant = argVariants.First();

                var settings = new ExportPanoramaMergeSettings()
                {
                    Warptype = argWarpType,
                    MaxSize = argMaxSize,
                    XmpSerializedVariantInfo = ((ICoreVariant)firstVariant)
                        .SerializeVariantInfoAsXmp(MetadataIncludeKeywordsMode.Export),
                };

                var raw = firstVariant.GetProcessSettingsNoLocalAdjLayers(false);

                var panoramaOutputPath = GetPanoramaOutputFilePath(argVariants);

                // The output path stays locked for the whole stitch and is released in the finally
                // block.
                itemLock = argDocument.FileSystem.LockPaths(FileSystem.Enums.ItemLockType.PanoramaStitchingOnFile, panoramaOutputPath);


                //This is a bit odd, but we want the compiler to only generate a single reference to the callback delegate; if we just instantiate it directly into
                //the call below, the compiler will create a new instance each time it's executed, making it impossible for us to create a weak ref.
                var callback = new ICPStatusCallback((messageType, value, ref returnValue, context) =>
                {
                    if (stitchingActivity != null)
                    {
                        // The status value is shown as a percentage and reported as progress out
                        // of 100.
                        stitchingActivity.Detail = value.ToString() + "%";
                        stitchingActivity.SetProgress(value, 100);
                        stitchingActivity.InsertDetailsBelow = false;
                    }
                });
                //Add statuscallback for panorama
                PanoramaStitcher.SetPanoramaStatusCallBack(callback);
                var success = PanoramaStitcher.ProcessPanoramaToFile(settings, ref raw.Get(), panoramaOutputPath);
                // Keeps the delegate reachable until the native call that may invoke it has
                // returned.
                GC.KeepAlive(callback);

                if (!success)
                {
                    return false;
                }

                IImage panoramaImage = argDocument.CreateIImage(panoramaOutputPath, false);

                if (panoramaImage == null)
                {
                    Log.LogLineAndDebugFail($"Failed to create document image for the stitched panorama image file. Settings: '{settings}' Path: '{panoramaOutputPath}'");
                    return false;
                }

                // Runs before CoreVariants[0] is read below, so the new image has a variant to
                // receive the adjustments.
                argDocument.CreateVariantForImageIfNoVariantsInserted(panoramaImage);

                m_multiImagingAdjustmentTransferer.CopyApplyAdjustmentsAndMetadata(firstVariant, panoramaImage.CoreVariants[0], argAiMaskingManager);

                AddToDocumentHelper.AddImageToDocument(argDocument, collection, panoramaImage);
                argPanoramaImage = panoramaImage;

                return true;
            }
            catch (Exception ex)
            {
                Log.LogLineApplication("Panorama stitch threw exception, message: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs on every path, success or failure. It releases the lock, clears the
                // stitcher's images, removes the status callback, stops the activity, returns
                // State to Idle and logs the performance event.
                itemLock?.Dispose();
                ClearImages();
                PanoramaStitcher.SetPanoramaStatusCallBack(null);
                stitchingActivity.Stop();
                State = PanoramaState.Idle;

            PerformanceLogger.DefaultInstance.AddEvent(PerformanceLogger.EventTypes.CreatePanorama);
            }
        }

        public void ClearImages()
        {
            PanoramaStitcher.ClearPanorama();
        }

        /// <summary>
        /// Cancels only during preview generation or stitching to a file; in AddingImages or Idle,
        /// nothing happens.
        /// </summary>
        public void CancelPanoramaIfStitching()
        {
            if (m_panoramaState == PanoramaState.GeneratingPreview || m_panoramaState == PanoramaState.StitchingToFile)
            {
                PanoramaStitcher.CancelPanorama();
            }
        }

        /// <summary>
        /// The namer is given a lookup that lists files in an image's folder whose names start with
        /// the image's name without extension plus a suffix.
        /// </summary>
        private static string GetPanoramaOutputFilePath(IEnumerable<IVariant> argVariants)
        {
            Func<IImage, string, String[]> searchFilesFunc = (image, suffix) =>
                Directory.GetFiles(((ICoreImage)image).PathToImageDirectory, ((ICoreImage)image).FileNameWithoutExtension + suffix + "*");
            return MultiImagingFileNamer.GetNewPanoramaFileName(argVariants, searchFilesFunc);
        }

        private void OnActivityStateChanged(object sender, ActivityProgressStateEventArgs e)
        {
            if (e.State == ActivityState.Cancelled)
            {
                CancelPanoramaIfStitching();
            }
        }
    }

    /// <summary>
    /// Carries the preview bitmap and the estimated stitch size; the empty result has a null bitmap
    /// and Size.Empty.
    /// </summary>
    public class PanoramaPreviewResult
    {
        public System.Windows.Media.Imaging.BitmapSource ImageSource { get; }
        public System.Windows.Size EstimatedStitchSize { get; }

        public PanoramaPreviewResult(System.Windows.Media.Imaging.BitmapSource argImageSource, System.Windows.Size argEstimatedStitchSize)
        {
            ImageSource = argImageSource;
            EstimatedStitchSize = argEstimatedStitchSize;
        }
    }
}
