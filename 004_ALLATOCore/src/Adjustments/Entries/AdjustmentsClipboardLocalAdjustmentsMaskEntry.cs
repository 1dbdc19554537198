/*
 * Keeps its own clone of a local-adjustments mask taken from a variant or property set, and writes
 * it onto another layer, reshaping it when needed. Copy records the source's rotation without its
 * fine adjustment, the select point, the generated-contents and skin options, and the name, and
 * builds a gradient mapper from the source dimensions. PasteToStyleLayer clones the stored handle
 * again for each paste. If a quarter-turn rotation is needed or the mask does not match the
 * destination image, it rebuilds the mask: either as a uniform mask at the cached density, or by
 * reshaping the mask, its submasks and the select point. Otherwise it clones the mask directly.
 * GetMaskDescriptorInfo describes the stored mask, or each of its submasks, through
 * ConvertHandleToMaskDescriptor. Copy must run before any paste does anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows;
using ImgCore;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Common;
using ALLATO.Framework.Drawing;
using ALLATO.Framework.Mathematics;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using CoreMaskType = ImgCore.IC_MaskType;
using CoreMaskReshapeTransform = ImgCore.IC_MaskReshapeTransform;
using CoreMaskReshapeMode = ImgCore.IC_MaskReshapeMode;
using Result = ImgCore.IC_Result;
using Envr = System.Environment;
using LocalAdjustmentsMaskHandle = ImgCore.LocalAdjustmentsMaskHandle;

namespace ALLATO.Core.Adjustments.Entries
{
  public class AdjustmentsClipboardLocalAdjustmentsMaskEntry : AdjustmentsClipboardEntry
  {
    #region private fields

    /// <summary>
    /// A weak reference, so it does not keep the source variant from being collected. It is read
    /// only on the direct-clone paste path, and if the target is gone the AI regeneration check is
    /// skipped.
    /// </summary>
    private WeakReference<ICoreVariant> m_sourceVariant;

    /// <summary>
    /// Source rotation with RotationAdjustment removed. For example, Rotation 93 with adjustment 3
    /// gives 90. It is compared with the destination's value computed the same way.
    /// </summary>
    private float m_sourceRotation;

    /// <summary>
    /// This and m_maskDensity are filled lazily by GetMaskIsConstantAndDensityIfNotAlreadySet. Copy
    /// resets them to null so cached values are not carried over from an earlier handle.
    /// </summary>
    private bool? m_isMaskConstant;

    private float? m_maskDensity;

    private LocalAdjustmentsMask.GeneratedMaskContentsType m_generatedMaskContents;

    private LocalAdjustmentsMask.SkinMaskType m_skinMaskOptions;

    private readonly IAISelectMaskingManager m_aISelectMaskingManager;

    /// <summary>
    /// The zero offsets used here and in c_shapemove_y are passed to every reshape call, so
    /// reshaped masks and points are not shifted.
    /// </summary>
    private const int c_shapemove_x = 0;

    private const int c_shapemove_y = 0;

    private string m_maskName = string.Empty;

    /// <summary>
    /// Null means no mask was copied. HasMask is then false, pastes return at once, and
    /// GetMaskDescriptorInfo returns an empty array.
    /// </summary>
    private LocalAdjustmentsMaskHandle? m_copiedMaskHandle;

    /// <summary>
    /// Created in Copy only when a mask handle exists. While it is null,
    /// ConvertHandleToMaskDescriptor copies gradient coordinates unmapped.
    /// </summary>
    private GradientParametersMapper m_gradientParametersMapper;

    #endregion private fields

    public PointF SelectPoint { get; private set; }

    [MemberNotNullWhen(true, nameof(GetMaskDescriptorInfo))]
    public bool HasMask => m_copiedMaskHandle != null;

    public override IEnumerable<string> AffectedProperties => new[] { "Mask" };

    public AdjustmentsClipboardLocalAdjustmentsMaskEntry(IAISelectMaskingManager argAISelectMaskingManager) : base("Mask")
    {
      m_aISelectMaskingManager = argAISelectMaskingManager;
    }

    public override void Copy(ICoreVariant argV)
        => Copy(argV, argV);

    public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
    {
      m_sourceVariant = new WeakReference<ICoreVariant>(argV);
      // The entry stays marked as default unless Copy reaches its end with a mask handle, so each
      // early return leaves it default.
      IsDefaultValue = true;
      // The select point and mask are read from the property set before the variant null check.
      // That check only decides whether the mask itself is stored.
      SelectPoint = argPs.GetValue<PointF>(CoreLocalAdjustmentsLayer.LayerSelectPointProperty);
      var temp = argPs.GetValue<LocalAdjustmentsMask>(CoreLocalAdjustmentsLayer.LocalAdjustmentsMaskProperty);
      var sourceImage = argV?.CoreImage;

      if (argV == null || sourceImage == null)
      {
        return;
      }

      // Stored before the mask check, so the rotation is updated even when the source has no mask.
      m_sourceRotation = argV.Rotation - argV.RotationAdjustment;
      var maskHandle = temp?.GetHandle();
      if (maskHandle == null)
      {
        m_copiedMaskHandle = null;
        return;
      }

      // otherwise we are copying this
      m_copiedMaskHandle = maskHandle.CloneWithLogging(nameof(Copy));
      m_isMaskConstant = null;
      m_maskDensity = null;
      // Contents and skin options default to None and the default skin type when the mask object
      // is null.
      m_generatedMaskContents = temp?.GeneratedMaskContents ?? LocalAdjustmentsMask.GeneratedMaskContentsType.None;
      m_skinMaskOptions = temp?.SkinMaskOptions ?? default(LocalAdjustmentsMask.SkinMaskType);
      m_maskName = temp?.Name;

      // The mapper uses the source image size and rotation. Gradient descriptors are therefore
      // expressed relative to the source.
      m_gradientParametersMapper = new GradientParametersMapper(argV.ImageDimensions.ToWPFSize(), m_sourceRotation);

      IsDefaultValue = false;
    }

    public override void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        => PasteToStyleLayer(argV, argV, argOperation);

    public override void PasteToStyleLayer(ICoreVariant? argDestinationVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
    {
      if (m_copiedMaskHandle is null)
      {
        return;
      }

      // Each paste works on a fresh clone, so the stored handle can be pasted again.
      var copiedMaskHandle = m_copiedMaskHandle.CloneWithLogging(nameof(PasteToStyleLayer));
      if (copiedMaskHandle is null)
      {
        return;
      }

      // Null for style targets that have no image or no variant, in which case the match test is
      // skipped and only rotation decides whether to reshape; without a variant the mask keeps
      // its source rotation and is cloned unchanged.
      var destinationImageHandle = argDestinationVariant?.CoreImage?.Handle?.Handle;

      // With no destination variant the destination rotation equals the source rotation, so
      // RotationToMaskTransformMode returns mrtNone.
      var destinationRotation = argDestinationVariant is null ? m_sourceRotation : argDestinationVariant.Rotation - argDestinationVariant.RotationAdjustment;
      var transformMode = RotationToMaskTransformMode(m_sourceRotation, destinationRotation);

      // if we need to transform the mask
      if (transformMode != CoreMaskReshapeTransform.mrtNone
        || ((destinationImageHandle is not null) && ImgCoreDll.IC_MaskMatch(destinationImageHandle, copiedMaskHandle) < 1))
      {
        // The type check sits outside the try, so IncompatibleMaskTypeException reaches the caller
        // as is. Failures inside the try are wrapped.
        var resultMaskType = MaskBasicOperations.GetMaskType(copiedMaskHandle);
        if (!resultMaskType.IsAdjustmentLayerMask())
        {
          throw new IncompatibleMaskTypeException(resultMaskType,
              "Could not apply local mask");
        }

        try
        {
          // Submasks are listed from the unreshaped clone. Each one is reshaped separately further
          // down.
          var maskList = new SubmaskList(copiedMaskHandle);

          // Ensures m_isMaskConstant and m_maskDensity have values, so the .Value reads below are
          // valid.
          GetMaskIsConstantAndDensityIfNotAlreadySet();
          var destinationWidth = argDestinationVariant.ImageDimensions.Width;
          var destinationHeight = argDestinationVariant.ImageDimensions.Height;

          // The same FIT mode is used for the main mask, the select point and every submask, so
          // they stay aligned.
          const CoreMaskReshapeMode reshapeMode = CoreMaskReshapeMode.IC_MASK_RESHAPE_FIT;

          if (argDestinationVariant.CoreImage == null)
          {
            return;
          } 

          LocalAdjustmentsMask? newMask = null;
          // A constant mask is rebuilt at the destination size with its uniform density instead of
          // being reshaped. The select point is not updated on this branch.
          if (m_isMaskConstant.Value)
          {
            // if mask is constant, use its density as the constant

            var tempMask = LocalAdjustmentsMask.CreateMaskCompatibleWithImage(
              argDestinationVariant.CoreImage!,
              CoreCloneMethod.None,
              null,
              nameof(PasteToStyleLayer));

            var maskHandle = tempMask.GetHandle();

            if (tempMask is null || maskHandle is null)
            {
              throw new System.NullReferenceException("Mask handle was null when creating mask for IC_MaskHomogenize");
            }

            // Homogenizing returns a new handle, which replaces the temporary mask's handle.
            // Generated contents are reset to None because the result is a plain uniform mask.
            ImgCoreDll.IC_MaskHomogenize(maskHandle, out var tempMaskHandle, m_maskDensity!.Value);
            tempMask.SetHandle(tempMaskHandle,
                              false,
                              LocalAdjustmentsMask.GeneratedMaskContentsType.None,
                              default);
            newMask = tempMask;
          }
          else
          {
            // Resizes the main mask to the destination size and applies the quarter-turn
            // transform.
            ImgCoreDll.IC_MaskReshape(copiedMaskHandle,
                        destinationWidth,
                        destinationHeight,
                        c_shapemove_x,
                        c_shapemove_y,
                        transformMode,
                        reshapeMode,
                        out var tempMaskHandle2);

            // The generated contents and skin options carry over to the reshaped mask. The name is
            // passed as null and assigned once both branches rejoin.
            newMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(tempMaskHandle2, m_generatedMaskContents, m_skinMaskOptions, null);

            // The select point goes through the same size, transform and mode as the mask, so it
            // stays on the same spot of the reshaped mask.
            ImgCoreDll.IC_MaskReshapePt(copiedMaskHandle,
                          destinationWidth,
                          destinationHeight,
                          c_shapemove_x,
                          c_shapemove_y,
                          transformMode,
                          reshapeMode,
                          SelectPoint.ToIC_POINTF(),
                          out var pointOut);

            argTargetLayer.SetValue(CoreLocalAdjustmentsLayer.LayerSelectPointProperty, pointOut.ToPointF());
          }

          // Submasks whose reshape yields no mask or handle are dropped. When none remain, newMask
          // keeps the submasks it was built with.
          var submaskHandles = maskList
           .Select(m => CreateMaskWithReshape(m,
                                              transformMode,
                                              reshapeMode,
                                              destinationWidth,
                                              destinationHeight)?.GetHandle())
           .NoNulls().ToArray();

          if (submaskHandles.Any())
          {
            newMask.ReplaceSubMasks(submaskHandles);
          }

          newMask.Name = m_maskName ?? string.Empty;

          argTargetLayer.SetValue(CoreLocalAdjustmentsLayer.LocalAdjustmentsMaskProperty, newMask);
        }
        catch (Exception)
        {
          // Any failure inside the try is replaced by this generic exception. It names the
          // destination file and discards the original exception.
          var innerEx = new Exception("Description: The mask is incompatible with the variant" + Envr.NewLine +
                                        "File: " + argDestinationVariant.CoreImage?.FullpathFilename);

          throw new Exception("Could not apply local mask", innerEx);
        }
      }
      // else just clone the mask directly

      else
      {
        // Direct clone path: no reshape is needed, so the name, generated contents and skin
        // options are applied in one step.
        var newMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(copiedMaskHandle, m_generatedMaskContents, m_skinMaskOptions, m_maskName ?? string.Empty);
        // Only masks produced by a generator, with contents not None, are checked for
        // regeneration.
        if ((m_aISelectMaskingManager is not null) && (m_generatedMaskContents != LocalAdjustmentsMask.GeneratedMaskContentsType.None))
        {
          ICoreVariant? sourceVariant = null;
          // This is false when no source was recorded or the source variant has been collected. In
          // either case the cloned contents are kept.
          var source = m_sourceVariant?.TryGetTarget(out sourceVariant) ?? false; 
          if (source && argDestinationVariant is not null && AdjustmentsClipboardLocalAdjustmentsLayerEntry.NeedToRegenerateAiMasks(sourceVariant!, argDestinationVariant))
          {
            // Clears the cloned AI mask to zero when NeedToRegenerateAiMasks reports it for this
            // source and destination pair.
            newMask!.Fill(0);
          }
        }
        argTargetLayer.SetValue(CoreLocalAdjustmentsLayer.LocalAdjustmentsMaskProperty, newMask);
        // The select point is written unchanged here because the mask was not moved.
        argTargetLayer.SetValue(CoreLocalAdjustmentsLayer.LayerSelectPointProperty, SelectPoint);
      }
    }

    /// <summary>
    /// Reshapes one submask to the destination size. It copies the original handle's metadata onto
    /// the reshaped handle before wrapping it, so descriptor lookups on the result still find their
    /// metadata.
    /// </summary>
    private LocalAdjustmentsMask? CreateMaskWithReshape(LocalAdjustmentsMaskHandle argMaskHandle,
                                                        CoreMaskReshapeTransform argTransformMode,
                                                        CoreMaskReshapeMode argReshapeMode,
                                                        int argDestinationWidth,
                                                        int argDestinationHeight)
    {
      ImgCoreDll.IC_MaskReshape(argMaskHandle,
                                argDestinationWidth,
                                argDestinationHeight,
                                c_shapemove_x,
                                c_shapemove_y,
                                argTransformMode,
                                argReshapeMode,
                                out var tempMaskHandle);

      LocalAdjustmentsMask.CopyMaskMetadata(argMaskHandle, tempMaskHandle);
      return LocalAdjustmentsMask.CloneHandleAndCreateMaskWithMetadata(tempMaskHandle);
    }

    /// <summary>
    /// Pasting into a bare property set has no destination variant. This leads to the null-variant
    /// handling in PasteToStyleLayer.
    /// </summary>
    public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        => PasteToStyleLayer(null, argTargetLayer, AdjustmentsClipboard.PasteOperation.CopyApply);

    /// <summary>
    /// Maps a rotation difference to a mask transform. Only exact quarter turns after normalizing
    /// produce a transform. Example: source 90 and destination 0 gives a 90 degree turn. Any other
    /// angle gives none.
    /// </summary>
    public static CoreMaskReshapeTransform RotationToMaskTransformMode(float argSourceRotation, float argDestinationRotation)
    {
      var sourceRotation = new AngleInDegrees(argSourceRotation);
      var destinationRotation = new AngleInDegrees(argDestinationRotation);
      var difference = (sourceRotation - destinationRotation).GetNormalized();

      // Each quarter turn is compared by exact equality after normalizing, so a difference
      // slightly off 90 returns mrtNone.
      if (difference == AngleInDegrees.Angle90)
      {
        return CoreMaskReshapeTransform.mrtRotate90;
      }

      if (difference == AngleInDegrees.Angle180)
      {
        return CoreMaskReshapeTransform.mrtRotate180;
      }

      if (difference == AngleInDegrees.Angle270)
      {
        return CoreMaskReshapeTransform.mrtRotate270;
      }

      return CoreMaskReshapeTransform.mrtNone;
    }

    /// <summary>
    /// Checked in this order: generator metadata (Subject, Background, Skin), then the image-core
    /// mask type (linear, radial, luma), then a constant-mask fallback. A missing SubmaskName
    /// becomes an empty name.
    /// </summary>
    internal CoreMaskDescriptor ConvertHandleToMaskDescriptor(LocalAdjustmentsMaskHandle argHandle)
    {
      LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue<string>(argHandle, "SubmaskName", out var name);
      if (name == null)
      {
        name = string.Empty;
      }

      // The blend mode from the composition info is passed to every descriptor built below.
      ImgCoreDll.IC_MaskCompositionGet(argHandle, out var maskInfoData);

      // figure out the type of mask that created the mask if possible
      if (LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue<LocalAdjustmentsMask.GeneratedMaskContentsType>(argHandle, "MaskGenerator", out var genInfo))
      {
        switch (genInfo)
        {
          case LocalAdjustmentsMask.GeneratedMaskContentsType.Subject:
            // subject masks dont need any additional mask parameters
            return new CoreMaskDescriptor(maskInfoData.BlendMode, name, MaskType.SUBJECT, null);
          case LocalAdjustmentsMask.GeneratedMaskContentsType.Background:
            // background masks dont need any additional mask parameters
            return new CoreMaskDescriptor(maskInfoData.BlendMode, name, MaskType.BACKGROUND, null);
          case LocalAdjustmentsMask.GeneratedMaskContentsType.Skin:
            // The return value is ignored, so skinOptions keeps its default value when the
            // metadata is missing.
            LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue<LocalAdjustmentsMask.SkinMaskType>(argHandle, "SkinOptions", out var skinOptions);
            var mcSkinOptions = SkinMaskOptions.SkinMaskTypeToMcSkinOptions(skinOptions);
            return new CoreMaskDescriptor(maskInfoData.BlendMode, name, MaskType.SKIN_TONE, null, mcSkinOptions);
        }
      }

      // if not, then it is just regular mask
      var maskType = argHandle.GetImageCoreMaskType();
      if (maskType != null)
      {
        switch (maskType.Value)
        {
          case CoreMaskType.LinearGradient:
            var lgmp = argHandle.GetLinearGradientMaskParameters();
            if (lgmp != null)
            {
              CoreMaskDescriptor.LinearGradientParameters parameters;
              // With a mapper, coordinates are converted using the source size and rotation.
              // Without one, the raw gradient values are copied field by field.
              if (m_gradientParametersMapper != null)
              {
                parameters = m_gradientParametersMapper.MapLinear(lgmp.Value);
                return CoreMaskDescriptor.CreateLinear(maskInfoData.BlendMode, name, parameters);
              }

              {
                parameters = new()
                {
                  StartX = lgmp.Value.start.x,
                  StartY = lgmp.Value.start.y,
                  StopX = lgmp.Value.stop.x,
                  StopY = lgmp.Value.stop.y,
                  Midpoint = lgmp.Value.midpoint
                };
                return CoreMaskDescriptor.CreateLinear(maskInfoData.BlendMode, name, parameters);
              }
            }

            // Falls out of the switch to the constant-mask fallback after logging.
            Log.LogLineAndDebugFail("ConvertHandleToMaskDescriptor failed extracting linear gradient parameters even though the mask indicates it has one");
            break;

          case CoreMaskType.RadialGradient:
            var rgmp = argHandle.GetRadialMaskParameters();
            if (rgmp != null)
            {
              CoreMaskDescriptor.RadialGradientParameters parameters;
              if (m_gradientParametersMapper != null)
              {
                parameters = m_gradientParametersMapper.MapRadial(rgmp.Value);
                return CoreMaskDescriptor.CreateRadial(maskInfoData.BlendMode, name, parameters);
              }
              {
                parameters = new()
                {
                  CenterX = rgmp.Value.center.x,
                  CenterY = rgmp.Value.center.y,
                  Locus0X = rgmp.Value.locus0.x,
                  Locus0Y = rgmp.Value.locus0.y,
                  Locus1X = rgmp.Value.locus1.x,
                  Locus1Y = rgmp.Value.locus1.y,
                  InnerScale = rgmp.Value.innerScale,
                  Fill = (int)rgmp.Value.fill
                };
                return CoreMaskDescriptor.CreateRadial(maskInfoData.BlendMode, name, parameters);
              }
            }

            Log.LogLineAndDebugFail("ConvertHandleToMaskDescriptor failed extracting radial gradient parameters even though the mask indicates it has one");
            break;
          case CoreMaskType.Luma:
            // A luma mask whose range cannot be read also ends in the constant-mask fallback.
            if (ImgCoreDll.IC_MaskRangeLumaGet(argHandle, out var lumaParams) != Result.resOK)
            {
              Log.LogLineAndDebugFail("ConvertHandleToMaskDescriptor failed extracting luma range even though the mask indicates it has one");
            }
            else
            {
              var mcLumaParameters = new GARTARO.ModelCoreWrapper.McLumaParameters();
              mcLumaParameters.SetFalloffHigh(lumaParams.FalloffHi);
              mcLumaParameters.SetFalloffLow(lumaParams.FalloffLo);
              mcLumaParameters.SetRangeLow(lumaParams.RangeLo);
              mcLumaParameters.SetRangeHigh(lumaParams.RangeHi);
              mcLumaParameters.SetRadius(lumaParams.Radius);
              mcLumaParameters.SetSensitivity(lumaParams.Sensitivity);
              mcLumaParameters.SetInvert(lumaParams.Invert);

              return new CoreMaskDescriptor(maskInfoData.BlendMode, name, MaskType.LUMA_RANGE, mcLumaParameters);
            }

            break;
        }
      }

      // default if all else fails
      var isMaskConstant = MaskBasicOperations.IsMaskConstant(argHandle, out var density);
      return new CoreMaskDescriptor(maskInfoData.BlendMode, name, isMaskConstant && density != 0, null, null, density);
    }

    /// <summary>
    /// Returns one descriptor per submask, or a single descriptor for the whole mask when it has no
    /// submasks.
    /// </summary>
    internal CoreMaskDescriptor[]? GetMaskDescriptorInfo
    {
      get
      {
        if (m_copiedMaskHandle is null)
        {
          Log.LogLineAndDebugFail("AdjustmentsClipboardLocalAdjustmentsMaskEntry does not have a mask, consider calling HasMask before GetMaskDescriptorInfo");
          return Array.Empty<CoreMaskDescriptor>();
        }
        SubmaskList maskList = new SubmaskList(m_copiedMaskHandle);
        var countedList = (maskList.Count() > 0) ? maskList.ToArray() : new LocalAdjustmentsMaskHandle[] { m_copiedMaskHandle };
        return countedList.Select(ConvertHandleToMaskDescriptor).ToArray();
      }
    }

    /// <summary>
    /// Without a handle, the mask is treated as constant with density 0. Otherwise the values are
    /// computed once and reused until Copy resets them.
    /// </summary>
    [MemberNotNull(nameof(m_isMaskConstant))]
    [MemberNotNull(nameof(m_maskDensity))]
    private void GetMaskIsConstantAndDensityIfNotAlreadySet()
    {
      if (m_copiedMaskHandle is null)
      {
        m_isMaskConstant = true;
        m_maskDensity = 0;
        return;
      }

      if ((m_isMaskConstant != null) && (m_maskDensity != null)) // already called
      {
        return;
      }

      m_isMaskConstant = MaskBasicOperations.IsMaskConstant(m_copiedMaskHandle, out float density);
      m_maskDensity = density;
    }
  }
}
