/*
 * Fills a property set with the settings of one layer row read from SQLite. SetValuesFromReader
 * walks a list of column descriptors and looks up each column's ordinal through a static cache. It
 * skips database nulls, ORs each descriptor's curve flag into m_flags, and converts the raw value
 * into one or more properties, mostly through ImagePersistency parsers chosen by property name.
 * SetMetadataValuesFromReader does the same for metadata columns but leaves conversion to each
 * MetadataFieldInfo. Both caches are static and keyed only by column name, so every reader must
 * return its columns at the positions the first reader had.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using ALLATO.Common;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper.Dehaze;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using Spot = ALLATO.Core.SpotRemovalList.Spot;

namespace ALLATO.Core.ModelEntities.Persistency
{
    /// <summary>
    /// Receives one layer row. EntityName picks the property names that the name, style source and
    /// UUID columns are written to, EntityID can exclude columns, and the flags gathered while
    /// reading are read back through LensLayerSettingsAffectingCurves.
    /// </summary>
    internal class DatabaseVariantLayerData : PropertySet
    {
        /// <summary>
        ///     Create a new reader
        /// </summary>
        /// <param name="argEntityName">The name of the entity that this belongs to</param>
        public DatabaseVariantLayerData(string argEntityName)
        {
            EntityName = argEntityName;
        }

        /// <summary>
        /// Compared with 23 in SetValuesFromReader; for that value every descriptor whose
        /// IsSupportedInLocalAdjustmentsLayers is false is skipped before its column is read.
        /// </summary>
        public long EntityID { get; set; }
        /// <summary>
        /// Matched against nameof(VariantStyleLayer), nameof(LocalAdjustmentsStyleLayer),
        /// nameof(LocalAdjustmentsLayer) and nameof(CloneLayer); for any other name the Name,
        /// StyleSource and UUID columns are read but nothing is stored for them.
        /// </summary>
        public string EntityName { get; }
        public long DatabaseID { get; set; }

        /// <summary>
        /// Starts at the enum's default value and is only ever ORed into or passed by ref to
        /// ImagePersistency setters, so reading a second row into the same instance keeps the flags
        /// of the first.
        /// </summary>
        private VariantSettings.LensLayerSettingsAffectingCurves m_flags;

        internal VariantSettings.LensLayerSettingsAffectingCurves LensLayerSettingsAffectingCurves
        {
            get { return m_flags; }
        }

        /// <summary>
        /// Reads every descriptor's column from the reader's current row, so the caller must
        /// already have positioned the reader on a row. Properties are set through SetValue or by
        /// ImagePersistency helpers that receive this instance. A column whose conversion throws is
        /// logged and leaves its properties as they were, and the loop goes on.
        /// </summary>
        internal void SetValuesFromReader( SQLiteDataReader argReader, IReadOnlyList<VariantFieldInfo> argVariantFields )
        {
            foreach (var varInfo in argVariantFields)
            {
                // The skip happens before the ordinal lookup, so a query for entity ID 23 may
                // leave these columns out without causing an error.
                if (EntityID == 23 && varInfo.IsSupportedInLocalAdjustmentsLayers == false)
                    continue;

                try
                {
                    // The first lookup of a column name calls GetOrdinal on whichever reader is
                    // passed at that moment; later calls, on any instance, reuse the cached
                    // ordinal. A column missing from the query makes GetOrdinal throw, which the
                    // catch below logs, and only that column is skipped.
                    int ordinal = s_ordinalsCached.GetOrAdd(varInfo.DatabaseKey, argReader.GetOrdinal);

                    var value = argReader.GetValue(ordinal);

                    // A NULL column leaves the property unset and adds no flag.
                    if (value is DBNull)
                        continue;

                    // Done before the conversion, so the flag is kept even when parsing the value
                    // throws afterwards.
                    m_flags |= varInfo.LayerSettingsAffectingCurves;

                    // Each case picks a conversion by property name. Names with no case of their
                    // own fall to the default branch, which converts by the descriptor's DbType.
                    switch ( varInfo.VariantPropertyName )
                    {
                        // These three names are read and flagged but produce no property.
                        case nameof(Layer.ProcessingEngine):
                        case nameof(Layer.StyleProcessingEngine):
                        case nameof(Layer.LocalAdjustmentsLayers):
                            break;
                        // The column goes to StyleName for a style layer and to Name for local
                        // adjustment, local adjustment style and clone layers.
                        case nameof(Layer.Name):
                        {
                            string s = value.ToString();

                            // Add the Layer name
                            if ( EntityName == nameof(VariantStyleLayer) )
                                SetValue(nameof(VariantStyleLayer.StyleName), s);
                            else if ( EntityName == nameof(LocalAdjustmentsStyleLayer) || EntityName == nameof(LocalAdjustmentsLayer) || EntityName == nameof(CloneLayer) )
                                SetValue(nameof(LocalAdjustmentsLayer.Name), s);
                        }
                            break;
                        case nameof(Layer.Enabled):
                            if ( value is DBNull )
                                SetValue(varInfo.VariantPropertyName, true);
                            else
                                SetValue(varInfo.VariantPropertyName, PersistencyLayerCommandsBase.GetBool(value));

                            break;
                        // The unboxing cast needs the reader to return a boxed double, as SQLite
                        // does for REAL values; e.g. 0.75 becomes 0.75f. Any other boxed type
                        // throws InvalidCastException, which is caught and logged, leaving the
                        // opacity unset.
                        case nameof(Layer.LayerOpacity):
                            SetValue( nameof(Layer.LayerOpacity), (float)(double) value);
                            break;
                        case nameof(VariantStyleLayer.StyleSource) :
                        {
                            var s = value.ToString();
                            if ( EntityName == nameof(VariantStyleLayer) )
                                SetValue(nameof(VariantStyleLayer.StyleSource), s);
                            break;
                        }
                        // Guid.Parse throws FormatException on a malformed string; the catch logs
                        // it and the UUID stays unset.
                        case nameof(VariantStyleLayer.UUID):
                        {
                            var guidString = value.ToString();
                            if ( EntityName == nameof(VariantStyleLayer) )
                                SetValue(nameof(VariantStyleLayer.UUID), Guid.Parse(guidString));
                        }
                        break;
                        // An empty string stores nothing. Otherwise m_flags goes by ref so that
                        // the falloff parser can add flags of its own.
                        case nameof( Layer.LensLightFalloff ):
                        {
                            var falloff = value.ToString();
                            if ( !string.IsNullOrEmpty( falloff ) )
                                ImagePersistency.SetLensLightFallOff(this, varInfo.VariantPropertyName, falloff, ref m_flags );
                            break;
                        }
                        // The descriptor name is GeometryKeystoneTiltX/Y, but the value is stored
                        // under KeystoneTiltX/Y. The same double-to-float unboxing as for the
                        // opacity applies.
                        case "GeometryKeystoneTiltX":
                            SetValue(nameof(Layer.KeystoneTiltX), (float) (double) value);
                            break;
                        case "GeometryKeystoneTiltY":
                            SetValue(nameof(Layer.KeystoneTiltY), (float) (double) value);
                            break;
                        case nameof( Layer.LensShiftXY ):
                        {
                            var pointString = value.ToString();
                            if ( !string.IsNullOrEmpty( pointString ) )
                                ImagePersistency.SetImmutablePoint(this, varInfo.VariantPropertyName, pointString);
                            break;
                        }
                        // As with the other lens strings, an empty value stores nothing.
                        case nameof(Layer.LensChromaFringing):
                        {
                            var keyValuesString = value.ToString();
                            if ( string.IsNullOrEmpty( keyValuesString ) == false )
                                ImagePersistency.SetLensChromaFringing(this, varInfo.VariantPropertyName, keyValuesString);
                        }
                            break;
                        // Hands the whole key/value string to SetSelectiveColor together with a
                        // fresh list for parser errors.
                        case nameof(Layer.ColorCorrections):
                        {
                            var errors = new List<ImagePersistency.SettingsParserError>();
                            var keyValuesString = value.ToString();
                            ImagePersistency.SetSelectiveColor(this, keyValuesString, errors);
                            break;
                        }
                        // Each level column is one string that SetXrgb expands into a combined RGB
                        // property and separate R, G and B properties. The last argument is 0 for
                        // Shadow, TargetShadow and Midtone and 1 for Highlight and
                        // TargetHighlight.
                        case "Shadow":
                            ImagePersistency.SetXrgb(this, PersistencyLayerCommandsBase.GetString(value),
                                "ShadowRGB",
                                "ShadowR",
                                "ShadowG",
                                "ShadowB", 0.0f);
                            break;
                        case "Highlight":
                            ImagePersistency.SetXrgb(this, PersistencyLayerCommandsBase.GetString(value),
                                "HighlightRGB",
                                "HighlightR",
                                "HighlightG",
                                "HighlightB", 1.0f);

                            break;
                        case "TargetShadow":
                            ImagePersistency.SetXrgb(this, PersistencyLayerCommandsBase.GetString(value),
                                "TargetShadowRGB",
                                "TargetShadowR",
                                "TargetShadowG",
                                "TargetShadowB", 0.0f);
                            break;
                        case "Midtone":
                            ImagePersistency.SetXrgb(this, PersistencyLayerCommandsBase.GetString(value),
                                "MidtoneRGB",
                                "MidtoneR",
                                "MidtoneG",
                                "MidtoneB", 0);
                            break;
                        case "TargetHighlight":
                            ImagePersistency.SetXrgb(this, PersistencyLayerCommandsBase.GetString(value),
                                "TargetHighlightRGB",
                                "TargetHighlightR",
                                "TargetHighlightG",
                                "TargetHighlightB", 1.0f);
                            break;
                        // The stored text goes through ParseStringAsGuid before
                        // SetLocalAdjustmentsMask stores it under MaskUUID.
                        case nameof(Layer.MaskUUID):
                            ImagePersistency.SetLocalAdjustmentsMask(this, nameof(Layer.MaskUUID),
                                ImagePersistency.ParseStringAsGuid(value.ToString()));
                            break;
                        // These colour columns pass white (1, 1, 1) to SetColor; an empty string
                        // stores nothing.
                        case nameof(Layer.ColorBalance):
                        case nameof(Layer.ColorBalanceShadow):
                        case nameof(Layer.ColorBalanceMidtone):
                        case nameof(Layer.ColorBalanceHighlight):
                        case nameof(Layer.WhiteBalance):
                            SetColor(varInfo.VariantPropertyName, value, new ColorRGB(1f, 1f, 1f));
                            break;

                        // The dehaze colours pass DehazeOperations constants instead of white, and
                        // the high and low levels each pass their own constant.
                        case nameof(Layer.DehazeColor):
                        case nameof(Layer.CalculatedDehazeColor):
                            SetColor(varInfo.VariantPropertyName, value, DehazeOperations.UndefinedHazeColor);
                            break;
                        case nameof(Layer.DehazeLevelLow):
                            SetColor(varInfo.VariantPropertyName, value, DehazeOperations.DefaultLevelsLow);
                            break;
                        case nameof(Layer.DehazeLevelHigh):
                            SetColor(varInfo.VariantPropertyName, value, DehazeOperations.DefaultLevelsHigh);
                            break;
                        //uses serialized curve as string for the database
                        case nameof(Layer.FilmCurve):
                            SetValue(varInfo.VariantPropertyName, value.ToString());
                            break;
                        // GetBool normalises the stored value, and SetCropOutside receives it as
                        // the text "1" or "0".
                        case nameof(Layer.AllowCropOutsideOfImage):
                        {
                            bool allowCrop = PersistencyLayerCommandsBase.GetBool(value);
                            ImagePersistency.SetCropOutside(this, nameof(Layer.AllowCropOutsideOfImage),
                                allowCrop ? "1" : "0");
                        }
                            break;
                        // The descriptor declares an Int64 column, but its string form is handed
                        // on, e.g. 1 as "1".
                        case nameof(Layer.AllowDistortedCorners):
                            ImagePersistency.SetGeometryCanvasClipping(this, nameof(Layer.AllowDistortedCorners),
                                value.ToString());
                            break;
                        // Stored under the key LensChromAbrOrigin rather than under the
                        // descriptor's property name.
                        case nameof(Layer.ChromaticAberrationOrigin):
                            if ( value == null )
                                break;

                            ImagePersistency.SetChromOrigin(this,
                                "LensChromAbrOrigin",
                                value.ToString());

                            break;
                        // Both lens identifiers are stored as GUIDs parsed by ParseStringAsGuid;
                        // an empty or null string stores nothing.
                        case nameof(VariantInfo.LensInformation.LensId):
                        case nameof(VariantInfo.LensInformation.LensRevisionId):
                        {
                            string lensIdString = PersistencyLayerCommandsBase.GetString(value);
                            if (string.IsNullOrEmpty(lensIdString))
                                break;

                            var tmpGuid = ImagePersistency.ParseStringAsGuid(lensIdString);
                            SetValue(varInfo.VariantPropertyName, tmpGuid);
                        }
                            break;
                        case "LensOpticCenter":
                            ImagePersistency.SetOpticalCenter(this,
                                "LensOpticCenter", 
                                value.ToString());
                            break;
                        // Both lens parsers receive m_flags by ref, as the falloff parser does, so
                        // they can add flags.
                        case nameof(VariantInfo.LensInformation.LensRadialBlur):
                        {
                            ImagePersistency.SetLensRadialBlur(this, nameof(VariantInfo.LensInformation.LensRadialBlur),
                                value.ToString(), ref m_flags);
                            break;
                        }
                        case nameof(VariantInfo.LensInformation.LensGeoAbr):
                        {
                            ImagePersistency.SetLensGeometricAberration(this,
                                nameof(VariantInfo.LensInformation.LensGeoAbr), value.ToString(), ref m_flags);
                            break;
                        }
                        // DeserializeSpots returns a pair, and only its second item is stored as
                        // the property.
                        case nameof(Layer.RelativeSpots):
                        case nameof(VariantInfo.LocalAdjustments.RelativeDust):
                            var spots = ImagePersistency.DeserializeSpots(value.ToString());
                            SetValue(varInfo.VariantPropertyName, spots.Item2);
                            break;
                        // The spot list is written under the key Spots.
                        case nameof(Layer.SpotRemovalList):
                            ImagePersistency.SetSpots(this, "Spots", value.ToString());
                            break;
                        // The lens default curve and the custom curve come from separate columns
                        // and go to separate keys, LensChromAbrDefaultCurve and
                        // LensChromAbrCustomCurve.
                        case "ChromaticAberrationLens":
                            ImagePersistency.SetChromCurves(this,
                                "LensChromAbrDefaultCurve",
                                value.ToString());
                            break;
                        case "ChromaticAberrationCustom":
                            ImagePersistency.SetChromCurves(
                                this,
                                "LensChromAbrCustomCurve",
                                value.ToString());
                            break;
                        // All five tone curves go through the same gradation parser, each under
                        // its own property name.
                        case nameof(VariantInfo.ToneCurve.GradationCurve):
                        case nameof(VariantInfo.ToneCurve.GradationCurveRed):
                        case nameof(VariantInfo.ToneCurve.GradationCurveGreen):
                        case nameof(VariantInfo.ToneCurve.GradationCurveBlue):
                        case nameof(VariantInfo.ToneCurve.GradationCurveY):
                            ImagePersistency.SetGradation(this, varInfo.VariantPropertyName, value.ToString(), true);
                            break;
                        case nameof(VariantInfo.Cropping.CropRawUnconstrained):
                            ImagePersistency.SetCrop(this, varInfo.VariantPropertyName, value.ToString());
                            break;
                        // Moire and Vignetting are stored under the descriptor's property name,
                        // although the vignetting column is ZLENSVIGNETTING.
                        case "Moire":
                            ImagePersistency.SetMoire(this, varInfo.VariantPropertyName, value.ToString());
                            break;
                        case "Vignetting":
                            ImagePersistency.SetVignetting(this, varInfo.VariantPropertyName, value.ToString());
                            break;
                        case "CorrespondingPoints":
                            ImagePersistency.SetCorrespondingPoints(this, "CorrespondingPoints", value.ToString());
                            break;
                        case nameof(Layer.LayerSelectPoint):
                            ImagePersistency.SetPointF(this, nameof(Layer.LayerSelectPoint), value.ToString());
                            break;
                        case nameof(VariantInfo.FilmGrain.FilmGrainType):
                            ImagePersistency.SetFilmGrainType(this, value.ToString());
                            break;
                        // Both descriptors declare DbType.Single, but the value is stored as an
                        // int. The cast truncates toward zero, e.g. 42.7 becomes 42 and -3.9
                        // becomes -3.
                        case nameof(VariantInfo.Smooth.SurfaceSmoothnessAmount):
                        case nameof(VariantInfo.Denoising.NoiseDetailsAmount):
                            SetValue(varInfo.VariantPropertyName, (int) PersistencyLayerCommandsBase.GetFloat(value));
                            break;
                        // Enum properties are parsed from the value's string form by SetEnum, with
                        // the target enum as the type argument.
                        case nameof(VariantInfo.Common.TechnicalProcessingMethod):
                            ImagePersistency.SetEnum<TechnicalProcessingMethod>(this, varInfo.VariantPropertyName,value.ToString() );
                            break;
                        case nameof( Clarity2Model.ClarityMethod ):
                            ImagePersistency.SetEnum<ClarityMethod>(this, varInfo.VariantPropertyName, value.ToString());
                            break;
                        case nameof(VariantInfo.CropImageSettings.Flip):
                            ImagePersistency.SetEnum<CanvasFlip>(this, varInfo.VariantPropertyName, value.ToString());
                            break;
                        case nameof( VariantInfo.Usm.UnsharpMaskMethod ):
                            ImagePersistency.SetEnum<UsmMethod>(this, varInfo.VariantPropertyName, "0" );
                            break;
                        // Both columns are wrapped in an McSideCarID built from their text.
                        case "ColorProfileForPersistency":
                        case nameof(VariantInfo.Common.LccidForPersistency):
                            SetValue( varInfo.VariantPropertyName, new McSideCarID( value.ToString() ) );
                            break;
                        default :
                            // Fallback by declared column type. Floats, integers, booleans and
                            // strings are converted through PersistencyLayerCommandsBase; Object,
                            // SByte and any other type store nothing.
                            switch ( varInfo.Type )
                            {
                                case DbType.Object:
                                    break;
                                case DbType.SByte:
                                    break;
                                case DbType.Single:
                                    SetValue(varInfo.VariantPropertyName, PersistencyLayerCommandsBase.GetFloat(value));
                                    break;
                                case DbType.Int32:
                                case DbType.Int64:
                                    // Int32 and Int64 columns both end up as int properties, with
                                    // -1 passed to GetInt as its second argument.
                                    SetValue(varInfo.VariantPropertyName, (int) PersistencyLayerCommandsBase.GetInt(value, -1));
                                    break;
                                case DbType.Boolean:
                                    SetValue(varInfo.VariantPropertyName, PersistencyLayerCommandsBase.GetBool(value));
                                    break;
                                case DbType.String:
                                    SetValue(varInfo.VariantPropertyName, PersistencyLayerCommandsBase.GetString(value));
                                    break;
                                default:
                                    break;
                            }

                            break;
                    }
                }
                catch ( Exception e )
                {
                    // Logs the error and continues with the next descriptor.
                    Log.LogException( Log.TraceLevel.Error, Log.TraceTag.Default, e, "Error in persistency" );
                }
            }
        }

        /// <summary>
        /// Reads metadata columns from the same row. Descriptors without a model property are
        /// skipped before the ordinal lookup, so their columns need not be in the query. Any
        /// exception for a field is caught without logging, and the loop moves on.
        /// </summary>
        internal void SetMetadataValuesFromReader( SQLiteDataReader argReader, IReadOnlyList<MetadataFieldInfo> argVariantMetadataFields )
        {
            foreach (var metadataInfo in argVariantMetadataFields)
            {
                try
                {
                    if ( !metadataInfo.HasModelProperty )
                        continue;

                    // Uses its own cache, so a column name that sits at a different position in
                    // the metadata query than in the layer query gets its own ordinal.
                    int ordinal = s_metadataOrdinalsCached.GetOrAdd( metadataInfo.DatabaseKey, argReader.GetOrdinal );

                    var value = argReader.GetValue( ordinal );

                    if (value is DBNull)
                        continue;

                    // Conversion and storage are left to the descriptor, keyed by its model
                    // property name.
                    metadataInfo.LoadMetadataIntoPropertySet(this, value, MetadataFieldInfo.KeyChoice.ModelPropertyString);
                }
                catch( Exception )
                {
                }
            }
        }

        /// <summary>
        /// Process-wide, shared by all instances and threads, and never cleared here.
        /// ConcurrentDictionary may run the GetOrdinal factory more than once when two threads race
        /// on a new key; the result is the same ordinal as long as both readers share a layout.
        /// </summary>
        private readonly static ConcurrentDictionary<string, int> s_ordinalsCached = new ConcurrentDictionary<string, int>();
        private readonly static ConcurrentDictionary<string, int> s_metadataOrdinalsCached = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Reads the database value as a string and hands it, with argColor, to SetColorRgb. A null
        /// or empty string returns early, so the property is left unset.
        /// </summary>
        private void SetColor( string argPropertyName, [NotNull] object argDbValue, ColorRGB argColor )
        {
            string valueAsString1 = PersistencyLayerCommandsBase.GetString( argDbValue );
            if (string.IsNullOrEmpty(valueAsString1))
                return;

            ImagePersistency.SetColorRgb(this, argPropertyName, valueAsString1, argColor);
        }
    }
}
