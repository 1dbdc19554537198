using System.Runtime.InteropServices;
using ImgCore;
using ALLATO.Core.Interfaces;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.ImageCore;
namespace ALLATO.Core.AiCore;

/// <summary>
///     This object manages the image processing required to perform and preview an autocrop.
///     This is the public API for interacting with image core AC algorithms.
/// </summary>
/// <remarks>
///     Upon continued revision, this object will grow out to a mirror of the image core auto
///     crop composition object functionally, providing access to relevant subset of the
///     relevant operations/algorithms it can support, such as face manipulation and
///     limit options for cropping and image aspect ratio control.
/// </remarks>
public class AICropComposition : Disposable
{
    /// <summary>
    ///     This instance is used to support all the work performed on a Image Core Processor, and the
    ///     composition objects for each variant represent the mapping of images containing their data,
    ///     and metadata for their crops and how to determine the relative aspect ratios between them.
    ///     This copy of the image core processor is only used for effiecency
    /// </summary>
    private static readonly ImageCoreProcessor s_imageCoreProcessor = new("AICropComposition");

    /// <summary>
    /// Composition type requested at construction; when it is AUTO the concrete type is resolved
    /// per target from the source composition's preferred method.
    /// </summary>
    private IC_AutoCropCompositionType m_compositionType;
    private bool m_isAuto;

    /// <summary>
    /// Under what conditions does the composition handle exist
    /// </summary>
    public bool HandleValid { get; private set; }
    public AutoCropCompositionHandle CanvasCompositionHandle { get; private set; }
    /// <summary>
    ///     The composition handle is tied to the variant, and represents a native data structure
    ///     inside image core representing the autocrop segments and faces detected on the
    ///     respective variant. It is in variant coordinate space waiting to be transformed
    ///     into its respective composition spaces.
    /// </summary>
    public AutoCropCompositionHandle RawCompositionHandle { get; private set; }
    /// <summary>
    /// This composition contains all the autocrop data bounded by the rectangle in its source variant
    /// </summary>
    public AutoCropCompositionHandle CroppedCompositionHandle { get; private set; }

    /// <summary>
    /// Given a variant, and a starting perspective, this constructor prepares for an autocrop determination to match its aspect ratio
    /// with variants to be searched through.
    /// </summary>
    /// <param name="argVariant"></param>
    /// <param name="argAutoCropCompositionType"></param>
    /// <param name="argVariantProcessHelper"></param>
    public AICropComposition(ICoreVariant argVariant, IC_AutoCropCompositionType argAutoCropCompositionType, IVariantProcessHelper argVariantProcessHelper)
    {
        // Makes sure a proxy exists before extraction, because extraction reads the variant's core
        // image through the shared processor.
        argVariantProcessHelper.CreateProxyForVariantIfNeeded(argVariant);

        // Passing null makes InitializeComposition extract a fresh raw composition from the
        // variant.
        InitializeComposition(argVariant, argAutoCropCompositionType, null);
    }

    /// <summary>
    /// Uses a raw composition the caller already holds; if that handle is null or invalid, one is
    /// extracted from the variant instead.
    /// </summary>
    public AICropComposition(
        ICoreVariant argVariant,
        AutoCropCompositionHandle argAdvancedRawAutoCropCompositionHandle,
        IC_AutoCropCompositionType argAutoCropCompositionType)
    {
        InitializeComposition(argVariant, argAutoCropCompositionType, argAdvancedRawAutoCropCompositionHandle);
    }

    /// <summary>
    /// Extracts a composition from the AC suggestions in the provided variant. The original attempt
    /// to do this for SV was not producing correct results. This should ensure valid results for that use case
    /// Also; performs specific operations to transform the image to key coordinate spaces required.
    /// </summary>
    /// <param name="argVariant"></param>
    /// <param name="argAutoCropCompositionType"></param>
    /// <param name="argAdvancedRawAutoCropCompositionHandle"></param>
    private void InitializeComposition(ICoreVariant argVariant, IC_AutoCropCompositionType argAutoCropCompositionType, AutoCropCompositionHandle argAdvancedRawAutoCropCompositionHandle = null)
    {
        m_compositionType = argAutoCropCompositionType;
        // AUTO is not a type that can be matched directly, so GetMatchingRectForVariant resolves
        // it from the preferred method of the cropped composition.
        m_isAuto = m_compositionType == IC_AutoCropCompositionType.AUTO;

        IC_Result res = IC_Result.resOK;
        // A local copy is made because the transform and limit calls take the settings by ref and
        // may write to them; the variant's settings are left alone.
        IC_ProcessSettings localProcessSettings = argVariant.GetProcessSettings().Get();

        if (argAdvancedRawAutoCropCompositionHandle == null || argAdvancedRawAutoCropCompositionHandle.IsInvalid)
        {
            // res stays SUCCESS when a supplied handle is used, so only a fresh extraction can
            // fail this step.
            RawCompositionHandle = ExtractRawComposition(argVariant, argAutoCropCompositionType, out res);
        }
        else
        {
            RawCompositionHandle = argAdvancedRawAutoCropCompositionHandle;
        }

        // Each stage builds on the previous handle: raw (variant space) → canvas space → limited
        // to the crop. A failure at any stage leaves HandleValid false and later handles null.
        if (RawCompositionHandle != null && !RawCompositionHandle.IsInvalid && res == IC_Result.resOK)
        {
            // The same localProcessSettings is passed to LimitToCrop below, so any change the
            // transform writes into it carries into the limit step.
            CanvasCompositionHandle = TransformToCanvasCoordinateSpace(RawCompositionHandle, ref localProcessSettings, out IC_Result transformResult);
            if (transformResult == IC_Result.resOK && CanvasCompositionHandle != null)
            {
                // CroppedCompositionHandle may be set even when limitResult is not SUCCESS;
                // HandleValid is the flag that says whether it can be used.
                CroppedCompositionHandle = LimitToCrop(CanvasCompositionHandle, ref localProcessSettings, out IC_Result limitResult);
                // HanldeValid can be true only if limit result is success 
                HandleValid = limitResult == IC_Result.resOK;
            }
            else
            {
                HandleValid = false;
            }
        }
        else
        {
            HandleValid = false;
        }
    }


    /// <summary>
    /// Gets the rectangle information required to create a crop with a target variant.
    /// </summary>
    /// <param name="argTargetVariant"></param>
    /// <returns></returns>
    public IC_RectF GetMatchingRectForVariant(ICoreVariant argTargetVariant,
        IC_AutoCropSizePriority argAutoCropSizePriority = IC_AutoCropSizePriority.PREFERENCE,
        IC_AnchorPoint argAnchorPoint = IC_AnchorPoint.apCenter)
    {
        // When construction failed before the limit step there is no cropped composition, so the
        // method returns a default (all-zero) rect.
        if (CroppedCompositionHandle is not null)
        {
            // Locking the handle serialises this method with ReleaseManagedResources, which
            // disposes the handle under the same lock, so the disposal check below cannot race it.
            lock (CroppedCompositionHandle)
            {
                if (IsDisposing || IsDisposed)
                {
                    return new IC_RectF();
                }

                var targetVariantProcessSettings = argTargetVariant.GetProcessSettings().Get();
                IC_AutoCropMethod compositionMethod;
                IC_AutoCropCompositionType compositionType;
                // In AUTO mode the source's preferred method decides the type used to extract the
                // target: AUTO maps to PORTRAIT, and GEOMETRIC maps to BACKUP.
                if (m_isAuto)
                {
                    compositionMethod = GetPreferredMethod(CroppedCompositionHandle);
                    compositionType = GetAutoCropCompositionTypeFromAutoCropMethod(compositionMethod);
                }
                else
                {
                    compositionType = m_compositionType;
                    compositionMethod = GetAutoCropMethodFromAutoCropCompositionType(m_compositionType);
                }

                // The caller's priority is only a proposal; the cropped source composition may
                // override it.
                IC_AutoCropSizePriority sizePriority = GetPreferredSizePriority(CroppedCompositionHandle, argAutoCropSizePriority);

                // The target is extracted with the same type as the source so the guides from both
                // sides describe comparable segments.
                AutoCropCompositionHandle otherCompositionHandle = ExtractRawComposition(argTargetVariant, compositionType, out IC_Result otherExtractResult);

                if (otherExtractResult == IC_Result.resOK && otherCompositionHandle != null)
                {
                    var transformedOtherHandle = TransformToCanvasCoordinateSpace(otherCompositionHandle, ref targetVariantProcessSettings, out IC_Result transformResult);

                    // When the transform fails, otherCompositionHandle is not disposed on this
                    // path, and nothing here disposes transformedOtherHandle.
                    if (transformResult == IC_Result.resOK)
                    {
                        // The source guides come from the crop-limited composition, but the target
                        // guides come from the full canvas composition, so the target can be
                        // framed anywhere in its image.
                        var sourceExtractedGuides = ExtractGuides(CroppedCompositionHandle, compositionMethod,argAnchorPoint);
                        var targetExtractedGuides = ExtractGuides(transformedOtherHandle, compositionMethod,argAnchorPoint);
                        otherCompositionHandle.Dispose();
                        // GetMatchingRect takes (source, target), and the guides are passed in
                        // that order. The same order is used in the static overload.
                        return GetMatchingRect(sourceExtractedGuides, targetExtractedGuides, sizePriority);
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// Stateless variant: the caller supplies the source guides directly, so no source composition
    /// is needed and AUTO is not resolved.
    /// </summary>
    public static IC_RectF GetMatchingRectForVariantWithGuides(
        ICoreVariant argTargetVariant,
        IC_AutoCropSizePriority argSizePriority,
        IC_AnchorPoint argAnchorPoint,
        IC_AutoCropCompositionType argCompositionType,
        IC_AutoCropGuides argGuides)
    {
        // AUTO is not a case in the mapping below, so it falls to GEOMETRIC.
        IC_AutoCropMethod compositionMethod = GetAutoCropMethodFromAutoCropCompositionType(argCompositionType);

        var targetVariantProcessSettings = argTargetVariant.GetProcessSettings().Get();
        AutoCropCompositionHandle otherCompositionHandle = ExtractRawComposition(argTargetVariant, argCompositionType, out IC_Result otherExtractResult);

        if (otherExtractResult == IC_Result.resOK && otherCompositionHandle != null)
        {
            var transformedOtherHandle = TransformToCanvasCoordinateSpace(otherCompositionHandle, ref targetVariantProcessSettings, out IC_Result transformResult);

            if (transformResult == IC_Result.resOK)
            {
                var targetExtractedGuides = ExtractGuides(transformedOtherHandle, compositionMethod, argAnchorPoint);
                otherCompositionHandle.Dispose();
                return GetMatchingRect(argGuides, targetExtractedGuides, argSizePriority);
            }
        }

        return default;
    }

    /// <summary>
    /// Given a composition, extracts the uncropped image coordinate information about the autocrop segments and faces
    /// Detected in that composition. Must be transformed to the specific coordinate spaces needed composition to be useful
    /// At a specific resolution.
    /// </summary>
    /// <param name="argVariant"></param>
    /// <param name="argAutoCropCompositionType"></param>
    /// <param name="argRes"></param>
    /// <returns></returns>
    public static AutoCropCompositionHandle ExtractRawComposition(ICoreVariant argVariant, IC_AutoCropCompositionType argAutoCropCompositionType, out IC_Result argRes)
    {
        // Without a loaded core image there is nothing to extract; callers get null and FAILURE.
        if (argVariant.CoreImage.Handle != null)
        {
            IC_ProcessSettings processSettings = argVariant.GetProcessSettings().Get();
            // The processor is static and shared, so setting the source and extracting must happen
            // under one lock. Otherwise another thread could swap the source in between.
            lock (s_imageCoreProcessor)
            {
                argVariant.CoreImage.SetAsSource(s_imageCoreProcessor);
                return ImgCoreDll.IC_AutoCropExtractComposition(s_imageCoreProcessor.Handle, argVariant.CoreImage.Handle.Handle, ref processSettings, argAutoCropCompositionType, out argRes);
            }
        }

        argRes = IC_Result.resError;
        return null;
    }

    /// <summary>
    /// What is the preferred method of output for this variant
    /// </summary>
    /// <param name="argAutoCropCompositionHandle"></param>
    /// <returns></returns>
    public static IC_AutoCropMethod GetPreferredMethod(AutoCropCompositionHandle argAutoCropCompositionHandle) => ImgCoreDll.IC_AutoCropCompositionGetPreferredMethod(argAutoCropCompositionHandle);

    /// <summary>
    /// The number of faces found in a composition for an image
    /// </summary>
    /// <param name="argAutoCropCompositionHandle"></param>
    /// <returns></returns>
    public static int GetNumberOfFaces(AutoCropCompositionHandle argAutoCropCompositionHandle) => ImgCoreDll.IC_AutoCropCompositionGetNumberOfFaces(argAutoCropCompositionHandle);

    /// <summary>
    /// The number of Subjects found in a composition for an image
    /// </summary>
    /// <param name="argAutoCropCompositionHandle"></param>
    /// <returns></returns>
    public static int GetNumberOfSubjects(AutoCropCompositionHandle argAutoCropCompositionHandle) => ImgCoreDll.IC_AutoCropCompositionGetNumberOfSubjects(argAutoCropCompositionHandle);

    /// <summary>
    /// Returns the priority the composition prefers; argProposedSizePriority is passed to the
    /// native call as a suggestion.
    /// </summary>
    public static IC_AutoCropSizePriority GetPreferredSizePriority(AutoCropCompositionHandle argAutoCropCompositionHandle, IC_AutoCropSizePriority argProposedSizePriority) =>
        ImgCoreDll.IC_AutoCropCompositionGetPreferredSizePriority(argAutoCropCompositionHandle, argProposedSizePriority);

    /// <summary>
    /// Extracts the guides bounding the dimensions of a crop from a composition
    /// </summary>
    /// <param name="argAutoCropCompositionHandle"></param>
    /// <param name="argAutoCropMethod"></param>
    /// <returns></returns>
    public static IC_AutoCropGuides ExtractGuides(AutoCropCompositionHandle argAutoCropCompositionHandle, IC_AutoCropMethod argAutoCropMethod,IC_AnchorPoint argAnchorPoint)
    {
        // Every native call on a composition handle locks the handle object, so calls on one
        // composition are serialised and cannot run during its disposal.
        lock (argAutoCropCompositionHandle)
        {
            return ImgCoreDll.IC_AutoCropCompositionExtractGuides(argAutoCropCompositionHandle, argAutoCropMethod,argAnchorPoint);
        }
    }
    /// <summary>
    /// Gets the rectangle information required to extract a crop from a target variant's composition to match the source
    /// </summary>
    /// <param name="argAutoCropGuidesSource"></param>
    /// <param name="argAutoCropGuidesTarget"></param>
    /// <param name="argAutoCropSizePriority"></param>
    /// <returns></returns>
    public static IC_RectF GetMatchingRect(IC_AutoCropGuides argAutoCropGuidesSource, IC_AutoCropGuides argAutoCropGuidesTarget, IC_AutoCropSizePriority argAutoCropSizePriority) =>
        ImgCoreDll.IC_AutoCropGetMatchingRect(argAutoCropGuidesSource, argAutoCropGuidesTarget, argAutoCropSizePriority);

    /// <summary>
    /// This handle will set backup to be limited to the crop (using the secondary crop guidelines), leave the primary crop guidelines
    /// adjusted by the user in-tact
    /// </summary>
    /// <param name="argAutoCropCompositionHandle"></param>
    /// <param name="argProcessSettings"></param>
    /// <param name="argResult"></param>
    /// <returns></returns>
    private AutoCropCompositionHandle LimitToCrop(AutoCropCompositionHandle argAutoCropCompositionHandle, ref IC_ProcessSettings argProcessSettings, out IC_Result argResult)
    {
        // Returns a new handle, and the input handle stays owned by the caller; both are disposed
        // separately in ReleaseManagedResources.
        lock (argAutoCropCompositionHandle)
        {
            return ImgCoreDll.IC_AutoCropCompositionLimitToCrop(argAutoCropCompositionHandle, ref argProcessSettings, out argResult);
        }
    }

    /// <summary>
    /// With the latest controls for purpose, the autocrop compositions will be a source of truth for purposes of informing crops
    /// But these compositions can require transformation to their target workspaces. This function does the transform               
    /// </summary>
    /// <param name="argAutoCropCompositionHandle"></param>
    /// <param name="argProcessSettings"></param>
    /// <param name="argResult"></param>
    /// <returns></returns>
    private static AutoCropCompositionHandle TransformToCanvasCoordinateSpace(AutoCropCompositionHandle argAutoCropCompositionHandle, ref IC_ProcessSettings argProcessSettings,
        out IC_Result argResult)
    {
        // Called with ref settings, so the native call may update the caller's copy.
        lock (argAutoCropCompositionHandle)
        {
            return ImgCoreDll.IC_AutoCropCompositionTransformToCanvasCoordinateSpace(argAutoCropCompositionHandle, ref argProcessSettings, out argResult);
        }
    }

    /// <summary>
    /// Unknown methods default to PORTRAIT. Note that this is not the inverse of the mapping below
    /// for unknown values, whose default is GEOMETRIC.
    /// </summary>
    public static IC_AutoCropCompositionType GetAutoCropCompositionTypeFromAutoCropMethod(IC_AutoCropMethod argAutoCropMethod) =>
        argAutoCropMethod switch
        {
            IC_AutoCropMethod.AUTO => IC_AutoCropCompositionType.PORTRAIT,
            IC_AutoCropMethod.GEOMETRIC => IC_AutoCropCompositionType.BACKUP,
            _ => IC_AutoCropCompositionType.PORTRAIT
        };

    /// <summary>
    /// Any type other than PORTRAIT or BACKUP, including AUTO, maps to GEOMETRIC.
    /// </summary>
    public static IC_AutoCropMethod GetAutoCropMethodFromAutoCropCompositionType(IC_AutoCropCompositionType argAutoCropCompositionType) =>
        argAutoCropCompositionType switch
        {
            IC_AutoCropCompositionType.PORTRAIT => IC_AutoCropMethod.AUTO,
            IC_AutoCropCompositionType.BACKUP => IC_AutoCropMethod.GEOMETRIC,
            _ => IC_AutoCropMethod.GEOMETRIC
        };

    /// <summary>
    /// Handles are released in derived-to-raw order, and each under its own lock, so a matching
    /// call already holding that lock finishes before disposal.
    /// </summary>
    protected override void ReleaseManagedResources()
    {
        if (CroppedCompositionHandle is not null)
        {
            lock (CroppedCompositionHandle)
            {
                CroppedCompositionHandle?.Dispose();
            }
        }

        if (CanvasCompositionHandle is not null)
        {
            lock (CanvasCompositionHandle)
            {
                CanvasCompositionHandle?.Dispose();
            }
        }

        if (RawCompositionHandle is not null)
        {
            lock (RawCompositionHandle)
            {
                RawCompositionHandle?.Dispose();
            }
        }

        base.ReleaseManagedResources();
    }
}
