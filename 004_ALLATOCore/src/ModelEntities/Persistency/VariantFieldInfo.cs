/*
 * Describes how one column of the layer table maps to a layer setting: column name, property name,
 * declared DbType, whether local adjustment layers carry it, and a curve-affecting flag.
 * LayerFields lists these descriptors for the layer table.
 * DatabaseVariantLayerData.SetValuesFromReader walks such a list. It uses DatabaseKey to find the
 * column, VariantPropertyName to pick a conversion, Type when no conversion is named,
 * IsSupportedInLocalAdjustmentsLayers to filter, and LayerSettingsAffectingCurves to collect
 * flags. The constructor also derives an SQL type name from the DbType.
 */
using System;
using System.Data;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Only subclasses can change a descriptor after construction, since the property setters are
    /// protected and the flag field is readonly.
    /// </summary>
    internal class VariantFieldInfo
    {
        /// <summary>
        /// ORed into the loader's flags whenever this column is non-null. Every entry in
        /// LayerFields uses the four-argument constructor, so all of them carry None and add
        /// nothing to those flags.
        /// </summary>
        public readonly VariantSettings.LensLayerSettingsAffectingCurves
                            LayerSettingsAffectingCurves;

        /// <summary>
        /// The layer columns of the document database (ZVARIANTLAYER) and the settings they hold;
        /// the ones a local adjustment layer carries are marked.
        /// </summary>
        public static readonly VariantFieldInfo[] LayerFields =
        {
            new VariantFieldInfo("ZNAME", "Name", DbType.String, true),
            new VariantFieldInfo("ZENABLED", "Enabled", DbType.Boolean, true),
            new VariantFieldInfo("ZOPACITY", "LayerOpacity", DbType.Single, true),
            new VariantFieldInfo("ZMASKUUID", "MaskUUID", DbType.String, true),
            new VariantFieldInfo("ZSTYLESOURCE", "StyleSource", DbType.String, false),
            new VariantFieldInfo("ZSTYLEMODIFIED", "StyleModified", DbType.Boolean, false),
            new VariantFieldInfo("ZSTYLEUUID", "UUID", DbType.String, false),
            new VariantFieldInfo("ZEXPOSURE", "Exposure", DbType.Single, true),
            new VariantFieldInfo("ZCONTRAST", "Contrast", DbType.Single, true),
            new VariantFieldInfo("ZBRIGHTNESS", "Brightness", DbType.Single, true),
            new VariantFieldInfo("ZSATURATION", "Saturation", DbType.Single, true),
            new VariantFieldInfo("ZHIGHLIGHTRECOVERY", "HighlightRecovery", DbType.Single, true),
            new VariantFieldInfo("ZSHADOWRECOVERY", "ShadowRecovery", DbType.Single, true),
            new VariantFieldInfo("ZWHITERECOVERY", "WhiteRecovery", DbType.Single, true),
            new VariantFieldInfo("ZBLACKRECOVERY", "BlackRecovery", DbType.Single, true),
            new VariantFieldInfo("ZMIDTONE", "Midtone", DbType.String, true),
            new VariantFieldInfo("ZLEVELSSHADOW", "Shadow", DbType.String, true),
            new VariantFieldInfo("ZLEVELSHIGHLIGHT", "Highlight", DbType.String, true),
            new VariantFieldInfo("ZLEVELSTARGETSHADOW", "TargetShadow", DbType.String, true),
            new VariantFieldInfo("ZLEVELSTARGETHIGHLIGHT", "TargetHighlight", DbType.String, true),
            new VariantFieldInfo("ZLEVELSTARGETENABLE", "TargetEnable", DbType.Int32, true),
            new VariantFieldInfo("ZCLARITY", "Clarity", DbType.Single, true),
            new VariantFieldInfo("ZCLARITYSTRUCTURE", "ClarityStructure", DbType.Single, true),
            new VariantFieldInfo("ZCLARITYMETHOD", "ClarityMethod", DbType.Int32, true),
            new VariantFieldInfo("ZDEHAZEAMOUNT", "DehazeAmount", DbType.Single, true),
            new VariantFieldInfo("ZDEHAZECOLOR", "DehazeColor", DbType.String, true),
            new VariantFieldInfo("ZCALCULATEDDEHAZECOLOR", "CalculatedDehazeColor", DbType.String, true),
            new VariantFieldInfo("ZDEHAZELEVELHIGH", "DehazeLevelHigh", DbType.String, true),
            new VariantFieldInfo("ZDEHAZELEVELLOW", "DehazeLevelLow", DbType.String, true),
            new VariantFieldInfo("ZBWENABLED", "BwEnabled", DbType.Boolean, false),
            new VariantFieldInfo("ZBWRED", "BwRed", DbType.Single, false),
            new VariantFieldInfo("ZBWGREEN", "BwGreen", DbType.Single, false),
            new VariantFieldInfo("ZBWBLUE", "BwBlue", DbType.Single, false),
            new VariantFieldInfo("ZBWCYAN", "BwCyan", DbType.Single, false),
            new VariantFieldInfo("ZBWMAGENTA", "BwMagenta", DbType.Single, false),
            new VariantFieldInfo("ZBWYELLOW", "BwYellow", DbType.Single, false),
            new VariantFieldInfo("ZBWDARKTONEHUE", "BwDarkHue", DbType.Single, false),
            new VariantFieldInfo("ZBWDARKTONESATURATION", "BwDarkSaturation", DbType.Single, false),
            new VariantFieldInfo("ZBWLIGHTTONEHUE", "BwLightHue", DbType.Single, false),
            new VariantFieldInfo("ZBWLIGHTTONESATURATION", "BwLightSaturation", DbType.Single, false),
            new VariantFieldInfo("ZCOLORBALANCE", "ColorBalance", DbType.String, true),
            new VariantFieldInfo("ZCOLORBALANCESHADOW", "ColorBalanceShadow", DbType.String, true),
            new VariantFieldInfo("ZCOLORBALANCEMIDTONE", "ColorBalanceMidtone", DbType.String, true),
            new VariantFieldInfo("ZCOLORBALANCEHIGHLIGHT", "ColorBalanceHighlight", DbType.String, true),
            new VariantFieldInfo("ZCOLORCORRECTIONS", "ColorCorrections", DbType.String, true),
            new VariantFieldInfo("ZWHITEBALANCE", "WhiteBalance", DbType.String, true),
            new VariantFieldInfo("ZGRADATIONCURVE", "GradationCurve", DbType.String, false),
            new VariantFieldInfo("ZGRADATIONCURVERED", "GradationCurveRed", DbType.String, false),
            new VariantFieldInfo("ZGRADATIONCURVEGREEN", "GradationCurveGreen", DbType.String, false),
            new VariantFieldInfo("ZGRADATIONCURVEBLUE", "GradationCurveBlue", DbType.String, false),
            new VariantFieldInfo("ZGRADATIONCURVEY", "GradationCurveY", DbType.String, false),
            new VariantFieldInfo("ZFILMCURVE", "FilmCurve", DbType.String, false),
            new VariantFieldInfo("ZNOISEREDUCTIONAMOUNT", "NoiseReductionAmount", DbType.Single, true),
            new VariantFieldInfo("ZNOISEDETAILSAMOUNT", "NoiseDetailsAmount", DbType.Single, true),
            new VariantFieldInfo("ZCNRAMOUNT", "ColorNoiseReductionAmount", DbType.Single, false),
            new VariantFieldInfo("ZCLEANLONGEXPOSUREAMOUNT", "CleanNoiseAmount", DbType.Single, false),
            new VariantFieldInfo("ZUSMAMOUNT", "UnsharpMaskAmount", DbType.Single, true),
            new VariantFieldInfo("ZUSMRADIUS", "UnsharpMaskRadius", DbType.Single, true),
            new VariantFieldInfo("ZUSMTHRESHOLD", "UnsharpMaskThreshold", DbType.Single, true),
            new VariantFieldInfo("ZUSMHALOCONTROL", "UnsharpMaskHalo", DbType.Single, true),
            new VariantFieldInfo("ZUSMMETHOD", "UnsharpMaskMethod", DbType.Int32, false),
            new VariantFieldInfo("ZMOIRE", "Moire", DbType.String, true),
            new VariantFieldInfo("ZSURFACESMOOTHNESSAMOUNT", "SurfaceSmoothnessAmount", DbType.Single, true),
            new VariantFieldInfo("ZFINEGRAINAMOUNT", "FineGrainAmount", DbType.Single, false),
            new VariantFieldInfo("ZFILMGRAINAMOUNT", "FilmGrainAmount", DbType.Single, false),
            new VariantFieldInfo("ZFILMGRAINDENSITY", "FilmGrainDensity", DbType.Single, false),
            new VariantFieldInfo("ZFILMGRAINGRANULARITY", "FilmGrainGranularity", DbType.Single, false),
            new VariantFieldInfo("ZFILMGRAINTYPE", "FilmGrainType", DbType.Int32, false),
            new VariantFieldInfo("ZTECHNICALPROCESSINGMETHOD", "TechnicalProcessingMethod", DbType.Int32, false),
            new VariantFieldInfo("ZROTATION", "Rotation", DbType.Single, false),
            new VariantFieldInfo("ZFLIP", "Flip", DbType.String, false),
            new VariantFieldInfo("ZCANVASSIZE", "CanvasSize", DbType.String, false),
            new VariantFieldInfo("ZIMAGEDIMENSIONS", "ImageDimensions", DbType.String, false),
            new VariantFieldInfo("ZCROP", "CropRawUnconstrained", DbType.String, false),
            new VariantFieldInfo("ZCROPOUTSIDEIMAGE", "AllowCropOutsideOfImage", DbType.Boolean, false),
            new VariantFieldInfo("ZLAYERSELECTPOINT", "LayerSelectPoint", DbType.String, true),
            new VariantFieldInfo("ZCORRESPONDINGPOINTS", "CorrespondingPoints", DbType.String, false),
            new VariantFieldInfo("ZGEOMETRYKEYSTONETILTX", "GeometryKeystoneTiltX", DbType.Single, false),
            new VariantFieldInfo("ZGEOMETRYKEYSTONETILTY", "GeometryKeystoneTiltY", DbType.Single, false),
            new VariantFieldInfo("ZGEOMETRYKEYSTONEAMOUNT", "KeystoneAmount", DbType.Single, false),
            new VariantFieldInfo("ZGEOMETRYKEYSTONEASPECT", "KeystoneAspect", DbType.Single, false),
            new VariantFieldInfo("ZGEOMETRYKEYSTONEFOCALLENGTH", "KeystoneFocalLength", DbType.Single, false),
            new VariantFieldInfo("ZGEOMETRYCANVASCLIPPING", "AllowDistortedCorners", DbType.Int64, false),
            new VariantFieldInfo("ZLENSLIGHTFALLOFF", "LensLightFalloff", DbType.String, false),
            new VariantFieldInfo("ZLENSLCCLIGHTFALLOFF", "LensLccLightFalloff", DbType.Boolean, false),
            new VariantFieldInfo("ZLENSLCCLIGHTFALLOFFAMOUNT", "LensLccLightFalloffAmount", DbType.Single, false),
            new VariantFieldInfo("ZLENSLCCBITMAPHASH", "LensLccBitmapHash", DbType.String, false),
            new VariantFieldInfo("ZLENSOPTICCENTER", "LensOpticCenter", DbType.String, false),
            new VariantFieldInfo("ZLENSOPTICCENTERENABLED", "LensOpticCenterEnabled", DbType.Boolean, false),
            new VariantFieldInfo("ZLENSRADIALBLUR", "LensRadialBlur", DbType.String, false),
            new VariantFieldInfo("ZLENSSHIFTXY", "LensShiftXY", DbType.String, false),
            new VariantFieldInfo("ZLENSVIGNETTING", "Vignetting", DbType.String, false),
            new VariantFieldInfo("ZLENSCHROMAFRINGING", "LensChromaFringing", DbType.String, false),
            new VariantFieldInfo("ZLENSCHROMABRORIGIN", "ChromaticAberrationOrigin", DbType.String, false),
            new VariantFieldInfo("ZLENSDIFFRACTIONCORRECTIONENABLED", "LensDiffractionCorrectionEnabled", DbType.Boolean, false),
            new VariantFieldInfo("ZLENSAPERTURE", "Aperture", DbType.Single, false),
            new VariantFieldInfo("ZLENSFOCALLENGTH", "FocalLength", DbType.Single, false),
            new VariantFieldInfo("ZLENSSHIFT", "Shift", DbType.Single, false),
            new VariantFieldInfo("ZLENSSHIFTDIRECTION", "ShiftDirection", DbType.Single, false),
            new VariantFieldInfo("ZLENSTILT", "Tilt", DbType.Single, false),
            new VariantFieldInfo("ZLENSTILTDIRECTION", "TiltDirection", DbType.Single, false),
            new VariantFieldInfo("ZLENSDISTORTION", "LensGeoAbr", DbType.String, false),
            new VariantFieldInfo("ZLENSCOLORCASTENABLED", "LensColorCast", DbType.Boolean, false),
            new VariantFieldInfo("ZLENSDUSTREMOVALENABLED", "LensLccDustRemovalEnabled", DbType.Boolean, false),
            new VariantFieldInfo("ZLENSPURPLEFRINGINGAMOUNT", "PurpleFringingAmount", DbType.Single, true),
            new VariantFieldInfo("ZLENSCHROMABRENABLED", "ChromaticAberrationEnabled", DbType.Boolean, false),
            new VariantFieldInfo("ZLENSDEFAULTCHROMABR", "ChromaticAberrationLens", DbType.String, false),
            new VariantFieldInfo("ZLENSCUSTOMCHROMABR", "ChromaticAberrationCustom", DbType.String, false),
            new VariantFieldInfo("ZLENSCUSTOMCHROMABRNAME", "ChromaticAberrationCustomName", DbType.String, false),
            new VariantFieldInfo("ZLENSIDGUID", "LensId", DbType.String, false),
            new VariantFieldInfo("ZLENSREVISIONIDGUID", "LensRevisionId", DbType.String, false),
            new VariantFieldInfo("ZSPOTS", "SpotRemovalList", DbType.String, false),
            new VariantFieldInfo("ZRELATIVESPOTS", "RelativeSpots", DbType.String, false),
            new VariantFieldInfo("ZRELATIVEDUST", "RelativeDust", DbType.String, false),
            new VariantFieldInfo("ZLENSLCC", "LccidForPersistency", DbType.String, false),
            new VariantFieldInfo("ZICCPROFILE", "ColorProfileForPersistency", DbType.String, false),
        };

        /// <summary>
        /// Matched as a string by the loader's switch, so this name decides the conversion. E.g.
        /// "Flip" is parsed as a CanvasFlip enum although its Type is String, and
        /// "GeometryKeystoneTiltX" is matched literally but stored as KeystoneTiltX. An entry
        /// renamed so that it no longer matches a case falls to the DbType fallback instead.
        /// </summary>
        public string VariantPropertyName { get; protected set; }

        /// <summary>
        /// The column name passed to GetOrdinal. It is also the key of the loader's static ordinal
        /// cache, so the same name always resolves to the first ordinal found for it in that cache.
        /// </summary>
        public string DatabaseKey { get; protected set; }

        /// <summary>
        /// The loader consults this only when VariantPropertyName has no case of its own. There
        /// Single, Int32, Int64, Boolean and String are converted, and any other type stores
        /// nothing. The constructor also derives DatabaseType from it.
        /// </summary>
        public DbType Type { get; protected set; }

        /// <summary>
        /// SQL type name derived from Type by the constructor: BOOLEAN, FLOAT, INTEGER or VARCHAR.
        /// </summary>
        public string DatabaseType { get; protected set; }

        /// <summary>
        /// When false, the loader skips this column for entity ID 23. In LayerFields, for example,
        /// the black-and-white, gradation, crop and lens columns are false, while exposure,
        /// contrast, the levels and the colour balance columns are true.
        /// </summary>
        public bool IsSupportedInLocalAdjustmentsLayers { get; protected set; }

        /// <summary>
        /// The optional last argument defaults to None, so callers that omit it add no curve flags
        /// when the column is read.
        /// </summary>
        public VariantFieldInfo( string argDatabaseKey
                               , string argVariantPropertyName
                               , DbType argType
                               , bool argIsSupportedInLocalAdjustmentsLayers
                               , VariantSettings.LensLayerSettingsAffectingCurves argSpecialProperty = VariantSettings
                                     .LensLayerSettingsAffectingCurves.None )
        {
            LayerSettingsAffectingCurves = argSpecialProperty;
            DatabaseKey = argDatabaseKey;
            VariantPropertyName = argVariantPropertyName;
            Type = argType;
            IsSupportedInLocalAdjustmentsLayers = argIsSupportedInLocalAdjustmentsLayers;

            // Maps the DbType to an SQL type name. E.g. ZGEOMETRYCANVASCLIPPING, declared Int64,
            // gets "INTEGER", ZOPACITY, declared Single, gets "FLOAT", and ZENABLED, declared
            // Boolean, gets "BOOLEAN".
            switch (Type)
            {
                case DbType.Boolean:
                    DatabaseType = "BOOLEAN";
                    break;
                case DbType.Single:
                    DatabaseType = "FLOAT";
                    break;
                case DbType.String:
                    DatabaseType = "VARCHAR";
                    break;
                // All three integer widths share the one name INTEGER.
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                    DatabaseType = "INTEGER";
                    break;
                // Any other DbType, e.g. Object or Guid, falls back to the same "VARCHAR" as
                // String.
                default:
                    DatabaseType = "VARCHAR";
                    break;
            }
        }
    }
}
