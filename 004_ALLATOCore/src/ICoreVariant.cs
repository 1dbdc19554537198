using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using ImgCore;
using ALLATO.Common;
using ALLATO.Common.OpenCore;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.ImageCore;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Retouching;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Utilities;
using ALLATO.ImageCoreWrapper;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.AutoCrop;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
using Exception = System.Exception;
using ALLATO.Core.Correspondence;

namespace ALLATO.Core
{
    /// <summary>
    /// Non visual part of a variant. Used by visual parts like thumbnail viewer, image canvas or histogram
    /// </summary>
    public interface ICoreVariant : IDisposableEx, IDisposable, IUndo, IPropertySet, IReadOnlyPropertySet, INotifyPropertyChanged, INotifyPropertyChangedWithOldNewChangeNotification
    {
        #region Plugin Adapter Methods

        /// <summary>
        /// Not used in this object (for plugin use)
        /// Used if DecoupleHistory plugin is available
        /// </summary>
        /// <param name="argIncludeKeywordsMode"></param>
        /// <param name="argKeywordWhitelist"></param>
        /// <param name="argMetadataIncludeRatingAndColorTag"></param>
        /// <param name="argMetadataIncludeCopyright"></param>
        /// <param name="argMetadataIncludeGps"></param>
        /// <param name="argMetadataIncludeCameraData"></param>
        /// <param name="argMetadataIncludeAllOther"></param>
        /// <returns></returns>
        String SerializeVariantInfoAsXmp(MetadataIncludeKeywordsMode argIncludeKeywordsMode = MetadataIncludeKeywordsMode.All, IEnumerable<String> argKeywordWhitelist = null, bool argMetadataIncludeRatingAndColorTag = true, bool argMetadataIncludeCopyright = true, bool argMetadataIncludeGps = true, bool argMetadataIncludeCameraData = true, bool argMetadataIncludeAllOther = true);

        /// <summary>
        /// Possibly unneeded plugin adapter, but MAY be needed
        /// </summary>
        LastAutoCropPadding LastAutoCropPadding { get; set; }
        /// <summary>
        /// Clears the auto crop state. That state includes the LastAutoCropPadding above.
        /// </summary>
        void ResetAutoCropSettings();

        /// <summary>
        /// Not used on the this object (for plugin use)
        /// </summary>
        /// <returns></returns>
        ReadOnlyCollection<String> GetAdjustedKeys();

        /// <summary>
        /// Not used on the this object (for plugin use)
        /// </summary>
        bool HasProcessHistory { get; }

        /// <summary>
        /// Not used on the this object (for plugin use)
        /// </summary>
        void ClearProcessHistory();

        /// <summary>
        /// Not used on the this object (for plugin use)
        /// </summary>
        /// <param name="argPropertyName"></param>
        /// <returns></returns>
        PropertyRange GetPropertyRange(String argPropertyName);

        /// <summary>
        /// We pass a reference of the proxy settings to be read in real time
        /// </summary>
        /// <param name="argAdjustAllLensProperties"></param>
        /// <param name="argDestLayerSet"></param>
        /// <param name="argForceAllPropertiesAdjustment"></param>
        void FillLensCurves(bool argAdjustAllLensProperties, IPropertySet argDestLayerSet, bool argForceAllPropertiesAdjustment = false);
        /// <summary>
        /// Returns an int rather than a bool, so the result carries more than a yes/no match
        /// against the given LCC sidecar handle. The handle type is a safe handle, so ownership of
        /// the native resource stays with the caller.
        /// </summary>
        int MatchLcc(SafeLCCSideCarHandle argLccRef);

        /// <summary>
        /// Gets the processing engine for the variant.
        /// Not sure if it need to be on this interface.
        /// </summary>
        CoProcessingEngine ProcessingEngine { get; }

        /// <summary>
        /// This is the sole way to change the Processing Engine of the variant,
        /// as only the setter causes the re-rendering of the Image
        /// </summary>
        /// <param name="value"></param>
        void UpdateProcessingEngine(IColorProfileLibrary argColorProfileLibrary, Dictionary<String, Single> argCropAspectRatios);

        /// <summary>
        /// Debug-only method to get possible values when setting ProcessingEngine value.
        /// This prevents adding a dependency on the debug library that contains the DebugImageCore engine
        /// </summary>
        /// <returns></returns>
        CoProcessingEngine[] PossibleProcessingEngineUpdateValues();

        /// <summary>
        /// Debug-only method to set processing engine value.
        /// This prevents adding a dependency on the debug library that contains the DebugImageCore engine
        /// </summary>
        /// <param name="value"></param>
        void ForceSetProcessingEngineValueAsAFavorForImageCoreDebug(CoProcessingEngine value);

        /// <summary>
        /// This id is for temporary only.
        /// In future, when variant become self defining file it should be assigned to
        /// variant and serialized/deserialized from xmp
        /// </summary>
        Guid UUID { get; }
        #endregion

        /// <summary>
        /// Attribute indicating if the LCC section of the UI must be removed or disabled
        /// </summary>
        bool IsLensCorrectionSupported { get; }
        /// <summary>
        /// Settings container of the variant. Check SettingsLoaded, SettingsPartiallyLoaded and
        /// SettingsFullyLoaded before relying on its content.
        /// </summary>
        VariantSettings Settings { get; }

        /// <summary>
        /// Attribute indicating if the Variant settings are only Partially Loaded
        /// </summary>
        bool SettingsPartiallyLoaded { get; }

        /// <summary>
        /// Attribute indicating if the Variant settings are only fully Loaded
        /// </summary>
        bool SettingsFullyLoaded { get; }

        /// <summary>
        /// Gets the dimensions of the processed image
        /// </summary>
        /// <remarks>This may change, so you should not rely on this value being constant</remarks>
        Size ImageDimensions { get; }

        /// <summary>
        /// Pixel size in millimeters
        /// </summary>
        SizeF PixelSize { get; }

        /// <summary>
        /// The variant's CoreImage object.
        /// </summary>
        ICoreImage CoreImage { get; }

        /// <summary>
        /// Dimensions of the last proxy used to process image from.
        /// </summary>
        Size ProxyDimensions { get; }

        /// <summary>
        /// Indicates if not persisted changes made on variant causes update of dependent properties like WbTemperature.
        /// </summary>
        bool UpdatingDependentProperties { get; }

        /// <summary>
        /// Returns true if this image has any annotation normals
        /// </summary>
        Boolean HasAnnotations { get; }

        /// <summary>
        /// The comment count for each of the collections this image has comments on 
        /// </summary>
        Dictionary<String,Int32> CommentCount { get; set; }
        /// <summary>
        /// Sets the comment count for one collection, keyed by its uuid, in CommentCount.
        /// </summary>
        void UpdateCommentCounter(String argCollectionUuid, Int32 argCommentCounter);


        /// <summary>
        /// LCC profile held by this variant. It has a getter only, and it is a different thing from
        /// the LCCHandle safe handle.
        /// </summary>
        McLCCProfile LCCSideCar { get; }

        #region category Base Characteristics
        /// <summary>
        /// ICC Profile to use.
        /// Also contained in ColorProfile.ColorProfile property, but isn't used in tht ColorProfileProperty changed handler.
        /// </summary>
        [CategoryAttribute("Base Characteristics")]
        McICCProfile ColorProfile { get; set; }

        /// <summary>
        /// ICC Profile to use.
        /// Also contained in ColorProfile.ColorProfile property, but isn't used in tht ColorProfileProperty changed handler.
        /// </summary>
        ColorProfileMetadata ColorProfileMetadata { get; }

        /// <summary>
        /// Type of technnical processing method to use
        /// </summary>
        [CategoryAttribute("Base Characteristics")]
        TechnicalProcessingMethod TechnicalProcessingMethod { get; set; }
        #endregion

        #region Category Black & White
        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwYellow { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwGreen { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwBlue { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwCyan { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwMagenta { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwRed { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwLightHue { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwLightSaturation { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwDarkHue { get; set; }

        /// <summary>
        /// Black and White Parameters (new).
        /// mixer and filter correction parameters
        /// </summary>
        [CategoryAttribute("Black & White")]
        float BwDarkSaturation { get; set; }

        /// <summary>
        /// Enable Black and White
        /// </summary>
        [CategoryAttribute("Black & White")]
        bool BwEnabled { get; set; }
        #endregion

        /// <summary>
        /// Film curve to use.
        /// </summary>
        [CategoryAttribute("Base Characteristics")]
        FilmCurve FilmCurve { get; set; }
        #region category Exposure
        /// <summary>
        /// Exposure adjustment.
        /// </summary>
        [CategoryAttribute("Exposure")]
        float Exposure { get; set; }

        /// <summary>
        /// Contrast adjustment.
        /// </summary>
        [CategoryAttribute("Exposure")]
        float Contrast { get; set; }

        /// <summary>
        /// Brightness adjustment.
        /// </summary>
        [CategoryAttribute("Exposure")]
        float Brightness { get; set; }

        /// <summary>
        /// Saturation adjustment.
        /// </summary>
        [CategoryAttribute("Exposure")]
        float Saturation { get; set; }
        #endregion

        #region category Dynamic Recovery
        /// <summary>
        /// Shadow recovery amount.
        /// </summary>
        [CategoryAttribute("Dynamic Recovery")]
        float ShadowRecovery { get; set; }

        /// <summary>
        /// Highlight recovery amount.
        /// </summary>
        [CategoryAttribute("Dynamic Recovery")]
        float HighlightRecovery { get; set; }

        /// <summary>
        /// White recovery amount.
        /// </summary>
        [CategoryAttribute("Dynamic Recovery")]
        float WhiteRecovery { get; set; }

        /// <summary>
        /// Black recovery amount.
        /// </summary>
        [CategoryAttribute("Dynamic Recovery")]
        float BlackRecovery { get; set; }
        #endregion

        #region category White Balance
        /// <summary>
        /// White balance color.
        /// </summary>
        [CategoryAttribute("White Balance")]
        ColorRGB WhiteBalance { get; set; }

        /// <summary>
        /// White balance temperature.
        /// </summary>
        [CategoryAttribute("White Balance")]
        float WhiteBalanceTemperature { get; set; }

        /// <summary>
        /// White balance tint.
        /// </summary>
        [CategoryAttribute("White Balance")]
        float WhiteBalanceTint { get; set; }
        #endregion


        #region category Color Balance
        /// <summary>
        /// Color balance adjustment.
        /// </summary>
        [CategoryAttribute("Color Balance")]
        ColorRGB ColorBalance { get; set; }

        /// <summary>
        /// Color balance adjustment shadow.
        /// </summary>
        [CategoryAttribute("Color Balance")]
        ColorRGB ColorBalanceShadow { get; set; }

        /// <summary>
        /// Color balance adjustment shadow.
        /// </summary>
        [CategoryAttribute("Color Balance")]
        ColorRGB ColorBalanceMidtone { get; set; }

        /// <summary>
        /// Color balance adjustment shadow.
        /// </summary>
        [CategoryAttribute("Color Balance")]
        ColorRGB ColorBalanceHighlight { get; set; }
        #endregion

        #region category Dehaze
        /// <summary>
        /// Removes fog.
        /// </summary>
        [CategoryAttribute("Dehaze")]
        float DehazeAmount { get; set; }

        /// <summary>
        /// Dehaze color as R128
        /// </summary>
        [CategoryAttribute("Dehaze")]
        ColorRGB DehazeColor { get; set; }
        /// <summary>
        /// Dehaze color produced by calculation, kept next to the user-set DehazeColor so the two
        /// can differ.
        /// </summary>
        [CategoryAttribute("Dehaze")]
        ColorRGB CalculatedDehazeColor { get; set; }

        /// <summary>
        /// Histogram 0% level
        /// </summary>
        [CategoryAttribute("Dehaze")]
        ColorRGB DehazeLevelLow { get; set; }

        /// <summary>
        /// Histogram 100% level
        /// </summary>
        [CategoryAttribute("Dehaze")]
        ColorRGB DehazeLevelHigh { get; set; }
        #endregion

        #region category Levels
        /// <summary>
        /// Midtone Red adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float MidtoneR { get; set; }

        /// <summary>
        /// Midtone Green adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float MidtoneG { get; set; }

        /// <summary>
        /// Midtone Blue adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float MidtoneB { get; set; }

        /// <summary>
        /// Midtone RGB adjustment. It's a gamma.
        /// </summary>
        [CategoryAttribute("Levels")]
        float MidtoneRGB { get; set; }

        /// <summary>
        /// Shadow Red adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float ShadowR { get; set; }

        /// <summary>
        /// Shadow Green adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float ShadowG { get; set; }

        /// <summary>
        /// Shadow Blue adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float ShadowB { get; set; }

        /// <summary>
        /// Shadow RGB adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float ShadowRGB { get; set; }

        /// <summary>
        /// Highlight Red adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float HighlightR { get; set; }

        /// <summary>
        /// Highlight Green adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float HighlightG { get; set; }

        /// <summary>
        /// Highlight Blue adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float HighlightB { get; set; }

        /// <summary>
        /// Highlight RGB adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float HighlightRGB { get; set; }

        /// <summary>
        /// Target shadow Red adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetShadowR { get; set; }

        /// <summary>
        /// Target shadow Green adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetShadowG { get; set; }

        /// <summary>
        /// Target shadow Blue adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetShadowB { get; set; }

        /// <summary>
        /// Target shadow RGB adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetShadowRGB { get; set; }

        /// <summary>
        /// Target highlight Red adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetHighlightR { get; set; }

        /// <summary>
        /// Target highlight Green adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetHighlightG { get; set; }

        /// <summary>
        /// Target highlight Blue adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetHighlightB { get; set; }

        /// <summary>
        /// Target highlight RGB adjustment.
        /// </summary>
        [CategoryAttribute("Levels")]
        float TargetHighlightRGB { get; set; }
        #endregion

        #region category Curves
        /// <summary>
        /// Gradation curve for red component.
        /// </summary>
        [CategoryAttribute("Curves")]
        PointF[] GradationCurveRed { get; set; }

        /// <summary>
        /// Gradation curve for green component.
        /// </summary>
        [CategoryAttribute("Curves")]
        PointF[] GradationCurveGreen { get; set; }

        /// <summary>
        /// Gradation curve for blue component.
        /// </summary>
        [CategoryAttribute("Curves")]
        PointF[] GradationCurveBlue { get; set; }

        /// <summary>
        /// Gradation curve for y (intensity) component.
        /// </summary>
        [CategoryAttribute("Curves")]
        PointF[] GradationCurveY { get; set; }

        /// <summary>
        /// Gradation curve.
        /// </summary>
        [CategoryAttribute("Curves")]
        PointF[] GradationCurve { get; set; }
        #endregion


        #region category Details
        /// <summary>
        /// Unsharp mask amount
        /// </summary>
        [CategoryAttribute("Details")]
        float UnsharpMaskAmount { get; set; }

        /// <summary>
        /// Unsharp mask radius.
        /// </summary>
        [CategoryAttribute("Details")]
        float UnsharpMaskRadius { get; set; }

        /// <summary>
        /// Unsharp mask threshold. Not supported!
        /// </summary>
        [CategoryAttribute("Details")]
        float UnsharpMaskThreshold { get; set; }

        /// <summary>
        /// Unsharp mask halo threshold. Not supported!
        /// </summary>
        [CategoryAttribute("Details")]
        float UnsharpMaskHalo { get; set; }

        /// <summary>
        /// Unsharp mask method. Not supported!
        /// </summary>
        [CategoryAttribute("Details")]
        UsmMethod UnsharpMaskMethod { get; set; }

        /// <summary>
        /// Amount of color noise reduction
        /// </summary>
        [CategoryAttribute("Details")]
        float ColorNoiseReductionAmount { get; set; }

        /// <summary>
        /// Denoise amount (luminance noise)
        /// </summary>
        [CategoryAttribute("Details")]
        float NoiseReductionAmount { get; set; }
        
        /// <summary>
        /// Clean Noise amount
        /// </summary>
        [CategoryAttribute("Details")]
        float CleanNoiseAmount { get; set; }

        /// <summary>
        /// Surface smoothness for noise reduction. It is an int, unlike the float noise amounts
        /// around it.
        /// </summary>
        [CategoryAttribute("Details")]
        int SurfaceSmoothnessAmount { get; set; }

        /// <summary>
        /// Noise detail amount. It is an int, like SurfaceSmoothnessAmount.
        /// </summary>
        [CategoryAttribute("Details")]
        int NoiseDetailsAmount { get; set; }
        
        /// <summary>
        /// Denoise method to use
        /// </summary>
        [CategoryAttribute("Details")]
        DenoiseMethod DenoiseMethod { get; set; }

        /// <summary>
        /// Amount of finesse to apply when using Raw-brute for denoising
        /// </summary>
        [CategoryAttribute("Details")]
        float AIDenoiseAmount { get; set; }

        /// <summary>
        /// Connectors action, stored as a string.
        /// </summary>
        string ConnectorsAction { get; set; }

        /// <summary>
        /// Amount of film grain
        /// </summary>
        [CategoryAttribute("Details")]
        float FilmGrainAmount { get; set; }

        /// <summary>
        /// Density (size) of Film grain
        /// </summary>
        [CategoryAttribute("Details")]
        float FilmGrainDensity { get; set; }

        /// <summary>
        /// Granularity (strenght) of Blosson Grain (ver 2)
        /// </summary>
        [CategoryAttribute("Details")]
        float FilmGrainGranularity { get; set; }

        /// <summary>
        /// To select Film grain (ver 1) or Blossom Grain (ver 2)
        /// </summary>
        [CategoryAttribute("Details")]
        FilmGrainType FilmGrainType { get; set; }
        #endregion

        #region category Composition

        /// <summary>
        /// Rotation.
        /// </summary>
        [CategoryAttribute("Composition")]
        float Rotation { get; set; }

        /// <summary>
        /// Rotation value that carries the flip into account. It is kept apart from Rotation and
        /// RotationAdjustment, and a change to Flip can make it differ from them.
        /// </summary>
        float RotationAdjustmentWithFlip { get; set; }

        /// <summary>
        /// Flipping of image.
        /// </summary>
        CanvasFlip Flip { get; set; }
        #endregion

        #region category Details
        /// <summary>
        /// Clarity amount.
        /// </summary>
        [CategoryAttribute("Details")]
        float Clarity { get; set; }

        /// <summary>
        /// Contrast in midtones. 
        /// Structure enhancement
        /// </summary>
        [CategoryAttribute("Details")]
        float ClarityStructure { get; set; }

        /// <summary>
        /// Clarity adjustment mode.
        /// </summary>
        [CategoryAttribute("Details")]
        ClarityMethod ClarityMethod { get; set; }

        /// <summary>
        /// Moiré amount
        /// </summary>
        [CategoryAttribute("Details")]
        float MoireAmount { get; set; }

        /// <summary>
        /// Moiré pattern selection. 
        /// It doesn't has range because pattern number doesn't work in integer mode, so any number from 0 to 1 will deal as amount.
        /// </summary>
        [CategoryAttribute("Details")]
        int MoirePattern { get; set; }

        /// <summary>
        /// Advanced color corrections parameters.
        /// </summary>
        [CategoryAttribute("Details")]
        ColorCorrectionList AdvancedColorCorrections { get; set; }

        /// <summary>
        /// MaxSmooth color corrections parameters.
        /// </summary>
        [CategoryAttribute("Details")]
        ColorCorrectionList MaxSmoothColorCorrections { get; set; }

        /// <summary>
        /// Skin color corrections parameters.
        /// </summary>
        [CategoryAttribute("Details")]
        ColorCorrectionList SkinColorCorrections { get; set; }

        //HACK: just need a container to swap the contents and avoid updates at the same time
        MultiColor PickedBasicColor { get; set; }

        //HACK: just need a container to swap the contents and avoid updates at the same time
        MultiColor PickedMaxSmoothColor { get; set; }

        /// <summary>
        /// BasicColorCorrection color corrections parameters.
        /// </summary>
        [CategoryAttribute("Details")]
        ColorCorrectionList BasicColorCorrection { get; set; }

        /// <summary>
        /// Selected correction. Change of value doesn't saved to SkinColorCorrections collection, so correction parameter must be placed to
        /// SkinColorCorrections elsewhere.
        /// </summary>
        int SelectedSkinColorCorrection { get; set; }

        /// <summary>
        /// Selected correction. Change of value doesn't saved to MaxSmoothColorCorrections collection, so correction parameter must be placed to
        /// MaxSmoothColorCorrections elsewhere.
        /// </summary>
        int SelectedAdvancedColorCorrection { get; set; }

        /// <summary>
        /// Selected correction. Change of value doesn't saved to MaxSmoothColorCorrections collection, so correction parameter must be placed to
        /// BasicColorCorrection elsewhere.
        /// </summary>
        int SelectedMaxSmoothColorCorrection { get; set; }

        /// <summary>
        /// Selected correction. Change of value doesn't saved to BasicColorCorrection collection, so correction parameter must be placed to
        /// MaxSmoothColorCorrections elsewhere.
        /// </summary>
        int SelectedBasicColorCorrection { get; set; }
        #endregion


        #region category Metadata
        /// <summary>
        /// Color tag ID in range of [0-6]
        /// </summary>
        [CategoryAttribute("Metadata")]
        int ColorTagId { get; set; }

        /// <summary>
        /// Add a Keyword to Xmp.
        /// </summary>
        /// <param name="keyword">Keyword to add.</param>
        [CategoryAttribute("Metadata")]
        bool AddKeyword(String keyword);

        /// <summary>
        /// Add a list of Keywords to Xmp.
        /// </summary>
        /// <param name="keywords">Keywords to add.</param>
        [CategoryAttribute("Metadata")]
        bool AddKeywords(IEnumerable<String> keywords);

        /// <summary>
        /// Remove a Keyword from Xmp.
        /// </summary>
        /// <param name="keyword">Keyword to remove.</param>
        [CategoryAttribute("Metadata")]
        bool RemoveKeyword(String keyword);

        /// <summary>
        /// Removes the keyword at the given index. The bool result reports whether a change was
        /// made.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveKeywordAt(int index);

        /// <summary>
        /// Replaces the keyword at the given index. The bool result reports whether a change was
        /// made.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool ReplaceKeywordAt(int index, String replaceWith);

        /// <summary>
        /// Inserts a keyword at the given index. The bool result reports whether a change was made.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool InsertKeyword(int index,String keyword);

        /// <summary>
        /// Replaces the whole keyword list with the given sequence. It returns no result, unlike
        /// the single-keyword methods.
        /// </summary>
        [CategoryAttribute("Metadata")]
        void ResetKeywords(IEnumerable<String> argNewKeywords);

        /// <summary>
        /// Adds an IPTC subject code. The bool result reports whether it was added.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool AddIptcSubjectCode(String subjectCode);

        /// <summary>
        /// Removes the given IPTC subject code by value.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveIptcSubjectCode(String iptcSubjectCode);

        /// <summary>
        /// Removes the IPTC subject code at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveIptcSubjectCodeAt(int index);

        /// <summary>
        /// Replaces the IPTC subject code at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool ReplaceIptcSubjectCodeAt(int index, String replaceWith);

        /// <summary>
        /// Inserts an IPTC subject code at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool InsertIptcSubjectCode(int index, String iptcSubjectCode);

        /// <summary>
        /// Adds an IPTC image scene. The bool result reports whether it was added.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool AddIptcImageScene(String scene);

        /// <summary>
        /// Removes the given IPTC image scene by value.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveIptcImageScene(String iptcImageScene);

        /// <summary>
        /// Removes the IPTC image scene at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveIptcImageSceneAt(int index);

        /// <summary>
        /// Replaces the IPTC image scene at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool ReplaceIptcImageSceneAt(int index, String replaceWith);

        /// <summary>
        /// Inserts an IPTC image scene at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool InsertIptcImageScene(int index, String keyword);

        /// <summary>
        /// Adds a supplemental category. The bool result reports whether it was added.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool AddSupplementalCategory(String category);

        /// <summary>
        /// Removes the given supplemental category by value.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveSupplementalCategory(String supplementalCategory);

        /// <summary>
        /// Removes the supplemental category at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveSupplementalCategoryAt(int index);

        /// <summary>
        /// Replaces the supplemental category at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool ReplaceSupplementalCategoryAt(int index, String replaceWith);

        /// <summary>
        /// Inserts a supplemental category at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool InsertSupplementalCategory(int index, String supplementalCategory);

        /// <summary>
        /// Adds a Getty personality entry. The bool result reports whether it was added.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool AddGettyPersonality(String category);

        /// <summary>
        /// Removes the given Getty personality by value.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveGettyPersonality(String GettyPersonality);

        /// <summary>
        /// Removes the Getty personality at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool RemoveGettyPersonalityAt(int index);

        /// <summary>
        /// Replaces the Getty personality at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool ReplaceGettyPersonalityAt(int index, String replaceWith);

        /// <summary>
        /// Inserts a Getty personality at the given index.
        /// </summary>
        [CategoryAttribute("Metadata")]
        bool InsertGettyPersonality(int index, String GettyPersonality);


        /// <summary>
        /// Returns read-only list of keywords.
        /// </summary>
        [CategoryAttribute("Metadata")]
        IReadOnlyList<String> Keywords { get; }

        /// <summary>
        /// Read-only view of the supplemental categories. Change them through the Add, Remove,
        /// Replace and Insert methods above.
        /// </summary>
        [CategoryAttribute("Metadata")]
        IReadOnlyList<String> IptcContentSupplementalCategories { get; }

        /// <summary>
        /// IPTC content category, stored as a single string.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcContentCategory { get; set; }

        /// <summary>
        /// Read-only view of the Getty personalities. Change them through the methods above.
        /// </summary>
        [CategoryAttribute("Metadata")]
        IReadOnlyList<String> IptcGettyPersonality { get; }

        /// <summary>
        /// Getty original file name.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcGettyOriginalFileName { get; set; }

        /// <summary>
        /// Getty parent identifier, kept as it stands.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcGettyParentMEID { get; set; }

        /// <summary>
        /// Read-only list of process history entries. AddProcessHistory and ClearProcessHistory are
        /// the ways to change it.
        /// </summary>
        IReadOnlyList<ProcessHistory> ProcessHistory { get; }
        #endregion

        /// <summary>
        /// Rotation adjustment.
        /// </summary>
        [CategoryAttribute("Composition")]
        float RotationAdjustment { get; set; }

        /// <summary>
        /// Crop rectangle with no aspect ratio constraint applied. CropAspectRatioName holds the
        /// constraint separately.
        /// </summary>
        CropRectangle CropRawUnconstrained { get; set; }

        /// <summary>
        /// Name of aspect ratio for cropping.
        /// </summary>
        String CropAspectRatioName { get; set; }

        #region category Metadata
        /// <summary>
        /// IPTC author.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcCreator { get; set; }

        /// <summary>
        /// IPTC job title.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcCreatorTitle { get; set; }

        /// <summary>
        /// IPTC author's address.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcContactAddress { get; set; }

        /// <summary>
        /// IPTC author's city.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcContactCity { get; set; }

        /// <summary>
        /// IPTC author's state or province.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcContactState { get; set; }

        /// <summary>
        /// IPTC author's postcode.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcContactPostcode { get; set; }

        /// <summary>
        /// IPTC author's country.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcContactCountry { get; set; }

        /// <summary>
        /// IPTC author's phone numbers.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcPhones { get; set; }

        /// <summary>
        /// IPTC author's email addresses.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcEmails { get; set; }

        /// <summary>
        /// IPTC author's web site addresses.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcWebSites { get; set; }

        /// <summary>
        /// IPTC headlines.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcHeadline { get; set; }

        /// <summary>
        /// IPTC description.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcDescription { get; set; }

        /// <summary>
        /// IPTC subject codes list.
        /// </summary>
        [CategoryAttribute("Metadata")]
        IReadOnlyList<String> IptcSubjectCode { get; }

        /// <summary>
        /// IPTC description writer.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcDescriptionWriter { get; set; }

	    /// <summary>
	    /// Last modified photo metadata date stored in local DB
	    /// </summary>
	    public DateTime LastMetadataModificationDate { get; set; }
		/// <summary>
		/// Last modified photo metadata date on file system for RAW + XMP Editing (from RAW + XMP file)
		/// </summary>
		public DateTime RAWMetadataModificationDate { get; set; }
		/// <summary>
		/// Last modified photo metadata date on file system for XMP only Editing (from XMP file)
		/// </summary>
		public DateTime XMPMetadataModificationDate { get; set; }
		/// <summary>
		/// IPTC date of creation.
		/// </summary>
		[CategoryAttribute("Metadata")]
        String IptcImageDateCreated { get; set; }

        /// <summary>
        /// IPTC image genre.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcImageIntellectualGenre { get; set; }

        /// <summary>
        /// IPTC image scene.
        /// </summary>
        [CategoryAttribute("Metadata")]
        IReadOnlyList<String> IptcImageScene { get; }

        /// <summary>
        /// IPTC image location.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcImageLocation { get; set; }

        /// <summary>
        /// IPTC image city.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcImageCity { get; set; }

        /// <summary>
        /// IPTC image state or province.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcImageState { get; set; }

        /// <summary>
        /// IPTC image country.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcImageCountry { get; set; }

        /// <summary>
        /// IPTC image country code.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcImageCountryCode { get; set; }

        /// <summary>
        /// IPTC status title.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcStatusTitle { get; set; }

        /// <summary>
        /// IPTC status job id.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcStatusJobID { get; set; }

        /// <summary>
        /// IPTC status instructions.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcStatusInstructions { get; set; }

        /// <summary>
        /// IPTC status provider.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcStatusProvider { get; set; }

        /// <summary>
        /// IPTC status source.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcStatusSource { get; set; }

        /// <summary>
        /// IPTC status copyright.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcCopyrightNotice { get; set; }

        /// <summary>
        /// IPTC status usage terms.
        /// </summary>
        [CategoryAttribute("Metadata")]
        String IptcUsageTerms { get; set; }
        #endregion

        #region category Lens selection
        /// <summary>
        /// Exif aperture text.
        /// </summary>
        String ApertureText { get; }

        /// <summary>
        /// Lens aperture in F-numbers.
        /// </summary>
        [CategoryAttribute("Lens selection")]
        float Aperture { get; set; }

        /// <summary>
        /// Camera and Lens product Id.
        /// </summary>
        String ProductId { get; }

        /// <summary>
        /// Camera and Lens name.
        /// </summary>
        String CameraDisplayName { get; }

        /// <summary>
        /// Exif focal length text.
        /// </summary>
        String FocalLengthText { get; }

        /// <summary>
        /// Lens focal length in mm.
        /// </summary>
        [CategoryAttribute("Lens selection")]
        float FocalLength { get; set; }

        /// <summary>
        /// Lens shift in millimeters.
        /// </summary>
        //LCC 16.0 Note: This value cannot be deleted , it has a lot of dependencies in code
        //that expects it to be a lens shift, if we interpret it as an image shift, a lot will break
        [CategoryAttribute("Lens selection")]
        float Shift { get; set; }

        /// <summary>
        /// Lens shift direction in degrees.
        /// </summary>
        [CategoryAttribute("Lens selection")]
        float ShiftDirection { get; set; }

        /// <summary>
        /// Lens tilt in degrees.
        /// </summary>
        [CategoryAttribute("Lens selection")]
        float Tilt { get; set; }

        /// <summary>
        /// Lens tilt direction in degrees.
        /// </summary>
        [CategoryAttribute("Lens selection")]
        float TiltDirection { get; set; }

        /// <summary>
        /// Image shift (before rotation) is specified in mm in same coordinate space as lens property called
        /// shift, except not relative to optical center but relative to the center of the image(whole image,
        /// before being rotated.)
        /// X and Y parameter in ImmutablePoint is lens shift vector in mm.
        /// He name is still LensShiftXY in code though for backwards compatibility reasons, but should be handled as ImageShiftXY
        /// </summary>
        [CategoryAttribute("Lens selection")]
        ImmutablePoint LensShiftXY { get; set; }

        /// <summary>
        /// Controls behavior of renderer for distortions, that are left unfilled when doing fit crop after transformations.
        /// </summary>
        CanvasClip AllowDistortedCorners { get; set; }

        /// <summary>
        /// Controls behavior of renderer for distortions, that are left unfilled when doing fit crop after transformations.
        /// </summary>
        bool AllowCropOutsideOfImage { get; set; }
        #endregion

        #region category Lens correction
        /// <summary>
        /// Simple accessor to know if the Geometric Aberration method is valid
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensGeometricAberrationValid { get; }

        /// <summary>
        /// The curve to be used when adjusting the aberrations for the lens in conjunction with the Geometric aberration Amount property
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensGeometricAberrationCurve { get; set; }
        
        /// <summary>
        /// Geometric aberration correction user amount
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float LensGeometricAberrationAmount { get; set; }

        /// <summary>
        /// Geometric aberration correction type. Post applies the correction last, pre projects scaling onto raw image in order to mimic zoom
        /// but scaling won't be affected by crop, because appropiate crop-dependant scale adjustment can be applied before rendering (AdjustLens).
        /// This is something that can be achieved with current model components (in this case, setting processing engine to Advanced,
        /// manipulating GeometricAberrationAmount from there and switching back to fastest), but it might be better to use unified
        /// approach (precaledpost and no crop dependency)
        /// </summary>
        [CategoryAttribute("Lens correction")]
        SetCropType LensGeometricAberrationType { get; set; }

        /// <summary>
        /// Geometric aberration correction auto-scaling. It's relative scale that indicate that some part of image around center must be
        /// removed (because of desired or necessary strong geometric aberration correction).
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float LensGeometricAberrationScale { get; set; }

        /// <summary>
        /// Simple accessor to know if the Color Cast aberration method is valid
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensColorCastValid { get; set; }

        /// <summary>
        /// Property to know if the color Cast is enable or not 
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensColorCast { get; set; }

        /// <summary>
        /// Vignetting correction user amount.
        /// Strength of vignetting from 0 to inf. 1 = 100% strength = default.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float LensVignettingAmount { get; set; }

        /// <summary>
        /// Controls is vignetting correction enabled.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensVignettingEnabled { get; set; }
        
        /// <summary>
        /// Indicates how vignetting correction center should be determined.
        /// Optical center or center of image.
        /// Just selects center, doesn't offset it.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        VignettingCenter LensVignettingCenter { get; set; }

        /// <summary>
        /// Indicates shape of vignetting correction area, either radial (round) or transvers (linear).
        /// </summary>
        [CategoryAttribute("Lens correction")]
        VignettingShape LensVignettingShape { get; set; }

        /// <summary>
        /// Keystone strength. The values from here to KeystoneTiltY describe the keystone
        /// correction together with KeystoneH, KeystoneV, KeystoneSkew and KeystoneRawPoints.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneAmount { get; set; }

        /// <summary>
        /// Aspect value used by the keystone correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneAspect { get; set; }

        /// <summary>
        /// Focal length used by the keystone correction. It is separate from the lens FocalLength,
        /// so the two can differ.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneFocalLength { get; set; }

        /// <summary>
        /// Horizontal tilt input of the keystone correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneTiltX { get; set; }

        /// <summary>
        /// Vertical tilt input of the keystone correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneTiltY { get; set; }

        /// <summary>
        /// Horizontal keystone correction angle / -180º to 180º
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneH { get; set; }

        /// <summary>
        /// Vertical keystone correction angle / -180º to 180º
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneV { get; set; }

        /// <summary>
        /// Skew keystone correction angle / -180º to 180º
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float KeystoneSkew { get; set; }

        /// <summary>
        /// Raw control points for the keystone correction. They go with the angle values KeystoneH,
        /// KeystoneV and KeystoneSkew below.
        /// </summary>
        PointF[] KeystoneRawPoints { get; set; }

        /// <summary>
        /// Lens Guid.
        /// </summary>
        Guid LensId { get; }

        /// <summary>
        /// Lens profile Revision ID.
        /// </summary>
        Guid LensRevisionID { get; }

        /// <summary>
        /// Native handle to the LCC sidecar of this variant. It is a safe handle, so the handle
        /// itself owns release of the native resource.
        /// </summary>
        SafeLCCSideCarHandle LCCHandle { get; }

        /// <summary>
        /// Sidecar id of the LCC used by this variant. It has a getter only, so it changes through
        /// lens matching and loading, not through direct assignment.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        McSideCarID Lccid { get; }

        /// <summary>
        /// Name of the LCC as shown to the user. It is read only.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        string LccDisplayName { get; }

        /// <summary>
        /// Tells whether the LCC has been analyzed. It is read only.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensLccIsAnalyzed { get; }

        /// <summary>
        /// The version of LCC used to process the photo, empty when LCC was not used. Persisted to DB.
        /// 
        /// 
        /// ========== Content as follows:
        ///     ICC Profiler version
        ///     For correction.mcorn – "LCC 0.1"
        ///     For atomize.xmpp – "LCC 1.0"
        ///     For lenscorrection.mccid (no atomize mak file) – "LCC 0.1"
        ///     For lenscorrection.mccid (with atomize mak file) – "LCC 1.0"
        /// </summary>
        [CategoryAttribute("Lens correction")]
        String LensLccBitmapHash { get; }
        #endregion

        #region category Metadata
        /// <summary>
        /// Value of rating.
        /// </summary>
        [CategoryAttribute("Metadata")]
        int Rating { get; set; }
        #endregion

        /// <summary>
        /// Flag for validity of chromatic aberration correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool ChromaticAberrationValid { get; set; }

        /// <summary>
        /// Controls is chromatic aberration correction enabled
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool ChromaticAberrationEnabled { get; set; }

        /// <summary>
        /// Controls if diffraction corrrection is enabled or not.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensDiffractionCorrectionEnabled { get; set; }

        /// <summary>
        /// Chromatic aberration correction custom amount.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        ChromaticAberration ChromaticAberrationCustom { get; set; }

        /// <summary>
        /// Chromatic aberration correction applied over custom settings.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        ChromaticAberration ChromaticAberrationLens { get; set; }

        /// <summary>
        /// Chromatic aberration correction custom origin.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        ChromaticAberrationOrigin ChromaticAberrationOrigin { get; set; }

        /// <summary>
        /// Name of chromatic aberration custom profile chosen.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        String ChromaticAberrationCustomName { get; set; }

        /// <summary>
        /// Purple fringing correction user amount.
        /// </summary>
        [CategoryAttribute("Purple Fringing")]
        float PurpleFringingAmount { get; set; }

        /// <summary>
        /// Flag for validity of purple fringing correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool PurpleFringingValid { get; set; }

        /// <summary>
        /// Flag for validity of light fall off correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensLightFallOffValid { get; set; }

        /// <summary>
        /// Lens light fall off correction curve.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensLightFallOffCurve { get; set; }
        /// <summary>
        /// Lens light fall off correction user amount.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float LensLightFallOffAmount { get; set; }
        
        /// <summary>
        /// Controls is LCC correction enabled for light fall off.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensLccLightFalloff { get; set; }

        /// <summary>
        /// Intensity of LCC correction for light fall off.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float LensLccLightFalloffAmount { get; set; }

        /// <summary>
        /// Controls is LCC dust removal enabled.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensLccDustRemovalEnabled { get; set; }

        /// <summary>
        /// Validation flag for LCC light falloff.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensLccLightFalloffValid { get; set; }
        
        /// <summary>
        /// Validation flag for LCC dust removal.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensLccDustRemovalValid { get; set; }

        /// <summary>
        /// Flag for validity of light fall off correction.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensRadialBlurValid { get; set; }

        /// <summary>
        /// Radial Blur correction user amount.
        /// </summary>
        [CategoryAttribute("Lens correction")]
        float LensRadialBlurAmount { get; set; }

        /// <summary>
        /// Radial Blur correction curve that indicate how Amount interacts with some radial blur characteristic
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensRadialBlurRadialCurve { get; set; }
        /// <summary>
        /// Curve that indicate how Amount interacts with some transverse blur characteristic
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensRadialBlurTransverseCurve { get; set; }

        /// <summary>
        /// Chromatic aberration shift curve for blue
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensChromaFringingBlueShiftCurve { get; set; }
        /// <summary>
        /// Chromatic aberration ration off angular-shear radial curve for blue
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensChromaFringingBlueRaCurve { get; set; }
        /// <summary>
        /// Chromatic aberration strength and color curve for blue
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensChromaFringingBlueStrengthCurve { get; set; }

        /// <summary>
        /// Chromatic aberration shift curve for red
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensChromaFringingRedShiftCurve { get; set; }
        /// <summary>
        /// Chromatic aberration ration off angular-shear radial curve for red
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensChromaFringingRedRaCurve { get; set; }
        /// <summary>
        /// Chromatic aberration strength and color curve for red
        /// </summary>
        [CategoryAttribute("Lens correction")]
        PointF[] LensChromaFringingRedStrengthCurve { get; set; }

        /// <summary>
        /// Controls optic center correction
        /// </summary>
        [CategoryAttribute("Lens correction")]
        bool LensOpticCenterEnabled { get; set; }

        /// <summary>
        /// Optic center correction vector
        /// </summary>
        [CategoryAttribute("Lens correction")]
        ImmutablePoint LensOpticCenter { get; set; }

        #region category Spot removal
        /// <summary>
        /// Spot removal locations list.
        /// </summary>
        [CategoryAttribute("Spot removal")]
        ImmutableList<SpotRemovalList.Spot> SpotRemovalList { get; set; }

        /// <summary>
        /// Id of spot selected. -1 if none.
        /// </summary>
        [CategoryAttribute("Spot removal")]
        int SelectedSpot { get; set; }
        #endregion

        /// <summary>
        /// A container of annotations
        /// </summary>
        [CategoryAttribute("Annotations")]
        Annotations Annotations { get; }

        /// <summary>
        /// A container of corresponding points
        /// Pending a refactor that materializes points into a value type that does not do "save on every change"
        /// </summary>
        [CategoryAttribute("Correspondence")]
        ImmutableList<CorrespondingPoint> CorrespondingPoints { get; set; }

        /// <summary>
        /// Counter of the last used id in the collection of Corresponding Points
        /// </summary>
        [CategoryAttribute("Correspondence")]
        int CorrespondingPointsLastUsedId { get; set; }

        /// <summary>
        /// Number of the last selected corresponding point
        /// </summary>
        [CategoryAttribute("Correspondence")]
        int CorrespondingPointsLastSelectedPoint { get; set; }

        /// <summary>
        /// A container of retouching layers
        /// </summary>
        [CategoryAttribute("Retouching")]
        IRetouchingLayerCollection RetouchingLayers { get; set; }

        /// <summary>
        /// Retouching layers opacity
        /// </summary>
        float RetouchingOpacity { get; set; }

        /// <summary>
        /// Blemish removal amount (used for new implementation of retouching using a specialic preset version in NC 7.5)
        /// </summary>
        float BlemishRemovalAmount { get; set; }

        /// <summary>
        /// Dark circles reduction amount (used for new implementation of retouching using a specialic preset version in NC 7.5)
        /// </summary>
        float DarkCirclesReductionAmount { get; set; }

        /// <summary>
        /// Face sculpting contouring (used for new implementation of retouching using a specialic preset version in NC 7.5)
        /// </summary>
        float FaceSculptingContouring { get; set; }

        /// <summary>
        /// Skin evening amount (used for new implementation of retouching using a specialic preset version in NC 7.5)
        /// </summary>
        float SkinEveningAmount { get; set; }

        /// <summary>
        /// Skin Evening Texture level.  This is named 'texture' so it can be support future work on a dedicated or more comprehensive Skin Texture Correction tool.
        /// </summary>
        float SkinEveningTexture { get; set; }

        /// <summary>
        /// Body Skin evening amount (used for new implementation of retouching using a specialic preset version in NC 7.5)
        /// </summary>
        float BodySkinEveningAmount { get; set; }

        /// <summary>
        /// Body Skin Evening Texture level.  This is named 'texture' so it can be support future work on a dedicated or more comprehensive Skin Texture Correction tool.
        /// </summary>
        float BodySkinEveningTexture { get; set; }

        /// <summary>
        /// The unique identifier of the stray hair mask to protect non-hair features
        /// </summary>
        Guid StrayHairProtectionMaskUUID { get; }

        /// <summary>
        /// Stray hair inner face border amount
        /// </summary>
        float StrayHairRemovalInnerAmount { get; set; }

        /// <summary>
        /// Stray hair outer face border amount
        /// </summary>
        float StrayHairRemovalOuterAmount { get; set; }

        /// <summary>
        /// The unique identifier of the blemish protection mask
        /// </summary>
        Guid BlemishProtectionMaskUUID { get; }

        /// <summary>
        /// Teeth whitening desaturation amount
        /// </summary>
        float TeethWhiteningDesaturation { get; set; }

        /// <summary>
        /// Teeth whitening brightness amount
        /// </summary>
        float TeethWhiteningBrightness { get; set; }

        /// <summary>
        /// Blemish Removal can be restricted to the face alone, but some customers would like us to include neck. This gives them that option.
        /// </summary>
        bool IncludeNeckInBlemishRemoval { get; set; }

        /// <summary>
        /// Skin evening can be restricted to the face alone, but some customers would like us to include neck. This gives them that option.
        /// </summary>
        bool IncludeNeckInSkinEvening { get; set; }

        /// <summary>
        /// Enable control over lightening the whites of the eyes
        /// </summary>
        float EyeBrightLeftIrisAmount { get; set; }

        /// <summary>
        /// Enable control over lightening the whites of the eyes
        /// </summary>
        float EyeBrightLeftScleraAmount { get; set; }

        /// <summary>
        /// Enable control over lightening the whites of the eyes
        /// </summary>
        float EyeBrightRightIrisAmount { get; set; }

        /// <summary>
        /// Enable control over lightening the whites of the eyes
        /// </summary>
        float EyeBrightRightScleraAmount { get; set; }

        /// <summary>
        /// Enable control over lightening the whites of the eyes
        /// </summary>
        float EyeBrightBothIrisAmount { get; set; }

        /// <summary>
        /// Enable control over lightening the whites of the eyes
        /// </summary>
        float EyeBrightBothScleraAmount { get; set; }

        /// <summary>
        /// All Skin tones system, Temperature value.
        /// </summary>
        float AllSkinToneTemperature { get; set; }

        /// <summary>
        /// All Skin tones system, Tint value.
        /// </summary>
        float AllSkinToneTint { get; set; }

        /// <summary>
        /// All Skin tones system, Saturation value.
        /// </summary>
        float AllSkinToneSaturation { get; set; }

        /// <summary>
        /// All Skin tones system, Lightness value.
        /// </summary>
        float AllSkinToneLightness { get; set; }

        /// <summary>
        /// Face Skin tones system, Temperature value.
        /// </summary>
        float FaceSkinToneTemperature { get; set; }

        /// <summary>
        /// Face Skin tones system, Tint value.
        /// </summary>
        float FaceSkinToneTint { get; set; }

        /// <summary>
        /// Face Skin tones system, Saturation value.
        /// </summary>
        float FaceSkinToneSaturation { get; set; }

        /// <summary>
        /// Face Skin tones system, Lightness value.
        /// </summary>
        float FaceSkinToneLightness { get; set; }

        /// <summary>
        /// Body Skin tones system, Temperature value.
        /// </summary>
        float BodySkinToneTemperature { get; set; }

        /// <summary>
        /// Body Skin tones system, Tint value.
        /// </summary>
        float BodySkinToneTint { get; set; }

        /// <summary>
        /// Body Skin tones system, Saturation value.
        /// </summary>
        float BodySkinToneSaturation { get; set; }

        /// <summary>
        /// Body Skin tones system, Lightness value.
        /// </summary>
        float BodySkinToneLightness { get; set; }

        /// <summary>
        /// Skin tone uniformity value.
        /// </summary>
        float AllSkinToneUniformityAmount { get; set; }

        /// <summary>
        /// Skin tone uniformity value.
        /// </summary>
        float FaceSkinToneUniformityAmount { get; set; }

        /// <summary>
        /// Skin tone uniformity value.
        /// </summary>
        float BodySkinToneUniformityAmount { get; set; }

        /// <summary>
        /// Skin tone uniformity nullable value chroma.
        /// </summary>
        ColorRGB? AllSkinToneUniformityChroma { get; set; }

        /// <summary>
        /// Skin tone uniformity nullable value chroma default.
        /// </summary>
        ColorRGB? AllSkinToneUniformityChromaDefault { get; set; }

        #region category Local Adjustments
        /// <summary>
        /// A container of retouching layers
        /// </summary>
        [CategoryAttribute("Local Adjustments")]
        ILocalAdjustmentsLayerCollection LocalAdjustmentsLayers { get; set; }

        /// <summary>
        /// Layers opacity
        /// </summary>
        [CategoryAttribute("Local Adjustments")]
        float LayerOpacity { get; set; }
        #endregion

        #region category Tests
        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test1 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test2 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test3 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test4 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test5 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test6 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test7 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test8 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test9 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test10 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test11 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test12 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test13 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test14 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test15 { get; set; }

        /// <summary>
        /// For test only.
        /// </summary>
        [CategoryAttribute("Tests")]
        float Test16 { get; set; }
        #endregion
        /// <summary>
        /// Gets whether or not the Settings has been loaded
        /// </summary>
        bool SettingsLoaded { get; }

        /// <summary>
        /// Rotates image 90 degrees left.
        /// </summary>
        void RotateLeft();

        /// <summary>
        /// Rotates image 90 degrees right.
        /// </summary>
        void RotateRight();

        /// <summary>
        /// Sets white balance property with custom value.
        /// </summary>
        /// <param name="argKelvin">Temperature part in Kelvins</param>
        /// <param name="argTint">Tint part in Kelvins</param>
        void SetCustomWhiteBalance(float argKelvin, float argTint);

        /// <summary>
        /// Takes properties tagged as lens depentdant, and if lens changes, sets default values to current settings
        /// only if their values is same as default values for current lens (different lens - different values).
        /// </summary>
        void AdjustLensValidProperties();

        /// <summary>
        /// Narrower variant of AdjustLensValidProperties. Going by its name, it limits the
        /// lens-validity adjustment to properties used only by the UI.
        /// </summary>
        void AdjustLensValidOnlyUIProperties();

        /// <summary>
        /// Add process history. Called when we need write to XMP only.
        /// </summary>
        /// <param name="argProcessDate"></param>
        /// <param name="argUrl"></param>
        void AddProcessHistory(DateTime argProcessDate, String argUrl);

        /// <summary>
        /// Set Lens ID for given lens information structure.
        /// </summary>
        /// <param name="argLensInfo">ImageCore lens information structure.</param>
        void SetLensID(IC_LensInformation argLensInfo);

        /// <summary>
        /// Set Lens ID.
        /// </summary>
        /// <param name="argLensId">Lens Guid.</param>
        /// <param name="argLensRevisionID">Lens profile Revision ID.</param>
        void SetLensID(Guid argLensId, Guid argLensRevisionID);

        /// <summary>
        /// Adds and annotation line to the variant
        /// </summary>
        /// <param name="argAnnotationsLine"></param>
        void AddAnnotationsLine(AnnotationsLine argAnnotationsLine);

        /// <summary>
        /// Removes an annotation line from the variant
        /// </summary>
        /// <param name="argIndex"></param>
        void RemoveAnnotationsLineAt(Int32 argIndex);

        /// <summary>
        /// Removes all annotations from the variant
        /// </summary>
        void ResetAnnotations();

        /// <summary>
        /// Sets the supplied list of annotations on the variant
        /// </summary>
        /// <param name="argAnnotations"></param>
        void SetAnnotations(Annotations argAnnotations);

        /// <summary>
        /// Set blemish protection mask UUID
        /// </summary>
        void SetBlemishProtectionMaskUUID(Guid? argNewGuid, bool argNoUndo);

        /// <summary>
        /// Set stray hair protection mask UUID
        /// </summary>
        void SetStrayHairProtectionMaskUUID(Guid? argNewGuid, bool argNoUndo);

        /// <summary>
        /// Reloads imagecore settings from x3f.xmp file.
        /// </summary>
        void ResetView(VariantSettingsLayer.PropertyAffects argAffects);

        /// <summary>
        /// Resets all properties (with all layers) to default values.
        /// </summary>
        void ResetProperties();

        /// <summary>
        /// Resete only one property with all apropriate layers.
        /// </summary>
        /// <param name="argPropertyName"></param>
        void ResetProperties(string argPropertyName, bool argIgnoreActiveLayer = false);

        /// <summary>
        /// Resete specified properties with all apropriate layers.
        /// </summary>
        /// <param name="argIgnoreActiveLayer"></param>
        /// <param name="argPropertyNames"></param>
        void ResetProperties(bool argIgnoreActiveLayer, params string[] argPropertyNames);

        /// <summary>
        /// Reset all properties except rotation, crop and flip.
        /// </summary>
        void ResetNonGeometricProperties();

        /// <summary>
        /// Remove all localadjustments layers with mask files, etc
        /// </summary>
        void ResetLocalAdjustmentLayers();

        /// <summary>
        /// Remove all Retouching layers
        /// </summary>
        void ResetRetouchingLayers();

        /// <summary>
        /// Resets all properties od specified local adjustments layer to default values.
        /// </summary>
        /// <param name="argPropertiesToReset">Propersties to pe reset</param>
        /// <param name="argLaLayer">Layer to be reset</param>
        void ResetLocalAdjustmentsLayerToDefaults(IEnumerable<String> argPropertiesToReset, IPropertySet argLaLayer);

        /// <summary>
        /// Resete specified properties with all apropriate layers.
        /// </summary>
        /// <param name="argIgnoreActiveLayer"></param>
        /// <param name="argPreventFilesManipulation">Prevent to save files, localized change loading, reload resets duploaded settings, etc.</param>
        /// <param name="argPropertyNames"></param>
        void ResetProperties(bool argIgnoreActiveLayer, bool argPreventFilesManipulation, params string[] argPropertyNames);

        /// <summary>
        /// Nicely prints content of variant to a string.
        /// </summary>
        /// <returns>VariantInfo as XML.</returns>
        string ToString();

        /// <summary>
        /// This is the most important method of this class. Called when raw data has few versions, each stored on its own layer, or when image is under transformation
        /// and need multiple raw versions for instance. Reads IC_ProcessSettings based on raw file size.
        /// </summary>
        /// <returns>RAW process settings.</returns>
        [Pure]
        IC_ProcessSettings GetICProcessSettings();

        /// <summary>
        /// This is the most important method of this class. Called when raw data has few versions, each stored on its own layer, or when image is under transformation
        /// and need multiple raw versions for instance. Reads IC_ProcessSettings based on raw file size.
        /// </summary>
        /// <param name="argUsedRetouchingLayers">List of used retouching layers. Emty list mean only source was used.</param>
        /// <returns>RAW process settings.</returns>
        [Pure]
        IC_ProcessSettings GetICProcessSettings(out List<int> argUsedRetouchingLayers, bool argDefaultDenoiseSettingsIfFileMissing = true);

        /// <summary>
        /// Get process settings for ImageCore.
        /// </summary>
        /// <returns>Process settings for ImageCore</returns>
        ICProcessSettings GetProcessSettings();

        /// <summary>
        /// This is the most important method of this class. Called when raw data has few versions, each stored on its own layer, or when image is under transformation
        /// and need multiple raw versions for instance. Reads IC_ProcessSettings based on raw file size and without Local Adjustments Layers.
        /// </summary>
        /// <param name="argIncludeKeystone"></param>
        /// <returns>RAW process settings without local adjustments layers and without production of multiple paths (helpers) for IC</returns>
        ICProcessSettings GetProcessSettingsNoLocalAdjLayers(bool argIncludeKeystone = true);

        /// <summary>
        /// Gets IC_LCCInfo structure containing info about lens as used by ImageCore.
        /// </summary>
        /// <returns></returns>
        IC_LCCInfo? GetVariantLCCInfo();

        /// <summary>
        /// Gets LCC number association to this variant.
        /// </summary>
        /// <returns>Variant LCC IDs.</returns>
        McSideCarID[] GetVariantLCCIds();

        /// <summary>
        /// Gets IDs of all serialized LCC profile from its SideCar and base layer.
        /// </summary>
        /// <returns>IDs array.</returns>
        IEnumerable<McSideCarID> GetSerializedLCCIds();

        /// <summary>
        /// Gets list of LCC ids that should not be removed from variant sidecar when refreshed.
        /// </summary>
        /// <returns>ID list.</returns>
        IEnumerable<McSideCarID> GetLCCToPersist();

        /// <summary>
        /// Gets pointer to sidecar buffer having specific serial. Reads if needed.
        /// </summary>
        /// <param name="id">Lcc id to be searched, that must be present in sidecar buffer.</param>
        /// <returns>Lcc data.</returns>
        McLCCProfile GetLCCSideCarGivenID(McSideCarID id);
        /// <summary>
        /// Pairs with GetLCCSideCarGivenID, which reads a sidecar buffer in when needed. This only
        /// lets go of the in-memory copy for the given id. A later lookup by the same id may read
        /// it back in.
        /// </summary>
        void UnloadLCCFromMemory(McSideCarID idToUnload);

        /// <summary>
        /// Gets variant ICC id associated with it in base layer.
        /// </summary>
        /// <returns>ID.</returns>
        McSideCarID[] GetVariantICCIds();

        /// <summary>
        /// Gets IDs of all serialized ICC profile from its SideCar and base layer.
        /// </summary>
        /// <returns>IDs array.</returns>
        IEnumerable<McSideCarID> GetSerializedICCIds();

        /// <summary>
        /// Gets list of ICC ids that should not be removed from variant sidecar when refreshed.
        /// </summary>
        /// <returns>ID list.</returns>
        IEnumerable<McSideCarID> GetICCToPersist();

        /// <summary>
        /// Gets pointer to sidecar buffer having specific serial. Reads if needed.
        /// </summary>
        /// <param name="id">Icc id to be searched, that must be present in sidecar buffer.</param>
        /// <returns>Icc data.</returns>
        McICCProfile GetICCSideCarGivenID(McSideCarID id);
        /// <summary>
        /// Counterpart of UnloadLCCFromMemory for ICC sidecar buffers. It pairs with
        /// GetICCSideCarGivenID, which reads the buffer back in on demand.
        /// </summary>
        void UnloadICCFromMemory(McSideCarID argIdToUnload);

        /// <summary>
        /// Used for analytics. We want to report certain features were used so we get a sense of demand
        /// </summary>
        void ReportVariantAnalytics();

        /// <summary>
        /// Technically this is in violation of the Interface but I don't know
        /// how to declare it as <string, PropertyValue> goes crazy with overloading
        /// and in linq so we will just stay factored for now.
        /// I could have made the interface type: <string, PropertyValue>, but that was not done for performance reasons, nor
        /// did we (or do we currently) want to. Arguably there are more reasons I am not aware of, but this actually makes
        /// the interface more pure, as it will let you isolate away the serialization like we want for that one class
        /// rather than tie it to the generic. 
        /// </summary>
        IReadOnlyPropertySet GetValues(Boolean argIncludeSideCarBuffers, params String[] argKeys);

        /// <summary>
        /// Starts loading the settings without waiting for them. Until loading finishes,
        /// SettingsPartiallyLoaded and SettingsFullyLoaded tell callers how much has arrived. Code
        /// that reads settings right after this call cannot assume SettingsLoaded is true.
        /// </summary>
        void AsyncPartialLoading();

        /// <summary>
        /// Loads the settings again for a variant that may already hold them. Compare LoadSettings,
        /// which is the plain load.
        /// </summary>
        void ReloadSettings();

        /// <summary>
        /// Loads the settings of the variant. Check SettingsLoaded before reading values that
        /// depend on it.
        /// </summary>
        void LoadSettings();

        /// <summary>
        /// DO NOT CALL! - need to expose for ObjC interop, which does not have C#'s ability to call an overload call on the interface
        /// DO NOT MORE
        /// </summary>
        void UpdateOrientation();
        #region Undo

        /// <summary>
        /// Drawing work on local adjustment masks is not run directly. The caller passes in the
        /// executor that performs each blocking step. Each queued operation reaches that executor
        /// as an Action together with its ExecuteBlockingDrawOperationParameters, so the caller
        /// decides how and where the blocking part runs. It sits in the Undo region, so drawing
        /// operations are expected to take part in the undo history of the variant.
        /// </summary>
        void PerformBufferedLocalAdjustmentsDrawingOperations(Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation);

        #endregion

        /// <summary>
        /// Raises the standing of the variant. Demote is its counterpart.
        /// </summary>
        void Promote();
        /// <summary>
        /// Lowers the standing of the variant. Promote is its counterpart.
        /// </summary>
        void Demote();
        /// <summary>
        /// Marks the variant as picked.
        /// </summary>
        void Pick();

        /// <summary>
        /// True if last saved metainfo is newer than LastMetadataModificationDate.
        /// </summary>
        bool IsMetadataModified { get; }

        /// <summary>
        /// True if last saved settings is newer than LastModificationDate.
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        /// True if this variant show a RAW file that is shot negative.
        /// This will be true on file load.
        /// </summary>
        bool IsFilmNegative { get; }

        /// <summary>
        /// Returns a value for the shutter speed of this photo.
        /// </summary>
        float ShutterSpeed { get; }

        /// <summary>
        /// Returns a textual representation of the Shutter Speed of this photo.
        /// </summary>
        string ShutterSpeedText { get; }

        /// <summary>
        /// Returns the Iso of this photo
        /// </summary>
        int Iso { get; }

        /// <summary>
        /// Returns a value for the ExposureCompensation of this photo.
        /// </summary>
        float ExposureCompensation { get; }

        /// <summary>
        /// Returns a value for the Flash compensation of this photo
        /// </summary>
        float FlashCompensation { get; }

        /// <summary>
        /// Returns a textual representation of the Exposure Compensation of this photo.
        /// </summary>
        string ExposureCompensationText { get; }

        /// <summary>
        /// Returns a textual representation of the Flash Compensation of this photo.
        /// </summary>
        string FlashCompensationText { get; }

        /// <summary>
        /// Returns a textual representation of the ISO of this photo.
        /// </summary>
        string IsoText { get; }

        /// <summary>
        /// A unique 1-based id for the variant in the image.
        /// </summary>
        int VariantIndex { get; }

        /// <summary>
        /// Orientation of the image. UpdateOrientation is exposed for interop only.
        /// </summary>
        Orientation Orientation { get; set; }

        /// <summary>
        /// Apply sync file system change over variant. Sync operation not initiated by user.
        /// </summary>
        void ApplySyncChange(McVariantManagedHandle argNewValue, String[] argModifiedKeys);

        /// <summary>
        /// Raised for metadata property changes, separately from PropertyChanged. A listener that
        /// needs both kinds of change has to subscribe to both events.
        /// </summary>
        event PropertyChangedEventHandler MetadataPropertyChanged;
    }
}
