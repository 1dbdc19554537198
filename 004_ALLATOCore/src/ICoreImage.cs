/*
 * Declares an image contract that adds to the inherited interfaces for white balance, disposal,
 * change notification, undo, naming and cloud sync. It exposes an observable collection of
 * variants together with members that create, remove and reorder them. It also covers companion
 * files (settings, proxy, denoise, focus mask, XMP sidecar, local adjustments, stray hair removal)
 * as paths and file nodes, camera metadata, LCC and ICC sidecar profile handling, and settings
 * loading. No behavior is defined here, so ordering and side effects are left to implementers.
 */
namespace ALLATO.Core;

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using GARTARO.ModelCoreWrapper;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Ranges;
using ALLATO.Core.Sync.Interfaces;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Common.ImageCore;

/// <summary>
/// Contains all the <see cref="ICoreVariant"/>s of an image.
/// </summary>
public interface ICoreImage : IWhiteBalanceConverter, IDisposableEx, IDisposable, INotifyPropertyChanged, IUndo, IDisplayNameProvider, INotifyPropertyChangedWithOldNewChangeNotification, ICloudSyncCoreImage
{
    /// <summary>
    /// The collection is typed as read-only, and this interface offers CreateCoreVariant,
    /// RemoveVariant and MoveVariant for changing it.
    /// </summary>
    IP1ReadOnlyObservableCollection<ICoreVariant> CoreVariants { get; }

    McVariantManagedHandle[] GetMcVariantsDeepCopy();

    /// <summary>
    /// Undoable unless the caller passes false for argUndoable.
    /// </summary>
    void RemoveVariant(int index, bool argUndoable = true);

    void MoveVariant(int oldIndex, int newIndex);

    /// <summary>
    /// Uses the four-state duplicate status instead of a bool, so the unknown states stay distinct
    /// from the two identified outcomes.
    /// </summary>
    EDuplicatesCheckerImageStatus IsDuplicate { get; set; }
    bool IsEditableImageType();
    bool RemoveSilent { get; set; }

    bool IsSettingsFileWritable { get; }

    string FileName { get; }
    /// <summary>
    /// Like the proxy, the focus mask has local and cloud path members alongside the plain path.
    /// </summary>
    string FocusMaskPath { get; }

    string LocalFocusMaskPath { get; }
    string CloudFocusMaskPath { get; }
    string FileNameWithoutExtension { get; }
    string FileNameExtension { get; }
    string Format { get; }
    /// <summary>
    /// argSourceRequiredQuality defaults to DeveloperQuality.High, the higher of its two levels.
    /// </summary>
    bool IsProcessableToDisk(FilteredFileTypes argFilter, DeveloperQuality argSourceRequiredQuality = DeveloperQuality.High);

    /// <summary>
    /// Reports its outcome as an image core result code.
    /// </summary>
    ImgCore.IC_Result SetAsSource(ImageCoreProcessor argProcessor);

    IImageCoreImage Handle { get; }

    string FullpathFilename { get; }
    IReadOnlyPropertySet ImageMetadata { get; }

    bool IsDSLR { get; }

    bool IsJPEG { get; }

    bool IsMovie { get; }

    bool IsPackageFile { get; }

    bool IsProcessedTIFF { get; }

    bool IsProcessedPNG { get; }

    bool IsRawFile { get; }

    bool IsFileAvailable { get; }

    bool IsTemporaryImage { get; }

    string LocalAdjustmentsPath { get; }

    string StrayHairRemovalPath { get; }

    IFileInfo LocalAdjustmentsFileNode { get; }

    IFileInfo StrayHairRemovalFileNode { get; }

    bool HasTrashedFlag { get; }

    string PathToImageDirectory { get; }

    string ProxyPath { get; }

    string DenoisePath { get; }

    string LocalProxyPath { get; }
    string CloudProxyPath { get; }

    bool ProxyExists { get; }

    /// <summary>
    /// Both opt-in flags default to false.
    /// </summary>
    ImgCore.IC_Result IsProxyValid(bool argThrowIfInvalid = false, bool argAutoUpdate = false);
    ImgCore.IC_Result IsDenoiseValid();

    bool DenoiseIsSupported();

    IFileInfo ProxyFileNode { get; }

    IFileInfo FocusMaskNode { get; }
    IFileInfo DenoiseFileNode { get; }

    IFileInfo SettingsFileNode { get; }

    IFileInfo SidecarXMPNode { get; }

    IFileInfo ImageFileNode { get; }
    /// <summary>
    /// Loading is exposed as three separate flags (full, any and partial) rather than one state
    /// value.
    /// </summary>
    bool SettingsFullyLoaded { get; }
    bool SettingsLoaded { get; }
    bool SettingsPartiallyLoaded { get; }
    /// <summary>
    /// This property is setter-only, so callers can switch file state change events off or on but
    /// cannot read the current setting.
    /// </summary>
    bool SuppressFileStateChangedEvents { set; }

    string SettingsPath { get; }

    ImageSettings Settings { get; }

    void AlignVariantsWithSettings(ImageSettings argSettings);

    bool IsCorrupt { get; }

    /// <summary>
    /// Unlike IsCorrupt, this state is settable.
    /// </summary>
    ImageCorruptState CorruptState { get; set; }

    bool IsProcessedFile { get; }

    bool IsICProcessable { get; }

    bool IsICEditable { get; }

    bool IsImportPending { get; }

    bool IsProxyFileDownloaded { get; }

    bool IsPreliminary { get; set; }

    bool CanEIP { get; }

    /// <summary>
    /// Nullable, so an image may carry no capture date.
    /// </summary>
    DateTime? DateTaken { get; set; }

    string WhiteBalance { get; }

    string ExposureMode { get; }

    string ExposureProg { get; }

    string FlashMode { get; }

    string MeteringMode { get; }

    string DriveMode { get; }

    string FlashCompensation { get; }

    string ExposureCompensation { get; }

    string SidecarXMPFilePath { get; }

    string SourceFilename { get; set; }

    /// <summary>
    /// All three assisted review results are nullable, so an image may hold no value for them.
    /// </summary>
    McAssistedReviewEyesState? AssistedReviewEyesState { get; set; }

    McAssistedReviewEyesFocus? AssistedReviewEyesFocus { get; set; }

    McAssistedReviewExposure? AssistedReviewExposure { get; set; }

    bool FacesCalculated { get; set; }

    IReadOnlyList<McFace> Faces { get; set; }

    string MultiShotSequenceId { get; }
    bool IsPartOfSequence { get; }
    McMultiShotType MultiShotType { get; }

    string MultiShotTypeS { get; }

    int MultiShotCount { get; }

    int MultiShotTotal { get; }

    long FileSize { get; }

    string CameraModel { get; }

    /// <summary>
    /// Aperture, focal length, shutter speed, ISO and both compensations each appear as a string
    /// member and as a numeric member.
    /// </summary>
    string Aperture { get; }

    float ApertureF { get; }

    string FocalLength { get; }

    float FocalLengthF { get; }

    string ShutterSpeed { get; }

    string ISO { get; }

    int ISORaw { get; }

    float ExposureCompensationF { get; }

    float FlashCompensationF { get; }

    float ShutterSpeedF { get; }

    Size ImageDimensions { get; }

    SizeF PixelSize { get; }

    bool IsLensCastCalibrationPossible { get; }

    bool CanApplyChromaticAberration { get; }

    bool CanAnalyzeChromaticAberration { get; }

    string BitmapHash { get; }

    /// <summary>
    /// Full hash of the raw image file for this image.
    /// </summary>
    string RawImageFullHash { get; set; }

    /// <summary>
    /// A quick hash of the raw image file for this image.
    /// </summary>
    string RawImageQuickHash { get; set; }

    /// <summary>
    /// The date/time stamp of when the hashes were generated
    /// </summary>
    DateTime? HashGenerationDate { get; set; }

    /// <summary>
    /// LCC and ICC profiles follow the same member pattern: all IDs, IDs serialized in variants,
    /// IDs to persist, data lookup by ID and unload by ID.
    /// </summary>
    McSideCarID[] AllLCCIds { get; }

    IEnumerable<McSideCarID> GetVariantsSerializedLCCIds();

    IEnumerable<McSideCarID> GetVariantsLCCToPersist();

    McLCCProfile GetLCCData(McSideCarID argLccIDToWrite);

    void UnloadLCCFromMemory(McSideCarID idToUnload);

    GPSCoordinates GPSCoordinates { get; }

    McSideCarID[] AllICCIds { get; }
    IEnumerable<McSideCarID> GetVariantsSerializedICCIds();

    IEnumerable<McSideCarID> GetVariantsICCToPersist();

    McICCProfile GetICCData(McSideCarID argIccIDToWrite);

    void UnloadICCFromMemory(McSideCarID idToUnload);
    /// <summary>
    /// Only the ICC side exposes local file paths here.
    /// </summary>
    IEnumerable<string> LocalICCPaths { get; }
    Size ProxyDimensions { get; }

    IFileLocationInfo FileLocationInfo { get; }

    /// <summary>
    /// Takes all eight file nodes in one call, matching the eight ...Node properties above, with
    /// the image file first.
    /// </summary>
    void SubstituteInnerFiles(IFileInfo argImageFile,
                              IFileInfo argSettingsFile,
                              IFileInfo argProxyFile,
                              IFileInfo argDenoiseFile,
                              IFileInfo argFocusMaskFile,
                              IFileInfo argXmpFile,
                              IFileInfo argLocalAdjustmentsFile,
                              IFileInfo argStrayHairRemovalFile);

    /// <summary>
    /// Only the engine is required; the defaults callback, lens-correction switch and crop aspect
    /// ratios are optional.
    /// </summary>
    ICoreVariant CreateCoreVariant(CoProcessingEngine argEngine, Action<ICoreVariant, IPropertySet> argOverrideVariantDefaults = null, bool argDisableDefaultLensCorrection = false, Dictionary<string, float> argCropAspectRatios = null);

    /// <summary>
    /// Unlike CreateCoreVariant, every flag here is explicit, and it also accepts an undo manager
    /// and a parent image, both defaulting to null.
    /// </summary>
    ICoreVariant CreateCoreVariantWithoutAdding(CoProcessingEngine argEngine, bool argDisableDefaultLensCorrection, bool argApplyEmbeddedStyle, bool argSetVariantDefaults, IUndoManager argNewVariantUndoManager = null, ICoreImage argParentImage = null);

    /// <summary>
    /// The bool result and two out values carry the defaults layer and embedded style, and
    /// argEngine is passed by ref, so the caller's engine variable may change.
    /// </summary>
    bool TryGetVariantDefaults(ref CoProcessingEngine argEngine, bool argDisableDefaultLensCorrection, Dictionary<string, float> argCropAspectRatios, out McVariantLayerWrapper argDefaultsLayer, out Style argStyleEmbeddedInRawFile);

    bool ApplyDefaultsAndEmbeddedStyles(ICoreVariant argVariant);

    bool IsAutoAdjustable(ImgCore.IC_AutoFeature argFeature);
    bool IsAutoAdjustable(ImgCore.IC_AutoFeature argFeature, bool argQuickCheck);

    IList<WhiteBalancePreset> GetWhiteBalancePresets();

    bool ReloadMetadata(Dictionary<string, float> argCropAspectRatios, bool argWithoutEvents = false);
    /// <summary>
    /// This overload adds a force flag, a set of target variants and an out list of conflicted
    /// items as key-to-string-list pairs; both overloads default argWithoutEvents to false.
    /// </summary>
    bool ReloadMetadata(bool argBForceReload, IEnumerable<ICoreVariant> argTargetVariants, out List<KeyValuePair<string, List<string>>> argConflictedItems, Dictionary<string, float> argCropAspectRatios, bool argWithoutEvents = false);
    /// <summary>
    /// Redeclares object.ToString, which every implementation already inherits.
    /// </summary>
    string ToString();

    bool RefreshImage();
    SourceSettings GetSetAsSourceSettings();

    void ResetMetadataAdjustmentsLayer(ICoreVariant argVariant, List<string> argSkipProperties);

    string GetMetaDataValueString(string argKey);

    T GetMetaDataValueTyped<T>(string argKey);

    /// <summary>
    /// When it returns true, argVal is annotated as non-null.
    /// </summary>
    bool TryGetMetaDataValueTyped<T>(string argKey, [NotNullWhen(true)] out T argVal);

    List<Image.LCCInformation> GetLccs();

    ImgCore.IC_Result IC_UpgradeLCC(ImgCore.SafeLCCSideCarHandle argLCCRef, string argLCCFileName);

    bool IsCompatibleLCC(ImgCore.SafeLCCSideCarHandle argLCCRef);

    void LoadSettings();

    void OverrideSettings(ImageSettings argNewSettings);

    IVariantPropertyRangesSource GetVariantPropertyRangesSource(CoProcessingEngine argEngine);

    Guid UUID { get; }

    string SafeReadSideCarXMP();

    string DisplayNameWithExtension { get; }

    bool TempImageForTask { get; set; }
}
