/*
 * Rebuilds the local adjustment layers described in a style and adds them to a variant. For each
 * layer descriptor, a new layer receives every stored property except "Mask". White balance is
 * recomputed as RGB from temperature and tint. Each mask descriptor becomes an image-core mask
 * handle according to its type: filled, AI subject, background or skin, luminosity, empty AI, or
 * linear or radial gradient. Descriptors that yield no handle are dropped, and the remaining
 * handles replace the layer's submasks. While previewing, the AI subject, background and skin
 * masks and the luminosity masks are skipped.
 */
using ALLATO.Core.Adjustments;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using System.Linq;
using System.Windows;

namespace ALLATO.Core.StylesSupport
{
	internal static class StyleSetterMaskHelpers
	{
		#region Masks
		/// <summary>
		/// Returns null when the variant has no core image, so every caller checks for null before
		/// working on the handle.
		/// </summary>
		private static ImgCore.LocalAdjustmentsMaskHandle CreateEmptyMaskHandle(ICoreVariant argV)
		{
			ImgCore.LocalAdjustmentsMaskHandle maskHandle = null;

			ICoreImage img = argV.CoreImage;
			if (img != null)
				maskHandle = ImgCore.LocalAdjustmentsMaskHandle.Create(img.ImageDimensions);

			return maskHandle;
		}

		private static ImgCore.LocalAdjustmentsMaskHandle CreateFilledMaskHandle(ICoreVariant argV, float argDensity)
		{
			ImgCore.LocalAdjustmentsMaskHandle maskHandle = CreateEmptyMaskHandle(argV);
			if (maskHandle != null)
				ImgCore.ImgCoreDll.IC_MaskHomogenize(maskHandle, out maskHandle, argDensity);
			return maskHandle;
		}

		private static ImgCore.LocalAdjustmentsMaskHandle CreateLumaMaskHandle(ICoreVariant argV, LuminosityParameter argLumaParameters)
		{
			ImgCore.LocalAdjustmentsMaskHandle maskHandle = null;

			// The underlying image-core image is the source for the luma mask; without it no mask
			// is created, not even an empty one.
			ImgCore.ImageCoreImageHandle img = argV.CoreImage?.Handle?.Handle;
			if (img != null)
			{
				maskHandle = CreateEmptyMaskHandle(argV);
				if (maskHandle != null)
				{
					ImgCore.IC_ProcessSettings icSettings = argV.GetICProcessSettings();
					ImgCore.IC_MaskRangeParametersLuma icLumaParameters = argLumaParameters.ToIcParameter();
					maskHandle = maskHandle.CreateLumaMask(img, icLumaParameters, -1, ref icSettings);
				}
			}
			return maskHandle;
		}

		private static ImgCore.LocalAdjustmentsMaskHandle CreateMaskHandleFromDescriptor(CoreMaskDescriptor argMaskDescriptor, ICoreVariant argV, MaskRegenerationManagers argAiMaskingManager, bool argIsPreviewing)
		{
			ImgCore.LocalAdjustmentsMaskHandle maskHandle = null;
			// These stay None and default except in the AI subject, background and skin cases, and
			// are stored as handle metadata at the end.
			LocalAdjustmentsMask.GeneratedMaskContentsType contentsType = LocalAdjustmentsMask.GeneratedMaskContentsType.None;
			LocalAdjustmentsMask.SkinMaskType skinParams = default;

			switch (argMaskDescriptor.MaskType)
			{
				case MaskType.Homogeneous:
					maskHandle = CreateFilledMaskHandle(argV, argMaskDescriptor.Density);
					break;
				case MaskType.Subject:
					// In preview mode the subject, background, skin and luminosity cases produce
					// no handle, so those submasks are left out of the layer.
					if (!argIsPreviewing)
					{
						if (argAiMaskingManager?.AISelectMaskingManager != null)
						{
							maskHandle = argAiMaskingManager.AISelectMaskingManager.CreateSubjectMask(argV).Result;
							contentsType = LocalAdjustmentsMask.GeneratedMaskContentsType.Subject;
						}
					}
					break;
				case MaskType.Background:
					if (!argIsPreviewing)
					{
						if (argAiMaskingManager?.AISelectMaskingManager != null)
						{
							maskHandle = argAiMaskingManager.AISelectMaskingManager.CreateBackgroundMask(argV).Result;
							contentsType = LocalAdjustmentsMask.GeneratedMaskContentsType.Background;
						}
					}
					break;
				case MaskType.Skin:
					if (!argIsPreviewing)
					{
						if (argAiMaskingManager?.AISelectMaskingManager != null)
						{
							McSkinOptions options = argMaskDescriptor.SkinOptions;
							// Without skin options skinParams stays default, and the skin mask is
							// still requested with those default parameters.
							if (options != null)
							{
								skinParams = new LocalAdjustmentsMask.SkinMaskType
								{
									Body = options.GetBody(),
									Face = options.GetFace(),
									Eyebrows = options.GetEyebrows(),
									Lips = options.GetLips(),
									Hair = options.GetHair(),
									IrisAndPupil = options.GetIrisAndPupil(),
									Sclera = options.GetSclera(),
									Clothes = options.GetClothes()
								};
							}
							maskHandle = argAiMaskingManager.AISelectMaskingManager.CreateSkinMask(argV, skinParams).Result;
							contentsType = LocalAdjustmentsMask.GeneratedMaskContentsType.Skin;
						}
					}
					break;
				case MaskType.Luminosity:
					// A null LumaParameters gives no mask, just as previewing does.
					McLumaParameters lumaParameters = argMaskDescriptor.LumaParameters;
					if (!argIsPreviewing && lumaParameters != null)
					{
						LuminosityParameter converted = new LuminosityParameter(lumaParameters.GetRangeLow(), lumaParameters.GetFalloffLow(), lumaParameters.GetRangeHigh(), lumaParameters.GetFalloffHigh(), lumaParameters.GetRadius(), lumaParameters.GetSensitivity(), lumaParameters.GetInvert());
						maskHandle = CreateLumaMaskHandle(argV, converted);
					}
					break;
				case MaskType.Ai:
					// MaskType.Ai gets an empty mask of the image size, not a generated one.
					maskHandle = CreateEmptyMaskHandle(argV);
					break;
				case MaskType.LinearGradient:
					{
						CoreMaskDescriptor.LinearGradientParameters? linearNullable = argMaskDescriptor.LinearParameters;
						if (linearNullable.HasValue)
						{
							CoreMaskDescriptor.LinearGradientParameters linear = linearNullable.Value;
							maskHandle = CreateEmptyMaskHandle(argV);
							if (maskHandle != null)
							{
								ImgCore.IC_LinearGradientParameters parameters;
								try
								{
									System.Drawing.Size imageDims = argV.ImageDimensions;
									// The stored gradient is unmapped using the image size and the
									// variant's rotation less RotationAdjustment.
									float rotationRadians = argV.Rotation - argV.RotationAdjustment;
									GradientParametersMapper mapper = new GradientParametersMapper(new Size(imageDims.Width, imageDims.Height), rotationRadians);
									parameters = mapper.UnmapLinear(linear);
								}
								catch (System.Exception ex)
								{
									// If unmapping throws, the stored coordinates go to the image
									// core unchanged rather than the submask being dropped.
									Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, "Gradient denormalization failed (linear) falling back to raw values: " + ex.Message);
									parameters = new ImgCore.IC_LinearGradientParameters
									{
										start = new ImgCore.IC_POINTF { x = linear.StartX, y = linear.StartY },
										stop = new ImgCore.IC_POINTF { x = linear.StopX, y = linear.StopY },
										midpoint = linear.Midpoint
									};
								}

								// The gradient is drawn into the main mask. Only a resOK result
								// with a non-null output replaces maskHandle; otherwise the empty
								// mask created above is kept and still becomes a submask.
								if (maskHandle.PerformOperationOnMainMask("StyleSetterLinearGradient", out var outHandle, (ImgCore.LocalAdjustmentsMaskHandle h, out ImgCore.LocalAdjustmentsMaskHandle oh) => ImgCore.ImgCoreDll.IC_MaskLinearGradientMake(h, out oh, ref parameters), false) == ImgCore.IC_Result.resOK && outHandle != null)
									maskHandle = outHandle;
								else
									Log.LogLineAndDebugFail("Failed recreating linear gradient mask from descriptor");
							}
						}
					}
					break;
				case MaskType.RadialGradient:
					{
						CoreMaskDescriptor.RadialGradientParameters? radialNullable = argMaskDescriptor.RadialParameters;
						if (radialNullable.HasValue)
						{
							CoreMaskDescriptor.RadialGradientParameters radial = radialNullable.Value;
							maskHandle = CreateEmptyMaskHandle(argV);
							if (maskHandle != null)
							{
								ImgCore.IC_RadialGradientParameters parameters;
								try
								{
									System.Drawing.Size imageDims = argV.ImageDimensions;
									float rotationRadians = argV.Rotation - argV.RotationAdjustment;
									GradientParametersMapper mapper = new GradientParametersMapper(new Size(imageDims.Width, imageDims.Height), rotationRadians);
									parameters = mapper.UnmapRadial(radial);
								}
								catch (System.Exception ex)
								{
									Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.Misc, "Gradient denormalization failed (radial) falling back to raw values: " + ex.Message);
									parameters = new ImgCore.IC_RadialGradientParameters
									{
										center = new ImgCore.IC_POINTF { x = radial.CenterX, y = radial.CenterY },
										locus0 = new ImgCore.IC_POINTF { x = radial.Locus0X, y = radial.Locus0Y },
										locus1 = new ImgCore.IC_POINTF { x = radial.Locus1X, y = radial.Locus1Y },
										innerScale = radial.InnerScale,
										fill = (ImgCore.IC_ParametricMaskFillOptions)radial.Fill
									};
								}

								// As in the linear case, a failed operation leaves the empty mask
								// in place as the submask.
								if (maskHandle.PerformOperationOnMainMask("StyleSetterRadialGradient", out var outHandle, (ImgCore.LocalAdjustmentsMaskHandle h, out ImgCore.LocalAdjustmentsMaskHandle oh) => ImgCore.ImgCoreDll.IC_MaskRadialGradientMake(h, out oh, ref parameters), false) == ImgCore.IC_Result.resOK && outHandle != null)
									maskHandle = outHandle;
								else
									Log.LogLineAndDebugFail("Failed recreating radial gradient mask from descriptor");
							}
						}
					}
					break;
				default:
					// An unknown type is logged and leaves maskHandle null, so it yields no
					// submask.
					Log.LogLineAndDebugFail($"Unknown mask type encountered when creating local adjustments layer from style: {argMaskDescriptor.MaskType}");
					break;
			}

			if (maskHandle == null)
				return null;

			// Every handle that reaches this point gets the submask name, content type and skin
			// parameters. It then gets composition settings taken from the descriptor's blend
			// mode, enabled, at full opacity and with no user flags.
			LocalAdjustmentsMask.SetHandleMetadata(maskHandle, argMaskDescriptor.SubmaskName, contentsType, skinParams);
			ImgCore.IC_MaskCompositionParameters settings = new ImgCore.IC_MaskCompositionParameters() { BlendMode = argMaskDescriptor.BlendMode, Enable = true, Opacity = 1, UserFlags = 0 };
			// SetCompositionForNewMask returns a new handle, and that composed handle is the one
			// the layer receives.
			maskHandle = maskHandle.SetCompositionForNewMask(settings);

			return maskHandle;
		}
		#endregion

		public static void AddLocalAdjustmentLayersToVariant(ICoreVariant argV, System.Collections.Generic.IEnumerable<LocalAdjLayerInStyleDescriptor> argAdjLayerDescriptors, MaskRegenerationManagers argAiMaskingManager, bool argIsPreviewing, bool argUndoable)
		{
			foreach (LocalAdjLayerInStyleDescriptor desc in argAdjLayerDescriptors)
			{
				// The layer name stored in the style's property set is passed to the factory when
				// the layer is created.
				string layerInStyleName = desc.LocalAdjLayerPropertySet.GetValue<string>(nameof(CoreLocalAdjustmentsLayer.Name));
				var localAdjustmentsLayer = CreateLocalAdjustmentLayerFromDescriptor(argV, desc, argAiMaskingManager, argIsPreviewing, layerInStyleName);

				// argUndoable chooses between the undoable Add and AddWithNoUndo; each layer is
				// added as soon as it is built, in the enumeration order of
				// argAdjLayerDescriptors.
				if (argUndoable)
					argV.LocalAdjustmentsLayers.Add(localAdjustmentsLayer, argV.CoreImage, null);
				else
					argV.LocalAdjustmentsLayers.AddWithNoUndo(localAdjustmentsLayer, false, -1);
			}
		}

		private static CoreLocalAdjustmentsLayer CreateLocalAdjustmentLayerFromDescriptor(ICoreVariant argV, LocalAdjLayerInStyleDescriptor argAdjLayerDescriptorFromStyle, MaskRegenerationManagers argAiMaskingManager, bool argIsPreviewing, string argLayerInStyleName)
		{
			// The layer is created first, and then only the keys the style actually set are
			// written to it, so every other property keeps what the factory gave it.
			CoreLocalAdjustmentsLayer localAdjustmentsLayer = CoreLocalAdjustmentsLayerFactory.CreateAdjustmentLayer(argV.CoreImage, argV, argLayerInStyleName, null);
			// "Mask" is excluded because its stored value is not applied directly; the masks are
			// rebuilt from CoreMaskDescriptors below.
			System.Collections.Generic.IEnumerable<string> nonMaskKeys = argAdjLayerDescriptorFromStyle.LocalAdjLayerPropertySet.GetSetKeys().Except(new[] { "Mask" });
			string[] nonMaskKeysArray = nonMaskKeys.ToArray();

			// Set all layer properties except for the Mask
			IReadOnlyPropertySet setPairs = argAdjLayerDescriptorFromStyle.LocalAdjLayerPropertySet.GetValues(nonMaskKeysArray);
			localAdjustmentsLayer.SetValuesNotUndo(setPairs);

			// White balance is special and needs to be recalculated.
			if (nonMaskKeysArray.Contains(nameof(ICoreVariant.WhiteBalanceTemperature)))
			{
				// The image core converts temperature and tint into an RGB triple, which is then
				// stored on the layer as WhiteBalance.
				float localWhiteBalanceTemperature = setPairs.GetValue<float>(nameof(ICoreVariant.WhiteBalanceTemperature));
				float localWhiteBalanceTint = setPairs.GetValue<float>(nameof(ICoreVariant.WhiteBalanceTint));
				ImageCoreWrapper.ImageCore.IImageCoreImage img = argV.CoreImage.Handle;
				// With no image-core handle, WhiteBalance keeps whatever the style's property set
				// gave it.
				if (img != null)
				{
					img.ConvertTemperatureAndTintToRedGreenBlue(localWhiteBalanceTemperature, localWhiteBalanceTint, out float r, out float g, out float b);
					localAdjustmentsLayer.SetValue(nameof(ICoreVariant.WhiteBalance), new Common.ColorRGB(r, g, b));
				}
			}

			// Setup Mask
			System.Collections.Generic.List<ImgCore.LocalAdjustmentsMaskHandle> subMaskHandleList = argAdjLayerDescriptorFromStyle.CoreMaskDescriptors
				.Select(d => CreateMaskHandleFromDescriptor(d, argV, argAiMaskingManager, argIsPreviewing))
				.NoNulls()
				.ToList();

			// If every descriptor produced null, the layer keeps its existing mask instead of
			// receiving an empty submask list.
			if (subMaskHandleList.Any())
				localAdjustmentsLayer.Mask.ReplaceSubMasks(subMaskHandleList);

			return localAdjustmentsLayer;
		}
	}
}
