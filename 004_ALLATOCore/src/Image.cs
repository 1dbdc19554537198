/*
 * Wraps one image file as the image engine opens it, and the files and settings that go with it.
 * The engine image is opened on first use. Its common info block and metadata block are read
 * lazily and cached until ReloadMetadata or RefreshImage clears them. Each side car path is
 * resolved in this order: a substituted file node, then the side car path provider, then the image
 * path with the side car's extension. Settings come once from the loader, and the variant list is
 * kept in step with the settings' variant list. Each listed variant reports its value changes
 * back, and those changes mark the settings dirty.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ALLATO.Common.ImageCore;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.Interfaces;
using ALLATO.Core.Ranges;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace ALLATO.Core
{
    /// <summary>
    /// The core image: one image file as the image engine opens it, what the engine reads of it
    /// (format, size, camera values, metadata), the files that travel with it (settings, proxy,
    /// masks, XMP), its settings as the loader gives them and its variants made from those settings.
    /// </summary>
    public class Image : Disposable, ICoreImage
    {
        /// <summary>
        /// An LCC side car that a variant of the image uses.
        /// </summary>
        public sealed class LCCInformation
        {
            /// <summary>
            /// Pairs a side car id with the name shown for it; GetLccs fills the name from the
            /// profile's display name, else from the id's file name.
            /// </summary>
            public LCCInformation(McSideCarID argId, string argDisplayName)
            {
                Id = argId;
                DisplayName = argDisplayName;
            }

            public McSideCarID Id { get; }

            public string DisplayName { get; }
        }

        /// <summary>
        /// The variants in display order, kept in the same order as m_settings.Variants by
        /// AlignVariantsWithSettings, CreateCoreVariant, RemoveVariant and MoveVariant. Each entry
        /// is subscribed to OnVariantValueChanged for as long as it is in the list.
        /// </summary>
        private readonly ThreadSafeObservableCollection<ICoreVariant> m_variants = new ThreadSafeObservableCollection<ICoreVariant>();
        /// <summary>
        /// Called by LoadSettings only while m_settings is still null; a null loader or a null
        /// result falls back to empty settings.
        /// </summary>
        private readonly ImageSettingsLoaderCallback m_settingsLoader;
        /// <summary>
        /// When set, its answer for a side car type wins over the path made by changing the image's
        /// extension; a null answer falls back to that path.
        /// </summary>
        private readonly Func<PrivateSideCarType, string> m_sideCarPathProvider;
        /// <summary>
        /// The path given at construction; SubstituteInnerFiles replaces it when given an image
        /// node, and FullpathFilename prefers m_imageFile's path anyway.
        /// </summary>
        private string m_fullpathFilename;
        /// <summary>
        /// Set by EngineImage on first use and cleared by RefreshImage; null when the engine could
        /// not open the file.
        /// </summary>
        private ImageCoreImage m_handle;
        /// <summary>
        /// Records that opening was tried, so a file the engine rejects is not tried again on each
        /// access until RefreshImage clears the flag.
        /// </summary>
        private bool m_handleOpened;
        /// <summary>
        /// Cache of the engine's common info block, built on first read and set back to null by
        /// ReloadMetadata and RefreshImage.
        /// </summary>
        private Dictionary<string, string> m_infoBlock;
        /// <summary>
        /// Cache of the file's metadata block, with the same lifetime as m_infoBlock.
        /// </summary>
        private PropertySet m_metadata;
        private ImageSettings m_settings;
        /// <summary>
        /// Substituted file nodes: each non-null one overrides the path its matching property would
        /// otherwise derive.
        /// </summary>
        private IFileInfo m_imageFile;
        private IFileInfo m_settingsFile;
        private IFileInfo m_proxyFile;
        private IFileInfo m_denoiseFile;
        private IFileInfo m_focusMaskFile;
        private IFileInfo m_xmpFile;
        private IFileInfo m_localAdjustmentsFile;
        private IFileInfo m_strayHairRemovalFile;
        private bool m_isPreliminary;

        /// <summary>
        /// The image of the file argFullpathFilename. argSettingsLoader gives its settings when they
        /// are first needed; argSideCarPathProvider the paths of its private side cars (the files
        /// beside the image when null); argFileLocationInfo where its settings and shared side cars live.
        /// </summary>
        public Image(string argFullpathFilename, ImageSettingsLoaderCallback argSettingsLoader, IUndoManager argUndoManager,
                     IFileLocationInfo argFileLocationInfo = null, Func<PrivateSideCarType, string> argSideCarPathProvider = null, Guid argUuid = default)
        {
            m_fullpathFilename = argFullpathFilename;
            m_settingsLoader = argSettingsLoader;
            UndoManager = argUndoManager;
            FileLocationInfo = argFileLocationInfo;
            m_sideCarPathProvider = argSideCarPathProvider;
            // Guid.Empty, the default, means no identity was given, so a fresh one is made; any
            // other value is kept as the image's UUID.
            UUID = argUuid == Guid.Empty ? Guid.NewGuid() : argUuid;
        }

        /// <summary>
        /// An image for a task alone (reading a file's settings or dates, copying its side cars):
        /// its settings are read from its settings file when there is one, and nothing it does is
        /// undone. argFileInfoCreationFunction gives the file nodes of the image and its side cars.
        /// </summary>
        public static Image CreateTemporary(string argFullpathFilename, Func<string, IFileInfo> argFileInfoCreationFunction, uint argFileClassification = 0,
                                            string argVersionInfo = null, bool argCheckForRawAndJpg = true, IUndoManager undoManager = null,
                                            string argCustomSettingsRootDir = null, string argAuthorInfo = null, IFileLocationInfo argFileLocationInfo = null)
        {
            // With no path there is no image, so callers get null rather than an image that cannot
            // resolve a file.
            if (string.IsNullOrEmpty(argFullpathFilename))
            {
                return null;
            }

            // A custom root places the settings file under it; without one settingsPath stays null
            // and SettingsPath later falls back to FileLocationInfo or the default local location.
            string settingsPath = argCustomSettingsRootDir == null
                ? null
                : SessionFileLocationsProvider.GetLocalSettingsFilePath(argFullpathFilename, false, SessionFileLocationsProvider.NewestSettingsLocationVersion, argCustomSettingsRootDir);
            // TempImageForTask makes IsTemporaryImage true; settings come from ImagePersistency's
            // default loader.
            var image = new Image(argFullpathFilename, ImagePersistency.DefaultImageSettingsLoaderCallback, undoManager, argFileLocationInfo) { TempImageForTask = true };
            // The node factory is optional: with no factory, or no nodes made, nothing is
            // substituted and the image works from plain paths.
            var imageFile = argFileInfoCreationFunction?.Invoke(argFullpathFilename);
            var settingsFile = settingsPath == null ? null : argFileInfoCreationFunction?.Invoke(settingsPath);
            if (imageFile != null || settingsFile != null)
            {
                // Only the image and settings nodes are given; the other side cars stay null, so
                // their paths come from the provider or from the image path.
                image.SubstituteInnerFiles(imageFile, settingsFile, null, null, null, null, null, null);
            }

            return image;
        }

        /// <summary>
        /// The variant values an XMP packet holds: rating, keywords, title and caption, creator,
        /// copyright, headline and the IPTC location fields, under the variant's property names.
        /// argDefaults (when given) are set first.
        /// </summary>
        public static PropertySet GetDefaultLayerFromXmp(string argXmp, IReadOnlyPropertySet argDefaults)
        {
            // Defaults go in first so values found in the packet overwrite them; blank XMP returns
            // the defaults alone.
            var set = argDefaults == null ? new PropertySet() : PropertySet.CombineValues(argDefaults, null);
            if (string.IsNullOrWhiteSpace(argXmp))
            {
                return set;
            }

            // The XMP basic, Dublin Core, Photoshop and IPTC Core namespaces; the reader looks up
            // properties by namespace and name.
            const string xmp = "http://ns.adobe.com/xap/1.0/";
            const string dc = "http://purl.org/dc/elements/1.1/";
            const string photoshop = "http://ns.adobe.com/photoshop/1.0/";
            const string iptcCore = "http://iptc.org/std/Iptc4xmpCore/1.0/xmlns/";
            var reader = new SimpleXMPReader(argXmp);
            // The rating is taken only when it parses as an invariant integer: "3" gives 3, while
            // "3.5" or text leaves any default rating as it was.
            if (reader.TryGetSimpleProperty(xmp, "Rating", out string rating) && int.TryParse(rating, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ratingValue))
            {
                set.SetValue(nameof(ICoreVariant.Rating), ratingValue);
            }

            if (reader.TryGetListProperty(dc, "subject", out IEnumerable<string> keywords))
            {
                // Keywords are stored as a read-only list that keeps all entries of the subject
                // list in their order.
                set.SetValue(nameof(ICoreVariant.Keywords), (IReadOnlyList<string>)keywords.ToList().AsReadOnly());
            }

            // Sets a single-valued property only when it is present and not empty, so an empty
            // element does not blank a default.
            void Simple(string argNamespace, string argName, string argProperty)
            {
                if (reader.TryGetSimpleProperty(argNamespace, argName, out string value) && !string.IsNullOrEmpty(value))
                {
                    set.SetValue(argProperty, value);
                }
            }

            // For list-valued properties, such as the language alternatives of a title, only the
            // first entry is taken, and only when it is non-empty.
            void First(string argNamespace, string argName, string argProperty)
            {
                if (reader.TryGetListProperty(argNamespace, argName, out IEnumerable<string> values) && values.FirstOrDefault() is { Length: > 0 } value)
                {
                    set.SetValue(argProperty, value);
                }
            }

            // Some targets are named by VariantPropertyStrings constants and others by nameof on
            // ICoreVariant; both are keys in the same set.
            First(dc, "description", VariantPropertyStrings.IptcContentDescriptionProperty);
            First(dc, "creator", VariantPropertyStrings.IptcContactCreatorProperty);
            First(dc, "rights", VariantPropertyStrings.IptcStatusCopyRightNoticeProperty);
            First(dc, "title", nameof(ICoreVariant.IptcStatusTitle));
            Simple(photoshop, "Headline", VariantPropertyStrings.IptcContentHeadlineProperty);
            Simple(photoshop, "City", VariantPropertyStrings.IptcImageCityProperty);
            Simple(photoshop, "State", VariantPropertyStrings.IptcImageStateProperty);
            Simple(photoshop, "Country", nameof(ICoreVariant.IptcImageCountry));
            Simple(iptcCore, "Location", nameof(ICoreVariant.IptcImageLocation));
            Simple(iptcCore, "CountryCode", nameof(ICoreVariant.IptcImageCountryCode));
            return set;
        }

        /// <summary>
        /// The text form of a metadata value: lists joined by "; ", numbers and dates in the
        /// invariant culture.
        /// </summary>
        public static string ConvertToStringRep(object argValue)
        {
            // Order matters here: string is tested before IEnumerable because a string is itself
            // enumerable and would otherwise be split into characters.
            switch (argValue)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case System.Collections.IEnumerable items:
                    // Each element goes through this method again, so nested lists flatten. For
                    // example, new[] { 1.5, 2.0 } gives "1.5; 2" in any culture, and a null
                    // element gives an empty entry between separators.
                    return string.Join("; ", items.Cast<object>().Select(ConvertToStringRep));
                case IFormattable formattable:
                    // Numbers and dates use the invariant culture, so 1.5 stays "1.5" and not
                    // "1,5".
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return argValue.ToString();
            }
        }

        /// <summary>
        /// Takes the size and pixel size the engine reads from the file into the settings where
        /// they do not hold them yet.
        /// </summary>
        public void UpdateImageDimensionsAndPixelSizeWithInfoFromRawFileIfNeeded()
        {
            // Without loaded settings there is nowhere to store the values.
            if (m_settings == null)
            {
                return;
            }

            // Only empty entries are filled, so sizes already in the settings are kept. Reading
            // ImageDimensions may open the engine image, and a file the engine cannot open yields
            // 0 by 0, which stays empty.
            if (m_settings.ImageDimensions.IsEmpty)
            {
                m_settings.ImageDimensions = ImageDimensions;
            }

            if (m_settings.PixelSize.IsEmpty)
            {
                m_settings.PixelSize = PixelSize;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;

        public IUndoManager UndoManager { get; set; }

        public Guid UUID { get; }

        public IFileLocationInfo FileLocationInfo { get; }

        public override string ToString() => FullpathFilename;

        /// <summary>
        /// Raises both events; only PropertyChangedOldNewVal gets the old and new values, which
        /// default to null.
        /// </summary>
        protected void OnPropertyChanged(string argPropertyName, object argOldValue = null, object argNewValue = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(argPropertyName));
            PropertyChangedOldNewVal?.Invoke(this, argPropertyName, argOldValue, argNewValue);
        }

        protected override void ReleaseManagedResources()
        {
            // ToArray snapshots the list so the loop does not run over the live collection while
            // variants are disposed.
            foreach (var variant in m_variants.ToArray())
            {
                variant.Dispose();
            }

            // The handle is nulled after disposal, and m_handleOpened stays true, so EngineImage
            // does not open the file again afterwards.
            m_handle?.Handle?.Dispose();
            m_handle = null;
            base.ReleaseManagedResources();
        }

        #region File and its side cars

        /// <summary>
        /// A substituted image node wins over the stored path; all the name, directory and
        /// existence properties below derive from this value.
        /// </summary>
        public string FullpathFilename => m_imageFile?.FileSystemPath ?? m_fullpathFilename;

        public string FileName => Path.GetFileName(FullpathFilename);

        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FullpathFilename);

        public string FileNameExtension => Path.GetExtension(FullpathFilename);

        public string DisplayName => FileNameWithoutExtension;

        public string DisplayNameWithExtension => FileName;

        public string PathToImageDirectory => Path.GetDirectoryName(FullpathFilename);

        public bool IsFileAvailable => File.Exists(FullpathFilename);

        /// <summary>
        /// Reads the disk on each call and gives 0 when the file is not there.
        /// </summary>
        public long FileSize => IsFileAvailable ? new FileInfo(FullpathFilename).Length : 0;

        /// <summary>
        /// Resolution order: substituted node, then the provider, then the image path with
        /// argExtension. For example, with no substitute and no provider, photo.raw and ".cop" give
        /// photo.cop in the same directory.
        /// </summary>
        private string SideCarPath(PrivateSideCarType argType, IFileInfo argSubstitute, string argExtension)
        {
            if (argSubstitute != null)
            {
                return argSubstitute.FileSystemPath;
            }

            return m_sideCarPathProvider?.Invoke(argType) ?? Path.ChangeExtension(FullpathFilename, argExtension);
        }

        /// <summary>
        /// Resolution order: substituted settings node, then the path FileLocationInfo gives, then
        /// the default local location, which also depends on whether the image is a package (.eip)
        /// file.
        /// </summary>
        public string SettingsPath => m_settingsFile?.FileSystemPath ?? FileLocationInfo?.SettingsFile
            ?? SessionFileLocationsProvider.GetLocalSettingsFilePath(FullpathFilename, IsPackageFile, SessionFileLocationsProvider.NewestSettingsLocationVersion, null);

        public string ProxyPath => SideCarPath(PrivateSideCarType.ProxyFile, m_proxyFile, ".cop");

        /// <summary>
        /// Local and cloud paths name the same file as ProxyPath.
        /// </summary>
        public string LocalProxyPath => ProxyPath;

        public string CloudProxyPath => ProxyPath;

        public string FocusMaskPath => SideCarPath(PrivateSideCarType.FocusMaskFile, m_focusMaskFile, ".cof");

        public string LocalFocusMaskPath => FocusMaskPath;

        public string CloudFocusMaskPath => FocusMaskPath;

        public string DenoisePath => SideCarPath(PrivateSideCarType.DenoiseFile, m_denoiseFile, ".cod");

        public string LocalAdjustmentsPath => SideCarPath(PrivateSideCarType.LocalAdjustmentsFile, m_localAdjustmentsFile, ".comask");

        public string StrayHairRemovalPath => SideCarPath(PrivateSideCarType.StrayHairRemovalFile, m_strayHairRemovalFile, ".cohair");

        public string SidecarXMPFilePath => SideCarPath(PrivateSideCarType.XMPFile, m_xmpFile, ".xmp");

        /// <summary>
        /// Null for an empty path or when no FileInfoProvider is registered; when nothing is
        /// substituted, a new node is made on each call of the properties below.
        /// </summary>
        private static IFileInfo FileNode(string argPath) => string.IsNullOrEmpty(argPath) ? null : FileSystemProvider.FileInfoProvider?.GetFileInfo(argPath);

        public IFileInfo ImageFileNode => m_imageFile ?? FileNode(FullpathFilename);

        public IFileInfo SettingsFileNode => m_settingsFile ?? FileNode(SettingsPath);

        public IFileInfo ProxyFileNode => m_proxyFile ?? FileNode(ProxyPath);

        public IFileInfo FocusMaskNode => m_focusMaskFile ?? FileNode(FocusMaskPath);

        public IFileInfo DenoiseFileNode => m_denoiseFile ?? FileNode(DenoisePath);

        public IFileInfo SidecarXMPNode => m_xmpFile ?? FileNode(SidecarXMPFilePath);

        public IFileInfo LocalAdjustmentsFileNode => m_localAdjustmentsFile ?? FileNode(LocalAdjustmentsPath);

        public IFileInfo StrayHairRemovalFileNode => m_strayHairRemovalFile ?? FileNode(StrayHairRemovalPath);

        /// <summary>
        /// Replaces all eight nodes at once, and a null argument clears that substitute so the
        /// derived path is used again. Only a non-null image node changes m_fullpathFilename, but
        /// FullpathFilename is announced as changed in every case.
        /// </summary>
        public void SubstituteInnerFiles(IFileInfo argImageFile, IFileInfo argSettingsFile, IFileInfo argProxyFile, IFileInfo argDenoiseFile, IFileInfo argFocusMaskFile,
                                         IFileInfo argXmpFile, IFileInfo argLocalAdjustmentsFile, IFileInfo argStrayHairRemovalFile)
        {
            m_imageFile = argImageFile;
            m_settingsFile = argSettingsFile;
            m_proxyFile = argProxyFile;
            m_denoiseFile = argDenoiseFile;
            m_focusMaskFile = argFocusMaskFile;
            m_xmpFile = argXmpFile;
            m_localAdjustmentsFile = argLocalAdjustmentsFile;
            m_strayHairRemovalFile = argStrayHairRemovalFile;
            if (argImageFile != null)
            {
                m_fullpathFilename = argImageFile.FileSystemPath;
            }

            OnPropertyChanged(nameof(FullpathFilename));
        }

        public bool ProxyExists => File.Exists(ProxyPath);

        public bool IsProxyFileDownloaded => ProxyExists;

        public bool IsSettingsFileWritable
        {
            get
            {
                string directory = Path.GetDirectoryName(SettingsPath);
                // True when the directory exists and the file is either absent, so it could be
                // created, or not read-only; a path with no directory part gives false.
                return !string.IsNullOrEmpty(directory) && Directory.Exists(directory)
                       && (!File.Exists(SettingsPath) || !new FileInfo(SettingsPath).IsReadOnly);
            }
        }

        /// <summary>
        /// resOK when the proxy file is there; argThrowIfInvalid throws instead of answering
        /// resProxyNotFound. Proxies are the engine's to make, so argAutoUpdate makes none here.
        /// </summary>
        public IC_Result IsProxyValid(bool argThrowIfInvalid = false, bool argAutoUpdate = false)
        {
            if (ProxyExists)
            {
                return IC_Result.resOK;
            }

            // A missing proxy either throws with the expected path or is answered with
            // resProxyNotFound; nothing here creates a proxy.
            if (argThrowIfInvalid)
            {
                throw new FileNotFoundException("The proxy of the image is missing.", ProxyPath);
            }

            return IC_Result.resProxyNotFound;
        }

        /// <summary>
        /// When the denoise file is absent, the answer is resFileOpenError rather than a not-found
        /// code.
        /// </summary>
        public IC_Result IsDenoiseValid() => File.Exists(DenoisePath) ? IC_Result.resOK : IC_Result.resFileOpenError;

        /// <summary>
        /// Only raw files qualify, so this is false when the engine cannot open the file, since
        /// IsRawFile needs an engine image.
        /// </summary>
        public bool DenoiseIsSupported() => IsRawFile;

        public string SafeReadSideCarXMP()
        {
            // A read failure from I/O or permissions gives an empty string, the same as a missing
            // file, so callers cannot tell the two apart.
            try
            {
                return File.Exists(SidecarXMPFilePath) ? File.ReadAllText(SidecarXMPFilePath) : string.Empty;
            }
            catch (IOException)
            {
                return string.Empty;
            }
            catch (UnauthorizedAccessException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each ICC id of the variants maps to the path FileLocationInfo gives for its file name;
        /// without FileLocationInfo every entry is null and the result is empty.
        /// </summary>
        public IEnumerable<string> LocalICCPaths => AllICCIds.Select(id => FileLocationInfo?.IccFile(id.FileName)).Where(p => p != null).ToArray();

        #endregion

        #region What the engine reads of the file

        /// <summary>
        /// The engine's image of the file, opened on first use; null when the engine cannot open it.
        /// </summary>
        public IImageCoreImage Handle => EngineImage;

        /// <summary>
        /// Opens the file at most once per RefreshImage, because m_handleOpened is set before
        /// Create. While the file is missing nothing is tried and the flag stays false, so a later
        /// access opens it once it exists. The proxy path is passed only when the proxy is on disk.
        /// </summary>
        private ImageCoreImage EngineImage
        {
            get
            {
                if (!m_handleOpened && IsFileAvailable)
                {
                    m_handleOpened = true;
                    m_handle = ImageCoreImage.Create(FullpathFilename, ProxyExists ? ProxyPath : null);
                    if (m_handle == null)
                    {
                        // A failed open marks the image corrupt, which turns off IsICProcessable,
                        // IsICEditable and everything built on them.
                        CorruptState = ImageCorruptState.UnsupportedImageFileFormat;
                    }
                }

                return m_handle;
            }
        }

        /// <summary>
        /// Built on first access from the engine's common block; with no engine image the
        /// dictionary is empty and stays cached as empty until a reload.
        /// </summary>
        private Dictionary<string, string> InfoBlock
        {
            get
            {
                if (m_infoBlock == null)
                {
                    var entries = EngineImage?.ReadInfoBlock(IC_InfoBlockType.infbCommon, ProcessingEngine.BriviVel10) ?? Enumerable.Empty<ImageCoreImage.InfoBlockEntry>();
                    m_infoBlock = new Dictionary<string, string>();
                    foreach (var entry in entries)
                    {
                        // A repeated block name keeps the last value read.
                        m_infoBlock[entry.BlockName] = entry.BlockValue;
                    }
                }

                return m_infoBlock;
            }
        }

        /// <summary>
        /// A name not in the block gives an empty string, and the numeric helpers turn that, or any
        /// unparsable text, into 0.
        /// </summary>
        private string Info(string argName) => InfoBlock.TryGetValue(argName, out string value) ? value : string.Empty;

        /// <summary>
        /// Parsing is invariant: "0.0064" reads as 0.0064 in every culture, while "0,0064" fails
        /// and gives 0.
        /// </summary>
        private float InfoF(string argName) => float.TryParse(Info(argName), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;

        private int InfoI(string argName) => int.TryParse(Info(argName), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;

        /// <summary>
        /// The metadata block of the file: each entry under its name.
        /// </summary>
        public IReadOnlyPropertySet ImageMetadata
        {
            get
            {
                if (m_metadata == null)
                {
                    var metadata = new PropertySet();
                    foreach (var entry in EngineImage?.ReadInfoBlock(IC_InfoBlockType.infbMetaData, ProcessingEngine.BriviVel10) ?? Enumerable.Empty<ImageCoreImage.InfoBlockEntry>())
                    {
                        // A repeated name overwrites the earlier entry, so the last value read
                        // wins.
                        metadata.SetValue(entry.BlockName, entry.BlockValue);
                    }

                    m_metadata = metadata;
                }

                return m_metadata;
            }
        }

        public string GetMetaDataValueString(string argKey)
        {
            // Falls back to the common info block when neither the model values nor the metadata
            // block hold the key; the result is then empty rather than null if no source has it.
            return TryGetMetaDataValueTyped(argKey, out string value) ? value : Info(argKey);
        }

        /// <summary>
        /// A miss gives default(T), which is 0 for numbers, so callers cannot tell a missing value
        /// from a stored zero.
        /// </summary>
        public T GetMetaDataValueTyped<T>(string argKey)
        {
            return TryGetMetaDataValueTyped(argKey, out T value) ? value : default;
        }

        /// <summary>
        /// The value the model engine's image values hold under argKey, else the one in the
        /// metadata block of the file.
        /// </summary>
        public bool TryGetMetaDataValueTyped<T>(string argKey, out T argVal)
        {
            // The model engine's values are asked first when the settings hold one; an
            // InvalidCastException there is swallowed and the lookup goes on to the file's
            // metadata.
            var mcImage = m_settings?.McImage;
            if (mcImage != null)
            {
                try
                {
                    if (ValueFromModelCoreProvider.GetValueFromModelCore(mcImage, null, argKey, out argVal))
                    {
                        // A value found but null counts as not found and returns false at once,
                        // without trying the metadata block.
                        return argVal != null;
                    }
                }
                catch (InvalidCastException)
                {
                }
            }

            if (ImageMetadata.TryGetValue(argKey, out argVal))
            {
                return argVal != null;
            }

            // Last try: a string stored under the key is converted to T in the invariant culture.
            // For example, "5.6" read as float gives 5.6f, and "n/a" throws FormatException and
            // ends in false.
            object raw = ImageMetadata.GetValueUntyped(argKey);
            if (raw is string text && !string.IsNullOrEmpty(text))
            {
                try
                {
                    argVal = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                    return argVal != null;
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }

            // Resets argVal, which the earlier tries may have set.
            argVal = default;
            return false;
        }

        /// <summary>
        /// Reads the metadata of the file again; the variants' values are kept.
        /// </summary>
        public bool ReloadMetadata(Dictionary<string, float> argCropAspectRatios, bool argWithoutEvents = false)
        {
            // Forces the reload over all current variants and drops the conflict list.
            return ReloadMetadata(true, m_variants, out _, argCropAspectRatios, argWithoutEvents);
        }

        public bool ReloadMetadata(bool argBForceReload, IEnumerable<ICoreVariant> argTargetVariants, out List<KeyValuePair<string, List<string>>> argConflictedItems,
                                   Dictionary<string, float> argCropAspectRatios, bool argWithoutEvents = false)
        {
            argConflictedItems = new List<KeyValuePair<string, List<string>>>();
            // Without force, a block already read is kept, and false tells the caller that nothing
            // was cleared.
            if (!argBForceReload && m_metadata != null)
            {
                return false;
            }

            // Only the caches are cleared, and the blocks are read again from the engine on next
            // access. The specially named property change lets listeners refresh the document's
            // metadata, unless argWithoutEvents suppresses it.
            m_metadata = null;
            m_infoBlock = null;
            if (!argWithoutEvents)
            {
                OnPropertyChanged(PropertiesICoreImage.FakePropertyTriggeringDocumentMetadataReload);
            }

            return true;
        }

        public bool RefreshImage()
        {
            // Closes the engine image and clears the opened flag and both caches, then opens the
            // file again at once; the result is false when the file is missing or the engine
            // rejects it.
            m_handle?.Handle?.Dispose();
            m_handle = null;
            m_handleOpened = false;
            m_infoBlock = null;
            m_metadata = null;
            return EngineImage != null;
        }

        public string Format => Info("IB_S_EXP_FORMAT");

        /// <summary>
        /// Width and height come from the info block and are 0 when absent or unparsable, which
        /// makes the Size empty.
        /// </summary>
        public Size ImageDimensions => new Size(InfoI("IB_I_WIDTH"), InfoI("IB_I_HEIGHT"));

        public SizeF PixelSize => new SizeF(InfoF("IB_F_PIXELSIZE_X"), InfoF("IB_F_PIXELSIZE_Y"));

        /// <summary>
        /// Empty unless both a proxy file and an engine image exist.
        /// </summary>
        public Size ProxyDimensions => ProxyExists && EngineImage != null ? EngineImage.GetProxyDimensions(ProxyPath) : Size.Empty;

        /// <summary>
        /// True by the engine's format name or by the extension alone, so a .jpg the engine cannot
        /// open still counts as JPEG.
        /// </summary>
        public bool IsJPEG => string.Equals(Format, "JPEG", StringComparison.OrdinalIgnoreCase) || FileNameExtension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) || FileNameExtension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase);

        public bool IsProcessedTIFF => IsProcessedFile && string.Equals(Format, "TIFF", StringComparison.OrdinalIgnoreCase);

        public bool IsProcessedPNG => IsProcessedFile && string.Equals(Format, "PNG", StringComparison.OrdinalIgnoreCase);

        public bool IsProcessedFile => EngineImage?.IsProcessedFile == true;

        public bool IsMovie => EngineImage?.IsMovie == true;

        public bool IsDSLR => EngineImage?.IsDSLRImage == true;

        /// <summary>
        /// Raw is decided by elimination: an openable file that is not processed, not JPEG and not
        /// a movie. For example, a TIFF the engine marks as processed is not raw.
        /// </summary>
        public bool IsRawFile => EngineImage != null && !IsProcessedFile && !IsJPEG && !IsMovie;

        public bool IsPackageFile => FileNameExtension.Equals(".eip", StringComparison.OrdinalIgnoreCase);

        public bool IsTemporaryImage => TempImageForTask;

        public bool TempImageForTask { get; set; }

        public bool IsCorrupt => CorruptState != ImageCorruptState.None;

        public ImageCorruptState CorruptState { get; set; }

        public bool IsICProcessable => EngineImage != null && !IsCorrupt;

        public bool IsICEditable => IsICProcessable && !IsMovie;

        public bool IsEditableImageType() => IsICEditable;

        /// <summary>
        /// The filter and quality are not consulted; processability alone decides.
        /// </summary>
        public bool IsProcessableToDisk(FilteredFileTypes argFilter, DeveloperQuality argSourceRequiredQuality = DeveloperQuality.High) => IsICProcessable;

        public bool CanEIP => EngineImage?.CanEIP() == true;

        public bool IsLensCastCalibrationPossible => EngineImage?.CanReceiveLCC == true;

        public bool CanApplyChromaticAberration => EngineImage?.CanApplyChromaticAberration == true;

        public bool CanAnalyzeChromaticAberration => EngineImage?.CanAnalyzeChromaticAberration == true;

        public bool IsCompatibleLCC(SafeLCCSideCarHandle argLCCRef) => EngineImage?.IsCompatibleLCC(argLCCRef) == true;

        public IC_Result IC_UpgradeLCC(SafeLCCSideCarHandle argLCCRef, string argLCCFileName) => IC_Result.resUnsupported;

        public bool IsAutoAdjustable(IC_AutoFeature argFeature) => IsAutoAdjustable(argFeature, false);

        public bool IsAutoAdjustable(IC_AutoFeature argFeature, bool argQuickCheck) => IsICEditable;

        public IC_Result SetAsSource(ImageCoreProcessor argProcessor) => argProcessor.SetSource(GetSetAsSourceSettings());

        /// <summary>
        /// The processor's source is the engine image plus the proxy path when the proxy is on
        /// disk.
        /// </summary>
        public SourceSettings GetSetAsSourceSettings() => new SourceSettings(EngineImage, ProxyExists ? ProxyPath : null);

        public void ConvertRedGreenBlueToTemperatureAndTint(float argRed, float argGreen, float argBlue, out float argTemperature, out float argTint)
        {
            // Outputs are zeroed first so callers get 0 when there is no engine image.
            argTemperature = 0f;
            argTint = 0f;
            EngineImage?.ConvertRedGreenBlueToTemperatureAndTint(argRed, argGreen, argBlue, out argTemperature, out argTint);
        }

        public void ConvertTemperatureAndTintToRedGreenBlue(float argTemperature, float argTint, out float argRed, out float argGreen, out float argBlue)
        {
            // Zeroed first for the same reason as in the conversion above.
            argRed = argGreen = argBlue = 0f;
            EngineImage?.ConvertTemperatureAndTintToRedGreenBlue(argTemperature, argTint, out argRed, out argGreen, out argBlue);
        }

        public IList<WhiteBalancePreset> GetWhiteBalancePresets() => new List<WhiteBalancePreset>();

        /// <summary>
        /// Built once per process on first use, from the static range definitions, and shared by
        /// every image's range reader.
        /// </summary>
        private static readonly Lazy<Dictionary<string, RangeEntryInfo>> s_knownRanges =
            new Lazy<Dictionary<string, RangeEntryInfo>>(() => RangeEntryInfoConverter.ConvertToRangeEntryInfos(RangeDefinitions.ValidVariantPropertyRanges));

        private VariantPropertyRangeReader m_rangeReader;

        /// <summary>
        /// The ranges of the variant values the engine reads from the file for argEngine; null
        /// when the engine cannot open the file.
        /// </summary>
        public IVariantPropertyRangesSource GetVariantPropertyRangesSource(CoProcessingEngine argEngine)
        {
            // The reader is made on the first call and reused for later calls on this image.
            m_rangeReader ??= new VariantPropertyRangeReader(s_knownRanges.Value);
            return m_rangeReader.GetVariantPropertyRangesSource(EngineImage, argEngine);
        }

        #endregion

        #region Camera values

        private DateTime? m_dateTaken;

        /// <summary>
        /// The capture date: as set, else as the file's metadata tells it.
        /// </summary>
        public DateTime? DateTaken
        {
            // A set date wins. Otherwise IB_S_EXP_DATE is looked up on each read, where a stored
            // string can be converted to DateTime. Setting null goes back to the file's date.
            get => m_dateTaken ?? (TryGetMetaDataValueTyped("IB_S_EXP_DATE", out DateTime date) ? date : (DateTime?)null);
            set => m_dateTaken = value;
        }

        public string CameraModel => GetMetaDataValueString("IB_S_CAMERA_MODEL");

        public string WhiteBalance => GetMetaDataValueString("IB_I_EXP_WHITEBALANCE");

        public string ExposureMode => GetMetaDataValueString("IB_I_EXP_EXPOSUREMODE");

        public string ExposureProg => GetMetaDataValueString("IB_I_EXP_EXPOSUREPROG");

        public string FlashMode => GetMetaDataValueString("IB_I_EXP_FLASHMODE");

        public string MeteringMode => GetMetaDataValueString("IB_I_EXP_METERINGMODE");

        public string DriveMode => GetMetaDataValueString("IB_I_EXP_DRIVEMODE");

        public float ApertureF => GetMetaDataValueTyped<float>("IB_F_EXP_APERTURE");

        /// <summary>
        /// An aperture of 5.6 gives "f/5.6" and 8 gives "f/8"; 0 or a missing value gives an empty
        /// string.
        /// </summary>
        public string Aperture => ApertureF > 0 ? "f/" + ApertureF.ToString("0.#", CultureInfo.InvariantCulture) : string.Empty;

        public float FocalLengthF => GetMetaDataValueTyped<float>("IB_F_EXP_FOCALLENGTH");

        /// <summary>
        /// 35 gives "35 mm"; 0 or a missing value gives an empty string.
        /// </summary>
        public string FocalLength => FocalLengthF > 0 ? FocalLengthF.ToString("0.#", CultureInfo.InvariantCulture) + " mm" : string.Empty;

        public float ShutterSpeedF => GetMetaDataValueTyped<float>("IB_F_EXP_SHUTTERSPEED");

        /// <summary>
        /// Speeds of one second or more show as seconds, so 2.5 gives "2.5 s". Shorter ones show as
        /// the rounded reciprocal, so 0.004 gives 1/0.004 = 250 and "1/250 s". Zero or negative
        /// gives an empty string.
        /// </summary>
        public string ShutterSpeed => ShutterSpeedF <= 0 ? string.Empty
            : ShutterSpeedF >= 1 ? ShutterSpeedF.ToString("0.#", CultureInfo.InvariantCulture) + " s"
            : "1/" + Math.Round(1 / ShutterSpeedF).ToString(CultureInfo.InvariantCulture) + " s";

        public int ISORaw => GetMetaDataValueTyped<int>("IB_I_ISO");

        public string ISO => ISORaw > 0 ? "ISO " + ISORaw.ToString(CultureInfo.InvariantCulture) : string.Empty;

        public float ExposureCompensationF => GetMetaDataValueTyped<float>("IB_F_EXP_EXPOSURECOMPENSATION");

        /// <summary>
        /// The three format sections are positive, negative and zero: 0.7 gives "+0.7 EV", -1.33
        /// gives "-1.33 EV", and 0 gives "0 EV", as does a missing value.
        /// </summary>
        public string ExposureCompensation => ExposureCompensationF.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture) + " EV";

        public float FlashCompensationF => GetMetaDataValueTyped<float>("IB_F_EXP_FLASHCOMPENSATION");

        /// <summary>
        /// Formatted the same way as ExposureCompensation.
        /// </summary>
        public string FlashCompensation => FlashCompensationF.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture) + " EV";

        public GPSCoordinates GPSCoordinates
        {
            get
            {
                string latitude = GetMetaDataValueString("IB_S_GPS_LATITUDE");
                string longitude = GetMetaDataValueString("IB_S_GPS_LONGITUDE");
                // Null unless both latitude and longitude are non-empty; the altitude may be
                // empty.
                return string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude)
                    ? null
                    : new GPSCoordinates(latitude, longitude, GetMetaDataValueString("IB_S_GPS_ALTITUDE"));
            }
        }

        public string MultiShotSequenceId => GetMetaDataValueString("IB_S_MULTISHOT_SEQUENCEID");

        public bool IsPartOfSequence => !string.IsNullOrEmpty(MultiShotSequenceId);

        /// <summary>
        /// The stored integer is cast straight to the enum, so a missing value gives the enum's 0
        /// member.
        /// </summary>
        public McMultiShotType MultiShotType => (McMultiShotType)GetMetaDataValueTyped<int>("IB_I_MULTISHOT_TYPE");

        public string MultiShotTypeS => MultiShotType.ToString();

        public int MultiShotCount => GetMetaDataValueTyped<int>("IB_I_MULTISHOT_COUNT");

        public int MultiShotTotal => GetMetaDataValueTyped<int>("IB_I_MULTISHOT_TOTAL");

        public string BitmapHash => m_settings?.BitmapHash;

        public string RawImageFullHash { get; set; }

        public string RawImageQuickHash { get; set; }

        public DateTime? HashGenerationDate { get; set; }

        public EDuplicatesCheckerImageStatus IsDuplicate { get; set; }

        public McAssistedReviewEyesState? AssistedReviewEyesState { get; set; }

        public McAssistedReviewEyesFocus? AssistedReviewEyesFocus { get; set; }

        public McAssistedReviewExposure? AssistedReviewExposure { get; set; }

        public bool FacesCalculated { get; set; }

        public IReadOnlyList<McFace> Faces { get; set; }

        #endregion

        #region State in the document

        public bool HasTrashedFlag { get; protected set; }

        public bool RemoveSilent { get; set; }

        public bool SuppressFileStateChangedEvents { protected get; set; }

        public bool IsImportPending { get; protected set; }

        public bool IsPreliminary
        {
            get => m_isPreliminary;
            set
            {
                // The event fires only on a real change; the old value passed is the negation of
                // the new one.
                if (m_isPreliminary != value)
                {
                    m_isPreliminary = value;
                    OnPropertyChanged(PropertiesICoreImage.IsPreliminaryProperty, !value, value);
                }
            }
        }

        public string SourceFilename
        {
            // Reads fall back to the file name when no settings are loaded, and writes made before
            // loading are dropped.
            get => m_settings?.SourceFilename ?? FileName;
            set
            {
                if (m_settings != null)
                {
                    m_settings.SourceFilename = value;
                }
            }
        }

        public bool BelongsToAtLeastOneCloudCollection => false;

        public bool BelongsToNonCloudCollection => true;

        /// <summary>
        /// The image file is gone but a proxy is on disk, so only a preview can be shown.
        /// </summary>
        public bool HasOnlyPreview => !IsFileAvailable && ProxyExists;

        #endregion

        #region Settings and variants

        public IP1ReadOnlyObservableCollection<ICoreVariant> CoreVariants => m_variants;

        public ImageSettings Settings => m_settings;

        public bool SettingsLoaded => m_settings != null;

        /// <summary>
        /// All over an empty list is true, so loaded settings with no variants count as fully
        /// loaded.
        /// </summary>
        public bool SettingsFullyLoaded => SettingsLoaded && m_variants.All(v => v.SettingsFullyLoaded);

        public bool SettingsPartiallyLoaded => SettingsLoaded && !SettingsFullyLoaded;

        /// <summary>
        /// Asks the loader for the settings once and makes the variants they hold.
        /// </summary>
        public void LoadSettings()
        {
            // Settings are loaded once, and later calls keep them; OverrideSettings is the way to
            // replace them.
            if (m_settings != null)
            {
                return;
            }

            // A null loader or a null result gives empty settings, so the image ends with settings
            // even when the loader gives none.
            var settings = m_settingsLoader?.Invoke(this) ?? ImageSettings.CreateEmpty(this);
            OverrideSettings(settings);
        }

        public void OverrideSettings(ImageSettings argNewSettings)
        {
            // Replaces the settings, even with null, and rebuilds the variant list from them
            // before announcing SettingsLoaded.
            m_settings = argNewSettings;
            AlignVariantsWithSettings(argNewSettings);
            OnPropertyChanged(PropertiesICoreImage.SettingsLoadedProperty);
        }

        /// <summary>
        /// Makes the variants one for each variant settings of argSettings, in their order; variants
        /// on settings that argSettings no longer holds are removed.
        /// </summary>
        public void AlignVariantsWithSettings(ImageSettings argSettings)
        {
            // Null settings act as an empty list, which removes every variant.
            var wanted = argSettings?.Variants ?? new List<VariantSettings>();
            foreach (var variant in m_variants.ToArray())
            {
                // Removal comes first, so the loop below only meets kept or new settings; removed
                // variants are unsubscribed from OnVariantValueChanged.
                if (!wanted.Contains(variant.Settings))
                {
                    RemoveVariantFromList(variant);
                }
            }

            // Each position i is then made to hold the variant of wanted[i], creating a missing
            // one or moving a misplaced one. For example, current [B, A] and wanted [A, B, C]: i=0
            // moves A from 1 to 0, i=1 finds B in place, and i=2 adds C at 2.
            for (int i = 0; i < wanted.Count; i++)
            {
                var existing = m_variants.FirstOrDefault(v => ReferenceEquals(v.Settings, wanted[i]));
                if (existing == null)
                {
                    // Math.Min keeps the insert index within the list; the new variant gets
                    // Guid.Empty and the engine stored in its settings.
                    AddVariant(Math.Min(i, m_variants.Count), new Variant(this, Guid.Empty, wanted[i].ProcessingEngine, wanted[i], UndoManager));
                }
                else if (m_variants.IndexOf(existing) != i)
                {
                    m_variants.Move(m_variants.IndexOf(existing), i);
                }
            }
        }

        /// <summary>
        /// A change of a variant's value leaves the image's database record and settings file to
        /// be written, and its metadata too for a metadata value.
        /// </summary>
        private void OnVariantValueChanged(object argSender, string argPropertyName, object argOldValue, object argNewValue)
        {
            // With no settings there is nothing to mark.
            if (m_settings == null)
            {
                return;
            }

            var dirty = ImageSettings.DirtyEnum.DBDirty | ImageSettings.DirtyEnum.SettingsFileDirty;
            // Every change marks the database record and the settings file; a property listed in
            // MetaDataPropertiesAndIds also adds MetaDirty.
            if (argPropertyName != null && VariantPropertyStrings.MetaDataPropertiesAndIds.ContainsKey(argPropertyName))
            {
                dirty |= ImageSettings.DirtyEnum.MetaDirty;
            }

            // The flags are ORed in, so marks left by earlier changes are kept.
            m_settings.IsDirty |= dirty;
        }

        private void AddVariant(int argIndex, ICoreVariant argVariant)
        {
            // Subscribing here and unsubscribing in RemoveVariantFromList keeps just the listed
            // variants wired to OnVariantValueChanged.
            argVariant.PropertyChangedOldNewVal += OnVariantValueChanged;
            m_variants.Insert(argIndex, argVariant);
        }

        private void RemoveVariantFromList(ICoreVariant argVariant)
        {
            argVariant.PropertyChangedOldNewVal -= OnVariantValueChanged;
            m_variants.Remove(argVariant);
        }

        /// <summary>
        /// One deep copy per variant, in list order.
        /// </summary>
        public McVariantManagedHandle[] GetMcVariantsDeepCopy() => m_variants.Select(v => v.Settings.GetMcVariantDeepCopy()).ToArray();

        public ICoreVariant CreateCoreVariant(CoProcessingEngine argEngine, Action<ICoreVariant, IPropertySet> argOverrideVariantDefaults = null, bool argDisableDefaultLensCorrection = false,
                                              Dictionary<string, float> argCropAspectRatios = null)
        {
            // Settings are loaded first because m_settings.Variants is used below.
            LoadSettings();
            // The caller's overrides run before the variant is listed and subscribed, so they do
            // not pass through OnVariantValueChanged; the settings are marked AllDataDirty once
            // afterwards instead.
            var variant = CreateCoreVariantWithoutAdding(argEngine, argDisableDefaultLensCorrection, true, true, UndoManager, this);
            argOverrideVariantDefaults?.Invoke(variant, variant);
            m_settings.Variants.Add(variant.Settings);
            AddVariant(m_variants.Count, variant);
            m_settings.IsDirty |= ImageSettings.DirtyEnum.AllDataDirty;
            return variant;
        }

        public ICoreVariant CreateCoreVariantWithoutAdding(CoProcessingEngine argEngine, bool argDisableDefaultLensCorrection, bool argApplyEmbeddedStyle, bool argSetVariantDefaults,
                                                           IUndoManager argNewVariantUndoManager = null, ICoreImage argParentImage = null)
        {
            // The variant gets a fresh Guid and empty settings, and argParentImage lets it belong
            // to another image.
            var variant = new Variant(argParentImage ?? this, Guid.NewGuid(), argEngine, new VariantSettings(), argNewVariantUndoManager);
            // Lens-dependent defaults are set only when defaults are wanted, lens correction is
            // not disabled and the variant supports it.
            if (argSetVariantDefaults && !argDisableDefaultLensCorrection && variant.IsLensCorrectionSupported)
            {
                variant.AdjustLensValidOnlyUIProperties();
            }

            return variant;
        }

        /// <summary>
        /// The image file carries no defaults or style of its own that are read here.
        /// </summary>
        public bool TryGetVariantDefaults(ref CoProcessingEngine argEngine, bool argDisableDefaultLensCorrection, Dictionary<string, float> argCropAspectRatios,
                                          out McVariantLayerWrapper argDefaultsLayer, out Style argStyleEmbeddedInRawFile)
        {
            argDefaultsLayer = null;
            argStyleEmbeddedInRawFile = null;
            return false;
        }

        public bool ApplyDefaultsAndEmbeddedStyles(ICoreVariant argVariant) => false;

        public void ResetMetadataAdjustmentsLayer(ICoreVariant argVariant, List<string> argSkipProperties)
        {
            // Unsets every metadata property of the variant except those named in
            // argSkipProperties; a null list skips none.
            foreach (string key in VariantPropertyStrings.MetaDataPropertiesAndIds.Keys)
            {
                if (argSkipProperties == null || !argSkipProperties.Contains(key))
                {
                    argVariant.UnsetValue(key);
                }
            }
        }

        public void RemoveVariant(int index, bool argUndoable = true)
        {
            // An index outside the list does nothing.
            if (index < 0 || index >= m_variants.Count)
            {
                return;
            }

            var variant = m_variants[index];
            // The variant leaves the list and its settings leave the settings list, so both lists
            // keep the same length and order.
            RemoveVariantFromList(variant);
            m_settings?.Variants.Remove(variant.Settings);
            if (m_settings != null)
            {
                m_settings.IsDirty |= ImageSettings.DirtyEnum.AllDataDirty;
            }
        }

        public void MoveVariant(int oldIndex, int newIndex)
        {
            // Equal or out-of-range indexes do nothing.
            if (oldIndex == newIndex || oldIndex < 0 || newIndex < 0 || oldIndex >= m_variants.Count || newIndex >= m_variants.Count)
            {
                return;
            }

            m_variants.Move(oldIndex, newIndex);
            if (m_settings != null)
            {
                // The settings list is moved the same way so both lists stay in the same order;
                // this needs them to match beforehand, as AlignVariantsWithSettings leaves them.
                var settings = m_settings.Variants[oldIndex];
                m_settings.Variants.RemoveAt(oldIndex);
                m_settings.Variants.Insert(newIndex, settings);
                m_settings.IsDirty |= ImageSettings.DirtyEnum.AllDataDirty;
            }
        }

        #endregion

        #region LCC and ICC side cars of the variants

        /// <summary>
        /// Ids from all variants with duplicates removed, taken into an array at call time.
        /// </summary>
        public McSideCarID[] AllLCCIds => m_variants.SelectMany(v => v.GetVariantLCCIds()).Distinct().ToArray();

        public IEnumerable<McSideCarID> GetVariantsSerializedLCCIds() => m_variants.SelectMany(v => v.GetSerializedLCCIds()).Distinct().ToArray();

        public IEnumerable<McSideCarID> GetVariantsLCCToPersist() => m_variants.SelectMany(v => v.GetLCCToPersist()).Distinct().ToArray();

        /// <summary>
        /// The first variant that holds the profile answers; the result is null when none does.
        /// </summary>
        public McLCCProfile GetLCCData(McSideCarID argLccIDToWrite) => m_variants.Select(v => v.GetLCCSideCarGivenID(argLccIDToWrite)).FirstOrDefault(p => p != null);

        public void UnloadLCCFromMemory(McSideCarID idToUnload)
        {
            foreach (var variant in m_variants)
            {
                variant.UnloadLCCFromMemory(idToUnload);
            }
        }

        public McSideCarID[] AllICCIds => m_variants.SelectMany(v => v.GetVariantICCIds()).Distinct().ToArray();

        public IEnumerable<McSideCarID> GetVariantsSerializedICCIds() => m_variants.SelectMany(v => v.GetSerializedICCIds()).Distinct().ToArray();

        public IEnumerable<McSideCarID> GetVariantsICCToPersist() => m_variants.SelectMany(v => v.GetICCToPersist()).Distinct().ToArray();

        /// <summary>
        /// As with GetLCCData, the first variant that holds the ICC profile answers.
        /// </summary>
        public McICCProfile GetICCData(McSideCarID argIccIDToWrite) => m_variants.Select(v => v.GetICCSideCarGivenID(argIccIDToWrite)).FirstOrDefault(p => p != null);

        public void UnloadICCFromMemory(McSideCarID idToUnload)
        {
            foreach (var variant in m_variants)
            {
                variant.UnloadICCFromMemory(idToUnload);
            }
        }

        public List<LCCInformation> GetLccs()
        {
            // Each LCC id is paired with its profile's display name, or with the id's file name
            // when no variant holds the profile or its name is null.
            return AllLCCIds.Select(id => new LCCInformation(id, GetLCCData(id)?.displayName ?? id.FileName)).ToList();
        }

        #endregion
    }
}
