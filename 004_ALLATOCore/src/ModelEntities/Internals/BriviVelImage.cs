/*
 * Represents one image of a document and stands between the document and a core image that is
 * created on first need. The file path is kept as a folder location plus a file name and is
 * rebuilt on every read. Database id, trashed flag, duplicate state and path changes are reported
 * through events. The WrappedImage getter creates or reuses the core image, subscribes to it and
 * fills m_variants with one wrapper per core variant; AlignVariants keeps that list in the core
 * image's order after each change. ReleaseManagedResources removes those subscriptions and
 * disposes the core image only when it is not shared through the static cache.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.ImageCore;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.Import;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities.Internals.Document;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Ranges;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.FileSystem;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Threading;
using ALLATO.ImageCoreWrapper;
using ALLATO.ImageCoreWrapper.ImageCore;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace ALLATO.Core.ModelEntities.Internals;

/// <summary>
/// An image of a document: its file (a name in a folder location of the document), its record in
/// the document's database, the stacks that show it, its variants as the document's variants
/// (<see cref="BriviVelVariant"/>), and the core image (<see cref="Image"/>) it forwards the file's
/// values, settings and side cars to. The core image is made when it is first needed.
/// </summary>
internal sealed class BriviVelImage : BriviVelObjectBase, IInternalImage
{
    /// <summary>
    /// How an image is made.
    /// </summary>
    [Flags]
    public enum ImageConstructFlags
    {
        /// <summary>
        /// The values are bits, so they can be combined: for example IsCapture | ShareCoreImages is
        /// 12. Each one is tested by masking m_flags and comparing the result with the flag.
        /// </summary>
        None = 0,
        /// <summary>Made for a task only: never a member of the document, its folder not registered.</summary>
        TemporaryObject = 1,
        /// <summary>The document manages the file (it lies in the document's own folders).</summary>
        InitializeAsDocumentManaged = 2,
        /// <summary>Captured into the document.</summary>
        IsCapture = 4,
        /// <summary>Images of one file share one core image.</summary>
        ShareCoreImages = 8,
        /// <summary>The core image follows its file when it changes.</summary>
        TrackCoreFile = 16,
    }

    /// <summary>
    /// Static, so one cache serves every instance. It is looked up by AbsoluteFileSystemPath when
    /// ShareCoreImages is set, and images made under that flag are added to it. Because
    /// ReleaseManagedResources does not dispose a shared core image, it stays here for the next
    /// image of the same file.
    /// </summary>
    private static readonly ImageObjectCache s_sharedCoreImages = new ImageObjectCache();

    /// <summary>
    /// Supplies the settings when there is no database record; it may be null, and then empty
    /// settings are used.
    /// </summary>
    private readonly ImageSettingsLoaderCallback m_settingsLoaderCallback;
    /// <summary>
    /// The image's database record. When it is null the image counts as seen for the first time,
    /// and its settings come from m_settingsLoaderCallback instead of the database.
    /// </summary>
    private readonly ILoadImageSettings m_databaseImageData;
    private readonly ImageConstructFlags m_flags;
    /// <summary>
    /// Null means no classification, and ImageClassificationMask then reports 0.
    /// </summary>
    private readonly uint? m_fileClassification;
    /// <summary>
    /// Never null: the constructor puts a new empty instance here when none is given.
    /// </summary>
    private readonly ImageDBCachedProperties m_cachedProperties;
    /// <summary>
    /// The document-side wrappers of the core variants, kept in the core image's order by
    /// AlignVariants. The same object is also handed out as the variants' synchronization object.
    /// </summary>
    private readonly ThreadSafeObservableCollection<IVariant> m_variants = new ThreadSafeObservableCollection<IVariant>();
    /// <summary>
    /// Every change to this list is raised again as a PropertyChanged for Stacks (see the
    /// constructor).
    /// </summary>
    private readonly ThreadSafeObservableCollection<Stack> m_stacks = new ThreadSafeObservableCollection<Stack>();
    /// <summary>
    /// Together with m_imageFileName it makes up the path. It may be null; the path members then
    /// fall back to an empty folder part or to false.
    /// </summary>
    private FolderLocation m_folderLocation;
    private string m_imageFileName;
    /// <summary>
    /// Null until WrappedImage is first read; every forwarded member goes through that getter.
    /// </summary>
    private Image m_wrappedImage;
    /// <summary>
    /// -1 means no record yet. It is set from the database record in the constructor or later
    /// through DataBaseId.
    /// </summary>
    private long m_dataBaseId = -1;
    private bool m_hasTrashedFlag;
    /// <summary>
    /// An explicit display name; while null, DisplayName uses the file name without its extension.
    /// </summary>
    private string m_displayName;

    /// <summary>
    /// Only stores the arguments. No core image is created here, so building many images does not
    /// load any files.
    /// </summary>
    public BriviVelImage(ImageDBCachedProperties argCachedProperties,
                         BriviVelDocument argDocument,
                         ImageSettingsLoaderCallback argSettingsLoaderCallback,
                         string argSidecarPath,
                         ILoadImageSettings argDatabaseImageData,
                         DateTime? argImportDate,
                         ImageConstructFlags argFlags,
                         bool argCheckForDuplicate,
                         uint? argFileClassification,
                         string argImageFileName,
                         FolderLocation argFolderLocation,
                         bool argIsDocumentManaged,
                         string argEngineeringName,
                         IFileInfoProvider argFileInfoProvider,
                         IColorProfileLibrary argColorProfileLibrary,
                         CapabilitiesProvider argCapabilitiesProvider,
                         ImageCoreService argImageCoreService)
        : base(argDocument)
    {
        m_cachedProperties = argCachedProperties ?? new ImageDBCachedProperties();
        m_settingsLoaderCallback = argSettingsLoaderCallback;
        SideCarPath = argSidecarPath;
        m_databaseImageData = argDatabaseImageData;
        ImportDate = argImportDate;
        m_flags = argFlags;
        m_fileClassification = argFileClassification;
        m_imageFileName = argImageFileName;
        m_folderLocation = argFolderLocation;
        IsDocumentManaged = argIsDocumentManaged;
        // With no record the image is new to the database; SetImageIsPersistedToDb clears this
        // once it has been written.
        IsSeenForTheFirstTime = argDatabaseImageData == null;
        if (argDatabaseImageData != null)
        {
            m_dataBaseId = argDatabaseImageData.ImageDatabaseID;
        }

        // The lambda forwards every add, remove or reset on m_stacks, so anything bound to Stacks
        // is refreshed when a stack takes or drops the image.
        m_stacks.CollectionChanged += (argSender, argArgs) => OnPropertyChanged(new PropertyChangedEventArgs(nameof(Stacks)));
    }

    /// <summary>
    /// Raised by NotifyDeleted and by ReleaseManagedResources.
    /// </summary>
    public event EventHandler Deleted;

    /// <summary>
    /// Raised only when HasTrashedFlag actually changes, before the matching PropertyChanged.
    /// </summary>
    public event EventHandler HasTrashedFlagChanged;

    /// <summary>
    /// Raised by ForceChangePathTo only when the new path lies in a different folder from the
    /// current one.
    /// </summary>
    public event EventHandler ImageLocationChanged;

    /// <summary>
    /// Raised by the DataBaseId setter with the old and new ids, and only when they differ.
    /// </summary>
    public event ImageDatabaseIdChangedHandler DatabaseIdChanged;

    /// <summary>
    /// Raised when the file of the image moved: with its old and new path.
    /// </summary>
    internal event PathChangedHandler ImageFilePathChanged;

    /// <summary>
    /// Raised when the duplicate state of the image changed.
    /// </summary>
    public event EventHandler HasIsDuplicateStatusChanged;

    /// <summary>
    /// Raised with new raw file hashes of the image, for the document to store them; the handler
    /// sets the model's Success.
    /// </summary>
    internal event Action<IDuplicatesCheckerDBModel> UpdateHashesForImage;

    /// <summary>
    /// Re-raised from the core image with this image as the sender.
    /// </summary>
    public event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;

    /// <summary>
    /// The core image, made on first use: shared among the images of one file when the flags say
    /// so. Its variants are kept wrapped in <see cref="Variants"/>.
    /// </summary>
    private ICoreImage WrappedImage
    {
        // Creating the core image, subscribing to it and building the variant wrappers all happen
        // on the first read. Later reads only return the stored instance.
        get
        {
            if (m_wrappedImage == null)
            {
                Image image = null;
                // When the flag is set, the cache is consulted first, and a newly created image is
                // added to it.
                bool shared = (m_flags & ImageConstructFlags.ShareCoreImages) == ImageConstructFlags.ShareCoreImages;
                if (shared)
                {
                    // The lookup key is the current full path, so the folder location and file
                    // name must be valid before the first read.
                    image = s_sharedCoreImages.GetImageFromCache(AbsoluteFileSystemPath);
                }

                if (image == null)
                {
                    // The document's file locations say where the private side cars are; asked
                    // when a path is needed, as they read this image.
                    Guid.TryParse(m_databaseImageData?.ImageUUID, out Guid uuid);
                    // uuid stays Guid.Empty when there is no record or ImageUUID does not parse.
                    // The side-car lambda is run later by the core image, so the Document and its
                    // locations are read at that time; with no document, or when it cannot give
                    // locations, the lambda returns null.
                    image = new Image(AbsoluteFileSystemPath, LoadSettingsOfCoreImage, Document?.UndoManager, null,
                                      argType => Document is { } document && document.CanGetLocations(this)
                                          ? document.LocationsFromRawFile(this)?.GetPrivateSideCarPath(this, argType)
                                          : null,
                                      uuid);
                    if (shared)
                    {
                        // Added only after it has been created, so the next image of this path
                        // with ShareCoreImages gets this instance instead of a new one.
                        s_sharedCoreImages.AddImageToCache(image);
                    }
                }

                // The subscriptions are made even for a cached image. Each BriviVelImage therefore
                // adds its own handlers to a shared core image and removes them again in
                // ReleaseManagedResources.
                m_wrappedImage = image;
                m_wrappedImage.PropertyChanged += OnWrappedImagePropertyChanged;
                m_wrappedImage.PropertyChangedOldNewVal += OnWrappedImagePropertyChangedOldNewVal;
                ((System.Collections.Specialized.INotifyCollectionChanged)m_wrappedImage.CoreVariants).CollectionChanged += OnCoreVariantsChanged;
                // Builds wrappers for the variants the core image already has, such as those of a
                // shared image that was loaded earlier. Later changes arrive through
                // OnCoreVariantsChanged.
                AlignVariants();
            }

            return m_wrappedImage;
        }
    }

    /// <summary>
    /// Internal read access; like any other use, it creates the core image if it does not exist
    /// yet.
    /// </summary>
    internal ICoreImage ReadOnlyWrappedImage => WrappedImage;

    /// <summary>
    /// Given to the core image as its settings loader in the WrappedImage getter, so it runs when
    /// the core image loads its settings, not when this object is built.
    /// </summary>
    private ImageSettings LoadSettingsOfCoreImage(ICoreImage argImage)
    {
        // The document's database record, when there is one, wins over the loader given (which
        // reads the settings file).
        if (m_databaseImageData == null)
        {
            // Empty settings are used when there is no loader or when the loader returns null.
            return m_settingsLoaderCallback?.Invoke(argImage) ?? ImageSettings.CreateEmpty(argImage);
        }

        // The variants loaded from the database keep their records' ids.
        var settings = m_databaseImageData.LoadPartially(this);
        // Writes each record's UUID onto its loaded variant settings, so the core variants take
        // the database ids. Loaders without settings or with an empty UUID are skipped.
        foreach (var loader in m_databaseImageData.VariantSettingsLoader.Where(l => l.VariantSettings != null && l.UUID != Guid.Empty))
        {
            loader.VariantSettings.UUID = loader.UUID;
        }

        return settings;
    }

    private void OnWrappedImagePropertyChanged(object argSender, PropertyChangedEventArgs argArgs)
    {
        OnPropertyChanged(argArgs);
    }

    private void OnWrappedImagePropertyChangedOldNewVal(object argSender, string argPropertyName, object argOld, object argNew)
    {
        PropertyChangedOldNewVal?.Invoke(this, argPropertyName, argOld, argNew);
    }

    private void OnCoreVariantsChanged(object argSender, NotifyCollectionChangedEventArgs argArgs)
    {
        // Any kind of change (add, remove, move or reset) triggers a full realignment rather than
        // applying the change event's details.
        AlignVariants();
    }

    /// <summary>
    /// One document variant for each core variant, in the core image's order.
    /// </summary>
    private void AlignVariants()
    {
        // A snapshot of the core variants, so both passes below work on one consistent list.
        var coreVariants = m_wrappedImage.CoreVariants.ToList();
        // The first pass drops wrappers whose core variant is gone. It iterates over a copy
        // because it removes from m_variants while doing so.
        foreach (BriviVelVariant variant in m_variants.ToArray())
        {
            if (!coreVariants.Contains(variant.ReadOnlyWrappedVariant))
            {
                m_variants.Remove(variant);
            }
        }

        // The second pass makes position i hold the wrapper of core variant i. For core [A,B,C]
        // and wrappers [C']: at i=0 A' is inserted at 0, giving [A',C']; at i=1 B' is inserted at
        // 1, giving [A',B',C']; at i=2 C' is already in place.
        for (int i = 0; i < coreVariants.Count; i++)
        {
            // Wrappers are matched to core variants by reference, not by UUID.
            var existing = m_variants.Cast<BriviVelVariant>().FirstOrDefault(v => ReferenceEquals(v.ReadOnlyWrappedVariant, coreVariants[i]));
            if (existing == null)
            {
                // A variant with a database record is made from it, so it keeps its record ids: the
                // record its settings were loaded from, or the one of its id when a shared core image
                // came with its variants already loaded.
                IDatabaseVariantData data = m_databaseImageData?.VariantSettingsLoader.FirstOrDefault(l => ReferenceEquals(l.VariantSettings, coreVariants[i].Settings) || l.UUID == coreVariants[i].UUID);
                // A wrapper is created for each core variant that has none. It gets its database
                // record only when one matches the core variant's settings object or its UUID.
                var variant = new BriviVelVariant(Document, this, coreVariants[i]);
                if (data != null)
                {
                    variant.DatabaseData = data;
                }

                // Math.Min keeps the index within the list when earlier positions are still
                // missing wrappers.
                m_variants.Insert(Math.Min(i, m_variants.Count), variant);
            }
            else if (m_variants.IndexOf(existing) != i)
            {
                // A wrapper in the wrong position is moved: for core [B,A] and wrappers [A',B'],
                // i=0 moves B' from 1 to 0, giving [B',A'].
                m_variants.Move(m_variants.IndexOf(existing), i);
            }
        }
    }

    /// <summary>
    /// Undoes what the WrappedImage getter set up, then disposes the wrappers. A core image that
    /// was never created needs no cleanup.
    /// </summary>
    protected override void ReleaseManagedResources()
    {
        if (m_wrappedImage != null)
        {
            m_wrappedImage.PropertyChanged -= OnWrappedImagePropertyChanged;
            m_wrappedImage.PropertyChangedOldNewVal -= OnWrappedImagePropertyChangedOldNewVal;
            ((INotifyCollectionChanged)m_wrappedImage.CoreVariants).CollectionChanged -= OnCoreVariantsChanged;
            // A shared core image is left undisposed, because the cache and other images may still
            // use it.
            if ((m_flags & ImageConstructFlags.ShareCoreImages) != ImageConstructFlags.ShareCoreImages)
            {
                m_wrappedImage.Dispose();
            }
        }

        bool shared = (m_flags & ImageConstructFlags.ShareCoreImages) == ImageConstructFlags.ShareCoreImages;
        foreach (BriviVelVariant variant in m_variants.ToArray())
        {
            // The variants of a shared core image stay with it, for the next image of the file.
            if (shared)
            {
                // Only for a shared core image, the wrapper's link to its core variant is cleared
                // before the wrapper is disposed.
                variant.SetCoreVariant(null);
            }

            variant.Dispose();
        }

        // Raised here whether or not NotifyDeleted already ran, and before the base release.
        Deleted?.Invoke(this, EventArgs.Empty);
        base.ReleaseManagedResources();
    }

    public override string ToString() => AbsoluteFileSystemPath;

    #region The image in the document

    /// <summary>
    /// The getter always reads the document's undo manager. The setter reaches only a core image
    /// that already exists; otherwise the value is dropped, and a core image created later gets
    /// Document?.UndoManager when it is constructed.
    /// </summary>
    public IUndoManager UndoManager
    {
        get => Document?.UndoManager;
        set
        {
            if (m_wrappedImage != null)
            {
                m_wrappedImage.UndoManager = value;
            }
        }
    }

    /// <summary>
    /// Reading the id creates the core image, which takes its UUID from the record when there is
    /// one.
    /// </summary>
    public Guid UUID => WrappedImage.UUID;

    /// <summary>
    /// The field is assigned before the event is raised, so handlers that read DataBaseId see the
    /// new id.
    /// </summary>
    public long DataBaseId
    {
        get => m_dataBaseId;
        set
        {
            long old = m_dataBaseId;
            m_dataBaseId = value;
            if (old != value)
            {
                DatabaseIdChanged?.Invoke(this, old, value);
            }
        }
    }

    /// <summary>
    /// -1 until a metadata record id is assigned, matching the convention used for DataBaseId.
    /// </summary>
    public long MetaDataId { get; set; } = -1;

    /// <summary>
    /// Reads the folder location with no null check, so the image must have a location when this is
    /// used.
    /// </summary>
    public ILocationIdentificationData LocationData => m_folderLocation.PersistencyLocationDataProxy;

    public uint ImageClassificationMask => m_fileClassification ?? 0;

    /// <summary>
    /// Called once the image has been written to the database, so IsSeenForTheFirstTime is false
    /// from then on.
    /// </summary>
    public void SetImageIsPersistedToDb()
    {
        IsSeenForTheFirstTime = false;
    }

    /// <summary>
    /// Takes the hashes of argImage and hands them to the document to store; true when stored.
    /// </summary>
    public bool OnUpdateHashesForImage(IDuplicatesCheckerDBModel argImage)
    {
        // Without a model nothing is stored, and the call reports failure.
        if (argImage == null)
        {
            return false;
        }

        // The hashes are copied into the core image first, so its in-memory values change even
        // when storing fails.
        RawImageFullHash = argImage.FullHash;
        RawImageQuickHash = argImage.QuickHash;
        HashGenerationDate = argImage.HashDate;
        // The model carries this image's record id, so the handler knows which record to update.
        argImage.DataBaseID = DataBaseId;
        // Reset before invoking, so the result reflects only what the handler sets; with no
        // subscriber the call returns false.
        argImage.Success = false;
        UpdateHashesForImage?.Invoke(argImage);
        return argImage.Success;
    }

    /// <summary>
    /// True once the document removed the image (<see cref="NotifyDeleted"/>).
    /// </summary>
    public bool IsDeleted { get; private set; }

    internal void NotifyDeleted()
    {
        // Only the first call marks the image and raises Deleted; later calls do nothing.
        if (IsDeleted)
        {
            return;
        }

        IsDeleted = true;
        Deleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A hash of the path (case ignored), cheap to compare.
    /// </summary>
    internal int AbsoluteFileSystemPathHash => StringComparer.OrdinalIgnoreCase.GetHashCode(AbsoluteFileSystemPath);

    /// <summary>
    /// The SHA-256 of the path (case ignored), as hex; equal only for equal paths.
    /// </summary>
    internal string AbsoluteFileSystemPathSecureHash
    {
        get
        {
            // The path is upper-cased with the invariant culture, so paths that differ only in
            // case hash the same.
            using var sha = System.Security.Cryptography.SHA256.Create();
            byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(AbsoluteFileSystemPath.ToUpperInvariant()));
            // BitConverter writes the bytes as pairs separated by dashes; removing the dashes
            // leaves 64 hex characters for the 32-byte hash.
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Read from the construction flags, so it cannot change after construction.
    /// </summary>
    public bool IsCapture => (m_flags & ImageConstructFlags.IsCapture) == ImageConstructFlags.IsCapture;

    public bool IsSeenForTheFirstTime { get; private set; }

    public bool IsDocumentManaged { get; private set; }

    /// <summary>
    /// Setting the same value does nothing. Otherwise the field is written, then
    /// HasTrashedFlagChanged is raised, then PropertyChanged.
    /// </summary>
    public bool HasTrashedFlag
    {
        get => m_hasTrashedFlag;
        set
        {
            if (m_hasTrashedFlag == value)
            {
                return;
            }

            m_hasTrashedFlag = value;
            HasTrashedFlagChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasTrashedFlag)));
        }
    }

    public bool IsImageTrashed => HasTrashedFlag;

    /// <summary>
    /// Counts as session trash only in a document that is not a catalog; in a catalog it is always
    /// false.
    /// </summary>
    public bool IsSessionImageTrashed => HasTrashedFlag && Document is not ICatalogDocument;

    /// <summary>
    /// Fixed at construction; null when no import date was given.
    /// </summary>
    public DateTime? ImportDate { get; }

    public string SideCarPath { get; }

    /// <summary>
    /// Read from disk on every call; null when the file is missing, otherwise the file's local
    /// last-write time.
    /// </summary>
    public DateTime? ModifiedDate => File.Exists(AbsoluteFileSystemPath) ? File.GetLastWriteTime(AbsoluteFileSystemPath) : (DateTime?)null;

    public bool PartiallyLoaded => WrappedImage.SettingsPartiallyLoaded;

    public bool FullyLoaded => WrappedImage.SettingsFullyLoaded;

    /// <summary>
    /// With no settings, the getter reports None and the setter is ignored.
    /// </summary>
    public ImageSettings.DirtyEnum IsDirty
    {
        get => WrappedImage.Settings?.IsDirty ?? ImageSettings.DirtyEnum.None;
        set
        {
            var settings = WrappedImage.Settings;
            if (settings != null)
            {
                settings.IsDirty = value;
            }
        }
    }

    /// <summary>
    /// Saves the image's settings and record through its document, whether or not anything changed
    /// (what an imported image relies on to be persisted).
    /// </summary>
    public void SetForceSave()
    {
        // The settings are loaded first because the IsDirty setter does nothing while settings are
        // null; without this step the flag could be lost.
        WrappedImage.LoadSettings();
        // OR-ing keeps any dirty bits that were already set.
        IsDirty |= ImageSettings.DirtyEnum.AllDataDirty;
        // With no document nothing is saved, but the dirty flag stays set.
        Document?.SaveDirtyImages(new IImage[] { this });
    }

    /// <summary>
    /// False when there is no folder, when the folder is missing, or when it carries the ReadOnly
    /// attribute. No write is attempted to test it.
    /// </summary>
    public bool IsLocationWritable
    {
        get
        {
            string directory = m_folderLocation?.AbsoluteFileSystemPath;
            return !string.IsNullOrEmpty(directory) && Directory.Exists(directory) && !new DirectoryInfo(directory).Attributes.HasFlag(FileAttributes.ReadOnly);
        }
    }

    /// <summary>
    /// True when there is no local file but the core image has a proxy.
    /// </summary>
    public bool IsCloudOnly => !File.Exists(AbsoluteFileSystemPath) && WrappedImage.ProxyExists;

    /// <summary>
    /// True when any variant belongs to at least one cloud collection.
    /// </summary>
    public bool BelongsToAtLeastOneCloudCollection => m_variants.Any(v => v.AssociatedCloudCollections.Count > 0);

    /// <summary>
    /// False when the image is in no stack; true as soon as one stack's collection is not a cloud
    /// collection.
    /// </summary>
    public bool BelongsToNonCloudCollection => m_stacks.Any(s => s.Collection is not ICloudCollection);

    public bool HasOnlyPreview => WrappedImage.HasOnlyPreview;

    /// <summary>
    /// Writable access to the stacks list; changes made through it raise PropertyChanged for
    /// Stacks.
    /// </summary>
    public ThreadSafeObservableCollection<Stack> StacksInternal => m_stacks;

    public IP1ReadOnlyObservableCollection<IImagesStack> Stacks => m_stacks;

    /// <summary>
    /// False when the image has no folder location.
    /// </summary>
    public bool IsInLocation(FolderLocation argLocation) => m_folderLocation != null && m_folderLocation.Equals(argLocation);

    /// <summary>
    /// Like LocationData, this has no fallback for a missing folder location.
    /// </summary>
    public string ImageDirectoryIdentificationNormalizedPath => m_folderLocation.IdentificationNormalizedPath;

    /// <summary>
    /// Copies the hashes cached in the database into the core image only when a full hash is
    /// present. The quick hash and the date are copied with it even when they are null.
    /// </summary>
    public void UpdateCachedProperties()
    {
        if (m_cachedProperties.RawFileFullHash != null)
        {
            RawImageFullHash = m_cachedProperties.RawFileFullHash;
            RawImageQuickHash = m_cachedProperties.RawFileQuickHash;
            HashGenerationDate = m_cachedProperties.RawFileHashDate;
        }
    }

    /// <summary>
    /// Marks all data as dirty; a change of dimensions additionally raises PropertyChanged for
    /// ImageDimensions.
    /// </summary>
    public void ForceSettingsUpdate(bool argIsDimChanged)
    {
        IsDirty |= ImageSettings.DirtyEnum.AllDataDirty;
        if (argIsDimChanged)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageDimensions)));
        }
    }

    /// <summary>
    /// Only notifies listeners; the value itself is read from the core image.
    /// </summary>
    public void ProxyFileDownloaded()
    {
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsProxyFileDownloaded)));
    }

    #endregion

    #region Variants

    /// <summary>
    /// The variants, made from the image's settings (loaded on first use).
    /// </summary>
    public IP1ReadOnlyObservableCollection<IVariant> Variants
    {
        get
        {
            // Loading the settings creates the core variants, and their CollectionChanged events
            // fill m_variants through AlignVariants before the list is returned.
            WrappedImage.LoadSettings();
            return m_variants;
        }
    }

    public IReadWriteSynchronizationObject VariantsSynchronizationObject => m_variants;

    /// <summary>
    /// Reading WrappedImage makes sure the core image and its wrappers exist. The wrapper is found
    /// by reference, and the result is null when no wrapper matches.
    /// </summary>
    private IVariant WrapperOf(ICoreVariant argCoreVariant)
    {
        _ = WrappedImage;
        return m_variants.Cast<BriviVelVariant>().FirstOrDefault(v => ReferenceEquals(v.ReadOnlyWrappedVariant, argCoreVariant));
    }

    /// <summary>
    /// The core image creates and adds the variant. The wrapper comes from AlignVariants through
    /// the change event, and WrapperOf finds it afterwards.
    /// </summary>
    public IVariant CreateVariant(CoProcessingEngine argEngine, Action<ICoreVariant, IPropertySet> argOverrideVariantDefaults, bool argDisableDefaultLensCorrection,
                                  Dictionary<string, float> argCropAspectRatios)
    {
        return WrapperOf(WrappedImage.CreateCoreVariant(argEngine, argOverrideVariantDefaults, argDisableDefaultLensCorrection, argCropAspectRatios));
    }

    /// <summary>
    /// A new variant that takes argGuid as its id (a new one when empty).
    /// </summary>
    public IVariant CreateVariantWithUUID(Guid argGuid, CoProcessingEngine argEngine, Action<ICoreVariant, IPropertySet> argOverrideVariantDefaults, bool argDisableDefaultLensCorrection)
    {
        WrappedImage.LoadSettings();
        // The core variant is built here with the given id and empty settings, and it receives the
        // image's undo manager.
        var coreVariant = new Variant(WrappedImage, argGuid, argEngine, new VariantSettings(), UndoManager);
        // The callback receives the new variant both as the variant and as its property set, so it
        // can override defaults before the settings are added.
        argOverrideVariantDefaults?.Invoke(coreVariant, coreVariant);
        WrappedImage.Settings.Variants.Add(coreVariant.Settings);
        // Adding to the settings and then aligning makes the core image rebuild its variants from
        // its settings. The result is found by its settings object, because the variant in
        // CoreVariants need not be the same object as coreVariant.
        WrappedImage.AlignVariantsWithSettings(WrappedImage.Settings);
        return WrapperOf(WrappedImage.CoreVariants.FirstOrDefault(v => v.Settings == coreVariant.Settings));
    }

    /// <summary>
    /// A new variant holding a copy of the values of argVariantToClone.
    /// </summary>
    public IVariant CloneVariant(ICoreVariant argVariantToClone, CoProcessingEngine argEngineToUse, bool argDisableDefaultLensCorrection)
    {
        // Uses a fresh id; the values are copied inside the callback, before the new settings are
        // added to the image.
        return CreateVariantWithUUID(Guid.NewGuid(), argEngineToUse, (argNew, argSet) => argSet.SetValues(argVariantToClone.GetValues()), argDisableDefaultLensCorrection);
    }

    public bool CanMoveVariants(IEnumerable<IVariant> argVariants, IVariant argReferencePoint, bool argBefore = false)
    {
        var moving = argVariants?.ToList() ?? new List<IVariant>();
        // False for a null or empty list, or when any variant to move, or the reference point, is
        // not one of this image's variants.
        return moving.Count > 0 && moving.All(m_variants.Contains) && (argReferencePoint == null || m_variants.Contains(argReferencePoint));
    }

    /// <summary>
    /// Moves argVariants, in their order, to just after (or before) argReferencePoint; to the end
    /// when there is no reference point.
    /// </summary>
    public void MoveVariants(IEnumerable<IVariant> argVariants, IVariant argReferencePoint, bool argBefore = false)
    {
        if (!CanMoveVariants(argVariants, argReferencePoint, argBefore))
        {
            return;
        }

        // For [A,B,C,D], moving [D,A] after B: without the moving ones the order is [B,C], the
        // index is IndexOf(B)+1 = 1, and the target order becomes [B,D,A,C].
        var moving = argVariants.ToList();
        var order = m_variants.Where(v => !moving.Contains(v)).ToList();
        // A reference point that is itself being moved cannot anchor the move, so the variants go
        // to the end.
        int index = argReferencePoint == null || moving.Contains(argReferencePoint) ? order.Count : order.IndexOf(argReferencePoint) + (argBefore ? 0 : 1);
        order.InsertRange(index, moving);
        // m_variants is read again at each step, so the loop depends on the wrappers following
        // each core move. For the example: move(1,0) gives [B,A,C,D], then move(3,1) gives
        // [B,D,A,C].
        for (int i = 0; i < order.Count; i++)
        {
            int current = m_variants.IndexOf(order[i]);
            if (current != i)
            {
                WrappedImage.MoveVariant(current, i);
            }
        }
    }

    /// <summary>
    /// Marks the image's metadata to be written when argVariant's metadata changed.
    /// </summary>
    public bool SyncMetadata(IVariant argVariant)
    {
        // False for a null variant, or for one whose metadata is unchanged.
        if (argVariant == null || !argVariant.IsMetadataDirty)
        {
            return false;
        }

        // Only the image's metadata is marked dirty. The variant's own flag is then cleared, so a
        // second call returns false.
        IsDirty |= ImageSettings.DirtyEnum.MetaDirty;
        argVariant.IsMetadataDirty = false;
        return true;
    }

    /// <summary>
    /// Passing null brings back the default name taken from the file name.
    /// </summary>
    public void SetDisplayName(string argDisplayName)
    {
        m_displayName = argDisplayName;
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayName)));
    }

    #endregion

    #region Path

    public bool IsFolder => false;

    /// <summary>
    /// Path.Combine with empty fallbacks: with no folder the result is just the file name; with
    /// folder D:\Shots and name a.raw it is D:\Shots\a.raw.
    /// </summary>
    public string AbsoluteFileSystemPath => Path.Combine(m_folderLocation?.AbsoluteFileSystemPath ?? string.Empty, m_imageFileName ?? string.Empty);

    public string RelativePath => Path.Combine(m_folderLocation?.RelativePath ?? string.Empty, m_imageFileName ?? string.Empty);

    public string DisplayPath => AbsoluteFileSystemPath;

    /// <summary>
    /// The file name without its extension, unless SetDisplayName gave a name.
    /// </summary>
    public string DisplayName => m_displayName ?? Path.GetFileNameWithoutExtension(m_imageFileName);

    public bool IsPathResolved => m_folderLocation?.IsPathResolved == true;

    public PathType PathType => m_folderLocation?.PathType ?? PathType.External;

    /// <summary>
    /// A path is valid only when the folder location is valid and a file name is set.
    /// </summary>
    public bool IsValidPath => m_folderLocation?.IsValidPath == true && !string.IsNullOrEmpty(m_imageFileName);

    public bool IsOnline => File.Exists(AbsoluteFileSystemPath);

    /// <summary>
    /// A missing file counts as not read-only.
    /// </summary>
    public bool IsReadOnly => IsOnline && new FileInfo(AbsoluteFileSystemPath).IsReadOnly;

    /// <summary>
    /// Requires a non-empty path with a file-name part (one ending in a separator has none) that
    /// differs ordinally from the current path, so a change of case alone is accepted.
    /// </summary>
    public bool CanChangePathTo(string argNewAbsoluteFileSystemPath) =>
        !string.IsNullOrEmpty(argNewAbsoluteFileSystemPath) && !string.IsNullOrEmpty(Path.GetFileName(argNewAbsoluteFileSystemPath))
        && !string.Equals(argNewAbsoluteFileSystemPath, AbsoluteFileSystemPath, StringComparison.Ordinal);

    /// <summary>
    /// The image's file is now argNewAbsoluteFileSystemPath: its folder location is that of the new
    /// folder in the document.
    /// </summary>
    public void ChangePathTo(string argNewAbsoluteFileSystemPath)
    {
        if (CanChangePathTo(argNewAbsoluteFileSystemPath))
        {
            ForceChangePathTo(argNewAbsoluteFileSystemPath);
        }
    }

    /// <summary>
    /// The new name of the file, in the same folder.
    /// </summary>
    internal void ForceSetFileName(string argNewName)
    {
        // Keeps the folder, so ForceChangePathTo normally only swaps the file name.
        ForceChangePathTo(Path.Combine(m_folderLocation?.AbsoluteFileSystemPath ?? string.Empty, argNewName));
    }

    /// <summary>
    /// Like <see cref="ChangePathTo"/>, without asking whether the path may change (the file was
    /// moved already).
    /// </summary>
    internal void ForceChangePathTo(string argNewAbsoluteFileSystemPath)
    {
        // The old path is captured before any field changes, so ImageFilePathChanged can report
        // both paths.
        string oldPath = AbsoluteFileSystemPath;
        m_imageFileName = Path.GetFileName(argNewAbsoluteFileSystemPath);
        string directory = Path.GetDirectoryName(argNewAbsoluteFileSystemPath);
        // Compared ordinally. Only a different folder replaces the location and raises
        // ImageLocationChanged; a rename within the same folder keeps the location.
        if (!string.Equals(directory, m_folderLocation?.AbsoluteFileSystemPath, StringComparison.Ordinal))
        {
            // A BriviVelDocument supplies its own location for the folder; any other document gets
            // a new standalone FolderLocation.
            m_folderLocation = Document is BriviVelDocument document
                ? document.GetOrCreateFolderLocation(directory, null)
                : new FolderLocation(Document, directory);
            ImageLocationChanged?.Invoke(this, EventArgs.Empty);
        }

        // Only a core image that already exists is told about the new image file; the other files
        // are passed as null. A core image created later is built from the new path.
        m_wrappedImage?.SubstituteInnerFiles(FileSystemProvider.FileInfoProvider?.GetFileInfo(argNewAbsoluteFileSystemPath), null, null, null, null, null, null, null);
        // PropertyChanged comes first, then ImageFilePathChanged with the old and the new path.
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(AbsoluteFileSystemPath)));
        ImageFilePathChanged?.Invoke(this, oldPath, AbsoluteFileSystemPath);
    }

    /// <summary>
    /// These path-type members act on the folder location and return false when the image has none.
    /// </summary>
    public bool MakeAbsolute() => m_folderLocation?.MakeAbsolute() == true;

    public bool MakeRelativeIfPossible() => m_folderLocation?.MakeRelativeIfPossible() == true;

    public bool MakeRelativeIfInsideDocumentFolder() => m_folderLocation?.MakeRelativeIfInsideDocumentFolder() == true;

    public bool SetPathType(PathType argType) => m_folderLocation?.SetPathType(argType) == true;

    public bool CanSetPathType(PathType argNewType) => m_folderLocation?.CanSetPathType(argNewType) == true;

    public bool CanChangePathType() => m_folderLocation?.CanChangePathType == true;

    #endregion

    #region Forwarded to the core image

    /// <summary>
    /// From here on, every member reads WrappedImage, so its first use creates the core image or,
    /// with ShareCoreImages, takes the cached one.
    /// </summary>
    public IP1ReadOnlyObservableCollection<ICoreVariant> CoreVariants => WrappedImage.CoreVariants;

    public McVariantManagedHandle[] GetMcVariantsDeepCopy() => WrappedImage.GetMcVariantsDeepCopy();

    public void RemoveVariant(int index, bool argUndoable) => WrappedImage.RemoveVariant(index, argUndoable);

    public void MoveVariant(int oldIndex, int newIndex) => WrappedImage.MoveVariant(oldIndex, newIndex);

    public EDuplicatesCheckerImageStatus IsDuplicate
    {
        get => WrappedImage.IsDuplicate;
        set
        {
            // Unchanged values are ignored, so HasIsDuplicateStatusChanged is raised only on a
            // real change, after the core image has been updated.
            if (WrappedImage.IsDuplicate == value)
            {
                return;
            }

            WrappedImage.IsDuplicate = value;
            HasIsDuplicateStatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsEditableImageType() => WrappedImage.IsEditableImageType();

    public bool RemoveSilent
    {
        get => WrappedImage.RemoveSilent;
        set => WrappedImage.RemoveSilent = value;
    }

    public bool IsSettingsFileWritable => WrappedImage.IsSettingsFileWritable;

    public string FileName => WrappedImage.FileName;

    public string FocusMaskPath => WrappedImage.FocusMaskPath;

    public string LocalFocusMaskPath => WrappedImage.LocalFocusMaskPath;

    public string CloudFocusMaskPath => WrappedImage.CloudFocusMaskPath;

    public string FileNameWithoutExtension => WrappedImage.FileNameWithoutExtension;

    public string FileNameExtension => WrappedImage.FileNameExtension;

    public string Format => WrappedImage.Format;

    public bool IsProcessableToDisk(FilteredFileTypes argFilter, DeveloperQuality argSourceRequiredQuality = DeveloperQuality.High) => WrappedImage.IsProcessableToDisk(argFilter, argSourceRequiredQuality);

    public ImgCore.IC_Result SetAsSource(ImageCoreProcessor argProcessor) => WrappedImage.SetAsSource(argProcessor);

    public IImageCoreImage Handle => WrappedImage.Handle;

    public string FullpathFilename => WrappedImage.FullpathFilename;

    public IReadOnlyPropertySet ImageMetadata => WrappedImage.ImageMetadata;

    public bool IsDSLR => WrappedImage.IsDSLR;

    public bool IsJPEG => WrappedImage.IsJPEG;

    public bool IsMovie => WrappedImage.IsMovie;

    public bool IsPackageFile => WrappedImage.IsPackageFile;

    public bool IsProcessedTIFF => WrappedImage.IsProcessedTIFF;

    public bool IsProcessedPNG => WrappedImage.IsProcessedPNG;

    public bool IsRawFile => WrappedImage.IsRawFile;

    public bool IsFileAvailable => WrappedImage.IsFileAvailable;

    public bool IsTemporaryImage => WrappedImage.IsTemporaryImage;

    public string LocalAdjustmentsPath => WrappedImage.LocalAdjustmentsPath;

    public string StrayHairRemovalPath => WrappedImage.StrayHairRemovalPath;

    public IFileInfo LocalAdjustmentsFileNode => WrappedImage.LocalAdjustmentsFileNode;

    public IFileInfo StrayHairRemovalFileNode => WrappedImage.StrayHairRemovalFileNode;

    public string PathToImageDirectory => WrappedImage.PathToImageDirectory;

    public string ProxyPath => WrappedImage.ProxyPath;

    public string DenoisePath => WrappedImage.DenoisePath;

    public string LocalProxyPath => WrappedImage.LocalProxyPath;

    public string CloudProxyPath => WrappedImage.CloudProxyPath;

    public bool ProxyExists => WrappedImage.ProxyExists;

    public ImgCore.IC_Result IsProxyValid(bool argThrowIfInvalid, bool argAutoUpdate) => WrappedImage.IsProxyValid(argThrowIfInvalid, argAutoUpdate);

    public ImgCore.IC_Result IsDenoiseValid() => WrappedImage.IsDenoiseValid();

    public bool DenoiseIsSupported() => WrappedImage.DenoiseIsSupported();

    public IFileInfo ProxyFileNode => WrappedImage.ProxyFileNode;

    public IFileInfo FocusMaskNode => WrappedImage.FocusMaskNode;

    public IFileInfo DenoiseFileNode => WrappedImage.DenoiseFileNode;

    public IFileInfo SettingsFileNode => WrappedImage.SettingsFileNode;

    public IFileInfo SidecarXMPNode => WrappedImage.SidecarXMPNode;

    public IFileInfo ImageFileNode => WrappedImage.ImageFileNode;

    public bool SettingsFullyLoaded => WrappedImage.SettingsFullyLoaded;

    public bool SettingsLoaded => WrappedImage.SettingsLoaded;

    public bool SettingsPartiallyLoaded => WrappedImage.SettingsPartiallyLoaded;

    /// <summary>
    /// Set-only; the value is passed straight to the core image.
    /// </summary>
    public bool SuppressFileStateChangedEvents
    {
        set => WrappedImage.SuppressFileStateChangedEvents = value;
    }

    public string SettingsPath => WrappedImage.SettingsPath;

    /// <summary>
    /// May be null before the settings are loaded; IsDirty allows for that case.
    /// </summary>
    public ImageSettings Settings => WrappedImage.Settings;

    public void AlignVariantsWithSettings(ImageSettings argSettings) => WrappedImage.AlignVariantsWithSettings(argSettings);

    public bool IsCorrupt => WrappedImage.IsCorrupt;

    public ImageCorruptState CorruptState
    {
        get => WrappedImage.CorruptState;
        set => WrappedImage.CorruptState = value;
    }

    public bool IsProcessedFile => WrappedImage.IsProcessedFile;

    public bool IsICProcessable => WrappedImage.IsICProcessable;

    public bool IsICEditable => WrappedImage.IsICEditable;

    public bool IsImportPending => WrappedImage.IsImportPending;

    public bool IsProxyFileDownloaded => WrappedImage.IsProxyFileDownloaded;

    public bool IsPreliminary
    {
        get => WrappedImage.IsPreliminary;
        set => WrappedImage.IsPreliminary = value;
    }

    public bool CanEIP => WrappedImage.CanEIP;

    public DateTime? DateTaken
    {
        get => WrappedImage.DateTaken;
        set => WrappedImage.DateTaken = value;
    }

    public string WhiteBalance => WrappedImage.WhiteBalance;

    public string ExposureMode => WrappedImage.ExposureMode;

    public string ExposureProg => WrappedImage.ExposureProg;

    public string FlashMode => WrappedImage.FlashMode;

    public string MeteringMode => WrappedImage.MeteringMode;

    public string DriveMode => WrappedImage.DriveMode;

    public string FlashCompensation => WrappedImage.FlashCompensation;

    public string ExposureCompensation => WrappedImage.ExposureCompensation;

    public string SidecarXMPFilePath => WrappedImage.SidecarXMPFilePath;

    public string SourceFilename
    {
        get => WrappedImage.SourceFilename;
        set => WrappedImage.SourceFilename = value;
    }

    public McAssistedReviewEyesState? AssistedReviewEyesState
    {
        get => WrappedImage.AssistedReviewEyesState;
        set => WrappedImage.AssistedReviewEyesState = value;
    }

    public McAssistedReviewEyesFocus? AssistedReviewEyesFocus
    {
        get => WrappedImage.AssistedReviewEyesFocus;
        set => WrappedImage.AssistedReviewEyesFocus = value;
    }

    public McAssistedReviewExposure? AssistedReviewExposure
    {
        get => WrappedImage.AssistedReviewExposure;
        set => WrappedImage.AssistedReviewExposure = value;
    }

    public bool FacesCalculated
    {
        get => WrappedImage.FacesCalculated;
        set => WrappedImage.FacesCalculated = value;
    }

    public IReadOnlyList<McFace> Faces
    {
        get => WrappedImage.Faces;
        set => WrappedImage.Faces = value;
    }

    public string MultiShotSequenceId => WrappedImage.MultiShotSequenceId;

    public bool IsPartOfSequence => WrappedImage.IsPartOfSequence;

    public McMultiShotType MultiShotType => WrappedImage.MultiShotType;

    public string MultiShotTypeS => WrappedImage.MultiShotTypeS;

    public int MultiShotCount => WrappedImage.MultiShotCount;

    public int MultiShotTotal => WrappedImage.MultiShotTotal;

    public long FileSize => WrappedImage.FileSize;

    public string CameraModel => WrappedImage.CameraModel;

    public string Aperture => WrappedImage.Aperture;

    public float ApertureF => WrappedImage.ApertureF;

    public string FocalLength => WrappedImage.FocalLength;

    public float FocalLengthF => WrappedImage.FocalLengthF;

    public string ShutterSpeed => WrappedImage.ShutterSpeed;

    public string ISO => WrappedImage.ISO;

    public int ISORaw => WrappedImage.ISORaw;

    public float ExposureCompensationF => WrappedImage.ExposureCompensationF;

    public float FlashCompensationF => WrappedImage.FlashCompensationF;

    public float ShutterSpeedF => WrappedImage.ShutterSpeedF;

    public Size ImageDimensions => WrappedImage.ImageDimensions;

    public SizeF PixelSize => WrappedImage.PixelSize;

    public bool IsLensCastCalibrationPossible => WrappedImage.IsLensCastCalibrationPossible;

    public bool CanApplyChromaticAberration => WrappedImage.CanApplyChromaticAberration;

    public bool CanAnalyzeChromaticAberration => WrappedImage.CanAnalyzeChromaticAberration;

    public string BitmapHash => WrappedImage.BitmapHash;

    /// <summary>
    /// These are the same hash values that OnUpdateHashesForImage and UpdateCachedProperties write.
    /// </summary>
    public string RawImageFullHash
    {
        get => WrappedImage.RawImageFullHash;
        set => WrappedImage.RawImageFullHash = value;
    }

    public string RawImageQuickHash
    {
        get => WrappedImage.RawImageQuickHash;
        set => WrappedImage.RawImageQuickHash = value;
    }

    public DateTime? HashGenerationDate
    {
        get => WrappedImage.HashGenerationDate;
        set => WrappedImage.HashGenerationDate = value;
    }

    public McSideCarID[] AllLCCIds => WrappedImage.AllLCCIds;

    public IEnumerable<McSideCarID> GetVariantsSerializedLCCIds() => WrappedImage.GetVariantsSerializedLCCIds();

    public IEnumerable<McSideCarID> GetVariantsLCCToPersist() => WrappedImage.GetVariantsLCCToPersist();

    public McLCCProfile GetLCCData(McSideCarID argLccIDToWrite) => WrappedImage.GetLCCData(argLccIDToWrite);

    public void UnloadLCCFromMemory(McSideCarID idToUnload) => WrappedImage.UnloadLCCFromMemory(idToUnload);

    public GPSCoordinates GPSCoordinates => WrappedImage.GPSCoordinates;

    public McSideCarID[] AllICCIds => WrappedImage.AllICCIds;

    public IEnumerable<McSideCarID> GetVariantsSerializedICCIds() => WrappedImage.GetVariantsSerializedICCIds();

    public IEnumerable<McSideCarID> GetVariantsICCToPersist() => WrappedImage.GetVariantsICCToPersist();

    public McICCProfile GetICCData(McSideCarID argIccIDToWrite) => WrappedImage.GetICCData(argIccIDToWrite);

    public void UnloadICCFromMemory(McSideCarID idToUnload) => WrappedImage.UnloadICCFromMemory(idToUnload);

    public IEnumerable<string> LocalICCPaths => WrappedImage.LocalICCPaths;

    public Size ProxyDimensions => WrappedImage.ProxyDimensions;

    public IFileLocationInfo FileLocationInfo => WrappedImage.FileLocationInfo;

    /// <summary>
    /// Unlike the call in ForceChangePathTo, this one creates the core image first if needed.
    /// </summary>
    public void SubstituteInnerFiles(IFileInfo argImageFile, IFileInfo argSettingsFile, IFileInfo argProxyFile, IFileInfo argDenoiseFile, IFileInfo argFocusMaskFile, IFileInfo argXmpFile, IFileInfo argLocalAdjustmentsFile, IFileInfo argStrayHairRemovalFile) => WrappedImage.SubstituteInnerFiles(argImageFile, argSettingsFile, argProxyFile, argDenoiseFile, argFocusMaskFile, argXmpFile, argLocalAdjustmentsFile, argStrayHairRemovalFile);

    /// <summary>
    /// Returns the core variant itself; its wrapper appears in Variants through AlignVariants.
    /// </summary>
    public ICoreVariant CreateCoreVariant(CoProcessingEngine argEngine, Action<ICoreVariant, IPropertySet> argOverrideVariantDefaults, bool argDisableDefaultLensCorrection, Dictionary<string, float> argCropAspectRatios = null) => WrappedImage.CreateCoreVariant(argEngine, argOverrideVariantDefaults, argDisableDefaultLensCorrection, argCropAspectRatios);

    public ICoreVariant CreateCoreVariantWithoutAdding(CoProcessingEngine argEngine, bool argDisableDefaultLensCorrection, bool argApplyEmbeddedStyle, bool argSetVariantDefaults, IUndoManager argNewVariantUndoManager = null, ICoreImage argParentImage = null) => WrappedImage.CreateCoreVariantWithoutAdding(argEngine, argDisableDefaultLensCorrection, argApplyEmbeddedStyle, argSetVariantDefaults, argNewVariantUndoManager, argParentImage);

    public bool TryGetVariantDefaults(ref CoProcessingEngine argEngine, bool argDisableDefaultLensCorrection, Dictionary<string, float> argCropAspectRatios, out McVariantLayerWrapper argDefaultsLayer, out Style argStyleEmbeddedInRawFile) => WrappedImage.TryGetVariantDefaults(ref argEngine, argDisableDefaultLensCorrection, argCropAspectRatios, out argDefaultsLayer, out argStyleEmbeddedInRawFile);

    public bool ApplyDefaultsAndEmbeddedStyles(ICoreVariant argVariant) => WrappedImage.ApplyDefaultsAndEmbeddedStyles(argVariant);

    public bool IsAutoAdjustable(ImgCore.IC_AutoFeature argFeature) => WrappedImage.IsAutoAdjustable(argFeature);

    public bool IsAutoAdjustable(ImgCore.IC_AutoFeature argFeature, bool argQuickCheck) => WrappedImage.IsAutoAdjustable(argFeature, argQuickCheck);

    public IList<WhiteBalancePreset> GetWhiteBalancePresets() => WrappedImage.GetWhiteBalancePresets();

    public bool ReloadMetadata(Dictionary<string, float> argCropAspectRatios, bool argWithoutEvents = false) => WrappedImage.ReloadMetadata(argCropAspectRatios, argWithoutEvents);

    public bool ReloadMetadata(bool argBForceReload, IEnumerable<ICoreVariant> argTargetVariants, out List<KeyValuePair<string, List<string>>> argConflictedItems, Dictionary<string, float> argCropAspectRatios, bool argWithoutEvents = false) => WrappedImage.ReloadMetadata(argBForceReload, argTargetVariants, out argConflictedItems, argCropAspectRatios, argWithoutEvents);

    public bool RefreshImage() => WrappedImage.RefreshImage();

    public SourceSettings GetSetAsSourceSettings() => WrappedImage.GetSetAsSourceSettings();

    public void ResetMetadataAdjustmentsLayer(ICoreVariant argVariant, List<string> argSkipProperties) => WrappedImage.ResetMetadataAdjustmentsLayer(argVariant, argSkipProperties);

    public string GetMetaDataValueString(string argKey) => WrappedImage.GetMetaDataValueString(argKey);

    public T GetMetaDataValueTyped<T>(string argKey) => WrappedImage.GetMetaDataValueTyped<T>(argKey);

    public bool TryGetMetaDataValueTyped<T>(string argKey, out T argVal) => WrappedImage.TryGetMetaDataValueTyped<T>(argKey, out argVal);

    public List<Image.LCCInformation> GetLccs() => WrappedImage.GetLccs();

    public ImgCore.IC_Result IC_UpgradeLCC(ImgCore.SafeLCCSideCarHandle argLCCRef, string argLCCFileName) => WrappedImage.IC_UpgradeLCC(argLCCRef, argLCCFileName);

    public bool IsCompatibleLCC(ImgCore.SafeLCCSideCarHandle argLCCRef) => WrappedImage.IsCompatibleLCC(argLCCRef);

    /// <summary>
    /// The same loading step that Variants and SetForceSave run before they use the settings.
    /// </summary>
    public void LoadSettings() => WrappedImage.LoadSettings();

    public void OverrideSettings(ImageSettings argNewSettings) => WrappedImage.OverrideSettings(argNewSettings);

    public IVariantPropertyRangesSource GetVariantPropertyRangesSource(CoProcessingEngine argEngine) => WrappedImage.GetVariantPropertyRangesSource(argEngine);

    public string SafeReadSideCarXMP() => WrappedImage.SafeReadSideCarXMP();

    public string DisplayNameWithExtension => WrappedImage.DisplayNameWithExtension;

    /// <summary>
    /// Forwarded to the core image and stored there.
    /// </summary>
    public bool TempImageForTask
    {
        get => WrappedImage.TempImageForTask;
        set => WrappedImage.TempImageForTask = value;
    }

    public void ConvertRedGreenBlueToTemperatureAndTint(float argRed, float argGreen, float argBlue, out float argTemperature, out float argTint) => WrappedImage.ConvertRedGreenBlueToTemperatureAndTint(argRed, argGreen, argBlue, out argTemperature, out argTint);

    public void ConvertTemperatureAndTintToRedGreenBlue(float argTemperature, float argTint, out float argRed, out float argGreen, out float argBlue) => WrappedImage.ConvertTemperatureAndTintToRedGreenBlue(argTemperature, argTint, out argRed, out argGreen, out argBlue);




    #endregion
}
