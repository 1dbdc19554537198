/*
 * Presents one variant of an image to the rest of the document model by wrapping a core variant
 * and, until its settings are handed over, the variant's database record. Construction fixes the
 * variant's UUID from the record or the core variant, then attaches the core variant, which
 * subscribes to its change events and gives it the document's undo manager. When a record and a
 * core variant meet inside a catalog document, InjectVariantSettings pushes the record's state
 * into the core variant and drops the record. Property changes from the core variant flow through
 * OnPropertyChanged to UI listeners, the main-thread message bus and the performance log. While no
 * core variant is attached the variant is limited read-only: guarded members return defaults or do
 * nothing, while most plain pass-throughs need a core variant.
 */
using ALLATO.Framework;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.UserAnalytics;
using GARTARO.ModelCoreWrapper;
using ALLATO.ImageCoreWrapper;
using ImgCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using ALLATO.Common.OpenCore;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.ImageCore;
using ALLATO.Framework.Extensions;
using ALLATO.Core.AssistedReview;
using ALLATO.Core.Messaging;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.Adjustments;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.LocalAdjustments;
using ALLATO.FileSystem;
using ALLATO.Core.AutoCrop;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.ModelEntities;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.Retouching;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Correspondence;

namespace ALLATO.Core.ModelEntities.Internals;

/// <summary>
/// Holds no adjustment state of its own apart from the UUID, database ids, cloud-collection set and
/// metadata-dirty flag; everything else is read from and written to the wrapped core variant.
/// </summary>
internal sealed class BriviVelVariant : BriviVelObjectBase, IPersistencyVariant
{
    /// <summary>
    /// Backing field for WrappedVariant; null means the variant is limited read-only. Assign it
    /// only through the WrappedVariant setter so that event subscriptions and the undo manager stay
    /// paired with the attached instance.
    /// </summary>
    private ICoreVariant mWrappedVariant;
    /// <summary>
    /// Backing field for DatabaseData; InjectVariantSettings sets it to null directly once the
    /// record's settings have been pushed into the core variant.
    /// </summary>
    private IDatabaseVariantData mDatabaseData;
    /// <summary>
    /// Backing field for DatabaseId; holds -1 when the variant was created or updated without
    /// database data.
    /// </summary>
    private long m_dataBaseId;
    private readonly IImage mImage;
    /// <summary>
    /// Set once in the constructor and never Guid.Empty, because the constructor throws before
    /// storing an empty value.
    /// </summary>
    private readonly Guid m_uuid;

    /// <summary>
    /// Re-raised from the core variant's event of the same name, with this wrapper as sender, after
    /// the change has been reported to user analytics.
    /// </summary>
    public event PropertyChangedEventHandlerWithOldValue PropertyChangedOldNewVal;

    /// <summary>
    /// Builds a variant from its database record alone, so it starts limited read-only until
    /// SetCoreVariant attaches a core variant.
    /// </summary>
    public BriviVelVariant(IBriviVelDocument document, IImage parentImage, IDatabaseVariantData data) : this(document, parentImage, data, null)
    {}

    /// <summary>
    /// Builds a variant from a core variant alone; with no record, DatabaseId and the three layer
    /// ids start at -1.
    /// </summary>
    public BriviVelVariant(IBriviVelDocument document, IImage parentImage, ICoreVariant coreVariant) : this(document, parentImage, null, coreVariant)
    {}

    /// <summary>
    /// Set of cloud collection UUIDs; AssociateWithCloudCollection and
    /// DisassociateFromCloudCollection lock on the set itself while changing it.
    /// </summary>
    private readonly HashSet<string> m_cloudCollections = new();

    /// <summary>
    /// Both public constructors end here, and at least one of data and coreVariant must yield a
    /// non-empty UUID or construction fails.
    /// </summary>
    private BriviVelVariant(IBriviVelDocument document, IImage parentImage, IDatabaseVariantData data, ICoreVariant coreVariant) : base(document)
    {
        // When both sources are given they must describe the same variant; this check runs before
        // anything is stored, so a mismatch leaves no partly built object.
        if (data != null && coreVariant != null && data.UUID != coreVariant.UUID)
        {
            throw new InvalidOperationException("UUID mismatch for variant");
        }
        // The UUID comes from the record first. Since the mismatch check already threw when both
        // sources disagree, the core variant's UUID is used only when data is null; for example,
        // data null and core UUID X gives X.
        var uuid = Guid.Empty;
        if (data != null)
        {
            uuid = data.UUID;
        }
        if (uuid == Guid.Empty && coreVariant != null)
        {
            uuid = coreVariant.UUID;
        }
        // Reached when the only source given reports Guid.Empty, or when both are null.
        if (uuid == Guid.Empty)
        {
            throw new ArgumentException("Unable to retrieve UUID for new variant");
        }
        m_uuid = uuid;
        // The order matters: the WrappedVariant setter runs while mDatabaseData is still null, so
        // its InjectVariantSettings call does nothing, and the injection then happens in the
        // DatabaseData setter that follows, once both sides are present.
        mImage = parentImage;
        WrappedVariant = coreVariant;
        DatabaseData = data;
    }

    /// <summary>
    /// Attaches, replaces or detaches the core variant after construction; the setter rewires
    /// events and the undo manager, and injects any database settings still held.
    /// </summary>
    internal void SetCoreVariant(ICoreVariant variant)
    {
        WrappedVariant = variant;
    }

    /// <summary>
    /// True while no core variant is attached; guarded members check this and return a default or
    /// do nothing.
    /// </summary>
    public bool IsLimitedReadOnly => WrappedVariant == null;

    /// <summary>
    /// Switches the attached core variant; the old one is fully unhooked before the new one is
    /// hooked, so at most one core variant feeds events into this wrapper.
    /// </summary>
    private ICoreVariant WrappedVariant
    {
        get => mWrappedVariant;
        set
        {
            // Assigning the instance already attached returns early, which keeps the handlers from
            // being subscribed twice.
            if (ReferenceEquals(mWrappedVariant, value))
            {
                return;
            }
            // The outgoing core variant loses its handlers and its undo manager, so its later
            // changes neither reach this wrapper nor record into the document's undo history.
            if (mWrappedVariant != null)
            {
                mWrappedVariant.PropertyChanged -= OnWrappedVariantPropertyChanged;
                mWrappedVariant.PropertyChangedOldNewVal -= OnWrappedVariantPropertyChangedOldNewVal;
                mWrappedVariant.MetadataPropertyChanged -= OnWrappedVariantMetadataPropertyChanged;
                mWrappedVariant.UndoManager = null;
            }
            mWrappedVariant = value;
            if (mWrappedVariant != null)
            {
                // Settings are injected before the handlers are added, so any notification the
                // core variant raises during injection is not forwarded through this wrapper.
                InjectVariantSettings();
                mWrappedVariant.PropertyChanged += OnWrappedVariantPropertyChanged;
                mWrappedVariant.PropertyChangedOldNewVal += OnWrappedVariantPropertyChangedOldNewVal;
                mWrappedVariant.MetadataPropertyChanged += OnWrappedVariantMetadataPropertyChanged;
                // From here on, edits made on the core variant record into the document-wide undo
                // manager.
                mWrappedVariant.UndoManager = Document.UndoManager;
            }
        }
    }

    /// <summary>
    /// Gives internal callers the attached core variant, or null when limited read-only, without
    /// exposing the setter.
    /// </summary>
    internal ICoreVariant ReadOnlyWrappedVariant => WrappedVariant;

    /// <summary>
    /// The undo manager the core variant records in: the document's once a core variant is
    /// attached (see WrappedVariant).
    /// </summary>
    public IUndoManager UndoManager
    {
        // Falls back to the document's undo manager while no core variant is attached, and yields
        // null if the document is also null.
        get => WrappedVariant?.UndoManager ?? Document?.UndoManager;
        set
        {
            // Assignments are dropped while limited read-only; there is no core variant to hold
            // them.
            if (WrappedVariant != null)
            {
                WrappedVariant.UndoManager = value;
            }
        }
    }

    /// <summary>
    /// Hands the record's modified flag, process-history provider and DatabaseId to the core
    /// variant, but only when a core variant, a record and a catalog document are all present. Only
    /// a core variant of type Variant receives them, yet the record is dropped in any case once the
    /// conditions hold. It is cleared through the field, not the DatabaseData setter, so DatabaseId
    /// and the layer ids keep their values, and later calls find no record and do nothing.
    /// </summary>
    internal void InjectVariantSettings()
    {
        if (mWrappedVariant != null && DatabaseData != null && Document_dontUseMe is ICatalogDocument)
        {
            // We inject the settings
            if (mWrappedVariant is Variant)
            {
                ((Variant)mWrappedVariant).InjectSettings(DatabaseData.IsModified, DatabaseData.GetProcessHistoryProvider(), DatabaseId);
            }
            // We don't need this data anymore since everything is handled by the core variant
            mDatabaseData = null;
        }
    }

    /// <summary>
    /// Marks the metadata as changed and re-raises the notification with this wrapper as sender, so
    /// listeners never see the core variant itself.
    /// </summary>
    private void OnWrappedVariantMetadataPropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
    {
        IsMetadataDirty = true;
        MetadataPropertyChanged.RaiseEvent(this, argEventArgs);
    }

    /// <summary>
    /// Sends core variant changes through the overridden OnPropertyChanged so that they get the
    /// same UI event, bus message and performance logging as changes raised here.
    /// </summary>
    private void OnWrappedVariantPropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
    {
        OnPropertyChanged(argEventArgs);
    }

    /// <summary>
    /// The change is reported to user analytics before observers run; the event delegate is copied
    /// to a local first, so an observer unsubscribing between the check and the call cannot cause a
    /// null invocation.
    /// </summary>
    private void OnWrappedVariantPropertyChangedOldNewVal(object argSender, string argPropertyName, object oldVal, object newVal)
    {
        VariantPropertyOnUseReporting.ReportIfTrackedPropertyUsed(s_userAnalyticsMonitor, argPropertyName, oldVal, newVal);
        var observers = PropertyChangedOldNewVal;
        if (observers is not null)
        {
            observers(this, argPropertyName, oldVal, newVal);
        }
    }

    /// <summary>
    /// Fans one change out in a fixed order: base notification, UIPropertyChanged, then a message
    /// posted to the main thread. It reads Settings, which is null while limited read-only, so it
    /// expects a core variant to be attached.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        base.OnPropertyChanged(args);
        UIPropertyChanged.RaiseEvent(this, args);

        // When the variant's settings ask for the sync handler to be suppressed, no
        // VariantPropertyChangedMessage is posted, but the performance event below is still
        // recorded.
        if (!Settings.SuppressSyncPropertyChangeHandler)
        {
            var document = Document;
            // Without a document there is no message bus, and the early return also skips the
            // performance event at the end of the method.
            if (document == null) return;
            // The message carries the property name and whether the sync core is applying a change
            // at the moment of the notification, read now rather than when the main thread handles
            // the post.
            MainThreadMessageDispatcher.PostOnMainThread(document.MessageBus, new VariantPropertyChangedMessage(this, args.PropertyName, Document.IsSyncCoreApplyingChange()));
        }

        // Counts every change that gets past the document check as a user change, including ones
        // raised while sync is being applied.
        PerformanceLogger.DefaultInstance.AddEvent(PerformanceLogger.EventTypes.UserChange);
    }

    /// <summary>
    /// Setting the record refreshes DatabaseId and the three layer ids from it, or sets all four to
    /// -1 for null, and then tries the injection. In a catalog document with a core variant
    /// attached the record is dropped right away, so reading DatabaseData back gives null while
    /// DatabaseId keeps the record's DatabaseID.
    /// </summary>
    internal IDatabaseVariantData DatabaseData
    {
        get => mDatabaseData;
        set
        {
            mDatabaseData = value;
            // Goes through the DatabaseId property so DatabaseIdChanged fires on every record
            // assignment, including a null one.
            DatabaseId = mDatabaseData == null ? -1 : mDatabaseData.DatabaseID;
            AdjustmentsLayerDataBaseID = mDatabaseData == null ? -1 : mDatabaseData.AdjustmentsLayerPK;
            DefaultLayerDatabaseID = mDatabaseData == null ? -1 : mDatabaseData.DefaultLayerPK;
            CombinedLayerDataBaseID = mDatabaseData == null ? -1 : mDatabaseData.CombinedLayerPK;
            InjectVariantSettings();
        }
    }

    public event EventHandler DatabaseIdChanged;
    /// <summary>
    /// The change event is raised on every assignment, even when the value is unchanged, and is
    /// passed null event args.
    /// </summary>
    public long DatabaseId
    {
        get => m_dataBaseId;
        set
        {
            m_dataBaseId = value;
            DatabaseIdChanged.RaiseEvent(this, (EventArgs)null);
        }
    }

    /// <summary>
    /// These three layer ids come only from the record given to DatabaseData and are -1 when there
    /// was none.
    /// </summary>
    public long AdjustmentsLayerDataBaseID { get; set; }
    public long CombinedLayerDataBaseID { get; set; }
    public long DefaultLayerDatabaseID { get; set; }
    /// <summary>
    /// Builds a new list on each read, in this order: one id per style from a deep copy of the
    /// settings' styles, then the default, adjustments and combined layer ids, then one id per
    /// local adjustments layer. With 2 styles and 3 local layers the list has 8 entries, and it can
    /// contain -1 for layers without a record. It reads Settings and LocalAdjustmentsLayers, so a
    /// core variant must be attached.
    /// </summary>
    public IEnumerable<long> LayersDatabaseIds
    {
        get
        {
            var ids = new List<long>();
            ids.AddRange(Settings.GetStylesDeepCopy(false).Select(s => s.GetDatabaseId(Document_dontUseMe)));
            ids.Add(DefaultLayerDatabaseID);
            ids.Add(AdjustmentsLayerDataBaseID);
            ids.Add(CombinedLayerDataBaseID);
            var laLayers = LocalAdjustmentsLayers;
            ids.AddRange(laLayers.Select(laLayer => laLayer.DatabaseId));

            return ids;
        }
    }

    public void SetVariantIsPersistedToDb()
    {}

    /// <summary>
    /// Same value as DatabaseId, exposed under the persistency name.
    /// </summary>
    public long PersistentId => DatabaseId;

    /// <summary>
    /// Set to true by the metadata change handler; this class never sets it back to false, so
    /// clearing it is left to callers through the public setter.
    /// </summary>
    public bool IsMetadataDirty { get; set; }
    /// <summary>
    /// Raised from OnPropertyChanged right after the base notification, for every property change
    /// that reaches this wrapper.
    /// </summary>
    public event PropertyChangedEventHandler UIPropertyChanged;

    /// <summary>
    /// Stores the last automatically set padding settings.
    /// This will be used to determine whether the padding may be automatically updated on subsequent variant rotations.
    /// </summary>
    public LastAutoCropPadding LastAutoCropPadding
    {
        // Like most pass-throughs in this class, this reads the core variant without a null check,
        // so it needs a core variant to be attached.
        get => WrappedVariant.LastAutoCropPadding;
        set => WrappedVariant.LastAutoCropPadding = value;
    }

    /// <summary>
    /// Resets auto crop padding related record keeping settings.
    /// This will prevent padding to be auto recalculated on rotation.
    /// </summary>
    public void ResetAutoCropSettings()
    {
        WrappedVariant.ResetAutoCropSettings();
    }

    /// <summary>
    /// Gets a collection representing the keys in the list which are not currently set to the default.
    /// </summary>
    public ReadOnlyCollection<string> GetAdjustedKeys()
    {
        return WrappedVariant.GetAdjustedKeys();
    }

    /// <summary>
    /// Explicit interface implementation that returns the same parent image as the public Image
    /// property.
    /// </summary>
    IImage IVariant.Image => Image;

    /// <summary>
    /// Gets a object snapshot for the Metadata from this variant.
    /// This object can be used for storing metadata information for this variant.
    /// </summary>
    public VariantMetadata GetMetadataSnapshot()
    {
        // Returns a new snapshot on each call, copying the four location fields from the core
        // variant and the assisted review values from the core image. A null core image gives null
        // review values; a missing core variant is not handled here.
        return new VariantMetadata(IptcImageCountry,
                                   IptcImageState,
                                   IptcImageCity,
                                   IptcImageLocation,
                                   new McAssistedReviewData(CoreImage?.AssistedReviewEyesState, CoreImage?.AssistedReviewEyesFocus, CoreImage?.AssistedReviewExposure)
        );
    }


    #region IVariant Members

    /// <summary>
    /// The parent image passed to the constructor; it stays available while limited read-only.
    /// </summary>
    public IImage Image => mImage;

    /// <summary>
    /// The value accessors below forward straight to the core variant, so any key handling and
    /// defaults are the core variant's rules.
    /// </summary>
    public bool IsEmpty => WrappedVariant.IsEmpty;

    public TValue GetValue<TValue>(string argKey)
    {
        return WrappedVariant.GetValue<TValue>(argKey);
    }

    public TValue GetValue<TValue>(string argKey, TValue argDefault)
    {
        return WrappedVariant.GetValue(argKey, argDefault);
    }

    public object GetValueUntyped(string argKey)
    {
        return WrappedVariant.GetValueUntyped(argKey);
    }

    public object GetValueUntyped(string argKey, object argDefault)
    {
        return WrappedVariant.GetValueUntyped(argKey, argDefault);
    }

    public IReadOnlyPropertySet GetValues(params string[] argKeys)
    {
        // The short overload always includes side-car buffers; use the two-argument overload to
        // leave them out.
        return GetValues(true, argKeys);
    }

    public IReadOnlyPropertySet GetValues(bool argIncludeSideCarBuffers, params string[] argKeys)
    {
        return WrappedVariant.GetValues(argIncludeSideCarBuffers, argKeys);
    }

    /// <summary>
    /// Writes go to the core variant, and any change notification comes back through
    /// OnWrappedVariantPropertyChanged rather than being raised here.
    /// </summary>
    public void SetValue<TValue>(string argKey, TValue argValue)
    {
        WrappedVariant.SetValue(argKey, argValue);
    }

    public void SetValues(IReadOnlyPropertySet argValues)
    {
        WrappedVariant.SetValues(argValues);
    }

    public bool TryGetValue<TValue>(string argKey, out TValue argValue)
    {
        // Forwards the out value directly, so failure semantics are those of the core variant.
        return WrappedVariant.TryGetValue(argKey, out argValue);
    }

    public void UnsetValue(string argKey)
    {
        WrappedVariant.UnsetValue(argKey);
    }

    /// <summary>
    /// Forwards the clear to the core variant; no notification is raised by this wrapper itself.
    /// </summary>
    public void Clear()
    {
        WrappedVariant.Clear();
    }

    public bool Contains(string argKey)
    {
        return WrappedVariant.Contains(argKey);
    }

    public ReadOnlyCollection<string> GetSetKeys()
    {
        return WrappedVariant.GetSetKeys();
    }

    /// <summary>
    /// Limited read-only variants report no process history without touching the core variant.
    /// </summary>
    public bool HasProcessHistory => !IsLimitedReadOnly && WrappedVariant.HasProcessHistory;
    /// <summary>
    /// No-op while limited read-only.
    /// </summary>
    public void ClearProcessHistory()
    {
        if (!IsLimitedReadOnly)
        {
            WrappedVariant.ClearProcessHistory();
        }
    }

    /// <summary>
    /// While limited read-only the static default range for the property name is used; if there is
    /// none, GetValueOrDefault yields a default PropertyRange.
    /// </summary>
    public PropertyRange GetPropertyRange(string argPropertyName)
    {
        if (IsLimitedReadOnly)
        {
            return Variant.GetDefaultPropertyRange(argPropertyName).GetValueOrDefault();
        }
        return WrappedVariant.GetPropertyRange(argPropertyName);
    }

    /// <summary>
    /// Silently does nothing while limited read-only, so callers get no sign that no curves were
    /// filled.
    /// </summary>
    public void FillLensCurves(bool argAdjustAllLensProperties,
                               IPropertySet argDestLayerSet,
                               bool argForceAllPropertiesAdjustment = false)
    {
        if (IsLimitedReadOnly) return;
        WrappedVariant.FillLensCurves(argAdjustAllLensProperties, argDestLayerSet, argForceAllPropertiesAdjustment);
    }

    /// <summary>
    /// Unguarded pass-through that returns the core variant's match result for the given side-car
    /// handle.
    /// </summary>
    public int MatchLcc(SafeLCCSideCarHandle argLccRef)
    {
        return WrappedVariant.MatchLcc(argLccRef);
    }

    /// <summary>
    /// Read through Settings, which is null while limited read-only, so this needs a core variant.
    /// </summary>
    public CoProcessingEngine ProcessingEngine => Settings.ProcessingEngine;

    /// <summary>
    /// Unlike most guarded members, this one throws InvalidOperationException while limited
    /// read-only instead of returning quietly.
    /// </summary>
    public void UpdateProcessingEngine(IColorProfileLibrary argColorProfileLibrary, Dictionary<string, float> argCropAspectRatios)
    {
        if (IsLimitedReadOnly)
        {
            throw new InvalidOperationException("Unable to perform update operation");
        }
        WrappedVariant.UpdateProcessingEngine(argColorProfileLibrary, argCropAspectRatios);
    }

    /// <summary>
    /// Gets the possible values of ProcessingEngine, some versions contain multiple processing engines
    /// the latest process engine is propagated to the other friend variants.  This could happen for example when
    /// an old variant is first considered.
    /// </summary>
    /// <returns> An array of Processing engines.</returns>
    public CoProcessingEngine[] PossibleProcessingEngineUpdateValues()
    {
        // An empty array while limited read-only, so callers can iterate without a null check.
        if (IsLimitedReadOnly) return new CoProcessingEngine[0];
        return WrappedVariant.PossibleProcessingEngineUpdateValues();
    }



    /// <summary>
    /// Update the processing engine value, should only be called by image core wrapper for debug
    /// within CoreAppWrapper.
    /// </summary>
    void ICoreVariant.ForceSetProcessingEngineValueAsAFavorForImageCoreDebug(CoProcessingEngine value)
    {
        // Reachable only through an ICoreVariant reference; does nothing while limited read-only.
        if (IsLimitedReadOnly) return;
        WrappedVariant.ForceSetProcessingEngineValueAsAFavorForImageCoreDebug(value);
    }

    /// <summary>
    /// Set the custom WB to a specific Kelvin/Tint
    /// </summary>
    /// <param name="argKelvin">Kelvin color component</param>
    /// <param name="argTint">Tint color component</param>
    public void SetCustomWhiteBalance(float argKelvin, float argTint)
    {
        // Both values are forwarded unchanged; any clamping is up to the core variant.
        WrappedVariant.SetCustomWhiteBalance(argKelvin, argTint);
    }

    /// <summary>
    /// User to indicate if this variant has annotations which are visible.
    /// </summary>
    public bool HasAnnotations => WrappedVariant.HasAnnotations;

    /// <summary>
    ///  User to indicate if this variant has any comments
    /// </summary>
    public Dictionary<string, int> CommentCount
    {
        // The setter raises a CommentCount notification itself after handing the dictionary to the
        // core variant, so listeners hear of the change whatever the core variant does.
        get => WrappedVariant.CommentCount;
        set
        {
            WrappedVariant.CommentCount = value;
            OnPropertyChanged("CommentCount");
        }
    }

    /// <summary>
    /// Gets the variant UUID.
    /// </summary>
    public Guid UUID => m_uuid;

    /// <summary>
    /// False while limited read-only, so lens features stay off until a core variant is attached.
    /// </summary>
    public bool IsLensCorrectionSupported => !IsLimitedReadOnly && WrappedVariant.IsLensCorrectionSupported;

    /// <summary>
    /// Null while limited read-only; LayersDatabaseIds, ProcessingEngine, IncrementSettingsCounter
    /// and OnPropertyChanged all dereference this and so need a core variant.
    /// </summary>
    public VariantSettings Settings
    {
        get
        {
            if (IsLimitedReadOnly)
            {
                return null;
            }
            return WrappedVariant.Settings;
        }
    }

    /// <summary>
    /// Unlike SettingsFullyLoaded and SettingsLoaded, this one has no read-only guard.
    /// </summary>
    public bool SettingsPartiallyLoaded => WrappedVariant.SettingsPartiallyLoaded;

    public bool SettingsFullyLoaded => !IsLimitedReadOnly && WrappedVariant.SettingsFullyLoaded;

    /// <summary>
    /// Size.Empty while limited read-only, so callers see zero dimensions rather than an exception.
    /// </summary>
    public Size ImageDimensions
    {
        get
        {
            if (IsLimitedReadOnly) return Size.Empty;
            return WrappedVariant.ImageDimensions;
        }
    }

    public SizeF PixelSize
    {
        get
        {
            if (IsLimitedReadOnly) return SizeF.Empty;
            return WrappedVariant.PixelSize;
        }
    }

    /// <summary>
    /// The same object as Image, exposed as ICoreImage.
    /// </summary>
    public ICoreImage CoreImage => Image;

    /// <summary>
    /// Derived from the variant's geometry transform: the canvas size is rounded to whole pixels,
    /// so 1023.6 by 767.4 becomes 1024 by 767. It is Size.Empty while limited read-only.
    /// </summary>
    public Size ProxyDimensions
    {
        get
        {
            if (IsLimitedReadOnly) return Size.Empty;
            var xform = VariantGeometryTransformer.FromVariant(this);
            return Size.Round(xform.CanvasSize);
        }
    }

    /// <summary>
    /// False while limited read-only.
    /// </summary>
    public bool UpdatingDependentProperties => !IsLimitedReadOnly && WrappedVariant.UpdatingDependentProperties;
    /// <summary>
    /// From here the adjustment properties are plain two-way pass-throughs with no null check; set
    /// values go to the core variant, whose change events come back through this wrapper.
    /// </summary>
    public McICCProfile ColorProfile
    {
        get => WrappedVariant.ColorProfile;
        set => WrappedVariant.ColorProfile = value;
    }

    /// <summary>
    /// Black-and-white mix channels and split-tone settings, all stored on the core variant.
    /// </summary>
    public float BwYellow
    {
        get => WrappedVariant.BwYellow;
        set => WrappedVariant.BwYellow = value;
    }
    public float LayerOpacity
    {
        get => WrappedVariant.LayerOpacity;
        set => WrappedVariant.LayerOpacity = value;
    }
    public float BwGreen
    {
        get => WrappedVariant.BwGreen;
        set => WrappedVariant.BwGreen = value;
    }

    public float BwBlue
    {
        get => WrappedVariant.BwBlue;
        set => WrappedVariant.BwBlue = value;
    }
    public float BwCyan
    {
        get => WrappedVariant.BwCyan;
        set => WrappedVariant.BwCyan = value;
    }
    public float BwMagenta
    {
        get => WrappedVariant.BwMagenta;
        set => WrappedVariant.BwMagenta = value;
    }
    public float BwRed
    {
        get => WrappedVariant.BwRed;
        set => WrappedVariant.BwRed = value;
    }
    public float BwLightHue
    {
        get => WrappedVariant.BwLightHue;
        set => WrappedVariant.BwLightHue = value;
    }
    public float BwLightSaturation
    {
        get => WrappedVariant.BwLightSaturation;
        set => WrappedVariant.BwLightSaturation = value;
    }
    public float BwDarkHue
    {
        get => WrappedVariant.BwDarkHue;
        set => WrappedVariant.BwDarkHue = value;
    }
    public float BwDarkSaturation
    {
        get => WrappedVariant.BwDarkSaturation;
        set => WrappedVariant.BwDarkSaturation = value;
    }
    public bool BwEnabled
    {
        get => WrappedVariant.BwEnabled;
        set => WrappedVariant.BwEnabled = value;
    }
    public FilmCurve FilmCurve
    {
        get => WrappedVariant.FilmCurve;
        set => WrappedVariant.FilmCurve = value;
    }
    /// <summary>
    /// Basic tone adjustments; ranges for these keys can be queried through GetPropertyRange.
    /// </summary>
    public float Exposure
    {
        get => WrappedVariant.Exposure;
        set => WrappedVariant.Exposure = value;
    }
    public float Contrast
    {
        get => WrappedVariant.Contrast;
        set => WrappedVariant.Contrast = value;
    }
    public float Brightness
    {
        get => WrappedVariant.Brightness;
        set => WrappedVariant.Brightness = value;
    }
    public float Saturation
    {
        get => WrappedVariant.Saturation;
        set => WrappedVariant.Saturation = value;
    }
    public float ShadowRecovery
    {
        get => WrappedVariant.ShadowRecovery;
        set => WrappedVariant.ShadowRecovery = value;
    }
    public float HighlightRecovery
    {
        get => WrappedVariant.HighlightRecovery;
        set => WrappedVariant.HighlightRecovery = value;
    }
    public float WhiteRecovery
    {
        get => WrappedVariant.WhiteRecovery;
        set => WrappedVariant.WhiteRecovery = value;
    }
    public float BlackRecovery
    {
        get => WrappedVariant.BlackRecovery;
        set => WrappedVariant.BlackRecovery = value;
    }
    /// <summary>
    /// White balance is available both as a color and as temperature and tint values; any sync
    /// between them happens in the core variant.
    /// </summary>
    public ColorRGB WhiteBalance
    {
        get => WrappedVariant.WhiteBalance;
        set => WrappedVariant.WhiteBalance = value;
    }

    public float WhiteBalanceTemperature
    {
        get => WrappedVariant.WhiteBalanceTemperature;
        set => WrappedVariant.WhiteBalanceTemperature = value;
    }

    public float WhiteBalanceTint
    {
        get => WrappedVariant.WhiteBalanceTint;
        set => WrappedVariant.WhiteBalanceTint = value;
    }

    public ColorRGB ColorBalance
    {
        get => WrappedVariant.ColorBalance;
        set => WrappedVariant.ColorBalance = value;
    }
    public ColorRGB ColorBalanceShadow
    {
        get => WrappedVariant.ColorBalanceShadow;
        set => WrappedVariant.ColorBalanceShadow = value;
    }
    public ColorRGB ColorBalanceMidtone
    {
        get => WrappedVariant.ColorBalanceMidtone;
        set => WrappedVariant.ColorBalanceMidtone = value;
    }
    public ColorRGB ColorBalanceHighlight
    {
        get => WrappedVariant.ColorBalanceHighlight;
        set => WrappedVariant.ColorBalanceHighlight = value;
    }
    /// <summary>
    /// The dehaze settings include a calculated color alongside the user color, both writable
    /// through here.
    /// </summary>
    public float DehazeAmount
    {
        get => WrappedVariant.DehazeAmount;
        set => WrappedVariant.DehazeAmount = value;
    }
    public ColorRGB DehazeColor
    {
        get => WrappedVariant.DehazeColor;
        set => WrappedVariant.DehazeColor = value;
    }
    public ColorRGB CalculatedDehazeColor
    {
        get => WrappedVariant.CalculatedDehazeColor;
        set => WrappedVariant.CalculatedDehazeColor = value;
    }
    public ColorRGB DehazeLevelLow
    {
        get => WrappedVariant.DehazeLevelLow;
        set => WrappedVariant.DehazeLevelLow = value;
    }
    public ColorRGB DehazeLevelHigh
    {
        get => WrappedVariant.DehazeLevelHigh;
        set => WrappedVariant.DehazeLevelHigh = value;
    }
    /// <summary>
    /// Per-channel and combined levels for midtones, shadows and highlights, followed by the target
    /// shadow and highlight levels.
    /// </summary>
    public float MidtoneR
    {
        get => WrappedVariant.MidtoneR;
        set => WrappedVariant.MidtoneR = value;
    }
    public float MidtoneG
    {
        get => WrappedVariant.MidtoneG;
        set => WrappedVariant.MidtoneG = value;
    }
    public float MidtoneB
    {
        get => WrappedVariant.MidtoneB;
        set => WrappedVariant.MidtoneB = value;
    }

    public float MidtoneRGB
    {
        get => WrappedVariant.MidtoneRGB;
        set => WrappedVariant.MidtoneRGB = value;
    }

    public float ShadowR
    {
        get => WrappedVariant.ShadowR;
        set => WrappedVariant.ShadowR = value;
    }
    public float ShadowG
    {
        get => WrappedVariant.ShadowG;
        set => WrappedVariant.ShadowG = value;
    }
    public float ShadowB
    {
        get => WrappedVariant.ShadowB;
        set => WrappedVariant.ShadowB = value;
    }
    public float ShadowRGB
    {
        get => WrappedVariant.ShadowRGB;
        set => WrappedVariant.ShadowRGB = value;
    }

    public float HighlightR
    {
        get => WrappedVariant.HighlightR;
        set => WrappedVariant.HighlightR = value;
    }
    public float HighlightG
    {
        get => WrappedVariant.HighlightG;
        set => WrappedVariant.HighlightG = value;
    }
    public float HighlightB
    {
        get => WrappedVariant.HighlightB;
        set => WrappedVariant.HighlightB = value;
    }
    public float HighlightRGB
    {
        get => WrappedVariant.HighlightRGB;
        set => WrappedVariant.HighlightRGB = value;
    }

    public float TargetShadowR
    {
        get => WrappedVariant.TargetShadowR;
        set => WrappedVariant.TargetShadowR = value;
    }
    public float TargetShadowG
    {
        get => WrappedVariant.TargetShadowG;
        set => WrappedVariant.TargetShadowG = value;
    }
    public float TargetShadowB
    {
        get => WrappedVariant.TargetShadowB;
        set => WrappedVariant.TargetShadowB = value;
    }
    public float TargetShadowRGB
    {
        get => WrappedVariant.TargetShadowRGB;
        set => WrappedVariant.TargetShadowRGB = value;
    }

    public float TargetHighlightR
    {
        get => WrappedVariant.TargetHighlightR;
        set => WrappedVariant.TargetHighlightR = value;
    }
    public float TargetHighlightG
    {
        get => WrappedVariant.TargetHighlightG;
        set => WrappedVariant.TargetHighlightG = value;
    }
    public float TargetHighlightB
    {
        get => WrappedVariant.TargetHighlightB;
        set => WrappedVariant.TargetHighlightB = value;
    }
    public float TargetHighlightRGB
    {
        get => WrappedVariant.TargetHighlightRGB;
        set => WrappedVariant.TargetHighlightRGB = value;
    }
    /// <summary>
    /// Curve arrays are passed by reference in both directions; this wrapper does not copy them.
    /// </summary>
    public PointF[] GradationCurveRed
    {
        get => WrappedVariant.GradationCurveRed;
        set => WrappedVariant.GradationCurveRed = value;
    }
    public PointF[] GradationCurveGreen
    {
        get => WrappedVariant.GradationCurveGreen;
        set => WrappedVariant.GradationCurveGreen = value;
    }
    public PointF[] GradationCurveBlue
    {
        get => WrappedVariant.GradationCurveBlue;
        set => WrappedVariant.GradationCurveBlue = value;
    }
    public PointF[] GradationCurveY
    {
        get => WrappedVariant.GradationCurveY;
        set => WrappedVariant.GradationCurveY = value;
    }
    public PointF[] GradationCurve
    {
        get => WrappedVariant.GradationCurve;
        set => WrappedVariant.GradationCurve = value;
    }

    /// <summary>
    /// Sharpening settings; the method is chosen by UnsharpMaskMethod further down.
    /// </summary>
    public float UnsharpMaskAmount
    {
        get => WrappedVariant.UnsharpMaskAmount;
        set => WrappedVariant.UnsharpMaskAmount = value;
    }
    public float UnsharpMaskRadius
    {
        get => WrappedVariant.UnsharpMaskRadius;
        set => WrappedVariant.UnsharpMaskRadius = value;
    }
    public float UnsharpMaskThreshold
    {
        get => WrappedVariant.UnsharpMaskThreshold;
        set => WrappedVariant.UnsharpMaskThreshold = value;
    }
    public float UnsharpMaskHalo
    {
        get => WrappedVariant.UnsharpMaskHalo;
        set => WrappedVariant.UnsharpMaskHalo = value;
    }
    /// <summary>
    /// Noise reduction settings, including the method choice and AI denoise amount.
    /// </summary>
    public float ColorNoiseReductionAmount
    {
        get => WrappedVariant.ColorNoiseReductionAmount;
        set => WrappedVariant.ColorNoiseReductionAmount = value;
    }
    public float NoiseReductionAmount
    {
        get => WrappedVariant.NoiseReductionAmount;
        set => WrappedVariant.NoiseReductionAmount = value;
    }
    public float CleanNoiseAmount
    {
        get => WrappedVariant.CleanNoiseAmount;
        set => WrappedVariant.CleanNoiseAmount = value;
    }
    public int SurfaceSmoothnessAmount
    {
        get => WrappedVariant.SurfaceSmoothnessAmount;
        set => WrappedVariant.SurfaceSmoothnessAmount = value;
    }
    public int NoiseDetailsAmount
    {
        get => WrappedVariant.NoiseDetailsAmount;
        set => WrappedVariant.NoiseDetailsAmount = value;
    }
    public DenoiseMethod DenoiseMethod
    {
        get => WrappedVariant.DenoiseMethod;
        set => WrappedVariant.DenoiseMethod = value;
    }
    public float AIDenoiseAmount
    {
        get => WrappedVariant.AIDenoiseAmount;
        set => WrappedVariant.AIDenoiseAmount = value;
    }
    public string ConnectorsAction
    {
        get => WrappedVariant.ConnectorsAction;
        set => WrappedVariant.ConnectorsAction = value;
    }
    /// <summary>
    /// Film grain settings.
    /// </summary>
    public float FilmGrainAmount
    {
        get => WrappedVariant.FilmGrainAmount;
        set => WrappedVariant.FilmGrainAmount = value;
    }
    public float FilmGrainDensity
    {
        get => WrappedVariant.FilmGrainDensity;
        set => WrappedVariant.FilmGrainDensity = value;
    }
    public float FilmGrainGranularity
    {
        get => WrappedVariant.FilmGrainGranularity;
        set => WrappedVariant.FilmGrainGranularity = value;
    }
    public FilmGrainType FilmGrainType
    {
        get => WrappedVariant.FilmGrainType;
        set => WrappedVariant.FilmGrainType = value;
    }

    public UsmMethod UnsharpMaskMethod
    {
        get => WrappedVariant.UnsharpMaskMethod;
        set => WrappedVariant.UnsharpMaskMethod = value;
    }
    /// <summary>
    /// Free rotation and flip; the quarter turns are done by RotateLeft and RotateRight further
    /// down.
    /// </summary>
    public float Rotation
    {
        get => WrappedVariant.Rotation;
        set => WrappedVariant.Rotation = value;
    }
    public float RotationAdjustmentWithFlip
    {
        get => WrappedVariant.RotationAdjustmentWithFlip;
        set => WrappedVariant.RotationAdjustmentWithFlip = value;
    }
    public CanvasFlip Flip
    {
        get => WrappedVariant.Flip;
        set => WrappedVariant.Flip = value;
    }
    public float Clarity
    {
        get => WrappedVariant.Clarity;
        set => WrappedVariant.Clarity = value;
    }
    public float ClarityStructure
    {
        get => WrappedVariant.ClarityStructure;
        set => WrappedVariant.ClarityStructure = value;
    }
    public ClarityMethod ClarityMethod
    {
        get => WrappedVariant.ClarityMethod;
        set => WrappedVariant.ClarityMethod = value;
    }
    public float MoireAmount
    {
        get => WrappedVariant.MoireAmount;
        set => WrappedVariant.MoireAmount = value;
    }
    public int MoirePattern
    {
        get => WrappedVariant.MoirePattern;
        set => WrappedVariant.MoirePattern = value;
    }
    /// <summary>
    /// The color correction lists come with the index of the selected entry in each list.
    /// </summary>
    public ColorCorrectionList AdvancedColorCorrections
    {
        get => WrappedVariant.AdvancedColorCorrections;
        set => WrappedVariant.AdvancedColorCorrections = value;
    }
    public ColorCorrectionList MaxSmoothColorCorrections
    {
        get => WrappedVariant.MaxSmoothColorCorrections;
        set => WrappedVariant.MaxSmoothColorCorrections = value;
    }
    public ColorCorrectionList SkinColorCorrections
    {
        get => WrappedVariant.SkinColorCorrections;
        set => WrappedVariant.SkinColorCorrections = value;
    }
    public MultiColor PickedBasicColor
    {
        get => WrappedVariant.PickedBasicColor;
        set => WrappedVariant.PickedBasicColor = value;
    }
    public MultiColor PickedMaxSmoothColor
    {
        get => WrappedVariant.PickedMaxSmoothColor;
        set => WrappedVariant.PickedMaxSmoothColor = value;
    }
    public ColorCorrectionList BasicColorCorrection
    {
        get => WrappedVariant.BasicColorCorrection;
        set => WrappedVariant.BasicColorCorrection = value;
    }
    public int SelectedSkinColorCorrection
    {
        get => WrappedVariant.SelectedSkinColorCorrection;
        set => WrappedVariant.SelectedSkinColorCorrection = value;
    }
    public int SelectedAdvancedColorCorrection
    {
        get => WrappedVariant.SelectedAdvancedColorCorrection;
        set => WrappedVariant.SelectedAdvancedColorCorrection = value;
    }
    public int SelectedMaxSmoothColorCorrection
    {
        get => WrappedVariant.SelectedMaxSmoothColorCorrection;
        set => WrappedVariant.SelectedMaxSmoothColorCorrection = value;
    }
    public int SelectedBasicColorCorrection
    {
        get => WrappedVariant.SelectedBasicColorCorrection;
        set => WrappedVariant.SelectedBasicColorCorrection = value;
    }
    /// <summary>
    /// Unguarded pass-through for the color tag, unlike the keyword methods that follow.
    /// </summary>
    public int ColorTagId
    {
        get => WrappedVariant.ColorTagId;
        set => WrappedVariant.ColorTagId = value;
    }

    /// <summary>
    /// The list editing methods from here return false while no core variant is attached, instead
    /// of throwing; otherwise they return the core variant's own result.
    /// </summary>
    public bool AddKeyword(string keyword)
    {
        return WrappedVariant != null && WrappedVariant.AddKeyword(keyword);
    }

    public bool AddKeywords(IEnumerable<string> keywords)
    {
        return WrappedVariant != null && WrappedVariant.AddKeywords(keywords);
    }

    public bool RemoveKeyword(string keyword)
    {
        return WrappedVariant != null && WrappedVariant.RemoveKeyword(keyword);
    }

    public bool RemoveKeywordAt(int index)
    {
        return WrappedVariant != null && WrappedVariant.RemoveKeywordAt(index);
    }

    public bool ReplaceKeywordAt(int index, string replaceWith)
    {
        return WrappedVariant != null && WrappedVariant.ReplaceKeywordAt(index, replaceWith);
    }

    public void ResetKeywords(IEnumerable<string> argNewKeywords)
    {
        // Does nothing while no core variant is attached, since there is no result to report.
        if (WrappedVariant != null) WrappedVariant.ResetKeywords(argNewKeywords);
    }

    public bool InsertKeyword(int index, string keyword)
    {
        return WrappedVariant != null && WrappedVariant.InsertKeyword(index, keyword);
    }

    /// <summary>
    /// Subject code editing follows the same false-when-detached pattern as the keyword methods.
    /// </summary>
    public bool AddIptcSubjectCode(string subjectCode)
    {
        return WrappedVariant != null && WrappedVariant.AddIptcSubjectCode(subjectCode);
    }

    public bool RemoveIptcSubjectCode(string iptcSubjectCode)
    {
        return WrappedVariant != null && WrappedVariant.RemoveIptcSubjectCode(iptcSubjectCode);
    }

    public bool RemoveIptcSubjectCodeAt(int index)
    {
        return WrappedVariant != null && WrappedVariant.RemoveIptcSubjectCodeAt(index);
    }

    public bool ReplaceIptcSubjectCodeAt(int index, string replaceWith)
    {
        return WrappedVariant != null && WrappedVariant.ReplaceIptcSubjectCodeAt(index, replaceWith);
    }

    public bool InsertIptcSubjectCode(int index, string iptcSubjectCode)
    {
        return WrappedVariant != null && WrappedVariant.InsertIptcSubjectCode(index, iptcSubjectCode);
    }

    /// <summary>
    /// Scene editing follows the same false-when-detached pattern.
    /// </summary>
    public bool AddIptcImageScene(string scene)
    {
        return WrappedVariant != null && WrappedVariant.AddIptcImageScene(scene);
    }

    public bool RemoveIptcImageScene(string iptcImageScene)
    {
        return WrappedVariant != null && WrappedVariant.RemoveIptcImageScene(iptcImageScene);
    }

    public bool RemoveIptcImageSceneAt(int index)
    {
        return WrappedVariant != null && WrappedVariant.RemoveIptcImageSceneAt(index);
    }

    public bool ReplaceIptcImageSceneAt(int index, string replaceWith)
    {
        return WrappedVariant != null && WrappedVariant.ReplaceIptcImageSceneAt(index, replaceWith);
    }

    public bool InsertIptcImageScene(int index, string keyword)
    {
        return WrappedVariant != null && WrappedVariant.InsertIptcImageScene(index, keyword);
    }

    /// <summary>
    /// Supplemental category editing follows the same false-when-detached pattern.
    /// </summary>
    public bool AddSupplementalCategory(string category)
    {
        return WrappedVariant != null && WrappedVariant.AddSupplementalCategory(category);
    }

    public bool RemoveSupplementalCategory(string supplementalCategory)
    {
        return WrappedVariant != null && WrappedVariant.RemoveSupplementalCategory(supplementalCategory);
    }

    public bool RemoveSupplementalCategoryAt(int index)
    {
        return WrappedVariant != null && WrappedVariant.RemoveSupplementalCategoryAt(index);
    }

    public bool ReplaceSupplementalCategoryAt(int index, string replaceWith)
    {
        return WrappedVariant != null && WrappedVariant.ReplaceSupplementalCategoryAt(index, replaceWith);
    }

    public bool InsertSupplementalCategory(int index, string supplementalCategory)
    {
        return WrappedVariant != null && WrappedVariant.InsertSupplementalCategory(index, supplementalCategory);
    }

    /// <summary>
    /// Personality list editing follows the same false-when-detached pattern.
    /// </summary>
    public bool AddGettyPersonality(string category)
    {
        return WrappedVariant != null && WrappedVariant.AddGettyPersonality(category);
    }

    public bool RemoveGettyPersonality(string GettyPersonality)
    {
        return WrappedVariant != null && WrappedVariant.RemoveGettyPersonality(GettyPersonality);
    }

    public bool RemoveGettyPersonalityAt(int index)
    {
        return WrappedVariant != null && WrappedVariant.RemoveGettyPersonalityAt(index);
    }

    public bool ReplaceGettyPersonalityAt(int index, string replaceWith)
    {
        return WrappedVariant != null && WrappedVariant.ReplaceGettyPersonalityAt(index, replaceWith);
    }

    public bool InsertGettyPersonality(int index, string GettyPersonality)
    {
        return WrappedVariant != null && WrappedVariant.InsertGettyPersonality(index, GettyPersonality);
    }
    /// <summary>
    /// The list getters return null, not an empty list, while no core variant is attached.
    /// </summary>
    public IReadOnlyList<string> Keywords
    {
        get
        {
            return WrappedVariant == null ? null : WrappedVariant.Keywords;
        }
    }

    public IReadOnlyList<string> IptcImageScene
    {
        get
        {
            return WrappedVariant == null ? null : WrappedVariant.IptcImageScene;
        }
    }

    public IReadOnlyList<string> IptcContentSupplementalCategories
    {
        get
        {
            return WrappedVariant == null ? null : WrappedVariant.IptcContentSupplementalCategories;
        }
    }

    /// <summary>
    /// Single-value text fields, unlike the list getters, have no null check and need a core
    /// variant.
    /// </summary>
    public string IptcContentCategory
    {
        get => WrappedVariant.IptcContentCategory;
        set => WrappedVariant.IptcContentCategory = value;
    }

    public IReadOnlyList<string> IptcGettyPersonality
    {
        get
        {
            return WrappedVariant == null ? null : WrappedVariant.IptcGettyPersonality;
        }
    }

    public string IptcGettyOriginalFileName
    {
        get => WrappedVariant.IptcGettyOriginalFileName;
        set => WrappedVariant.IptcGettyOriginalFileName = value;
    }

    public string IptcGettyParentMEID
    {
        get => WrappedVariant.IptcGettyParentMEID;
        set => WrappedVariant.IptcGettyParentMEID = value;
    }

    /// <summary>
    /// Unguarded, unlike HasProcessHistory, so test HasProcessHistory or IsLimitedReadOnly before
    /// reading this.
    /// </summary>
    public IReadOnlyList<ProcessHistory> ProcessHistory => WrappedVariant.ProcessHistory;

    public float RotationAdjustment
    {
        get => WrappedVariant.RotationAdjustment;
        set => WrappedVariant.RotationAdjustment = value;
    }
    /// <summary>
    /// Crop rectangle and aspect ratio name, stored on the core variant.
    /// </summary>
    public CropRectangle CropRawUnconstrained
    {
        get => WrappedVariant.CropRawUnconstrained;
        set => WrappedVariant.CropRawUnconstrained = value;
    }
    public string CropAspectRatioName
    {
        get => WrappedVariant.CropAspectRatioName;
        set => WrappedVariant.CropAspectRatioName = value;
    }
    /// <summary>
    /// Creator and contact fields of the IPTC set, all unguarded text pass-throughs.
    /// </summary>
    public string IptcCreator
    {
        get => WrappedVariant.IptcCreator;
        set => WrappedVariant.IptcCreator = value;
    }
    public string IptcCreatorTitle
    {
        get => WrappedVariant.IptcCreatorTitle;
        set => WrappedVariant.IptcCreatorTitle = value;
    }
    public string IptcContactAddress
    {
        get => WrappedVariant.IptcContactAddress;
        set => WrappedVariant.IptcContactAddress = value;
    }
    public string IptcContactCity
    {
        get => WrappedVariant.IptcContactCity;
        set => WrappedVariant.IptcContactCity = value;
    }
    public string IptcContactState
    {
        get => WrappedVariant.IptcContactState;
        set => WrappedVariant.IptcContactState = value;
    }
    public string IptcContactPostcode
    {
        get => WrappedVariant.IptcContactPostcode;
        set => WrappedVariant.IptcContactPostcode = value;
    }
    public string IptcContactCountry
    {
        get => WrappedVariant.IptcContactCountry;
        set => WrappedVariant.IptcContactCountry = value;
    }
    public string IptcPhones
    {
        get => WrappedVariant.IptcPhones;
        set => WrappedVariant.IptcPhones = value;
    }
    public string IptcEmails
    {
        get => WrappedVariant.IptcEmails;
        set => WrappedVariant.IptcEmails = value;
    }
    public string IptcWebSites
    {
        get => WrappedVariant.IptcWebSites;
        set => WrappedVariant.IptcWebSites = value;
    }
    /// <summary>
    /// Content, image and status fields of the IPTC set; GetMetadataSnapshot reads four of the
    /// image location fields.
    /// </summary>
    public string IptcHeadline
    {
        get => WrappedVariant.IptcHeadline;
        set => WrappedVariant.IptcHeadline = value;
    }
    public string IptcDescription
    {
        get => WrappedVariant.IptcDescription;
        set => WrappedVariant.IptcDescription = value;
    }

    /// <summary>
    /// Returns null while no core variant is attached, like the other list getters.
    /// </summary>
    public IReadOnlyList<string> IptcSubjectCode
    {
        get
        {
            return WrappedVariant == null ? null : WrappedVariant.IptcSubjectCode;
        }
    }

    public string IptcDescriptionWriter
    {
        get => WrappedVariant.IptcDescriptionWriter;
        set => WrappedVariant.IptcDescriptionWriter = value;
    }
    public string IptcImageDateCreated
    {
        get => WrappedVariant.IptcImageDateCreated;
        set => WrappedVariant.IptcImageDateCreated = value;
    }
    public string IptcImageIntellectualGenre
    {
        get => WrappedVariant.IptcImageIntellectualGenre;
        set => WrappedVariant.IptcImageIntellectualGenre = value;
    }
    public string IptcImageLocation
    {
        get => WrappedVariant.IptcImageLocation;
        set => WrappedVariant.IptcImageLocation = value;
    }
    public string IptcImageCity
    {
        get => WrappedVariant.IptcImageCity;
        set => WrappedVariant.IptcImageCity = value;
    }
    public string IptcImageState
    {
        get => WrappedVariant.IptcImageState;
        set => WrappedVariant.IptcImageState = value;
    }
    public string IptcImageCountry
    {
        get => WrappedVariant.IptcImageCountry;
        set => WrappedVariant.IptcImageCountry = value;
    }
    public string IptcImageCountryCode
    {
        get => WrappedVariant.IptcImageCountryCode;
        set => WrappedVariant.IptcImageCountryCode = value;
    }
    public string IptcStatusTitle
    {
        get => WrappedVariant.IptcStatusTitle;
        set => WrappedVariant.IptcStatusTitle = value;
    }
    public string IptcStatusJobID
    {
        get => WrappedVariant.IptcStatusJobID;
        set => WrappedVariant.IptcStatusJobID = value;
    }
    public string IptcStatusInstructions
    {
        get => WrappedVariant.IptcStatusInstructions;
        set => WrappedVariant.IptcStatusInstructions = value;
    }
    public string IptcStatusProvider
    {
        get => WrappedVariant.IptcStatusProvider;
        set => WrappedVariant.IptcStatusProvider = value;
    }
    public string IptcStatusSource
    {
        get => WrappedVariant.IptcStatusSource;
        set => WrappedVariant.IptcStatusSource = value;
    }
    public string IptcCopyrightNotice
    {
        get => WrappedVariant.IptcCopyrightNotice;
        set => WrappedVariant.IptcCopyrightNotice = value;
    }
    public string IptcUsageTerms
    {
        get => WrappedVariant.IptcUsageTerms;
        set => WrappedVariant.IptcUsageTerms = value;
    }

    /// <summary>
    /// Camera and lens capture data; the text variants are read-only, while aperture and focal
    /// length can be written.
    /// </summary>
    public string ApertureText => WrappedVariant.ApertureText;
    public float Aperture
    {
        get => WrappedVariant.Aperture;
        set => WrappedVariant.Aperture = value;
    }

    public string ProductId => WrappedVariant.ProductId;
    public string CameraDisplayName => WrappedVariant.CameraDisplayName;
    public string FocalLengthText => WrappedVariant.FocalLengthText;
    public float FocalLength
    {
        get => WrappedVariant.FocalLength;
        set => WrappedVariant.FocalLength = value;
    }
    /// <summary>
    /// Shift and tilt values with their directions, plus the combined lens shift point.
    /// </summary>
    public float Shift
    {
        get => WrappedVariant.Shift;
        set => WrappedVariant.Shift = value;
    }
    public float ShiftDirection
    {
        get => WrappedVariant.ShiftDirection;
        set => WrappedVariant.ShiftDirection = value;
    }
    public float Tilt
    {
        get => WrappedVariant.Tilt;
        set => WrappedVariant.Tilt = value;
    }
    public float TiltDirection
    {
        get => WrappedVariant.TiltDirection;
        set => WrappedVariant.TiltDirection = value;
    }
    public ImmutablePoint LensShiftXY
    {
        get => WrappedVariant.LensShiftXY;
        set => WrappedVariant.LensShiftXY = value;
    }
    public CanvasClip AllowDistortedCorners
    {
        get => WrappedVariant.AllowDistortedCorners;
        set => WrappedVariant.AllowDistortedCorners = value;
    }
    public bool AllowCropOutsideOfImage
    {
        get => WrappedVariant.AllowCropOutsideOfImage;
        set => WrappedVariant.AllowCropOutsideOfImage = value;
    }
    /// <summary>
    /// False while limited read-only; the other lens aberration properties are unguarded.
    /// </summary>
    public bool LensGeometricAberrationValid => !IsLimitedReadOnly && WrappedVariant.LensGeometricAberrationValid;

    public PointF[] LensGeometricAberrationCurve
    {
        get => WrappedVariant.LensGeometricAberrationCurve;
        set => WrappedVariant.LensGeometricAberrationCurve = value;
    }
    public float LensGeometricAberrationAmount
    {
        get => WrappedVariant.LensGeometricAberrationAmount;
        set => WrappedVariant.LensGeometricAberrationAmount = value;
    }
    public SetCropType LensGeometricAberrationType
    {
        get => WrappedVariant.LensGeometricAberrationType;
        set => WrappedVariant.LensGeometricAberrationType = value;
    }
    public float LensGeometricAberrationScale
    {
        get => WrappedVariant.LensGeometricAberrationScale;
        set => WrappedVariant.LensGeometricAberrationScale = value;
    }
    /// <summary>
    /// Lens color cast, vignetting and keystone settings, each a direct pass-through.
    /// </summary>
    public bool LensColorCastValid
    {
        get => WrappedVariant.LensColorCastValid;
        set => WrappedVariant.LensColorCastValid = value;
    }
    public bool LensColorCast
    {
        get => WrappedVariant.LensColorCast;
        set => WrappedVariant.LensColorCast = value;
    }
    public float LensVignettingAmount
    {
        get => WrappedVariant.LensVignettingAmount;
        set => WrappedVariant.LensVignettingAmount = value;
    }
    public bool LensVignettingEnabled
    {
        get => WrappedVariant.LensVignettingEnabled;
        set => WrappedVariant.LensVignettingEnabled = value;
    }
    public VignettingCenter LensVignettingCenter
    {
        get => WrappedVariant.LensVignettingCenter;
        set => WrappedVariant.LensVignettingCenter = value;
    }
    public VignettingShape LensVignettingShape
    {
        get => WrappedVariant.LensVignettingShape;
        set => WrappedVariant.LensVignettingShape = value;
    }
    public float KeystoneAmount
    {
        get => WrappedVariant.KeystoneAmount;
        set => WrappedVariant.KeystoneAmount = value;
    }
    public float KeystoneAspect
    {
        get => WrappedVariant.KeystoneAspect;
        set => WrappedVariant.KeystoneAspect = value;
    }
    public float KeystoneFocalLength
    {
        get => WrappedVariant.KeystoneFocalLength;
        set => WrappedVariant.KeystoneFocalLength = value;
    }
    public float KeystoneTiltX
    {
        get => WrappedVariant.KeystoneTiltX;
        set => WrappedVariant.KeystoneTiltX = value;
    }
    public float KeystoneTiltY
    {
        get => WrappedVariant.KeystoneTiltY;
        set => WrappedVariant.KeystoneTiltY = value;
    }
    public float KeystoneH
    {
        get => WrappedVariant.KeystoneH;
        set => WrappedVariant.KeystoneH = value;
    }
    public float KeystoneV
    {
        get => WrappedVariant.KeystoneV;
        set => WrappedVariant.KeystoneV = value;
    }
    public float KeystoneSkew
    {
        get => WrappedVariant.KeystoneSkew;
        set => WrappedVariant.KeystoneSkew = value;
    }
    public PointF[] KeystoneRawPoints
    {
        get => WrappedVariant.KeystoneRawPoints;
        set => WrappedVariant.KeystoneRawPoints = value;
    }
    /// <summary>
    /// Read-only here; the lens ids are changed through the SetLensID overloads.
    /// </summary>
    public Guid LensId => WrappedVariant.LensId;
    public Guid LensRevisionID => WrappedVariant.LensRevisionID;
    public SafeLCCSideCarHandle LCCHandle => WrappedVariant.LCCHandle;

    public McSideCarID Lccid => WrappedVariant.Lccid;
    public string LccDisplayName => WrappedVariant.LccDisplayName;
    public bool LensLccIsAnalyzed => WrappedVariant.LensLccIsAnalyzed;
    public string LensLccBitmapHash => WrappedVariant.LensLccBitmapHash;
    /// <summary>
    /// Rating is written straight through; Promote and Demote further down also change the variant
    /// through the core variant.
    /// </summary>
    public int Rating
    {
        get => WrappedVariant.Rating;
        set => WrappedVariant.Rating = value;
    }

    /// <summary>
    /// Chromatic aberration settings, with lens and custom values and an origin choosing between
    /// them.
    /// </summary>
    public bool ChromaticAberrationValid
    {
        get => WrappedVariant.ChromaticAberrationValid;
        set => WrappedVariant.ChromaticAberrationValid = value;
    }
    public bool ChromaticAberrationEnabled
    {
        get => WrappedVariant.ChromaticAberrationEnabled;
        set => WrappedVariant.ChromaticAberrationEnabled = value;
    }
    public bool LensDiffractionCorrectionEnabled
    {
        get => WrappedVariant.LensDiffractionCorrectionEnabled;
        set => WrappedVariant.LensDiffractionCorrectionEnabled = value;
    }
    public ChromaticAberration ChromaticAberrationCustom
    {
        get => WrappedVariant.ChromaticAberrationCustom;
        set => WrappedVariant.ChromaticAberrationCustom = value;
    }
    public ChromaticAberration ChromaticAberrationLens
    {
        get => WrappedVariant.ChromaticAberrationLens;
        set => WrappedVariant.ChromaticAberrationLens = value;
    }
    public ChromaticAberrationOrigin ChromaticAberrationOrigin
    {
        get => WrappedVariant.ChromaticAberrationOrigin;
        set => WrappedVariant.ChromaticAberrationOrigin = value;
    }
    public string ChromaticAberrationCustomName
    {
        get => WrappedVariant.ChromaticAberrationCustomName;
        set => WrappedVariant.ChromaticAberrationCustomName = value;
    }

    /// <summary>
    /// Purple fringing, light falloff and LCC-related lens settings.
    /// </summary>
    public float PurpleFringingAmount
    {
        get => WrappedVariant.PurpleFringingAmount;
        set => WrappedVariant.PurpleFringingAmount = value;
    }
    public bool PurpleFringingValid
    {
        get => WrappedVariant.PurpleFringingValid;
        set => WrappedVariant.PurpleFringingValid = value;
    }
    public bool LensLightFallOffValid
    {
        get => WrappedVariant.LensLightFallOffValid;
        set => WrappedVariant.LensLightFallOffValid = value;
    }
    public PointF[] LensLightFallOffCurve
    {
        get => WrappedVariant.LensLightFallOffCurve;
        set => WrappedVariant.LensLightFallOffCurve = value;
    }
    public float LensLightFallOffAmount
    {
        get => WrappedVariant.LensLightFallOffAmount;
        set => WrappedVariant.LensLightFallOffAmount = value;
    }
    public bool LensLccLightFalloff
    {
        get => WrappedVariant.LensLccLightFalloff;
        set => WrappedVariant.LensLccLightFalloff = value;
    }
    public float LensLccLightFalloffAmount
    {
        get => WrappedVariant.LensLccLightFalloffAmount;
        set => WrappedVariant.LensLccLightFalloffAmount = value;
    }
    public bool LensLccDustRemovalEnabled
    {
        get => WrappedVariant.LensLccDustRemovalEnabled;
        set => WrappedVariant.LensLccDustRemovalEnabled = value;
    }
    public bool LensLccLightFalloffValid
    {
        get => WrappedVariant.LensLccLightFalloffValid;
        set => WrappedVariant.LensLccLightFalloffValid = value;
    }
    public bool LensLccDustRemovalValid
    {
        get => WrappedVariant.LensLccDustRemovalValid;
        set => WrappedVariant.LensLccDustRemovalValid = value;
    }

    /// <summary>
    /// Radial blur and chroma fringing curves, followed by the optic center settings.
    /// </summary>
    public bool LensRadialBlurValid
    {
        get => WrappedVariant.LensRadialBlurValid;
        set => WrappedVariant.LensRadialBlurValid = value;
    }
    public float LensRadialBlurAmount
    {
        get => WrappedVariant.LensRadialBlurAmount;
        set => WrappedVariant.LensRadialBlurAmount = value;
    }
    public PointF[] LensRadialBlurRadialCurve
    {
        get => WrappedVariant.LensRadialBlurRadialCurve;
        set => WrappedVariant.LensRadialBlurRadialCurve = value;
    }
    public PointF[] LensRadialBlurTransverseCurve
    {
        get => WrappedVariant.LensRadialBlurTransverseCurve;
        set => WrappedVariant.LensRadialBlurTransverseCurve = value;
    }
    public PointF[] LensChromaFringingBlueShiftCurve
    {
        get => WrappedVariant.LensChromaFringingBlueShiftCurve;
        set => WrappedVariant.LensChromaFringingBlueShiftCurve = value;
    }
    public PointF[] LensChromaFringingBlueRaCurve
    {
        get => WrappedVariant.LensChromaFringingBlueRaCurve;
        set => WrappedVariant.LensChromaFringingBlueRaCurve = value;
    }
    public PointF[] LensChromaFringingBlueStrengthCurve
    {
        get => WrappedVariant.LensChromaFringingBlueStrengthCurve;
        set => WrappedVariant.LensChromaFringingBlueStrengthCurve = value;
    }
    public PointF[] LensChromaFringingRedShiftCurve
    {
        get => WrappedVariant.LensChromaFringingRedShiftCurve;
        set => WrappedVariant.LensChromaFringingRedShiftCurve = value;
    }
    public PointF[] LensChromaFringingRedRaCurve
    {
        get => WrappedVariant.LensChromaFringingRedRaCurve;
        set => WrappedVariant.LensChromaFringingRedRaCurve = value;
    }
    public PointF[] LensChromaFringingRedStrengthCurve
    {
        get => WrappedVariant.LensChromaFringingRedStrengthCurve;
        set => WrappedVariant.LensChromaFringingRedStrengthCurve = value;
    }
    public bool LensOpticCenterEnabled
    {
        get => WrappedVariant.LensOpticCenterEnabled;
        set => WrappedVariant.LensOpticCenterEnabled = value;
    }
    public ImmutablePoint LensOpticCenter
    {
        get => WrappedVariant.LensOpticCenter;
        set => WrappedVariant.LensOpticCenter = value;
    }
    /// <summary>
    /// The spot list is immutable, so edits are made by assigning a new list.
    /// </summary>
    public ImmutableList<SpotRemovalList.Spot> SpotRemovalList
    {
        get => WrappedVariant.SpotRemovalList;
        set => WrappedVariant.SpotRemovalList = value;
    }
    /// <summary>
    /// Only forwards when the value differs, so assigning the current spot never reaches the core
    /// variant's setter.
    /// </summary>
    public int SelectedSpot
    {
        get => WrappedVariant.SelectedSpot;
        set
        {
            if (WrappedVariant.SelectedSpot != value)
            {
                WrappedVariant.SelectedSpot = value;
            }
        }
    }
    /// <summary>
    /// Read-only; annotation changes go through AddAnnotationsLine, RemoveAnnotationsLineAt,
    /// ResetAnnotations and SetAnnotations.
    /// </summary>
    public Annotations Annotations => WrappedVariant.Annotations;
    /// <summary>
    /// Corresponding points with the last selected point and last used id.
    /// </summary>
    public ImmutableList<CorrespondingPoint> CorrespondingPoints
    {
        get => WrappedVariant.CorrespondingPoints;
        set => WrappedVariant.CorrespondingPoints = value;
    }
    public int CorrespondingPointsLastSelectedPoint
    {
        get => WrappedVariant.CorrespondingPointsLastSelectedPoint;
        set => WrappedVariant.CorrespondingPointsLastSelectedPoint = value;
    }
    public int CorrespondingPointsLastUsedId
    {
        get => WrappedVariant.CorrespondingPointsLastUsedId;
        set => WrappedVariant.CorrespondingPointsLastUsedId = value;
    }
    /// <summary>
    /// The local adjustments layers read here also supply the per-layer ids in LayersDatabaseIds.
    /// </summary>
    public ILocalAdjustmentsLayerCollection LocalAdjustmentsLayers
    {
        get => WrappedVariant.LocalAdjustmentsLayers;
        set => WrappedVariant.LocalAdjustmentsLayers = value;
    }
    public IRetouchingLayerCollection RetouchingLayers
    {
        get => WrappedVariant.RetouchingLayers;
        set => WrappedVariant.RetouchingLayers = value;
    }
    public float RetouchingOpacity
    {
        get => WrappedVariant.RetouchingOpacity;
        set => WrappedVariant.RetouchingOpacity = value;
    }

    /// <summary>
    /// Retouching amounts for blemishes, dark circles, contouring, skin evening and stray hair.
    /// </summary>
    public float BlemishRemovalAmount
    {
        get => WrappedVariant.BlemishRemovalAmount;
        set => WrappedVariant.BlemishRemovalAmount = value;
    }
    public float DarkCirclesReductionAmount
    {
        get => WrappedVariant.DarkCirclesReductionAmount;
        set => WrappedVariant.DarkCirclesReductionAmount = value;
    }
    public float FaceSculptingContouring
    {
        get => WrappedVariant.FaceSculptingContouring;
        set => WrappedVariant.FaceSculptingContouring = value;
    }
    public float SkinEveningAmount
    {
        get => WrappedVariant.SkinEveningAmount;
        set => WrappedVariant.SkinEveningAmount = value;
    }
    public float SkinEveningTexture
    {
        get => WrappedVariant.SkinEveningTexture;
        set => WrappedVariant.SkinEveningTexture = value;
    }
    public float BodySkinEveningAmount
    {
        get => WrappedVariant.BodySkinEveningAmount;
        set => WrappedVariant.BodySkinEveningAmount = value;
    }

    public float BodySkinEveningTexture
    {
        get => WrappedVariant.BodySkinEveningTexture;
        set => WrappedVariant.BodySkinEveningTexture = value;
    }
    public float StrayHairRemovalInnerAmount
    {
        get => WrappedVariant.StrayHairRemovalInnerAmount;
        set => WrappedVariant.StrayHairRemovalInnerAmount = value;
    }
    public float StrayHairRemovalOuterAmount
    {
        get => WrappedVariant.StrayHairRemovalOuterAmount;
        set => WrappedVariant.StrayHairRemovalOuterAmount = value;
    }
    /// <summary>
    /// These two mask ids are read-only; change them through SetStrayHairProtectionMaskUUID and
    /// SetBlemishProtectionMaskUUID.
    /// </summary>
    public Guid StrayHairProtectionMaskUUID => WrappedVariant.StrayHairProtectionMaskUUID;
    public Guid BlemishProtectionMaskUUID => WrappedVariant.BlemishProtectionMaskUUID;

    /// <summary>
    /// Teeth and eye adjustments, with separate left, right and both-eyes amounts.
    /// </summary>
    public float TeethWhiteningDesaturation
    {
        get => WrappedVariant.TeethWhiteningDesaturation;
        set => WrappedVariant.TeethWhiteningDesaturation = value;
    }
    public float TeethWhiteningBrightness
    {
        get => WrappedVariant.TeethWhiteningBrightness;
        set => WrappedVariant.TeethWhiteningBrightness = value;
    }
    public float EyeBrightLeftIrisAmount
    {
        get => WrappedVariant.EyeBrightLeftIrisAmount;
        set => WrappedVariant.EyeBrightLeftIrisAmount = value;
    }

    public float EyeBrightLeftScleraAmount
    {
        get => WrappedVariant.EyeBrightLeftScleraAmount;
        set => WrappedVariant.EyeBrightLeftScleraAmount = value;
    }

    public float EyeBrightRightIrisAmount
    {
        get => WrappedVariant.EyeBrightRightIrisAmount;
        set => WrappedVariant.EyeBrightRightIrisAmount = value;
    }
    public float EyeBrightRightScleraAmount
    {
        get => WrappedVariant.EyeBrightRightScleraAmount;
        set => WrappedVariant.EyeBrightRightScleraAmount = value;
    }
    public float EyeBrightBothIrisAmount
    {
        get => WrappedVariant.EyeBrightBothIrisAmount;
        set => WrappedVariant.EyeBrightBothIrisAmount = value;
    }
    public float EyeBrightBothScleraAmount
    {
        get => WrappedVariant.EyeBrightBothScleraAmount;
        set => WrappedVariant.EyeBrightBothScleraAmount = value;
    }
    /// <summary>
    /// Skin tone settings come in all, face and body groups, each with temperature, tint,
    /// saturation and lightness.
    /// </summary>
    public float AllSkinToneTemperature
    {
        get => WrappedVariant.AllSkinToneTemperature;
        set => WrappedVariant.AllSkinToneTemperature = value;
    }
    public float AllSkinToneTint
    {
        get => WrappedVariant.AllSkinToneTint;
        set => WrappedVariant.AllSkinToneTint = value;
    }
    public float AllSkinToneSaturation
    {
        get => WrappedVariant.AllSkinToneSaturation;
        set => WrappedVariant.AllSkinToneSaturation = value;
    }
    public float AllSkinToneLightness
    {
        get => WrappedVariant.AllSkinToneLightness;
        set => WrappedVariant.AllSkinToneLightness = value;
    }
    public float FaceSkinToneTemperature
    {
        get => WrappedVariant.FaceSkinToneTemperature;
        set => WrappedVariant.FaceSkinToneTemperature = value;
    }
    public float FaceSkinToneTint
    {
        get => WrappedVariant.FaceSkinToneTint;
        set => WrappedVariant.FaceSkinToneTint = value;
    }
    public float FaceSkinToneSaturation
    {
        get => WrappedVariant.FaceSkinToneSaturation;
        set => WrappedVariant.FaceSkinToneSaturation = value;
    }
    public float FaceSkinToneLightness
    {
        get => WrappedVariant.FaceSkinToneLightness;
        set => WrappedVariant.FaceSkinToneLightness = value;
    }
    public float BodySkinToneTemperature
    {
        get => WrappedVariant.BodySkinToneTemperature;
        set => WrappedVariant.BodySkinToneTemperature = value;
    }
    public float BodySkinToneTint
    {
        get => WrappedVariant.BodySkinToneTint;
        set => WrappedVariant.BodySkinToneTint = value;
    }
    public float BodySkinToneSaturation
    {
        get => WrappedVariant.BodySkinToneSaturation;
        set => WrappedVariant.BodySkinToneSaturation = value;
    }
    public float BodySkinToneLightness
    {
        get => WrappedVariant.BodySkinToneLightness;
        set => WrappedVariant.BodySkinToneLightness = value;
    }
    public float AllSkinToneUniformityAmount
    {
        get => WrappedVariant.AllSkinToneUniformityAmount;
        set => WrappedVariant.AllSkinToneUniformityAmount = value;
    }
    public float FaceSkinToneUniformityAmount
    {
        get => WrappedVariant.FaceSkinToneUniformityAmount;
        set => WrappedVariant.FaceSkinToneUniformityAmount = value;
    }
    public float BodySkinToneUniformityAmount
    {
        get => WrappedVariant.BodySkinToneUniformityAmount;
        set => WrappedVariant.BodySkinToneUniformityAmount = value;
    }
    /// <summary>
    /// Nullable chroma values; null is forwarded as is to the core variant.
    /// </summary>
    public ColorRGB? AllSkinToneUniformityChroma
    {
        get => WrappedVariant.AllSkinToneUniformityChroma;
        set => WrappedVariant.AllSkinToneUniformityChroma = value;
    }
    public ColorRGB? AllSkinToneUniformityChromaDefault
    {
        get => WrappedVariant.AllSkinToneUniformityChromaDefault;
        set => WrappedVariant.AllSkinToneUniformityChromaDefault = value;
    }
    /// <summary>
    /// Neck inclusion flags for blemish removal and skin evening.
    /// </summary>
    public bool IncludeNeckInBlemishRemoval
    {
        get => WrappedVariant.IncludeNeckInBlemishRemoval;
        set => WrappedVariant.IncludeNeckInBlemishRemoval = value;
    }
    public bool IncludeNeckInSkinEvening
    {
        get => WrappedVariant.IncludeNeckInSkinEvening;
        set => WrappedVariant.IncludeNeckInSkinEvening = value;
    }

    /// <summary>
    /// A null id removes the stored key through UnsetValue instead of writing a value, and
    /// argNoUndo is not passed on in that branch. The key text must match the core variant's key
    /// for this property.
    /// </summary>
    public void SetStrayHairProtectionMaskUUID(Guid? argNewGuid, bool argNoUndo)
    {
        if (argNewGuid == null)
        {
            UnsetValue("StrayHairProtectionMaskUUID");
            return;
        }
        WrappedVariant.SetStrayHairProtectionMaskUUID(argNewGuid.Value, argNoUndo);
    }

    /// <summary>
    /// Same null handling as SetStrayHairProtectionMaskUUID, for the blemish protection mask key.
    /// </summary>
    public void SetBlemishProtectionMaskUUID(Guid? argNewGuid, bool argNoUndo)
    {
        if (argNewGuid == null)
        {
            UnsetValue("BlemishProtectionMaskUUID");
            return;
        }
        WrappedVariant.SetBlemishProtectionMaskUUID(argNewGuid.Value, argNoUndo);
    }

    //Test properties for image core demo
    public float Test1
    {
        get => WrappedVariant.Test1;
        set => WrappedVariant.Test1 = value;
    }
    public float Test2
    {
        get => WrappedVariant.Test2;
        set => WrappedVariant.Test2 = value;
    }
    public float Test3
    {
        get => WrappedVariant.Test3;
        set => WrappedVariant.Test3 = value;
    }
    public float Test4
    {
        get => WrappedVariant.Test4;
        set => WrappedVariant.Test4 = value;
    }
    public float Test5
    {
        get => WrappedVariant.Test5;
        set => WrappedVariant.Test5 = value;
    }
    public float Test6
    {
        get => WrappedVariant.Test6;
        set => WrappedVariant.Test6 = value;
    }
    public float Test7
    {
        get => WrappedVariant.Test7;
        set => WrappedVariant.Test7 = value;
    }
    public float Test8
    {
        get => WrappedVariant.Test8;
        set => WrappedVariant.Test8 = value;
    }
    public float Test9
    {
        get => WrappedVariant.Test9;
        set => WrappedVariant.Test9 = value;
    }
    public float Test10
    {
        get => WrappedVariant.Test10;
        set => WrappedVariant.Test10 = value;
    }
    public float Test11
    {
        get => WrappedVariant.Test11;
        set => WrappedVariant.Test11 = value;
    }
    public float Test12
    {
        get => WrappedVariant.Test12;
        set => WrappedVariant.Test12 = value;
    }
    public float Test13
    {
        get => WrappedVariant.Test13;
        set => WrappedVariant.Test13 = value;
    }
    public float Test14
    {
        get => WrappedVariant.Test14;
        set => WrappedVariant.Test14 = value;
    }
    public float Test15
    {
        get => WrappedVariant.Test15;
        set => WrappedVariant.Test15 = value;
    }
    public float Test16
    {
        get => WrappedVariant.Test16;
        set => WrappedVariant.Test16 = value;
    }

    /// <summary>
    /// False while limited read-only.
    /// </summary>
    public bool SettingsLoaded => !IsLimitedReadOnly && WrappedVariant.SettingsLoaded;

    /// <summary>
    /// Quarter turns are done by the core variant; the resulting rotation changes come back as
    /// property notifications.
    /// </summary>
    public void RotateLeft()
    {
        WrappedVariant.RotateLeft();
    }

    public void RotateRight()
    {
        WrappedVariant.RotateRight();
    }

    public void AdjustLensValidProperties()
    {
        WrappedVariant.AdjustLensValidProperties();
    }

    public void AdjustLensValidOnlyUIProperties()
    {
        WrappedVariant.AdjustLensValidOnlyUIProperties();
    }

    /// <summary>
    /// Forwards date and URL to the core variant's process history.
    /// </summary>
    public void AddProcessHistory(DateTime argProcessDate, string argUrl)
    {
        WrappedVariant.AddProcessHistory(argProcessDate, argUrl);
    }

    /// <summary>
    /// Two overloads: one takes the lens information record, the other the lens id and revision id
    /// directly.
    /// </summary>
    public void SetLensID(IC_LensInformation argLensInfo)
    {
        WrappedVariant.SetLensID(argLensInfo);
    }

    public void SetLensID(Guid argLensId, Guid argLensRevisionID)
    {
        WrappedVariant.SetLensID(argLensId, argLensRevisionID);
    }

    /// <summary>
    /// Annotation line editing, done by the core variant.
    /// </summary>
    public void AddAnnotationsLine(AnnotationsLine argAnnotationsLine)
    {
        WrappedVariant.AddAnnotationsLine(argAnnotationsLine);
    }

    public void RemoveAnnotationsLineAt(int argIndex)
    {
        WrappedVariant.RemoveAnnotationsLineAt(argIndex);
    }

    public void ResetAnnotations()
    {
        WrappedVariant.ResetAnnotations();
    }

    public void SetAnnotations(GARTARO.ModelCoreWrapper.Annotations argAnnotations)
    {
        WrappedVariant.SetAnnotations(argAnnotations);
    }

    /// <summary>
    /// Resets only the view settings chosen by argAffects.
    /// </summary>
    public void ResetView(VariantSettingsLayer.PropertyAffects argAffects)
    {
        WrappedVariant.ResetView(argAffects);
    }

    /// <summary>
    /// ResetProperties overloads differ in scope: everything, one named property, or a list of
    /// names, optionally ignoring the active layer and, in the last overload, preventing file
    /// changes.
    /// </summary>
    public void ResetProperties()
    {
        WrappedVariant.ResetProperties();
    }

    public void ResetProperties(string argPropertyName, bool argIgnoreActiveLayer = false)
    {
        WrappedVariant.ResetProperties(argPropertyName, argIgnoreActiveLayer);
    }

    public void ResetProperties(bool argIgnoreActiveLayer, params string[] argPropertyNames)
    {
        WrappedVariant.ResetProperties(argIgnoreActiveLayer, argPropertyNames);
    }

    /// <summary>
    /// Resets the named properties on the given local adjustments layer only.
    /// </summary>
    public void ResetLocalAdjustmentsLayerToDefaults(IEnumerable<string> argPropertiesToReset, IPropertySet argLaLayer)
    {
        WrappedVariant.ResetLocalAdjustmentsLayerToDefaults(argPropertiesToReset, argLaLayer);
    }

    public void ResetNonGeometricProperties()
    {
        WrappedVariant.ResetNonGeometricProperties();
    }

    public void ResetLocalAdjustmentLayers()
    {
        WrappedVariant.ResetLocalAdjustmentLayers();
    }

    public void ResetRetouchingLayers()
    {
        WrappedVariant.ResetRetouchingLayers();
    }

    public void ResetProperties(bool argIgnoreActiveLayer, bool argPreventFilesManipulation, params string[] argPropertyNames)
    {
        WrappedVariant.ResetProperties(argIgnoreActiveLayer, argPreventFilesManipulation, argPropertyNames);
    }

    /// <summary>
    /// Builds process settings from the core variant; the second overload also reports which
    /// retouching layers were used.
    /// </summary>
    public IC_ProcessSettings GetICProcessSettings()
    {
        return WrappedVariant.GetICProcessSettings();
    }

    public IC_ProcessSettings GetICProcessSettings(out List<int> argUsedRetouchingLayers, bool argDefaultDenoiseSettingsIfFileMissing = true)
    {
        return WrappedVariant.GetICProcessSettings(out argUsedRetouchingLayers, argDefaultDenoiseSettingsIfFileMissing);
    }

    /// <summary>
    /// The second variant leaves out local adjustment layers and, by default, still includes
    /// keystone.
    /// </summary>
    public ICProcessSettings GetProcessSettings()
    {
        return WrappedVariant.GetProcessSettings();
    }

    public ICProcessSettings GetProcessSettingsNoLocalAdjLayers(bool argIncludeKeystone = true)
    {
        return WrappedVariant.GetProcessSettingsNoLocalAdjLayers(argIncludeKeystone);
    }

    /// <summary>
    /// Returns null while no core variant is attached, through the null-conditional call.
    /// </summary>
    public IC_LCCInfo? GetVariantLCCInfo()
    {
        return WrappedVariant?.GetVariantLCCInfo();
    }

    public McSideCarID[] GetVariantLCCIds()
    {
        return WrappedVariant?.GetVariantLCCIds();
    }

    public McSideCarID[] GetVariantICCIds()
    {
        return WrappedVariant?.GetVariantICCIds();
    }
    /// <summary>
    /// Falls back to a new empty list when no core variant is attached, so callers can enumerate
    /// the result without a null check.
    /// </summary>
    public IEnumerable<McSideCarID> GetSerializedLCCIds()
    {
        return WrappedVariant?.GetSerializedLCCIds() ?? new List<McSideCarID>();
    }

    public IEnumerable<McSideCarID> GetLCCToPersist()
    {
        return WrappedVariant?.GetLCCToPersist() ?? new List<McSideCarID>();
    }

    /// <summary>
    /// Null while no core variant is attached; likewise for the ICC lookup below.
    /// </summary>
    public McLCCProfile GetLCCSideCarGivenID(McSideCarID id)
    {
        return WrappedVariant?.GetLCCSideCarGivenID(id);
    }

    /// <summary>
    /// Does nothing while no core variant is attached.
    /// </summary>
    public void UnloadLCCFromMemory(McSideCarID idToUnload)
    {
        WrappedVariant?.UnloadLCCFromMemory(idToUnload);
    }

    /// <summary>
    /// Same empty-list fallback as the LCC id methods.
    /// </summary>
    public IEnumerable<McSideCarID> GetSerializedICCIds()
    {
        return WrappedVariant?.GetSerializedICCIds() ?? new List<McSideCarID>();
    }

    public IEnumerable<McSideCarID> GetICCToPersist()
    {
        return WrappedVariant?.GetICCToPersist() ?? new List<McSideCarID>();
    }

    public McICCProfile GetICCSideCarGivenID(McSideCarID id)
    {
        return WrappedVariant?.GetICCSideCarGivenID(id);
    }

    public void UnloadICCFromMemory(McSideCarID idToUnload)
    {
        WrappedVariant?.UnloadICCFromMemory(idToUnload);
    }

    /// <summary>
    /// Unguarded; analytics are reported by the core variant itself.
    /// </summary>
    public void ReportVariantAnalytics()
    {
        WrappedVariant.ReportVariantAnalytics();
    }

    /// <summary>
    /// Settings loading and reloading are done by the core variant; SettingsLoaded,
    /// SettingsPartiallyLoaded and SettingsFullyLoaded report the result.
    /// </summary>
    public void AsyncPartialLoading()
    {
        WrappedVariant.AsyncPartialLoading();
    }

    public void ReloadSettings()
    {
        WrappedVariant.ReloadSettings();
    }

    public void LoadSettings()
    {
        WrappedVariant.LoadSettings();
    }

    /// <summary>
    /// Promote, Demote and Pick are unguarded pass-throughs.
    /// </summary>
    public void Promote()
    {
        WrappedVariant.Promote();
    }

    public void Demote()
    {
        WrappedVariant.Demote();
    }

    public void Pick()
    {
        WrappedVariant.Pick();
    }

    /// <summary>
    /// Modification flags read from the core variant, separate from this wrapper's IsMetadataDirty.
    /// </summary>
    public bool IsMetadataModified => WrappedVariant.IsMetadataModified;
    public bool IsModified => WrappedVariant.IsModified;
    public bool IsFilmNegative => WrappedVariant.IsFilmNegative;

    /// <summary>
    /// Metadata modification dates, one per source.
    /// </summary>
    public DateTime LastMetadataModificationDate
    {
        get => WrappedVariant.LastMetadataModificationDate;
        set => WrappedVariant.LastMetadataModificationDate = value;
    }
    public DateTime RAWMetadataModificationDate
    {
        get => WrappedVariant.RAWMetadataModificationDate;
        set => WrappedVariant.RAWMetadataModificationDate = value;
    }
    public DateTime XMPMetadataModificationDate
    {
        get => WrappedVariant.XMPMetadataModificationDate;
        set => WrappedVariant.XMPMetadataModificationDate = value;
    }

    /// <summary>
    /// Read-only capture values and their display texts.
    /// </summary>
    public float ShutterSpeed => WrappedVariant.ShutterSpeed;
    public string ShutterSpeedText => WrappedVariant.ShutterSpeedText;
    public int Iso => WrappedVariant.Iso;
    public float ExposureCompensation => WrappedVariant.ExposureCompensation;
    public float FlashCompensation => WrappedVariant.FlashCompensation;
    public string ExposureCompensationText => WrappedVariant.ExposureCompensationText;
    public string FlashCompensationText => WrappedVariant.FlashCompensationText;
    public string IsoText => WrappedVariant.IsoText;
    /// <summary>
    /// Index of this variant as kept by the core variant.
    /// </summary>
    public int VariantIndex => WrappedVariant.VariantIndex;
    public Orientation Orientation
    {
        get => WrappedVariant.Orientation;
        set => WrappedVariant.Orientation = value;
    }
    public ColorProfileMetadata ColorProfileMetadata => WrappedVariant.ColorProfileMetadata;
    public TechnicalProcessingMethod TechnicalProcessingMethod
    {
        get => WrappedVariant.TechnicalProcessingMethod;
        set => WrappedVariant.TechnicalProcessingMethod = value;
    }

    public McLCCProfile LCCSideCar => WrappedVariant.LCCSideCar;

    /// <summary>
    /// Does nothing while limited read-only; otherwise the core variant runs its buffered drawing
    /// through the given blocking executor.
    /// </summary>
    public void PerformBufferedLocalAdjustmentsDrawingOperations(Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation)
    {
        if (IsLimitedReadOnly) return;
        WrappedVariant?.PerformBufferedLocalAdjustmentsDrawingOperations(argExecuteBlockingDrawingOperation);
    }

    /// <summary>
    /// Orientation is recomputed by the core variant.
    /// </summary>
    public void UpdateOrientation()
    {
        WrappedVariant.UpdateOrientation();
    }

    /// <summary>
    /// Applies a sync change to the listed keys; resulting notifications come back through
    /// OnWrappedVariantPropertyChanged, and OnPropertyChanged tags the posted message with the
    /// sync-applying flag.
    /// </summary>
    public void ApplySyncChange(McVariantManagedHandle argNewValue, string[] argModifiedKeys)
    {
        WrappedVariant.ApplySyncChange(argNewValue, argModifiedKeys);
    }
    #endregion
    /// <summary>
    /// Disposes the core variant directly through the field, which is null-safe for a limited
    /// read-only variant, before the base class releases its own resources.
    /// </summary>
    protected override void ReleaseManagedResources()
    {
        mWrappedVariant?.Dispose();
        base.ReleaseManagedResources();
    }

    /// <summary>
    /// Raised after IsMetadataDirty is set, with this wrapper as sender.
    /// </summary>
    public event PropertyChangedEventHandler MetadataPropertyChanged;

    /// <summary>
    /// Bumps the sync, high-res and low-res counters in that order; it reads Settings, so a core
    /// variant must be attached.
    /// </summary>
    internal void IncrementSettingsCounter()
    {
        Settings.IncrementSyncCounter();
        Settings.IncrementHighResCounter();
        Settings.IncrementLowResCounter();
    }

    /// <summary>
    /// Writes into the dictionary returned by CommentCount, so the core variant's CommentCount
    /// setter is not called; the indexer adds a new collection UUID or replaces its count, and the
    /// notification is raised here.
    /// </summary>
    public void UpdateCommentCounter(string argCollectionUuid, int argCommentCounter)
    {
        WrappedVariant.CommentCount[argCollectionUuid] = argCommentCounter;
        OnPropertyChanged("CommentCount");
    }

    /// <summary>
    /// Read-only view of the same set that the associate and disassociate methods change.
    /// </summary>
    public IReadOnlyCollection<string> AssociatedCloudCollections => m_cloudCollections;

    /// <summary>
    /// Adding a UUID that is already present leaves the set unchanged.
    /// </summary>
    public void AssociateWithCloudCollection(string argCloudCollectionUuid)
    {
        lock (m_cloudCollections)
        {
            m_cloudCollections.Add(argCloudCollectionUuid);
        }
    }
    /// <summary>
    /// Removing a UUID that is not present is a no-op.
    /// </summary>
    public void DisassociateFromCloudCollection(string argCloudCollectionUuid)
    {
            lock (m_cloudCollections)
            {
                m_cloudCollections.Remove(argCloudCollectionUuid);
            }
    }

    /// <summary>
    /// All keyword and inclusion options are forwarded unchanged; the XMP text is built by the core
    /// variant.
    /// </summary>
    public string SerializeVariantInfoAsXmp(MetadataIncludeKeywordsMode argIncludeKeywordsMode, IEnumerable<string> argKeywordWhitelist, bool argMetadataIncludeRatingAndColorTag, bool argMetadataIncludeCopyright, bool argMetadataIncludeGps, bool argMetadataIncludeCameraData, bool argMetadataIncludeAllOther)
    {
        return WrappedVariant.SerializeVariantInfoAsXmp(argIncludeKeywordsMode, argKeywordWhitelist, argMetadataIncludeRatingAndColorTag, argMetadataIncludeCopyright, argMetadataIncludeGps, argMetadataIncludeCameraData, argMetadataIncludeAllOther);
    }

    /// <summary>
    /// One monitor shared by every instance, used to report tracked property changes in
    /// OnWrappedVariantPropertyChangedOldNewVal.
    /// </summary>
    private static readonly IUserAnalyticsMonitor s_userAnalyticsMonitor = new UserAnalyticsMonitorInstance();
}
