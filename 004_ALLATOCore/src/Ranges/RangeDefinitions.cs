/*
 * Holds the fixed range tables for variant properties: a map from property names to info-block
 * name stems, a set of block names to pass over without complaint, and hard-coded fallback ranges.
 * The stem map has the shape that ConvertToRangeEntryInfos expands into per-block lookup keys.
 * ReadRangesInfoBlock checks the ignore set for block names it cannot map. GetDefaultPropertyRange
 * answers VariantPropertyRangesSourceImpl whenever the ranges read from an image lack a property.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ALLATO.ModelEntities;
using ALLATO.Common.ImageCore;

namespace ALLATO.Core.Ranges
{
   [SuppressMessage("ReSharper", "StringLiteralTypo")]
   public static class RangeDefinitions
   {
      /// <summary>
      /// Keys are variant property names, and values are block-name stems without the _START/_END
      /// or _LOCAL_START/_LOCAL_END suffix. Keys and stems do not always share a word:
      /// "MoirePattern" maps to IB_F_MOIRE_RADIUS and "LensRadialBlurAmount" to
      /// IB_F_LENS_SHARPNESSFALLOFF, so lookups must go through this map rather than build names.
      /// Keys must be unique or the collection initializer throws while the class initializes.
      /// Stems must also be unique, because ConvertToRangeEntryInfos adds each expanded key with
      /// Dictionary.Add.
      /// </summary>
      internal static readonly Dictionary<string, string> ValidVariantPropertyRanges = new Dictionary<string, string>
                                                                                       {
                                                                                          {"Exposure", "IB_F_EXPOSURE"},
                                                                                          {"Contrast", "IB_F_CONTRAST"},
                                                                                          {"Brightness", "IB_F_BRIGHTNESS"},
                                                                                          {"Saturation", "IB_F_SATURATION"},
                                                                                          {"ShadowRecovery", "IB_F_SHADOWRECOVERY"},
                                                                                          {"HighlightRecovery", "IB_F_HIGHLIGHTRECOVERY"},
                                                                                          {"WhiteRecovery", "IB_F_WHITERECOVERY"},
                                                                                          {"BlackRecovery", "IB_F_BLACKRECOVERY"},
                                                                                          {"Clarity", "IB_F_CLARITY_AMOUNT"},
                                                                                          {"ClarityStructure", "IB_F_STRUCTURE_AMOUNT"},
                                                                                          {"DehazeAmount", "IB_F_DEHAZEAMOUNT"},

                                                                                          {"WhiteBalanceTemperature", "IB_F_KELVIN"},
                                                                                          {"WhiteBalanceTint", "IB_F_TINT"},
                                                                                          {"LensLightFallOffAmount", "IB_F_LENS_LIGHTFALLOFF"},
                                                                                          {"LensRadialBlurAmount", "IB_F_LENS_SHARPNESSFALLOFF"},
                                                                                          {"LensGeometricAberrationAmount", "IB_F_LENS_DISTORTION"},
                                                                                          {"LensVignettingAmount", "IB_F_LENS_VIGNETTING"},
                                                                                          {"LensLccLightFalloffAmount", "IB_F_LCC_LIGHTFALLOFF"},
                                                                                          {"PurpleFringingAmount", "IB_F_PURPLEFRINGING"},
                                                                                          {"MoireAmount", "IB_F_MOIRE_AMOUNT"},
                                                                                          {"MoirePattern", "IB_F_MOIRE_RADIUS"},
                                                                                          {"KeystoneH", "IB_F_KEYSTONE_H"},
                                                                                          {"KeystoneV", "IB_F_KEYSTONE_V"},
                                                                                          {"KeystoneAmount", "IB_F_KEYSTONE_AMOUNT"},
                                                                                          {"KeystoneAspect", "IB_F_KEYSTONE_ASPECT"},
                                                                                          {"KeystoneSkew", "IB_F_KEYSTONE_SKEW"},
                                                                                          
                                                                                          {"FilmGrainAmount", "IB_F_FILMGRAIN_AMOUNT"},
                                                                                          {"FilmGrainDensity", "IB_F_FILMGRAIN_DENSITY"},
                                                                                          {"FilmGrainGranularity", "IB_F_FILMGRAIN_GRANULARITY"},

                                                                                          {"UnsharpMaskAmount", "IB_F_USMAMOUNT"},
                                                                                          {"UnsharpMaskRadius", "IB_F_USMRADIUS"},
                                                                                          {"UnsharpMaskThreshold", "IB_F_USMTHRESHOLD"},
                                                                                          {"UnsharpMaskHalo", "IB_F_USMHALOCONTROL"},

                                                                                          {"NoiseReductionAmount", "IB_F_NOISEREDUCTIONAMOUNT"},
                                                                                          {"NoiseDetailsAmount", "IB_F_DETAILSAMOUNT"},
                                                                                          {"AIDenoiseAmount", "IB_F_AIDENOISEAMOUNT"},
                                                                                          {"CleanNoiseAmount", "IB_F_CLEANLONGEXPOSUREAMOUNT"},
                                                                                          {"SurfaceSmoothnessAmount", "IB_F_SURFACESMOOTHNESSAMOUNT"},
                                                                                          {"ColorNoiseReductionAmount", "IB_F_CNRAMOUNT"},
                                                                                          {"BandingReductionAmount", "IB_F_BANDINGREDUCTIONAMOUNT"},
                                                                                       };

      /// <summary>
      /// Full block names, suffix included, that ReadRangesInfoBlock skips without logging when
      /// they match no known range key. Names are compared whole, which is why both the _START and
      /// _END forms are listed and why names outside the range pattern, such as the IB_B_ and IB_I_
      /// entries, can appear here. A name that is also a known range key is still read as a range,
      /// since this set is only checked after that lookup fails.
      /// </summary>
      internal static readonly HashSet<string> IgnoredRanges = new HashSet<string>
                                                               {
                                                                  "IB_B_LENSCASTENABLED",

                                                                  "IB_B_MOIREENABLED",

                                                                  "IB_F_HIGHLIGHT_SHADOW_START",
                                                                  "IB_F_HIGHLIGHT_SHADOW_END",

                                                                  "IB_F_RADIALUSMAMOUNT_START",
                                                                  "IB_F_RADIALUSMAMOUNT_END",
                                                                  "IB_F_MIDTONE_START",
                                                                  "IB_F_MIDTONE_END",

                                                                  "IB_F_BW_COLOR_START",
                                                                  "IB_F_BW_COLOR_END",
                                                                  "IB_F_BW_HUE_START",
                                                                  "IB_F_BW_HUE_END",
                                                                  "IB_F_BW_SATURATION_START",
                                                                  "IB_F_BW_SATURATION_END",
                                                                  "IB_F_PRINTSHARPENINGAMOUNT_START",
                                                                  "IB_F_PRINTSHARPENINGAMOUNT_END",
                                                                  "IB_F_HIGHLIGHTCONTRAST_START",
                                                                  "IB_F_HIGHLIGHTCONTRAST_END",
                                                                  "IB_I_PROCESSINGMETHOD_DEFAULT",

                                                                  "IB_F_PUNCH_AMOUNT_START",
                                                                  "IB_F_PUNCH_AMOUNT_END",
                                                                  "IB_F_FINEGRAINAMOUNT_START",
                                                                  "IB_F_FINEGRAINAMOUNT_END",

                                                                  "IB_F_BRUSH_SIZE_START",
                                                                  "IB_F_BRUSH_SIZE_END",
                                                                  "IB_F_BRUSH_HARDNESS_START",
                                                                  "IB_F_BRUSH_HARDNESS_END",
                                                                  "IB_F_SPOT_SIZE_START",
                                                                  "IB_F_SPOT_SIZE_END",
                                                               };


      /// <summary>
      /// Returns the built-in range for a variant property name, each case giving a low and a high
      /// value. Matching uses the ordinal, case-sensitive comparison of a C# string switch, so
      /// "exposure" falls to the default. A null name also reaches the default case, since no case
      /// label is null, and yields PropertyRange.Empty.
      /// </summary>
      public static PropertyRange GetDefaultPropertyRange(string argPropertyName)
      {
         switch(argPropertyName)
         {
            // The six Bw channel names share one signed range. None of the Bw names has an entry
            // in ValidVariantPropertyRanges, so this switch is the only range this code defines
            // for them.
            case ("BwBlue"):
            case ("BwCyan"):
            case ("BwGreen"):
            case ("BwMagenta"):
            case ("BwRed"):
            case ("BwYellow"):
               return new PropertyRange(-100f, 100f);
            // The two hue names span 0 to 360, while the two saturation names below use 0 to 100.
            case ("BwDarkHue"):
            case ("BwLightHue"):
               return new PropertyRange(0f, 360f);
            case ("BwLightSaturation"):
            case ("BwDarkSaturation"):
               return new PropertyRange(0f, 100f);


            // Worked case: a lookup for "WhiteBalanceTemperature" that misses in the image ranges
            // returns 800 to 14000. Its stem IB_F_KELVIN in ValidVariantPropertyRanges names the
            // blocks an image can use to supply its own range instead.
            case "WhiteBalanceTemperature":
               return new PropertyRange(800f, 14000f);
            case "WhiteBalanceTint":
               return new PropertyRange(-50f, 50f);
            // Exposure is the only entry in this group with a fractional range, -2.5 to 2.5.
            // Contrast and Brightness use -50 to 50, and Saturation and the four recovery entries
            // use -100 to 100.
            case "Exposure":
               return new PropertyRange(-2.5f, 2.5f);
            case "Contrast":
               return new PropertyRange(-50f, 50f);
            case "Brightness":
               return new PropertyRange(-50f, 50f);
            case "Saturation":
               return new PropertyRange(-100f, 100f);
            case "ShadowRecovery":
               return new PropertyRange(-100f, 100f);
            case "HighlightRecovery":
               return new PropertyRange(-100f, 100f);
            case "WhiteRecovery":
               return new PropertyRange(-100f, 100f);
            case "BlackRecovery":
               return new PropertyRange(-100f, 100f);

               
            // Noise, grain and banding amounts are all non-negative, 0 to 100, and each has a stem
            // in ValidVariantPropertyRanges.
            case "NoiseReductionAmount":
               return new PropertyRange(0f, 100f);
            case "AIDenoiseAmount":
               return new PropertyRange(0f, 100f);
            case "CleanNoiseAmount":
               return new PropertyRange(0f, 100f);
            case "SurfaceSmoothnessAmount":
               return new PropertyRange(0f, 100f);
            case "NoiseDetailsAmount":
               return new PropertyRange(0f, 100f);
            case "FilmGrainAmount":
               return new PropertyRange(0f, 100f);
            case "FilmGrainDensity":
               return new PropertyRange(0f, 100f);
            case "FilmGrainGranularity":
               return new PropertyRange(0f, 100f);
            case "ColorNoiseReductionAmount":
               return new PropertyRange(0f, 100f);
            case "BandingReductionAmount":
               return new PropertyRange(0f, 100f);


            // Both rotation names share -45 to 45 and have no stem in ValidVariantPropertyRanges.
            case "RotationAdjustment":
            case "RotationAdjustmentWithFlip":
               return new PropertyRange(-45f, 45f);
            // Unsharp mask values use very different scales: amount up to 500, radius 0.2 to 2.5
            // with a non-zero floor, threshold up to 12 and halo up to 100.
            case "UnsharpMaskAmount":
               return new PropertyRange(0f, 500f);
            case "UnsharpMaskRadius":
               return new PropertyRange(0.2f, 2.5f);
            case "UnsharpMaskThreshold":
               return new PropertyRange(0f, 12f);
            case "UnsharpMaskHalo":
               return new PropertyRange(0f, 100f);


            // The light falloff, radial blur and geometric aberration amounts run 0 to 120, above
            // the 100 cap used by most amounts here. Vignetting uses the small signed range -4 to
            // 4, and purple fringing uses -100 to 100.
            case "LensLccLightFalloffAmount":
               return new PropertyRange(0f, 120f);
            case "LensLightFallOffAmount":
               return new PropertyRange(0f, 120f);
            case "LensRadialBlurAmount":
               return new PropertyRange(0f, 120f);
            case "LensVignettingAmount":
               return new PropertyRange(-4f, 4f);
            case "PurpleFringingAmount":
               return new PropertyRange(-100f, 100f);
            case "LensGeometricAberrationAmount":
               return new PropertyRange(0f, 120f);
            // The three clarity names share 0 to 1. ClarityMethod has no stem in
            // ValidVariantPropertyRanges, so only this default covers it. Dehaze is signed, -100
            // to 100.
            case "Clarity":
            case "ClarityStructure":
            case "ClarityMethod":
               return new PropertyRange(0f, 1f);
            case "DehazeAmount":
               return new PropertyRange(-100f, 100f);


               

            case "MoireAmount":
               return new PropertyRange(0f, 100f);
            case "MoirePattern":
               // MoirePattern starts at 4 rather than 0, so a zero value lies outside its default
               // range.
               return new PropertyRange(4f, 80f);
            // KeystoneAspect uses -0.5 to 0.5, KeystoneH, KeystoneV and KeystoneAmount share -5.5
            // to 5.5, and KeystoneSkew uses -45 to 45.
            case "KeystoneAspect":
               return new PropertyRange(-0.5f, 0.5f);
            case "KeystoneFocalLength":
               return new PropertyRange(0f, 10f);
            case "KeystoneH":
            case "KeystoneV":
            case "KeystoneAmount":
               return new PropertyRange(-5.5f, 5.5f);
            case "KeystoneSkew":
               return new PropertyRange(-45f, 45f);
            // Aperture and FocalLength get 0 to 1000000, a far wider span than any other case
            // here. None of the names from KeystoneFocalLength down to LensShiftXY appears in
            // ValidVariantPropertyRanges.
            case "Aperture":
            case "FocalLength":
               return new PropertyRange(0f, 1000000f);
            case "Shift":
            case "Tilt":
               return new PropertyRange(0f, 100f);
            case "ShiftDirection":
            case "TiltDirection":
               return new PropertyRange(0f, 360f);
            case "LensShiftXY":
               return new PropertyRange(-100f, 100f);


            // Shadow, highlight and target colour components are unsigned, 0 to 1, whereas the
            // midtone components below are signed, -1 to 1.
            case "ShadowR":
            case "ShadowG":
            case "ShadowB":
            case "ShadowRGB":
            case "HighlightR":
            case "HighlightG":
            case "HighlightB":
            case "TargetHighlightR":
            case "TargetHighlightG":
            case "TargetHighlightB":
            case "TargetShadowR":
            case "TargetShadowG":
            case "TargetShadowB":
            case "TargetHighlightRGB":
            case "TargetShadowRGB":
            case "HighlightRGB":
               return new PropertyRange(0f, 1f);
            case "MidtoneR":
            case "MidtoneG":
            case "MidtoneB":
            case "MidtoneRGB":
               return new PropertyRange(-1f, 1f);


            // Retouching amounts run 0 to 100, and skin tone shifts and skin texture run -100 to
            // 100. The per-eye iris and sclera amounts use -30 to 30, while the both-eye amounts
            // use 0 to 100.
            case "RetouchingOpacity":
            case "SkinEveningAmount":
            case "FaceSculptingContouring":
            case "EyeBrightBothIrisAmount":
            case "BlemishRemovalAmount":
            case "EyeBrightBothScleraAmount":
            case "DarkCirclesReductionAmount":
            case "TeethWhiteningDesaturation":
            case "TeethWhiteningBrightness":
            case "BodySkinEveningAmount":
            case "AllSkinToneUniformityAmount":
            case "FaceSkinToneUniformityAmount":
            case "BodySkinToneUniformityAmount":
               return new PropertyRange(0f, 100f);
            case "FaceSkinToneTint":
            case "BodySkinToneTint":
            case "FaceSkinToneTemperature":
            case "BodySkinToneTemperature":
            case "AllSkinToneLightness":
            case "AllSkinToneTint":
            case "AllSkinToneTemperature":
            case "FaceSkinToneSaturation":
            case "BodySkinToneSaturation":
            case "BodySkinToneLightness":
            case "AllSkinToneSaturation":
            case "FaceSkinToneLightness":
               return new PropertyRange(-100f, 100f);
            case "EyeBrightLeftIrisAmount":
            case "EyeBrightLeftScleraAmount":
            case "EyeBrightRightScleraAmount":
            case "EyeBrightRightIrisAmount":
               return new PropertyRange(-30f, 30f);
            case "SkinEveningTexture":
            case "BodySkinEveningTexture":
               return new PropertyRange(-100f, 100f);
            // LayerOpacity is the only case built with PropertyRange.CreateLocalRangeOnly instead
            // of the two-value constructor.
            case "LayerOpacity":
               return PropertyRange.CreateLocalRangeOnly(0f, 100f);

            // Sixteen Test names, listed out of numeric order, all map to -100 to 100; the order
            // of case labels does not affect matching.
            case "Test10":
            case "Test11":
            case "Test12":
            case "Test13":
            case "Test14":
            case "Test15":
            case "Test16":
            case "Test1":
            case "Test2":
            case "Test3":
            case "Test4":
            case "Test5":
            case "Test6":
            case "Test7":
            case "Test8":
            case "Test9":

               return new PropertyRange(-100f, 100f);

            // Any other name, including null, yields PropertyRange.Empty, which
            // VariantPropertyRangesSourceImpl passes straight to its caller when the image ranges
            // also lack the name.
            default:
               return PropertyRange.Empty;
         }
      }
   }
}
