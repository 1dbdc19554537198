/*
 * Extension methods that translate between the image core's ImgCore enums and the application's
 * own enums. The four IC-to-app conversions use switches that map each listed member to its
 * counterpart and send anything else to a fixed fallback. Film grain converts in both directions
 * through one bidirectional table, so adding a pair there serves both methods at once.
 */
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core
{
    public static class VariantEnumTranslationUtils
    {
        #region Public Methods

        /// <summary>
        /// Any IC_ClarityMethod value not listed, including an integer cast to the enum, becomes
        /// ClarityMethod.Algorithm with no report.
        /// </summary>
        public static ClarityMethod ConvertICClarityMethodToAppMethod(this ImgCore.IC_ClarityMethod argMcClarityMethod)
        {
            switch (argMcClarityMethod)
            {
                case ImgCore.IC_ClarityMethod.Algorithm:
                    return ClarityMethod.Algorithm;
                case ImgCore.IC_ClarityMethod.ClassicAlgorithm:
                    return ClarityMethod.ClassicAlgorithm;
                case ImgCore.IC_ClarityMethod.ClassicDLO:
                    return ClarityMethod.ClassicDLO;
                case ImgCore.IC_ClarityMethod.WarmDLO:
                    return ClarityMethod.WarmDLO;
                default:
                    return ClarityMethod.Algorithm;
            }
        }

        /// <summary>
        /// Unlisted crop types fall back to FreeTransform without any report.
        /// </summary>
        public static SetCropType ConvertICSetCropTypeToAppSetCropType(this ImgCore.IC_SetCropType argSetCropType)
        {
            switch (argSetCropType)
            {
                case ImgCore.IC_SetCropType.ICT_FreeTransform:
                    return SetCropType.FreeTransform;
                case ImgCore.IC_SetCropType.ICT_Orthogonal:
                    return SetCropType.Orthogonal;
                case ImgCore.IC_SetCropType.ICT_OrthogonalPortrait:
                    return SetCropType.OrthogonalPortrait;
                case ImgCore.IC_SetCropType.ICT_OrthogonalLandscape:
                    return SetCropType.OrthogonalLandscape;
                case ImgCore.IC_SetCropType.ICT_OrthogonalUseCallbackPortrait:
                    return SetCropType.OrthogonalUseCallbackPortrait;
                case ImgCore.IC_SetCropType.ICT_OrthogonalUseCallbackLandscape:
                    return SetCropType.OrthogonalUseCallbackLandscape;
                default:
                    return SetCropType.FreeTransform;
            }
        }

        /// <summary>
        /// The parameter is an IC_CanvasClip_t despite its name; unlisted values map to UseFast.
        /// </summary>
        public static CanvasClip ConvertICCanvasClippingToAppCanvasClipping(this ImgCore.IC_CanvasClip_t argAllowDistortedCorners)
        {
            switch (argAllowDistortedCorners)
            {
            case ImgCore.IC_CanvasClip_t.ClipUsing_Fast:
                return CanvasClip.UseFast;
            case ImgCore.IC_CanvasClip_t.ClipUsing_PointOfView:
                return CanvasClip.UsePointOfView;
            case ImgCore.IC_CanvasClip_t.ClipUsing_LargestCropArea:
                return CanvasClip.UseLargestCropArea;
            default:
                return CanvasClip.UseFast;
            }
        }

        /// <summary>
        /// Only the two listed methods are recognised; any other value becomes
        /// DenoiseMethod.Default.
        /// </summary>
        public static DenoiseMethod ConvertICDenoiseMethodToAppMethod(this ImgCore.IC_DenoiseMethod argMcDenoiseMethod)
        {
            switch (argMcDenoiseMethod)
            {
                case ImgCore.IC_DenoiseMethod.ICDenoise_Default:
                    return DenoiseMethod.Default;
                case ImgCore.IC_DenoiseMethod.ICDenoise_ISO_CLAHE:
                    return DenoiseMethod.ISO_CLAHE;
                default:
                    return DenoiseMethod.Default;
            }
        }

        public static ImgCore.IC_FilmTypes ConvertAppFilmGrainTypeToICFilmType(this FilmGrainType argFilmGrainType)
        {
            ImgCore.IC_FilmTypes filmType;

            // Looks the app value up as a key in s_filmTypeMapping; a value absent from the six
            // pairs is reported through Log.LogLineAndDebugFail and converted to IC NoFilm.
            if (s_filmTypeMapping.TryGetByKey(argFilmGrainType, out filmType))
            {
                return filmType;
            }

            Log.LogLineAndDebugFail("ConvertAppFilmGrainTypeToICFilmType: conversion of " + argFilmGrainType + " failed");
            return ImgCore.IC_FilmTypes.NoFilm;
        }

        public static FilmGrainType ConvertICFilmTypeToAppFilmGrainType(this ImgCore.IC_FilmTypes argFilmGrainType)
        {
            FilmGrainType filmType;

            // The reverse lookup searches the same table by value, so both directions agree; an
            // unmapped IC value is reported and becomes FilmGrainType.NoFilm.
            if (s_filmTypeMapping.TryGetByValue(argFilmGrainType, out filmType))
            {
                return filmType;
            }

            Log.LogLineAndDebugFail("ConvertICFilmTypeToAppFilmGrainType: conversion of " + argFilmGrainType + " failed");
            return FilmGrainType.NoFilm;
        }

        #endregion

        /// <summary>
        /// Six one-to-one pairs shared by both film conversions. As a static readonly field it is
        /// built once, before either method first reads it, and a value missing here sends
        /// whichever direction is asked into its failure path.
        /// </summary>
        [NotNull]
        static readonly BidirectionalDictionary<FilmGrainType, ImgCore.IC_FilmTypes> s_filmTypeMapping =
            new BidirectionalDictionary<FilmGrainType, ImgCore.IC_FilmTypes>()
            {
                [FilmGrainType.NoFilm] = ImgCore.IC_FilmTypes.NoFilm,
                [FilmGrainType.Fine] = ImgCore.IC_FilmTypes.Fine,
                [FilmGrainType.Focused] = ImgCore.IC_FilmTypes.Focused,
                [FilmGrainType.Defined] = ImgCore.IC_FilmTypes.Defined,
                [FilmGrainType.Modern] = ImgCore.IC_FilmTypes.Modern,
                [FilmGrainType.Sharp] = ImgCore.IC_FilmTypes.Sharp
            };
    }
}
