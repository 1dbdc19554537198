/*
 * Merges a set of selected image variants into one HDR image file and adds the result to the
 * document next to the inputs. MergeHdr wraps MergeHdrInternal, which checks the selection,
 * reserves an output path and feeds each input, with its lens settings, into the
 * MergeHdrOperations stack. It then decides from the failure count whether to go on. The merge
 * runs under a file-system lock on the output path, and EnsureOutputIsSetUpProperly creates the
 * document image, copies metadata from the primary variant and inserts it into the parent
 * collection. CancelMerge may be called while a merge runs; volatile flags carry the busy and
 * cancel state, and every exit clears the added images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Utilities;
using ALLATO.FileSystem.Enums;
using ALLATO.Framework;
using ALLATO.Framework.IO;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ImageCoreWrapper.MultiImaging;
using GARTARO.ResharperAnnotations;
using static ALLATO.ImageCoreWrapper.MultiImaging.LensSettingsExtractor;
using static ALLATO.ImageCoreWrapper.MultiImaging.MergeHdrException;
using static ALLATO.Framework.PerformanceLogger;
using Array = System.Array;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace ALLATO.Core.MultiImaging
{
	public class HdrMerger : IHdrMerger
	{
		[NotNull]
		private readonly IFileServices m_fileServices;

		[NotNull]
		private readonly Action<string, MergeHdrException.ExceptionType> m_errorLogger;

		/// <summary>
		/// Called with the number of successfully added images when some inputs failed; returning
		/// false stops the merge without producing output.
		/// </summary>
		[NotNull]
		private readonly Func<int, bool> m_errorDialog;

		[NotNull]
		private readonly Action<IVariant> m_autoAdjustVariant;

		/// <summary>
		/// True only while MergeHdr runs; volatile because IsProcessing and CancelMerge can be used
		/// from threads other than the merging one.
		/// </summary>
		private volatile bool m_isProcessing;

		[NotNull]
		private readonly MultiImagingAdjustmentTransferer m_multiImagingAdjustmentTransferer = new MultiImagingAdjustmentTransferer(MultiImageType.HDR);

		[NotNull]
		private readonly LensSettingsExtractor m_lensSettingsExtractor = new LensSettingsExtractor();

		/// <summary>
		/// Set by CancelMerge and checked before each input image; reset when MergeHdr exits so the
		/// next merge does not start out cancelled.
		/// </summary>
		private volatile bool m_isCancelled;

		public HdrMerger([NotNull] IFileServices argFileServices, [NotNull] Action<string, ExceptionType> argErrorLogger, [NotNull] Func<int, bool> argContinueOnFailure, [NotNull] Action<IVariant> argAutoAdjustVariant)
		{
			this.m_fileServices = argFileServices;
			this.m_errorLogger = argErrorLogger;
			this.m_errorDialog = argContinueOnFailure;
			this.m_autoAdjustVariant = argAutoAdjustVariant;
		}

		public bool IsProcessing => this.m_isProcessing;

		public void CancelMerge() {
			this.m_isCancelled = true;
			// Signals the native merge as well, because the flag alone is only checked between
			// input images.
			MergeHdrOperations.CancelHdr();
		}

		/// <summary>
		/// Example: 3 inputs give 3 + 3 = 6 steps, matching the increments in MergeHdrInternal on a
		/// full run: one per input not skipped by continue, one after merging, one after output
		/// setup and one in its finally block.
		/// </summary>
		public int GetTotalMergeStepCount(int argInputVariantsCount) =>
			argInputVariantsCount // number of images to be processed to be added into HDR
			+ 1 // saving output file step
			+ 1 // apply metadata
			+ 1; // everything else

		public void MergeHdr([NotNull] IVariant argPrimaryVariant, [NotNull] IReadOnlyCollection<IVariant> argSelectedVariants, [NotNull] IBriviVelDocument argDocument, [NotNull] HdrMergeSettings argMergeSettings, [NotNull] Action argIncrementProgress, [NotNull] Action<IBriviVelDocument, ICollection, IImage> argShowCompletedNotification) {
			this.m_isProcessing = true;
			try {
				this.MergeHdrInternal(argPrimaryVariant, argSelectedVariants, argDocument, argMergeSettings, argIncrementProgress, argShowCompletedNotification);
			}
			finally {
				// Flags are reset on every exit, including exceptions, so a failed or cancelled
				// merge does not leave the merger busy or cancelled.
				this.m_isProcessing = false;
				this.m_isCancelled = false;
				DefaultInstance.AddEvent(EventTypes.HdrCancelled);
			}
		}

		private void MergeHdrInternal([NotNull] IVariant argPrimaryVariant, [NotNull] IReadOnlyCollection<IVariant> argSelectedVariants, [NotNull] IBriviVelDocument argDocument, [NotNull] HdrMergeSettings argMergeSettings, [NotNull] Action argIncrementProgress, [NotNull] Action<IBriviVelDocument, ICollection, IImage> argShowCompletedNotification) {
			// An empty selection is logged and returns before any path is reserved or image added.
			if (argSelectedVariants.Count == 0)
			{
				Log.LogLineAndDebugFail("HdrMerger: No variants selected when MergeHdr");
				return;
			}

			// Captured before merging so the new image lands in the collection that was selected
			// when the merge began.
			ICollection parentCollection = argDocument.PrimarySelectedCollection;

			// Scans the document's current selection, not argSelectedVariants; any trashed image
			// aborts with an inTrash exception before any work is done.
			foreach (IVariant variant in argDocument.SelectedVariants()) {
				if (argDocument.IsImageTrashed(variant.CoreImage)) {
					throw new MergeHdrException(ExceptionType.inTrash, "Attempting to do HDR merge from Trash. ");
				}
			}

			// Get new name for the resulting HDR
			// We need the output file path early so that we can reserve it to avoid modifications from TC
			var outputFilePath = GetHdrOutputImageFilePath(argSelectedVariants);
			// A null or empty path is reported as an unwriteable output folder.
			if (string.IsNullOrEmpty(outputFilePath))
			{
				throw new MergeHdrException(ExceptionType.outputFolderUnwriteable, "Failed to get folder path.");
			}

			// reorder images so that first image is the primary variant of Hdr stack
			List<IVariant> inputVariants = new List<IVariant> { argPrimaryVariant };
			// Except removes the primary and also any duplicate entries, since it yields distinct
			// items; example: selected {B, A, C} with primary A gives A, B, C.
			IEnumerable<IVariant> inputVariantsExceptPrimary = argSelectedVariants.Except(inputVariants);
			List<IVariant> sortedInputVariants = inputVariants.Concat(inputVariantsExceptPrimary).ToList();

			int successfullyAddedImagesCount = 0;
			int failedImagesCount = 0;
			try
			{
				// Do the actual merge
				foreach (IVariant selectedVariant in sortedInputVariants)
				{
					// break out of loop if user has clicked cancel
					if (this.m_isCancelled)
					{
						// Returning here still runs the finally below, so images already added are
						// cleared.
						return;
					}

					ICoreVariant coreVariant = selectedVariant;
					ICoreImage selectedImage = coreVariant.CoreImage;

					// Create IImageCoreImage which will be input for the merge
					IImageCoreImage? imageCoreImage = selectedImage.Handle;
					// Inputs without a native handle are counted as failures and skipped without a
					// progress step.
					if (imageCoreImage == null ||
						imageCoreImage.Handle == null)
					{
						LogMergeError(ExceptionType.unableToCreateIImageCoreImage, selectedImage);
						failedImagesCount++;
						continue;
					}

					// Extract multi image lens settings
					// no local adjustment layers here wrt input image adjustments
					var settings = coreVariant.GetProcessSettingsNoLocalAdjLayers(true);
					if (this.m_lensSettingsExtractor.Extract(settings, out MultiImageLensSettings multiImageLensSettings) != LensSettingsExtractorResult.Success)
					{
						LogMergeError(ExceptionType.unableToCreateInputParameters, selectedImage);
						failedImagesCount++;
						continue;
					}

					// Add image to the Hdr stack, ask if we should continue if failure
					try
					{
						// A false result from AddImage ends the merge quietly with no output,
						// while a MergeHdrException only fails this one image.
						if (!MergeHdrOperations.AddImage(imageCoreImage, multiImageLensSettings))
						{
							return;
						}

						successfullyAddedImagesCount++;
					}
					catch (MergeHdrException hdrException)
					{
						LogMergeError(hdrException.Type, selectedImage);
						failedImagesCount++;
					}

					argIncrementProgress();
				}

				// determine if we should continue, from the list of errors
				if (failedImagesCount > 0)
				{
					// Example: 4 inputs with 1 failure leave 3 added, so the user is asked with 3;
					// 3 inputs with 2 failures leave 1 and throw. With no failures the merge
					// proceeds whatever the count.
					if (successfullyAddedImagesCount > 1)
					{
						if (!this.m_errorDialog(successfullyAddedImagesCount))
						{
							return;
						}
					}
					else
					{
						throw new MergeHdrException(ExceptionType.tooFewImagesToMerge, "Too few images to succesfully merge");
					}
				}

				IImage outputImage;

				// lock output file so that TC doesn't try to change its metadata,
				// it can cause some unexpected and unwanted behaviour
				using (argDocument.FileSystem.LockPaths(ItemLockType.PanoramaImage, outputFilePath))
				{
					// no local adjustment layers here wrt the thumbnail process settings
					ICProcessSettings primaryVariantSettings = argPrimaryVariant.GetProcessSettingsNoLocalAdjLayers(true);
					bool mergeSuccess = this.DoMerge(argMergeSettings, primaryVariantSettings, outputFilePath);
					if (!mergeSuccess)
					{
						// DoMerge has already removed any partial file when it reports failure.
						return;
					}

					argIncrementProgress();

					outputImage = this.EnsureOutputIsSetUpProperly(
						argPrimaryVariant,
						argDocument,
						parentCollection,
						outputFilePath,
						argMergeSettings.AutoAdjustOnArrival);

					argIncrementProgress();
				}

				argShowCompletedNotification(argDocument, parentCollection, outputImage);
			}
			finally
			{
				// Runs on every exit so the stack starts empty for the next merge; the progress
				// step here is the final "everything else" step.
				MergeHdrOperations.ClearAddedImages();
				argIncrementProgress();
			}
		}

		/// <summary>
		/// Returns the result of DoHdrMerge; a false result or an exception leaves mergeSuccess
		/// false, so the finally deletes any partly written output. A failed delete is only logged,
		/// so the original exception or false result still reaches the caller.
		/// </summary>
		private bool DoMerge([NotNull] HdrMergeSettings argMergeSettings, [NotNull] ICProcessSettings argThumbnailProcessSettings, [NotNull] string argOutputFilePath)
		{
			bool mergeSuccess = false;
			try
			{
				mergeSuccess = MergeHdrOperations.DoHdrMerge(argMergeSettings, argThumbnailProcessSettings, argOutputFilePath);
				return mergeSuccess;
			}
			finally
			{
				if (!mergeSuccess)
				{
					// Merge didnt complete, remove incomplete output file
					if (this.m_fileServices.Exists(argOutputFilePath))
					{
						try
						{
							this.m_fileServices.Delete(argOutputFilePath);
						}
						catch (Exception e)
						{
							Log.LogLineAndDebugFail("Warning: Failed to remove temp file after Hdr merge. " +
													"File path: '" + argOutputFilePath + "' " +
													"Error: " + e.Message);
						}
					}
				}
			}
		}

		[NotNull]
		private IImage EnsureOutputIsSetUpProperly([NotNull] IVariant argPrimaryVariant, [NotNull] IBriviVelDocument argDocument, [NotNull] ICollection argSelectedCollection, [NotNull] string argOutputFilePath, bool argAutoAdjustOnArrival)
		{
			IImage newHdrImage = argDocument.CreateIImage(argOutputFilePath, false);
			if (newHdrImage == null)
			{
				throw new MergeHdrException(ExceptionType.cannotCreateIImage, "Failed to create document image for the merged Hdr image file. " +
																			   "Path: '" + argOutputFilePath + "'");
			}

			// The metadata copy and auto adjustment below index the image's first variant, so a
			// variant must exist by this point.
			argDocument.CreateVariantForImageIfNoVariantsInserted(newHdrImage);

			// Copy metadata from the primary input variant to the newly created image
			this.m_multiImagingAdjustmentTransferer.CopyApplyMetaData(
				argPrimaryVariant,
				newHdrImage.CoreVariants[0]);

			// Auto adjustment runs after the metadata copy and before the image is added to the
			// document.
			if (argAutoAdjustOnArrival)
			{
				this.m_autoAdjustVariant(newHdrImage.Variants[0]);
			}

			AddToDocumentHelper.AddImageToDocument(
				argDocument,
				argSelectedCollection,
				newHdrImage);

			return newHdrImage;
		}

		private static string GetHdrOutputImageFilePath([NotNull] IReadOnlyCollection<IVariant> argSelectedVariants)
		{
			// Lists files in the chosen image's folder whose names start with its base name plus
			// the suffix, such as IMG_0007_HDR*; the namer parses these to pick the next free
			// number.
			Func<IImage, string, string[]> readFilesFromDiskFunc = (image, HdrSuffix) => Directory.GetFiles(((ICoreImage)image).PathToImageDirectory, ((ICoreImage)image).FileNameWithoutExtension + HdrSuffix + "*");
			return MultiImagingFileNamer.GetNewHdrFileName(argSelectedVariants, readFilesFromDiskFunc);
		}

		private void LogMergeError(ExceptionType argError, [CanBeNull] ICoreImage argImage = null)
		{
			// A missing image is logged with an empty file name.
			string fileInfo = argImage?.FileName ?? string.Empty;
			this.m_errorLogger(fileInfo, argError);
		}
	}
}
