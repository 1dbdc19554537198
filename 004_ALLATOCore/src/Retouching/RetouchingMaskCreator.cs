/*
 * Builds a native retouching mask creator for one variant's image and produces segmentation masks
 * for each face from it. The constructor first makes the image the processor source. It takes
 * faces from the variant's retouching layers, or detects and filters new ones when there are no
 * layers or a stored face is rejected, then opens the native handle with those faces. When stored
 * faces were rejected, it also rebuilds every mask type each layer already had against the new
 * faces. Mask creation maps a face to its native index by bounding box, retries while the
 * processor reports busy, and seeds a default skin chroma for skin tone masks.
 */
using System.Drawing;
using ImgCore;
using ALLATO.Common;
using ALLATO.Core.FaceDetection;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ImageCoreWrapper.Retouching;
using GARTARO.ModelCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using static ImgCore.ImgCoreDll;

namespace ALLATO.Core.Retouching;

public class RetouchingMaskCreator
{
	public readonly ICoreVariant Variant;
	/// <summary>
	/// Kept in the same order as the faces passed to the native creator, so a position in this
	/// array is the native face index that the private CreateMask uses.
	/// </summary>
	private readonly McRetouchingFace[] m_faces;
	private const float c_confidenceThreshold = 0.8f;
	private const int c_maximumFaceCount = 32;
	private const float c_minimumFaceDimension = 160.0f;
	/// <summary>
	/// Busy retries allow up to 10 extra attempts 500 ms apart, so one step can block the calling
	/// thread for about 5 seconds.
	/// </summary>
	private const int c_processorBusyMaxRetries = 10;
	private const int c_processorBusyRetryDelayMs = 500;

	private RetouchingMaskCreatorHandle Handle { get; }

	private RetouchingMaskCreator(ICoreVariant argVariant, ImageCoreProcessor argProcessor)
	{
		// Any failure here throws, and TryCreate turns that into a null result; no busy retry is
		// done at this point.
		IcException
			.ThrowOnError(
				argVariant.CoreImage.SetAsSource(argProcessor),
				"Set source for RetouchingMaskCreator");

		var icProcessSettings = argVariant.GetICProcessSettings();

		var variant = argVariant.RetouchingLayers;
		var useMcFaces = variant.Any();

		// Faces come only from layers whose Face has a value; if layers exist but none has one,
		// the array stays empty and no detection runs.
		var detectedFaces = useMcFaces
			? variant.Select(x => x.Face)
				.Where(f => f.HasValue)
				.Select(f => f.Value.ToIcDetectedFace()).ToArray() :
			[];

		// True only when at least one stored face was found and one of them fails IsFaceValid.
		var invalidFaces = detectedFaces.Any() && detectedFaces.Any(face => !IsFaceValid(face));

		if (!useMcFaces || invalidFaces)
		{
			detectedFaces = SelectFacesForRetouching(
					FaceDetectionExecutor.GetOrDetectFaces(argVariant.CoreImage),
					argVariant.CoreImage.ImageDimensions)
				.Select(f => f.McFaceToDetectedFace())
				.ToArray();
		}

		RetouchingMaskCreatorHandle? handle = null;

		IcException
			.ThrowOnError(
				IC_RetouchingNewMaskCreatorWithFaces(ref icProcessSettings, detectedFaces, (uint)detectedFaces.Length, out handle),
				"IC_RetouchingNewMaskCreatorWithFaces");

		// Guards against a success code that comes with no handle.
		if (handle == null) throw new ArgumentNullException(nameof(handle));

		Handle = handle;

		Variant = argVariant;

		m_faces = detectedFaces.Select(f => f.ToMcRetouchingFace()).ToArray();

		// When the stored faces were accepted, existing masks are kept and construction ends here.
		if (!invalidFaces) return;

		// Create masks for the newly created faces

		var faces = EnumerateFaces().ToList();

		// The loop below pairs layer i with face i, so it relies on the layer count matching the
		// face count after this call.
		if (variant.Count != faces.Count)
		{
			variant.CreateLayersIfNeeded(this);
		}

		for (var index = 0; index < variant.Count; index++)
		{
			// Create new retouching mask

			var layer = variant[index];
			var face = faces[index];

			// Mask types are read before the face is replaced, so the same set can be rebuilt for
			// the new face.
			var oldMaskTypes = GetExistingMaskTypes(layer);

			layer.Face = face;

			foreach (var maskType in oldMaskTypes)
			{
				// Each mask type is handled on its own, so a failure is logged and the remaining
				// types and layers are still processed.
				try
				{
					var denoisePath = RetouchingManager.GetPathOfValidDenoiseOrNull(layer.ParentVariant?.CoreImage);
					var newMaskHandle = CreateMask(face, maskType, argProcessor, denoisePath);

					if (newMaskHandle == null)
					{
						Log.LogLineAndDebugFail(
							$"Failed to create mask of type {maskType} for face index {index}. CreateMask returned null for face {face}");
						continue;
					}

					var result = layer.AssignMask(maskType, newMaskHandle);
					if (result != IC_Result.resOK)
					{
						Log.LogLineAndDebugFail(
							$"AssignMask failed when regenerating mask type {maskType} for face index {index}. AssignMask returned {result}");
					}
				}
				catch (Exception e)
				{
					Log.LogExceptionAndDebugFailApplication(
						e,
						$"Exception while regenerating mask type {maskType} for face index {index}");
				}
			}
		}
	}

	/// <summary>
	/// Keeps faces with confidence strictly above 0.8 whose larger pixel side is at least 160, then
	/// keeps the 32 largest by normalized area while restoring their detection order. Example: on a
	/// 4000x3000 image a 0.05x0.04 box is 200x120 pixels, so its larger side of 200 passes; a
	/// 0.03x0.04 box gives 120x120 and is dropped.
	/// </summary>
	internal static IReadOnlyList<McFace> SelectFacesForRetouching(IEnumerable<McFace> argFaces, Size argImageSize)
	{
		// Image dimensions must be valid to convert normalized bounding box to pixel dimensions.
		if (argImageSize.Width <= 0 || argImageSize.Height <= 0)
		{
			return [];
		}

		return argFaces
			.Where(face => face.Confidence > c_confidenceThreshold)
			.Where(face =>
				Math.Max(
					(float)face.BoundingBox.Width * argImageSize.Width,
					(float)face.BoundingBox.Height * argImageSize.Height)
					>= c_minimumFaceDimension)
			.ToList()
			.Select((face, index) => (Face: face, Index: index))
			.OrderByDescending(x => x.Face.BoundingBox.Width * x.Face.BoundingBox.Height)
			.Take(c_maximumFaceCount)
			.OrderBy(x => x.Index)
			.Select(x => x.Face)
			.ToList();
	}

	private static List<IC_RetouchingMaskType> GetExistingMaskTypes(CoreRetouchingLayer argLayer)
	{
		var existingMaskTypes = new List<IC_RetouchingMaskType>();

		// Iterate over all mask types that could be present in the layer. Unused ones will be null.
		foreach (var maskType in CoreRetouchingLayer.ImplementedMaskTypes)
		{
			// A type whose lookup throws is logged and treated as absent.
			try
			{
				// Check if this mask type exists
				if (argLayer.GetMaskWithType(maskType) != null)
				{
					existingMaskTypes.Add(maskType);
				}
			}
			catch (Exception e)
			{
				Log.LogExceptionAndDebugFailApplication(e, "Failed to get existing masks for retouching layer");
			}
		}

		return existingMaskTypes;
	}

	/// <summary>
	/// Returns null instead of throwing when construction fails for any reason, including a native
	/// error or a busy processor at the first SetAsSource.
	/// </summary>
	public static RetouchingMaskCreator? TryCreate(ICoreVariant argVariant, ImageCoreProcessor argProcessor)
	{
		try
		{
			return new RetouchingMaskCreator(argVariant, argProcessor);
		}
		catch (Exception e)
		{
			Log.LogExceptionAndDebugFailApplication(e, "Failed to create a RetouchingMaskCreator");
			return null;
		}
	}

	/// <summary>
	/// Returns the stored array itself, in native face order.
	/// </summary>
	public IEnumerable<McRetouchingFace> EnumerateFaces() => m_faces;

	public SegmentationMaskHandle? CreateMask(
		McRetouchingFace argFace,
		IC_RetouchingMaskType argMaskType,
		ImageCoreProcessor argProcessor,
		string? argDenoisePath)
	{
		// The face is matched to a position in m_faces by bounding box; that position becomes the
		// native face index, and a face that is not found gives null.
		var argFaceIndex = RetouchingLayerCollection.TryGetIndexOfFace(
			argFace.BoundingBox,
			m_faces.Select(f => f.BoundingBox));

		if (!argFaceIndex.HasValue)
		{
			Log.LogLineAndDebugFail("Could not find face in RetouchingLayerCollection when CreateMask");
		}

		return !argFaceIndex.HasValue ? null : CreateMask(argFaceIndex.Value, argMaskType, argProcessor, argDenoisePath);
	}

	/// <summary>
	/// Calls SetAsSource once, then repeats it while the result is resProcessorIsBusy, at most 10
	/// more times; any other result ends the loop at once. The last result is returned, and a
	/// non-OK one is logged.
	/// </summary>
	private IC_Result WaitForSetAsSource(ImageCoreProcessor argProcessor, IC_RetouchingMaskType argMaskType)
	{
		var resInitializeProcess = this.Variant.CoreImage.SetAsSource(argProcessor);

		// When skin tone detection is triggered for multiple faces in quick succession,
		// later faces may retry inside the timer handler while the processor is still
		// finishing the previous skin tone operation. Retry a few times instead of failing.
		for (var attempt = 0;
			 attempt < c_processorBusyMaxRetries && resInitializeProcess == IC_Result.resProcessorIsBusy;
			 attempt++)
		{
			Log.LogLine(
				Log.TraceLevel.Warning,
				Log.TraceTag.CoreRetouchingFailure,
				$"SetAsSource returned resProcessorIsBusy for {argMaskType} on {this.Variant.CoreImage.FileName}, retrying ({attempt + 1}/{c_processorBusyMaxRetries})...");
			Thread.Sleep(c_processorBusyRetryDelayMs);
			resInitializeProcess = this.Variant.CoreImage.SetAsSource(argProcessor);
		}

		if (resInitializeProcess != IC_Result.resOK)
		{
			Log.LogLineAndDebugFail("Failed to create mask. Processor SetAsSource failed for Image: " +
									this.Variant.CoreImage.FileName + ". MaskType: " + argMaskType);
		}

		return resInitializeProcess;
	}

	/// <summary>
	/// Returns true if no retouching layer has an assigned mask and there is no stray hair map.
	/// Distinguishing between the case where the user is aiming for skin tone vs stray hair detection.
	/// </summary>
	internal static bool IsFirstUseOfRetouchingOnVariant(ICoreVariant argVariant)
	{
		// With no layers this is true, so only the stray hair map decides the result.
		var allMasksEmpty =
			!argVariant.RetouchingLayers.Any(layer =>
				CoreRetouchingLayer.ImplementedMaskTypes.Any(mt =>
					layer.GetMaskWithType(mt) != null));

		return allMasksEmpty && !StrayHairMapCreator.HasStrayHairMap(argVariant.CoreImage);
	}

	private SegmentationMaskHandle? CreateMask(
		uint argFaceIndex,
		IC_RetouchingMaskType argMaskType,
		ImageCoreProcessor argProcessor,
		string? argDenoisePath)
	{
		// NOTE: One may think this operation would be relatively slow and that it would
		// be more efficient to call the C++ API with an array of masks (i.e. more masks at once).
		// However we've done some experimentation and got equally good performance 
		// when using separate C++ calls one by one, so we stick with this for now.

		// Initialize the processor with the image that the mask creator corresponds to.
		// This call is safe as long as the mask creator is not shared across threads.

		var resInitializeProcess = WaitForSetAsSource(argProcessor, argMaskType);

		if (resInitializeProcess != IC_Result.resOK)
		{
			Log.LogLineAndDebugFail("Failed to create mask. Processor SetAsSource failed for Image: " +
									this.Variant.CoreImage.FileName + ". MaskType: " + argMaskType);
			return null;
		}

		SegmentationMaskHandle? output;

		// Uses the same busy retry as WaitForSetAsSource; output is used only when the final
		// result is resOK.
		var result = Handle.CreateMask(argFaceIndex, argMaskType, argProcessor.Handle, argDenoisePath, out output);
		for (var attempt = 0;
			 attempt < c_processorBusyMaxRetries && result == IC_Result.resProcessorIsBusy;
			 attempt++)
		{
			Log.LogLine(
				Log.TraceLevel.Warning,
				Log.TraceTag.CoreRetouchingFailure,
				$"CreateMask returned resProcessorIsBusy for {argMaskType} on {this.Variant.CoreImage.FileName}, retrying ({attempt + 1}/{c_processorBusyMaxRetries})...");
			Thread.Sleep(c_processorBusyRetryDelayMs);
			result = Handle.CreateMask(argFaceIndex, argMaskType, argProcessor.Handle, argDenoisePath, out output);
		}

		if (result != IC_Result.resOK)
		{
			Log.LogLineAndDebugFail($"Failed to Create Mask of type: {argMaskType} IC Error: {result}");
			return null;
		}

		// Only FaceSkinTone and BodySkinTone masks seed a chroma, and only after the mask was
		// created.
		var isImplementedSkinToneMaskType = argMaskType is IC_RetouchingMaskType.FaceSkinTone or IC_RetouchingMaskType.BodySkinTone;
		if (isImplementedSkinToneMaskType)
		{
			SetInitialSkinToneChromaIfNeeded(argFaceIndex, argProcessor);
		}

		return output;
	}

	/// <summary>
	/// Stores a detected skin chroma as the default for the face's target when none is set yet, so
	/// detection runs once per target. Errors are logged, not thrown, so the caller still returns
	/// its mask.
	/// </summary>
	private void SetInitialSkinToneChromaIfNeeded(uint argFaceIndex, ImageCoreProcessor argProcessor)
	{
		try
		{
			var faces = EnumerateFaces().ToArray();
			if (argFaceIndex >= faces.Length)
			{
				return;
			}

			var face = faces[argFaceIndex];
			// With more than one layer, the default belongs to the layer that matches this face's
			// bounding box; otherwise it is stored on the variant.
			var valueTarget = this.Variant.RetouchingLayers.Count > 1
				? (IPropertySet?)this.Variant.RetouchingLayers.GetRetouchingLayerForFace(face.BoundingBox)
				: this.Variant;

			if (valueTarget == null)
			{
				return;
			}

			var existingChroma = valueTarget.GetValue<ColorRGB?>(nameof(ICoreRetouchingLayer.AllSkinToneUniformityChromaDefault));
			if (existingChroma != null)
			{
				return;
			}

			var detectedChroma = SkinToneOperations.DetectSkinChroma(argProcessor, face.ToIcDetectedFace());
			// Seeding the default is kept out of the undo history.
			using (this.Variant.UndoManager.NoUndoScope())
			{
				valueTarget.SetValue(nameof(ICoreRetouchingLayer.AllSkinToneUniformityChromaDefault), detectedChroma);
			}
		}
		catch (SkinToneException skinToneException)
		{
			Log.LogLineAndDebugFail(
				$"Failed to detect skin chroma for face index {argFaceIndex}. {skinToneException.Message}");
		}
		catch (Exception e)
		{
			Log.LogExceptionAndDebugFailApplication(e, $"Exception while detecting initial skin tone chroma for face index {argFaceIndex}");
		}
	}

	private static readonly IUserAnalyticsMonitor s_userAnalyticsMonitor = new UserAnalyticsMonitorInstance();

	/// <summary>
	/// Passes this creator to the variant's layer collection, the same call the constructor makes
	/// when layer and face counts differ.
	/// </summary>
	public void CreateLayersIfNeeded()
	{
		this.Variant.RetouchingLayers.CreateLayersIfNeeded(this);
	}

	/// <summary>
	/// True only when both faceWidth and faceHeight are below 10; a face with either side at 10 or
	/// more counts as invalid in the constructor.
	/// </summary>
	private static bool IsFaceValid(IC_DetectedFace argFace)
	{
		var width = argFace.faceWidth;
		var height = argFace.faceHeight;

		return width < 10 && height < 10;
	}
}
