/*
 * Fills an image core process-settings struct from a variant in two stages. First the struct is
 * marshalled into a callback where a native wrapper fills it from a deep copy of the model image
 * and variant (or variant layer) and returns a crop rectangle. Then
 * FillProcessSettingsThatAreUnsupportedByModelCore adds the fields that stage does not cover:
 * dehaze color, film curve, local adjustment and retouching masks, crop and AI denoise. The
 * property-set overload, used for update calls, has no layers. The Variant overload passes local
 * adjustment and retouching layers and returns which retouching layers are in use. Both return
 * early, leaving the struct as it was, when there is no model image or no variant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ImgCore;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.Dehaze;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.Retouching;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.Common.ImageCore;
using ALLATO.ModelEntities;
using GARTARO.MC2ICWrapper;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.DestinationProcessing
{
    // Refactored from C1 version 15
    public static class ProcessSettingsFiller
    {
        // This function used to be build in the C1 version 15 engine, we had to move it to the C# level and mimic the logic to keep behavior unchanged
        internal static void FillProcessSettings(ref IC_ProcessSettings argIcSettings, CoProcessingEngine argEngine, IReadOnlyPropertySet argVariantProperties, ICoreImage argContextImage, bool argPreparingSettingsForUpdateApi)
        {
            (argContextImage as Image)?.UpdateImageDimensionsAndPixelSizeWithInfoFromRawFileIfNeeded();

            // A deep copy of the model image is filled from; if it or the property set is missing,
            // nothing is filled.
            var mcImage = argContextImage.Settings?.GetMcImageDeepCopy();
            if (mcImage == null || argVariantProperties == null)
                return;

            // The property set is loaded into a variant layer wrapper so that the native filler
            // can read it.
            var modelCoreLayer = new McVariantLayerWrapper();
            modelCoreLayer.SetValues(argVariantProperties);

            var crop = GetIcProcessSettingsFromModelCoreLayer(ref argIcSettings, mcImage, modelCoreLayer.GetMcLayer(), argEngine, argPreparingSettingsForUpdateApi);

            // No local adjustment or retouching layers are passed, so those masks are not touched
            // here. The crop is written only when argPreparingSettingsForUpdateApi is false.
            FillProcessSettingsThatAreUnsupportedByModelCore(
                ref argIcSettings,
                argContextImage,
                argVariantProperties,
                argLaLayers: null,
                argRetouchingLayers: null,
                argPreparingSettingsForUpdateApi,
                argCropFromModelCore: crop,
                argUsedRetouchingLayers: new List<int>(),
                argUseDefaultDenoiseIfFileIsMissing: true);
        }

        /// <summary>
        /// Runs the native filler with a pointer to the marshalled struct and takes the crop it
        /// returns. If the engine cannot be translated, or the callback never runs, a default
        /// CropRectangle is returned and an error is logged.
        /// </summary>
        private static CropRectangle GetIcProcessSettingsFromModelCoreLayer(ref IC_ProcessSettings argIcSettings, McImage argMcImage, McVariantLayer argMcLayer, CoProcessingEngine argEngine, bool argFillForUpdate)
        {
            CropRectangle? crop = null;

            IcProcessSettingsMarshaller.MarshalWhileInCallback(ref argIcSettings, argSettingsPtr =>
            {
                if (ProcessingEngineHelper.TryTranslateAppProcEngineToICProcEngine(argEngine, out var icProcEngine, nameof(GetIcProcessSettingsFromModelCoreLayer)))
                {
                    crop = IcSettingsFillerWrapper.GetSettings(argMcImage, argMcLayer, argSettingsPtr, (int) icProcEngine, argFillForUpdate);
                }
            });

            GC.KeepAlive(argMcLayer); // Marshalling while in callback (previous call) should have made memory layout copies of the mcLayer. Let's not make it eligible for GC before we are done

            if (!crop.HasValue)
            {
                Log.LogLineAndDebugFail("Fatal Error: MarshalWhileInCallback in GetIcProcessSettingsFromModelCoreLayer didn't run its callback - the crop and settings will be wrong");
                return new CropRectangle();
            }

            return crop.Value;
        }

        /// <summary>
        /// Applies the settings in a fixed order: dehaze color, film curve, local adjustment layers
        /// if given, retouching masks and protection masks if given, crop unless preparing for the
        /// update API, and AI denoise. Null layer collections leave those struct fields unchanged.
        /// </summary>
        internal static void FillProcessSettingsThatAreUnsupportedByModelCore(ref IC_ProcessSettings argIcSettings, ICoreImage argContextImage, IReadOnlyPropertySet argVariantProperties, IReadOnlyLocalAdjustmentsLayerCollection argLaLayers, IRetouchingLayerCollection argRetouchingLayers, bool argPreparingSettingsForUpdateApi, CropRectangle argCropFromModelCore, List<int> argUsedRetouchingLayers, bool argUseDefaultDenoiseIfFileIsMissing)
        {
            if (DehazeProcessingSettingsSource.TryGetDehazeColorForVariant(argVariantProperties, out var globalDehazeColor))
            {
                argIcSettings.imageProcessSettings.dehazeColor = ColorRgbToImageCoreColor(globalDehazeColor);
            }

            FillFilmCurvesSettings(ref argIcSettings, argVariantProperties);

            if (argLaLayers != null)
                FillLayersSettings(ref argIcSettings, argContextImage, argVariantProperties, argPreparingSettingsForUpdateApi, argLaLayers);

            if (argRetouchingLayers != null)
            {
                FillRetouchingLayersMasks(ref argIcSettings, argRetouchingLayers, argUsedRetouchingLayers);

                // Protection masks are set only when a handle exists, so a missing mask keeps
                // whatever handle the struct already had.
                var blemishMaskHandle = argRetouchingLayers.BlemishRemovalProtectionMask?.GetHandle();
                if (blemishMaskHandle != null)
                {
                    argIcSettings.retouchingSettings.blemishProtectionMask = blemishMaskHandle;
                }

                var hairMaskHandle = argRetouchingLayers.StrayHairProtectionMask?.GetHandle();
                if (hairMaskHandle != null)
                {
                    argIcSettings.retouchingSettings.strayHairProtectionMask = hairMaskHandle;
                }
            }

            if (!argPreparingSettingsForUpdateApi)
            {
                FillCropSettings(ref argIcSettings, argCropFromModelCore);
            }

            FillDenoiseSettings(ref argIcSettings, argContextImage, argVariantProperties, argUseDefaultDenoiseIfFileIsMissing);
        }

        /// <summary>
        /// Acts only when the variant's denoise method is AI. If the denoise file is missing and
        /// the fallback is allowed, the method is switched to Standard. Otherwise the file path is
        /// written even when the file does not exist.
        /// </summary>
        private static void FillDenoiseSettings(ref IC_ProcessSettings argIcSettings, ICoreImage argContextImage, IReadOnlyPropertySet argVariantProperties, bool argUseDefaultDenoiseIfFileIsMissing)
        {
            if (!argVariantProperties.TryGetValue<DenoiseMethod>(nameof(Variant.DenoiseMethod), out var dmMethod)) return;

            if (dmMethod != DenoiseMethod.AI) return;

            if (argUseDefaultDenoiseIfFileIsMissing && !File.Exists(argContextImage.DenoisePath))
            {
                argIcSettings.imageProcessSettings.denoiseParams.denoiseMethod = IC_DenoiseMethod.Standard;
                return;
            }

            argIcSettings.imageProcessSettings.denoiseParams.aiDenoiseFilePath = Utf8Marshaled_IC_MAX_PATH.Create(argContextImage.DenoisePath);
        }

        /// <summary>
        /// If the variant has no FilmCurve property the field is left as it was. A null key, or a
        /// key not found in the color profile library, sets the film curve to an empty path.
        /// </summary>
        private static void FillFilmCurvesSettings(ref IC_ProcessSettings argIcSettings, IReadOnlyPropertySet argVariantProperties)
        {
            if (!argVariantProperties.TryGetValue<String>(nameof(Variant.FilmCurve), out var filmCurveDictKey))
                return;

            var isFilmCurveFound = false;

            // Refactored from C1 v15, $RELATED CS #251531
            if (filmCurveDictKey != null)
            {
                FilmCurve filmCurve = EnvironmentCommon.Default.ColorProfileLibrary.GetFilmCurve(filmCurveDictKey);
                if (filmCurve != null)
                {
                    argIcSettings.filmCurve = Utf8Marshaled_IC_MAX_PATH.Create(filmCurve.Path);
                    isFilmCurveFound = true;
                }
                else
                {
                    Log.LogLine(
                        Log.TraceLevel.Trace,
                        Log.TraceTag.None,
                        $"Variant had a non-empty filmcurve that does not exist in the {nameof(ColorProfileLibrary)}. Filmcurve: {filmCurveDictKey}");
                }
            }

            // Set filmcurve to empty string in case there isn't one. Well... the pain is strong with this one.
            if (!isFilmCurveFound)
            {
                argIcSettings.filmCurve = Utf8Marshaled_IC_MAX_PATH.Create(String.Empty);
            }
        }

        /// <summary>
        /// Fills the enabled layers in order into slots 0, 1, 2 and so on. At the seventeenth
        /// enabled layer (index 16) an error is logged and the rest are dropped, so at most 16
        /// slots are written.
        /// </summary>
        internal static void FillLayersSettings(ref IC_ProcessSettings argIcSettings, ICoreImage argContextImage, IReadOnlyPropertySet argVariantProperties, bool argPreparingSettingsForUpdateApi, IReadOnlyLocalAdjustmentsLayerCollection argLaLayers)
        {
            var enabledLayers = argLaLayers.GetEnabledLayers();
            for (var i = 0; i < enabledLayers.Count; i++)
            {
                if (i > 16)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LocalAdjustments, $"ERROR : Exceeding the max number of LA layers");
                    return;
                }

                if (i >= 16)
                {
                    Log.LogLine(Log.TraceLevel.Error, Log.TraceTag.LocalAdjustments, $"ERROR : Number of ic local adjustments layers exceeds number of enabled layers.");
                    return;
                }

                FillLayerSettings(enabledLayers[i], i, argContextImage, argVariantProperties, argPreparingSettingsForUpdateApi, ref argIcSettings);
            }
        }

        public static void FillRetouchingLayersMasks(ref IC_ProcessSettings argIcSettings, IEnumerable<CoreRetouchingLayer> argRetouchingLayers, List<int> argUsedRetouchingLayers)
        {
            var layersMaskFiller = new RetouchingLayersMaskFiller(argRetouchingLayers, argUsedRetouchingLayers);
            layersMaskFiller.FillRetouchingLayersMasks(ref argIcSettings);
        }

        /// <summary>
        /// Without a mask handle the layer is skipped, unless the settings are prepared for the
        /// update API, in which case the settings are written without a mask. The per-slot config
        /// is read, changed and written back, so fields filled earlier are kept.
        /// </summary>
        private static void FillLayerSettings(IProcessSettingsLocalAdjustmentsLayer argLayer, int argIndex, ICoreImage argContextImage, IReadOnlyPropertySet argVariantProperties, bool argPreparingSettingsForUpdateApi, ref IC_ProcessSettings argIcProcSett)
        {
            var maskHandle = ((IMaskedCoreLocalAdjustmentsLayer)argLayer).Mask.GetHandle();
            if (maskHandle == null && !argPreparingSettingsForUpdateApi)
                return;

            if (maskHandle != null)
            {
                argIcProcSett.SetLocalAdjustmentsMaskHandle(argIndex, maskHandle);
            }

            IC_LocalAdjustCfg icLocalAdjustmentsSettings = argIcProcSett.GetLocalAdjustmentsSettings(argIndex);
            argLayer.GetMaskSettings(ref icLocalAdjustmentsSettings, argPreparingSettingsForUpdateApi);

            // A dehaze color for the layer overrides the one the layer's mask settings produced.
            if (DehazeProcessingSettingsSource.TryGetDehazeColorForLayer(argLayer, argVariantProperties, out var globalDehazeColor))
            {
                icLocalAdjustmentsSettings.dehazeColor = ColorRgbToImageCoreColor(globalDehazeColor);
            }

            argIcProcSett.SetLocalAdjustmentsSettings(argIndex, ref icLocalAdjustmentsSettings);
        }

        /// <summary>
        /// Writes the model crop as absolute values into both the crop and the active crop, so the
        /// two always match after this call.
        /// </summary>
        private static void FillCropSettings(ref IC_ProcessSettings argIcSettings, CropRectangle argCropFromModelCore)
        {
            argIcSettings.cropIsRelative = false;
            argIcSettings.cropCenterX = argCropFromModelCore.CenterX;
            argIcSettings.cropCenterY = argCropFromModelCore.CenterY;
            argIcSettings.cropWidth = argCropFromModelCore.Width;
            argIcSettings.cropHeight = argCropFromModelCore.Height;

            argIcSettings.activeCropIsRelative = false;
            argIcSettings.activeCropCenterX = argCropFromModelCore.CenterX;
            argIcSettings.activeCropCenterY = argCropFromModelCore.CenterY;
            argIcSettings.activeCropWidth = argCropFromModelCore.Width;
            argIcSettings.activeCropHeight = argCropFromModelCore.Height;
        }

        // This function used to be build in the old credcore version 15 engine, we had to move it to the c# level and mimic the logic to keep behavior unchanged
        internal static void FillProcessSettings(ref IC_ProcessSettings argIcSettings, CoProcessingEngine argEngine, ICoreImage argContextImage, Variant argVariant, IReadOnlyLocalAdjustmentsLayerCollection argLaLayers, IRetouchingLayerCollection argRetouchingLayers, bool argDefaultDenoiseSettingsIfFileMissing, out List<int> argUsedRetouchingLayers)
        {
            // Starts as an empty list so the out value is set even when the method returns early.
            argUsedRetouchingLayers = new List<int>();

            (argContextImage as Image)?.UpdateImageDimensionsAndPixelSizeWithInfoFromRawFileIfNeeded();

            var mcImage = argContextImage.Settings?.GetMcImageDeepCopy();
            if (mcImage == null || argVariant == null)
                return;

            // The variant deep copy is required; if it fails, the method throws instead of
            // returning quietly as it does for a missing image or variant.
            var mcVariant = argVariant.Settings.GetMcVariantDeepCopy(true);
            if (mcVariant == null)
            {
                throw new InvalidOperationException("Failed to get a deep copy of the mc variant as part of filling process settings");
            }

            var hairRemovalMapPath = GetHairRemovalMapPathIfExists(argContextImage);

            // The hair removal map path is null when no usable file exists. The native filler also
            // reports which retouching layer indices are used, and that list goes on to the mask
            // filling below.
            var crop = GetIcProcessSettingsFromModelCoreVariant(
                ref argIcSettings,
                mcImage,
                mcVariant,
                argEngine,
                out argUsedRetouchingLayers,
                hairRemovalMapPath);

            // Not preparing for the update API, so the crop is always written here.
            FillProcessSettingsThatAreUnsupportedByModelCore(
                    ref argIcSettings,
                    argContextImage,
                    argVariant,
                    argLaLayers,
                    argRetouchingLayers,
                    false,
                    crop,
                    argUsedRetouchingLayers,
                    argDefaultDenoiseSettingsIfFileMissing);
        }

        /// <summary>
        /// Same as the layer version but works from a variant handle and also collects the used
        /// retouching layer indices. The list is returned even if the callback never ran, in which
        /// case it is empty.
        /// </summary>
        private static CropRectangle GetIcProcessSettingsFromModelCoreVariant(ref IC_ProcessSettings argIcSettings, McImage argMcImage, McVariantManagedHandle argMcVariant, CoProcessingEngine argEngine, out List<int> argUsedRetouchingLayers, string argHairRemovalMapPath)
        {
            var usedRetouchingLayers = new List<int>();

            CropRectangle? crop = null;

            IcProcessSettingsMarshaller.MarshalWhileInCallback(ref argIcSettings, argSettingsPtr =>
            {
                if (ProcessingEngineHelper.TryTranslateAppProcEngineToICProcEngine(argEngine, out var icProcEngine, nameof(GetIcProcessSettingsFromModelCoreVariant)))
                {
                    crop = IcSettingsFillerWrapper.GetSettings(argMcImage, argMcVariant, argSettingsPtr, (int) icProcEngine, usedRetouchingLayers, argHairRemovalMapPath);
                }
            });

            GC.KeepAlive(argMcVariant); // Marshalling while in callback (previous call) should have made memory layout copies of the mcVariant. Let's not make it eligible for GC before we are done

            argUsedRetouchingLayers = usedRetouchingLayers;

            if (!crop.HasValue)
            {
                Log.LogLineAndDebugFail("Fatal Error: MarshalWhileInCallback in GetIcProcessSettingsFromModelCoreVariant didn't run its callback - the crop and settings will be wrong");
                return new CropRectangle();
            }

            return crop.Value;
        }

        /// <summary>
        /// Returns the stray hair removal map path only when it is set and the file exists;
        /// otherwise returns null.
        /// </summary>
        private static string GetHairRemovalMapPathIfExists(ICoreImage argContextImage)
        {
            var hairRemovalMapPath = argContextImage.StrayHairRemovalPath;
            if (String.IsNullOrEmpty(hairRemovalMapPath))
                return null;

            if (!File.Exists(hairRemovalMapPath))
                return null;

            return hairRemovalMapPath;
        }

        private static IC_RGB32F ColorRgbToImageCoreColor(ColorRGB argColorRgb)
        {
            return new IC_RGB32F(argColorRgb.R, argColorRgb.G, argColorRgb.B);
        }
}
}
