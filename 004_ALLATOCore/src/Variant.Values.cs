/*
 * Lets a variant of an image keep nearly all of its editing and metadata values in one
 * VariantSettings store, keyed by property name. Each stored property reads through GetValue,
 * which falls back to the store's default, and writes through SetValue; [CallerMemberName]
 * supplies the key unless a property passes its own. A static registry, built lazily by reflection
 * over VariantSettingsLayer, maps those names to the layer's keys and derives the geometry,
 * is-modified and sync property sets. List-valued metadata is edited on a copy and stored back as
 * a new read-only list, only when something changed. Engine process settings start from the engine
 * defaults and are filled by ProcessSettingsFiller from the variant, its layers and its image.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ALLATO.Common;
using ALLATO.Common.ColorProfiles;
using ALLATO.Common.ImageCore;
using ALLATO.Common.OpenCore;
using ALLATO.Core.AutoCrop;
using ALLATO.Core.DestinationProcessing;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.ModelEntities.Persistency;
using ALLATO.Core.Retouching;
using ALLATO.Core.Ranges;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using ALLATO.ImageCoreWrapper;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using ImgCore;
using ClarityMethod = GARTARO.ModelCoreWrapper.ClarityMethod;
using CropRectangle = ALLATO.Common.ImageCore.CropRectangle;
using PropertyRange = ALLATO.Common.ImageCore.PropertyRange;
using Range = ALLATO.Common.Range;

namespace ALLATO.Core
{
    /// <summary>
    /// The rest of the core variant: its identity, the image it belongs to, its settings store and
    /// the adjustment, lens and metadata values kept there under their property names, the
    /// list-valued metadata (keywords, IPTC lists, process history), LCC and ICC side cars and the
    /// process settings handed to the image engine.
    /// </summary>
    public sealed partial class Variant
    {
        /// <summary>
        /// May be null; members that read the image guard with ?. and fall back to empty, zero or
        /// -1 values instead of throwing.
        /// </summary>
        private readonly ICoreImage m_coreImage;
        /// <summary>
        /// Settled once in the constructor and written into the settings, so the variant and its
        /// store report the same id.
        /// </summary>
        private readonly Guid m_uuid;
        /// <summary>
        /// When non-null, the UndoManager setter hands the variant and its new undo manager to this
        /// collection, so the layers record in the same manager.
        /// </summary>
        private ILocalAdjustmentsLayerCollection m_localAdjustmentsLayersCurrentlyMonitoredForPropertyChangedEvents;
        /// <summary>
        /// Same role as the local adjustments collection above, for the retouching layers.
        /// </summary>
        private IRetouchingLayerCollection m_retouchingLayersCurrentlyMonitoredForPropertyChangedEvents;
        /// <summary>
        /// In-memory LCC profiles keyed by side car id; LCCSideCar looks up the current Lccid here,
        /// UnloadLCCFromMemory removes single entries and ReleaseManagedResources clears all of
        /// them.
        /// </summary>
        private readonly Dictionary<McSideCarID, McLCCProfile> m_lccSideCars = new Dictionary<McSideCarID, McLCCProfile>();
        /// <summary>
        /// In-memory ICC profiles; every ICC id query in this file returns all of this dictionary's
        /// keys.
        /// </summary>
        private readonly Dictionary<McSideCarID, McICCProfile> m_iccSideCars = new Dictionary<McSideCarID, McICCProfile>();
        /// <summary>
        /// True when settings were passed to the constructor or after LoadSettings has run;
        /// ReloadSettings clears it to force another load.
        /// </summary>
        private bool m_settingsLoaded;
        /// <summary>
        /// Set only by InjectSettings; while true, IsModified is true whatever values are set.
        /// </summary>
        private bool m_isModifiedFromDatabase;
        /// <summary>
        /// Stays -1 until InjectSettings supplies the database record id.
        /// </summary>
        private long m_databaseId = -1;
        /// <summary>
        /// Built from the store's McVariant in the constructor; it gets its history provider later,
        /// through InjectSettings.
        /// </summary>
        private readonly LazyProcessHistory m_processHistory;

        /// <summary>
        /// A variant of argCoreImage whose values live in argSettings (new empty settings when null).
        /// </summary>
        public Variant(ICoreImage argCoreImage, Guid argUuid, CoProcessingEngine argEngine, VariantSettings argSettings, IUndoManager argUndoManager)
            : base(argUndoManager)
        {
            m_coreImage = argCoreImage;
            // base.Settings must be assigned first: the Settings property below only casts
            // base.Settings, and every later step of the constructor reads or writes through it. A
            // null argument gets a fresh store, and m_settingsLoaded then stays false.
            base.Settings = argSettings ?? new VariantSettings();
            // The id given wins over the one the settings carry; a variant without either gets a
            // new one, which its settings keep from then on.
            m_uuid = argUuid != Guid.Empty ? argUuid : Settings.UUID != Guid.Empty ? Settings.UUID : Guid.NewGuid();
            // The chosen id is written back so a store that had no id, or a different one, now
            // carries the variant's id.
            Settings.UUID = m_uuid;
            Settings.ProcessingEngine = argEngine;
            Settings.UndoManager = argUndoManager;
            // Needs the store in place, since the history is created from its McVariant.
            m_processHistory = new LazyProcessHistory(Settings.McVariant);
            // Settings handed in count as loaded; a freshly created store does not, so a later
            // LoadSettings asks the image to load.
            m_settingsLoaded = argSettings != null;
            // Hands both layer collections to their listeners; ReleaseManagedResources passes null
            // to the same two methods.
            ListenToLocalAdjustmentsLayers(Settings.LocalAdjustmentsLayers);
            ListenToRetouchingLayers(Settings.RetouchingLayers);
        }

        /// <summary>
        /// Raised from OnSettingsPropertyChanged only for names listed in
        /// VariantPropertyStrings.MetaDataPropertiesAndIds, after the base handler has run.
        /// </summary>
        public event PropertyChangedEventHandler MetadataPropertyChanged;

        #region Identity, store and state

        /// <summary>
        /// Hides the base property with a typed view; the constructor stores a VariantSettings, and
        /// the cast throws if anything else is ever put in base.Settings.
        /// </summary>
        public new VariantSettings Settings => (VariantSettings)base.Settings;

        public Guid UUID => m_uuid;

        public ICoreImage CoreImage => m_coreImage;

        /// <summary>
        /// The place of this variant among its image's variants; -1 when the image does not hold it.
        /// </summary>
        public int VariantIndex => m_coreImage?.CoreVariants?.IndexOf(this) ?? -1;

        /// <summary>
        /// Read from the store; the constructor, UpdateProcessingEngine and the debug force setter
        /// are the writers shown here.
        /// </summary>
        public CoProcessingEngine ProcessingEngine => Settings.ProcessingEngine;

        /// <summary>
        /// The undo manager the variant's changes are recorded in; its settings record in it too.
        /// </summary>
        public override IUndoManager UndoManager
        {
            get => base.UndoManager;
            set
            {
                base.UndoManager = value;
                // The base value is always set; the store and both monitored layer collections
                // follow only when a store exists.
                if (Settings != null)
                {
                    Settings.UndoManager = value;
                    // The layers record in the variant's undo manager too.
                    m_localAdjustmentsLayersCurrentlyMonitoredForPropertyChangedEvents?.UpdateOwningVariantInformation(this, value);
                    m_retouchingLayersCurrentlyMonitoredForPropertyChangedEvents?.UpdateOwningVariantInformation(this, value);
                }
            }
        }

        public bool SettingsLoaded => m_settingsLoaded;

        /// <summary>
        /// Both this and SettingsFullyLoaded are false before loading; once loaded, exactly one of
        /// them is true, depending on the store's IsFullyLoaded.
        /// </summary>
        public bool SettingsPartiallyLoaded => m_settingsLoaded && !Settings.IsFullyLoaded;

        public bool SettingsFullyLoaded => m_settingsLoaded && Settings.IsFullyLoaded;

        /// <summary>
        /// True only while FillLensCurves writes its values; the finally block there sets it back
        /// even when a write throws.
        /// </summary>
        public bool UpdatingDependentProperties { get; private set; }

        /// <summary>
        /// Only raw files support lens correction; false without an image.
        /// AdjustLensValidOnlyUIProperties copies this into both lens valid flags.
        /// </summary>
        public bool IsLensCorrectionSupported => m_coreImage?.IsRawFile == true;

        /// <summary>
        /// Size.Empty without an image; UpdateOrientation then sees 0 by 0 and reports Square.
        /// </summary>
        public Size ImageDimensions => m_coreImage?.ImageDimensions ?? Size.Empty;

        public SizeF PixelSize => m_coreImage?.PixelSize ?? SizeF.Empty;

        public Size ProxyDimensions => m_coreImage?.ProxyDimensions ?? Size.Empty;

        /// <summary>
        /// True when a value that counts toward "modified" is set, or when the database said so
        /// before the settings were injected.
        /// </summary>
        public bool IsModified => m_isModifiedFromDatabase || GetAdjustedKeys().Intersect(PropertiesAffectingIsModified).Any()
                                  || LocalAdjustmentsLayers?.Any() == true;

        /// <summary>
        /// Read-only here; its key is its own name, supplied by CallerMemberName.
        /// </summary>
        public bool IsFilmNegative => GetValue<bool>();

        /// <summary>
        /// Takes over the state the database holds for this variant: whether it was modified, its
        /// process history and its record id.
        /// </summary>
        internal void InjectSettings(bool argIsModified, IProcessHistoryProvider argProcessHistoryProvider, long argDatabaseId)
        {
            // Only this method sets the database flag, the record id and the history provider; the
            // provider is given the same id.
            m_isModifiedFromDatabase = argIsModified;
            m_databaseId = argDatabaseId;
            m_processHistory.SetProcessHistoryProvider(argProcessHistoryProvider, argDatabaseId);
        }

        public void LoadSettings()
        {
            // The flag is set even without an image, so later calls do nothing until
            // ReloadSettings clears it.
            if (!m_settingsLoaded)
            {
                m_coreImage?.LoadSettings();
                m_settingsLoaded = true;
            }
        }

        public void ReloadSettings()
        {
            // Clearing the flag first is what makes LoadSettings ask the image again.
            m_settingsLoaded = false;
            LoadSettings();
        }

        public void AsyncPartialLoading()
        {
            // Runs the same synchronous load, so it returns only once LoadSettings has finished.
            LoadSettings();
        }

        public void ApplySyncChange(McVariantManagedHandle argNewValue, string[] argModifiedKeys)
        {
            // The store's sync handler is suppressed only while the incoming representation is
            // applied; the finally block turns it back on, so an exception from
            // SetMcRepresentation does not leave it suppressed.
            Settings.SuppressSyncPropertyChangeHandler = true;
            try
            {
                Settings.SetMcRepresentation(argNewValue, argModifiedKeys);
            }
            finally
            {
                Settings.SuppressSyncPropertyChangeHandler = false;
            }
        }

        public override string ToString()
        {
            // Gives file name, place among the image's variants and id, for example an empty name
            // and [-1] for a variant with no image.
            return $"{m_coreImage?.FileName} [{VariantIndex}] {m_uuid}";
        }

        public ReadOnlyCollection<string> GetAdjustedKeys()
        {
            // Only keys set in the store; a property that merely returns its default is not
            // listed.
            return Settings.GetSetKeys();
        }

        public IReadOnlyPropertySet GetValues(bool argIncludeSideCarBuffers, params string[] argKeys)
        {
            // Side car buffers (LCC, ICC) are held apart from the values, so both forms read the same.
            return Settings.GetValues(argKeys);
        }

        protected override void OnSettingsPropertyChanged(object argSender, PropertyChangedEventArgs argEventArgs)
        {
            base.OnSettingsPropertyChanged(argSender, argEventArgs);
            // A change with a null property name reaches the base handler but never raises
            // MetadataPropertyChanged.
            if (argEventArgs.PropertyName != null && VariantPropertyStrings.MetaDataPropertiesAndIds.ContainsKey(argEventArgs.PropertyName))
            {
                MetadataPropertyChanged?.Invoke(this, argEventArgs);
            }
        }

        protected override void ReleaseManagedResources()
        {
            // Listeners are detached before the side cars are cleared and before the base releases
            // its resources.
            ListenToLocalAdjustmentsLayers(null);
            ListenToRetouchingLayers(null);
            m_lccSideCars.Clear();
            m_iccSideCars.Clear();
            base.ReleaseManagedResources();
        }

        /// <summary>
        /// The value stored under the calling property's name (its default when unset).
        /// </summary>
        private new T GetValue<T>([CallerMemberName] string argKey = null)
        {
            // The key is the calling property's name unless one is passed, as the IPTC properties
            // below do where the store's name differs. A key not set in the store returns the
            // store's default for it, not default(T).
            return Settings.TryGetValue(argKey, out T value) ? value : Settings.GetDefaultValue<T>(argKey);
        }

        /// <summary>
        /// Stores argValue under the calling property's name.
        /// </summary>
        private void SetValue<T>(T argValue, [CallerMemberName] string argKey = null)
        {
            // The value comes first, so the explicit key, when given, is the second argument.
            Settings.SetValue(argKey, argValue);
        }

        #endregion

        #region What properties affect, ranges

        /// <summary>
        /// What a property affects, as the settings layer's registry says (its enum's values under
        /// the variant's name).
        /// </summary>
        public static class PropertyAffects
        {
            public const VariantSettingsLayer.PropertyAffects Nothing = VariantSettingsLayer.PropertyAffects.Nothing;
            public const VariantSettingsLayer.PropertyAffects Detail = VariantSettingsLayer.PropertyAffects.Detail;
            public const VariantSettingsLayer.PropertyAffects Color = VariantSettingsLayer.PropertyAffects.Color;
            public const VariantSettingsLayer.PropertyAffects Geometry = VariantSettingsLayer.PropertyAffects.Geometry;
        }

        /// <summary>
        /// Built once, on first use; the Lazy created from a factory defaults to thread-safe
        /// initialisation, so concurrent first callers share one dictionary.
        /// </summary>
        private static readonly Lazy<Dictionary<string, ulong>> s_propertyKeys = new Lazy<Dictionary<string, ulong>>(() =>
        {
            var keys = new Dictionary<string, ulong>();
            foreach (FieldInfo field in typeof(VariantSettingsLayer).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // A field qualifies only when it is a ulong and its name ends with "Key"
                // (ordinal); anything else on VariantSettingsLayer is ignored.
                if (field.FieldType != typeof(ulong) || !field.Name.EndsWith("Key", StringComparison.Ordinal))
                {
                    continue;
                }

                var key = (ulong)field.GetValue(null);
                // The dictionary is keyed by the name the layer gives the key, not by the field's
                // own name; keys with no name are skipped.
                string name = VariantSettingsLayer.GetVariantPropertyString(key);
                if (!string.IsNullOrEmpty(name))
                {
                    // Indexer assignment, so two fields yielding the same name do not throw; the
                    // one reflected last wins.
                    keys[name] = key;
                }
            }

            return keys;
        });

        /// <summary>
        /// The settings layer's key of the variant property argPropertyName; false for names that
        /// are no registered variant property.
        /// </summary>
        internal static bool TryGetPropertyKey(string argPropertyName, out ulong argKey)
        {
            argKey = 0;
            // A null name returns false with 0 instead of throwing from the dictionary lookup.
            return argPropertyName != null && s_propertyKeys.Value.TryGetValue(argPropertyName, out argKey);
        }

        /// <summary>
        /// ToArray takes a snapshot, so the sets below do not re-run the predicate on each
        /// enumeration.
        /// </summary>
        private static IEnumerable<string> PropertiesWhere(Func<ulong, bool> argPredicate) =>
            s_propertyKeys.Value.Where(p => argPredicate(p.Value)).Select(p => p.Key).ToArray();

        /// <summary>
        /// Static field initialisers run in text order within this file, so s_propertyKeys must
        /// stay declared above these three sets; moved below them, the sets would read a null field
        /// during type initialisation.
        /// </summary>
        public static readonly IReadOnlyCollection<string> PropertiesAffectingGeometry =
            PropertiesWhere(k => VariantSettingsLayer.GetPropertyAffects(k) == VariantSettingsLayer.PropertyAffects.Geometry).ToList().AsReadOnly();

        /// <summary>
        /// The set IsModified intersects with the store's set keys.
        /// </summary>
        public static readonly IReadOnlyCollection<string> PropertiesAffectingIsModified =
            PropertiesWhere(VariantSettingsLayer.AffectsIsModified).ToList().AsReadOnly();

        /// <summary>
        /// The properties that travel with cloud sync: those the settings persist.
        /// </summary>
        public static readonly IReadOnlyCollection<string> PropertiesAffectingSync =
            PropertiesWhere(VariantSettingsLayer.IsPersistableProperty).ToList().AsReadOnly();

        /// <summary>
        /// Null or unregistered names report Nothing rather than throwing.
        /// </summary>
        public static VariantSettingsLayer.PropertyAffects WhatDoesThePropertyAffect(string argPropertyName)
        {
            if (argPropertyName != null && s_propertyKeys.Value.TryGetValue(argPropertyName, out ulong key))
            {
                return VariantSettingsLayer.GetPropertyAffects(key);
            }

            return PropertyAffects.Nothing;
        }

        public PropertyRange GetPropertyRange(string argPropertyName)
        {
            var range = m_coreImage?.GetVariantPropertyRangesSource(ProcessingEngine)?.GetVariantPropertyRange(argPropertyName);
            // A range the image's source lacks, or one equal to the default value, falls back to
            // RangeDefinitions, so an image cannot report an all-default range.
            return range.HasValue && range.Value != default ? range.Value : RangeDefinitions.GetDefaultPropertyRange(argPropertyName);
        }

        /// <summary>
        /// argValue limited to the global range of argPropertyName; unchanged when it has none.
        /// </summary>
        private float ClampToRange(string argPropertyName, float argValue)
        {
            Range range = GetPropertyRange(argPropertyName).GlobalRange;
            if (range.IsEmpty)
            {
                return argValue;
            }

            return Math.Max(range.Start, Math.Min(range.End, argValue));
        }

        /// <summary>
        /// The part of argAngle off the nearest quarter turn (93 gives 3, 268 gives -2).
        /// </summary>
        public static float GetRotationAdjustment(float argAngle)
        {
            // Math.Round rounds halves to even: 45 gives 45 - 0 = 45, while 135 gives 135 - 180 =
            // -45.
            return argAngle - (float)Math.Round(argAngle / 90f) * 90f;
        }

        #endregion

        #region Processing engine

        /// <summary>
        /// Moves to the newest engine above the current one; DefaultIfEmpty yields the current
        /// engine when none is newer, and the method then returns without writing or raising an
        /// event.
        /// </summary>
        public void UpdateProcessingEngine(IColorProfileLibrary argColorProfileLibrary, Dictionary<string, float> argCropAspectRatios)
        {
            CoProcessingEngine newest = PossibleProcessingEngineUpdateValues().DefaultIfEmpty(ProcessingEngine).Max();
            if (newest == ProcessingEngine)
            {
                return;
            }

            // The store is written before PropertyChanged is raised, so handlers read the new
            // engine.
            Settings.ProcessingEngine = newest;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProcessingEngine)));
        }

        /// <summary>
        /// The engines newer than the variant's own.
        /// </summary>
        public CoProcessingEngine[] PossibleProcessingEngineUpdateValues()
        {
            // Compares the enum's underlying values; empty when the variant's engine is the
            // highest.
            return Enum.GetValues(typeof(CoProcessingEngine)).Cast<CoProcessingEngine>().Where(e => e > ProcessingEngine).ToArray();
        }

        public void ForceSetProcessingEngineValueAsAFavorForImageCoreDebug(CoProcessingEngine argValue)
        {
            // Unlike UpdateProcessingEngine, any engine is accepted, older ones included, and the
            // event is raised even when nothing changed.
            Settings.ProcessingEngine = argValue;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProcessingEngine)));
        }

        #endregion

        #region Camera values (from the image)

        /// <summary>
        /// Camera values come from the image, not from the store; without an image the numbers are
        /// 0 and the texts empty.
        /// </summary>
        public float ShutterSpeed => m_coreImage?.ShutterSpeedF ?? 0f;

        public string ShutterSpeedText => m_coreImage?.ShutterSpeed ?? string.Empty;

        public int Iso => m_coreImage?.ISORaw ?? 0;

        public string IsoText => m_coreImage?.ISO ?? string.Empty;

        public float ExposureCompensation => m_coreImage?.ExposureCompensationF ?? 0f;

        public string ExposureCompensationText => m_coreImage?.ExposureCompensation ?? string.Empty;

        public float FlashCompensation => m_coreImage?.FlashCompensationF ?? 0f;

        public string FlashCompensationText => m_coreImage?.FlashCompensation ?? string.Empty;

        /// <summary>
        /// A stored aperture above 0 wins and is formatted with the invariant culture: 2.8 gives
        /// "f/2.8", 8 gives "f/8". Otherwise the image's own text is used, or empty without an
        /// image.
        /// </summary>
        public string ApertureText => Aperture > 0 ? "f/" + Aperture.ToString("0.#", CultureInfo.InvariantCulture) : m_coreImage?.Aperture ?? string.Empty;

        /// <summary>
        /// Same rule as ApertureText: 50 gives "50 mm", 22.5 gives "22.5 mm"; 0 or less falls back
        /// to the image's text.
        /// </summary>
        public string FocalLengthText => FocalLength > 0 ? FocalLength.ToString("0.#", CultureInfo.InvariantCulture) + " mm" : m_coreImage?.FocalLength ?? string.Empty;

        /// <summary>
        /// Read from the image's metadata under the name "ProductId".
        /// </summary>
        public string ProductId => m_coreImage?.GetMetaDataValueString(nameof(ProductId)) ?? string.Empty;

        public string CameraDisplayName => m_coreImage?.CameraModel ?? string.Empty;

        /// <summary>
        /// Null without a profile; otherwise a new object is built on every read.
        /// </summary>
        public ColorProfileMetadata ColorProfileMetadata => ColorProfile == null
            ? null
            : new ColorProfileMetadata(ColorProfile.FilePathInLibrary, ColorProfile.displayName, ColorProfile.isLocal, ProductId);

        #endregion

        #region Orientation, rating, white balance

        public void RotateLeft()
        {
            // Adding 270 turns left by a quarter without going below 0 from a value in 0 to 359: 0
            // gives 270, 90 gives 0.
            Rotation = (Rotation + 270f) % 360f;
        }

        public void RotateRight()
        {
            // 270 gives 0; the modulo keeps repeated turns within one revolution.
            Rotation = (Rotation + 90f) % 360f;
        }

        /// <summary>
        /// The orientation of the processed image, from its dimensions after rotation.
        /// </summary>
        public void UpdateOrientation()
        {
            Size size = ImageDimensions;
            // Odd quarter-turn counts swap width and height. Negative turns count too: -90 rounds
            // to -1, and -1 & 1 is 1. A 45 degree rotation rounds 0.5 to 0 and does not swap.
            bool turned = ((int)Math.Round(Rotation / 90f) & 1) == 1;
            int width = turned ? size.Height : size.Width;
            int height = turned ? size.Width : size.Height;
            // A 6000 by 4000 image rotated by 90 gives width 4000, height 6000, so Portrait; 0 by
            // 0 without an image gives Square.
            Orientation = width == height ? Orientation.Square : width > height ? Orientation.Landscape : Orientation.Portrait;
        }

        public void SetCustomWhiteBalance(float argKelvin, float argTint)
        {
            // Both writes happen between SuspendLayout and ResumeLayout(Color); the finally block
            // makes sure ResumeLayout runs even when a write throws.
            Settings.SuspendLayout();
            try
            {
                WhiteBalanceTemperature = argKelvin;
                WhiteBalanceTint = argTint;
            }
            finally
            {
                Settings.ResumeLayout(PropertyAffects.Color);
            }
        }

        public void Promote()
        {
            // A negative stored rating counts as 0 before the step, and the result is capped at 5:
            // -1 gives 1, 4 gives 5, 5 stays 5.
            Rating = Math.Min(5, Math.Max(0, Rating) + 1);
        }

        public void Demote()
        {
            // Floors at 0 only: 0 stays 0, 3 gives 2.
            Rating = Math.Max(0, Rating - 1);
        }

        /// <summary>
        /// Picks the variant: the highest rating.
        /// </summary>
        public void Pick()
        {
            // Always writes 5, whatever the rating was.
            Rating = 5;
        }

        public void ResetAutoCropSettings()
        {
            // Unsetting, not writing a default, so the property returns the store's default and
            // the key no longer counts as set.
            Settings.UnsetValue(nameof(LastAutoCropPadding));
        }

        #endregion

        #region Lists of metadata values

        private IReadOnlyList<string> GetStringList(string argKey)
        {
            // A missing key or a stored null both give an empty array, so callers never get null.
            return Settings.TryGetValue(argKey, out IReadOnlyList<string> list) && list != null ? list : Array.Empty<string>();
        }

        /// <summary>
        /// Runs argChange on a copy of the list under argKey and stores the copy when it says it
        /// changed something.
        /// </summary>
        private bool ChangeStringList(string argKey, Func<List<string>, bool> argChange)
        {
            var list = GetStringList(argKey).ToList();
            if (!argChange(list))
            {
                return false;
            }

            Settings.SetValue(argKey, (IReadOnlyList<string>)list.AsReadOnly());
            return true;
        }

        /// <summary>
        /// Null or empty values are refused before the list is read, and a value already present is
        /// not added again; with ["a"], adding "a" returns false and writes nothing.
        /// </summary>
        private bool AddToList(string argKey, string argValue) =>
            !string.IsNullOrEmpty(argValue) && ChangeStringList(argKey, l => { if (l.Contains(argValue)) return false; l.Add(argValue); return true; });

        /// <summary>
        /// Removes the first occurrence only; false when the value is absent.
        /// </summary>
        private bool RemoveFromList(string argKey, string argValue) =>
            ChangeStringList(argKey, l => l.Remove(argValue));

        /// <summary>
        /// An index below 0 or at or past Count returns false without a write.
        /// </summary>
        private bool RemoveFromListAt(string argKey, int argIndex) =>
            ChangeStringList(argKey, l => { if (argIndex < 0 || argIndex >= l.Count) return false; l.RemoveAt(argIndex); return true; });

        private bool ReplaceInListAt(string argKey, int argIndex, string argValue) =>
            !string.IsNullOrEmpty(argValue) && ChangeStringList(argKey, l =>
            {
                // Fails for an index out of range or a value equal to the current entry; empty
                // values are refused earlier.
                if (argIndex < 0 || argIndex >= l.Count || l[argIndex] == argValue) return false;
                l[argIndex] = argValue;
                return true;
            });

        private bool InsertInList(string argKey, int argIndex, string argValue) =>
            !string.IsNullOrEmpty(argValue) && ChangeStringList(argKey, l =>
            {
                // An index equal to Count appends: with two entries, index 2 inserts at the end
                // and index 3 returns false. A value already in the list is refused.
                if (argIndex < 0 || argIndex > l.Count || l.Contains(argValue)) return false;
                l.Insert(argIndex, argValue);
                return true;
            });

        /// <summary>
        /// The keyword list behind the per-item edits below; empty when no keywords are stored.
        /// </summary>
        public IReadOnlyList<string> Keywords => GetStringList(nameof(Keywords));

        public bool AddKeyword(string argKeyword) => AddToList(nameof(Keywords), argKeyword);

        /// <summary>
        /// Empty entries are dropped, input duplicates collapse and existing keywords are skipped;
        /// ["a"] plus ["b", "b", "a", ""] stores ["a", "b"] and returns true. A null argKeywords
        /// throws from Where.
        /// </summary>
        public bool AddKeywords(IEnumerable<string> argKeywords) =>
            ChangeStringList(nameof(Keywords), l =>
            {
                int before = l.Count;
                l.AddRange(argKeywords.Where(k => !string.IsNullOrEmpty(k)).Distinct().Where(k => !l.Contains(k)).ToList());
                return l.Count != before;
            });

        public bool RemoveKeyword(string argKeyword) => RemoveFromList(nameof(Keywords), argKeyword);

        public bool RemoveKeywordAt(int argIndex) => RemoveFromListAt(nameof(Keywords), argIndex);

        public bool ReplaceKeywordAt(int argIndex, string argReplaceWith) => ReplaceInListAt(nameof(Keywords), argIndex, argReplaceWith);

        public bool InsertKeyword(int argIndex, string argKeyword) => InsertInList(nameof(Keywords), argIndex, argKeyword);

        public void ResetKeywords(IEnumerable<string> argNewKeywords)
        {
            // Replaces the list wholesale with duplicates removed; empty entries are kept here, a
            // null argument stores an empty list, and the write happens even when nothing changed.
            Settings.SetValue(nameof(Keywords), (IReadOnlyList<string>)(argNewKeywords ?? Enumerable.Empty<string>()).Distinct().ToList().AsReadOnly());
        }

        /// <summary>
        /// The IPTC lists use their keys from VariantPropertyStrings, not the property names.
        /// </summary>
        public IReadOnlyList<string> IptcSubjectCode => GetStringList(VariantPropertyStrings.IptcContentSubjectCodeProperty);

        public bool AddIptcSubjectCode(string argSubjectCode) => AddToList(VariantPropertyStrings.IptcContentSubjectCodeProperty, argSubjectCode);

        public bool RemoveIptcSubjectCode(string argSubjectCode) => RemoveFromList(VariantPropertyStrings.IptcContentSubjectCodeProperty, argSubjectCode);

        public bool RemoveIptcSubjectCodeAt(int argIndex) => RemoveFromListAt(VariantPropertyStrings.IptcContentSubjectCodeProperty, argIndex);

        public bool ReplaceIptcSubjectCodeAt(int argIndex, string argReplaceWith) => ReplaceInListAt(VariantPropertyStrings.IptcContentSubjectCodeProperty, argIndex, argReplaceWith);

        public bool InsertIptcSubjectCode(int argIndex, string argSubjectCode) => InsertInList(VariantPropertyStrings.IptcContentSubjectCodeProperty, argIndex, argSubjectCode);

        public IReadOnlyList<string> IptcImageScene => GetStringList(VariantPropertyStrings.IptcImageSceneProperty);

        public bool AddIptcImageScene(string argScene) => AddToList(VariantPropertyStrings.IptcImageSceneProperty, argScene);

        public bool RemoveIptcImageScene(string argScene) => RemoveFromList(VariantPropertyStrings.IptcImageSceneProperty, argScene);

        public bool RemoveIptcImageSceneAt(int argIndex) => RemoveFromListAt(VariantPropertyStrings.IptcImageSceneProperty, argIndex);

        public bool ReplaceIptcImageSceneAt(int argIndex, string argReplaceWith) => ReplaceInListAt(VariantPropertyStrings.IptcImageSceneProperty, argIndex, argReplaceWith);

        public bool InsertIptcImageScene(int argIndex, string argScene) => InsertInList(VariantPropertyStrings.IptcImageSceneProperty, argIndex, argScene);

        public IReadOnlyList<string> IptcContentSupplementalCategories => GetStringList(VariantPropertyStrings.IptcContentSupplementalCategoriesProperty);

        public bool AddSupplementalCategory(string argCategory) => AddToList(VariantPropertyStrings.IptcContentSupplementalCategoriesProperty, argCategory);

        public bool RemoveSupplementalCategory(string argCategory) => RemoveFromList(VariantPropertyStrings.IptcContentSupplementalCategoriesProperty, argCategory);

        public bool RemoveSupplementalCategoryAt(int argIndex) => RemoveFromListAt(VariantPropertyStrings.IptcContentSupplementalCategoriesProperty, argIndex);

        public bool ReplaceSupplementalCategoryAt(int argIndex, string argReplaceWith) => ReplaceInListAt(VariantPropertyStrings.IptcContentSupplementalCategoriesProperty, argIndex, argReplaceWith);

        public bool InsertSupplementalCategory(int argIndex, string argCategory) => InsertInList(VariantPropertyStrings.IptcContentSupplementalCategoriesProperty, argIndex, argCategory);

        /// <summary>
        /// Unlike the other IPTC lists, this one is stored under its own property name.
        /// </summary>
        public IReadOnlyList<string> IptcGettyPersonality => GetStringList(nameof(IptcGettyPersonality));

        public bool AddGettyPersonality(string argPersonality) => AddToList(nameof(IptcGettyPersonality), argPersonality);

        public bool RemoveGettyPersonality(string argPersonality) => RemoveFromList(nameof(IptcGettyPersonality), argPersonality);

        public bool RemoveGettyPersonalityAt(int argIndex) => RemoveFromListAt(nameof(IptcGettyPersonality), argIndex);

        public bool ReplaceGettyPersonalityAt(int argIndex, string argReplaceWith) => ReplaceInListAt(nameof(IptcGettyPersonality), argIndex, argReplaceWith);

        public bool InsertGettyPersonality(int argIndex, string argPersonality) => InsertInList(nameof(IptcGettyPersonality), argIndex, argPersonality);

        /// <summary>
        /// Read through LazyProcessHistory; a null history shows as an empty array.
        /// </summary>
        public IReadOnlyList<ProcessHistory> ProcessHistory => m_processHistory.GetProcessHistory() ?? Array.Empty<ProcessHistory>();

        /// <summary>
        /// Reading it goes through ProcessHistory, so it can trigger the lazy read.
        /// </summary>
        public bool HasProcessHistory => ProcessHistory.Count > 0;

        public void AddProcessHistory(DateTime argProcessDate, string argUrl)
        {
            // The history object reports whether the entry was taken, together with the lists
            // before and after.
            var (success, oldHistory, newHistory) = m_processHistory.AddProcessHistory(new ProcessHistory(argProcessDate, argUrl));
            if (success)
            {
                // Only a taken entry raises events: first the old/new pair, then PropertyChanged.
                OnSettingsPropertyChangedOldNewVal(this, nameof(ProcessHistory), oldHistory, newHistory);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProcessHistory)));
            }
        }

        public void ClearProcessHistory()
        {
            // Raises only PropertyChanged, without an old/new pair, and only when the history
            // reports that it cleared something.
            if (m_processHistory.ClearProcessHistory())
            {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProcessHistory)));
            }
        }

        public void UpdateCommentCounter(string argCollectionUuid, int argCommentCounter)
        {
            // The stored dictionary is copied, not edited, and the copy is stored back as a new
            // value: {A: 2} with B set to 5 stores a new {A: 2, B: 5}. A null collection id throws
            // from the dictionary indexer.
            var counts = CommentCount == null ? new Dictionary<string, int>() : new Dictionary<string, int>(CommentCount);
            counts[argCollectionUuid] = argCommentCounter;
            CommentCount = counts;
        }

        #endregion

        #region Annotations

        /// <summary>
        /// The annotations live in the store; the actions below change them through the store.
        /// </summary>
        public Annotations Annotations => Settings.Annotations;

        /// <summary>
        /// A null Annotations makes the comparison false, not an exception.
        /// </summary>
        public bool HasAnnotations => Annotations?.Lines.Count > 0;

        public void AddAnnotationsLine(AnnotationsLine argAnnotationsLine)
        {
            // Goes through DoOrRun, so the change can be undone when an undo manager is set.
            DoOrRun(new AddAnnotationsLineAction(Settings, argAnnotationsLine));
        }

        public void RemoveAnnotationsLineAt(int argIndex)
        {
            // An index out of range returns before any action is made, so nothing is recorded.
            if (argIndex < 0 || argIndex >= (Annotations?.Lines.Count ?? 0))
            {
                return;
            }

            DoOrRun(new RemoveAnnotationsLineAction(Settings, argIndex));
        }

        public void ResetAnnotations()
        {
            DoOrRun(new ResetAnnotationsAction(Settings));
        }

        public void SetAnnotations(Annotations argAnnotations)
        {
            DoOrRun(new SetAnnotationsAction(Settings, argAnnotations));
        }

        /// <summary>
        /// Runs argAction through the undo manager, or directly without one.
        /// </summary>
        private void DoOrRun(UndoableAction argAction)
        {
            // Reads the overridden UndoManager, which returns the base value.
            if (UndoManager != null)
            {
                UndoManager.Do(argAction);
            }
            else
            {
                argAction.Do();
            }
        }

        #endregion

        #region Lens and LCC

        /// <summary>
        /// Written only together with LensRevisionID by SetLensID.
        /// </summary>
        public Guid LensId => GetValue<Guid>();

        public Guid LensRevisionID => GetValue<Guid>();

        public void SetLensID(IC_LensInformation argLensInfo)
        {
            // Guid.TryParse sets the out value to Guid.Empty on failure, so an id that does not
            // parse is stored as Guid.Empty.
            Guid.TryParse(argLensInfo.lensID, out Guid lensId);
            Guid.TryParse(argLensInfo.revisionID, out Guid revisionId);
            SetLensID(lensId, revisionId);
        }

        public void SetLensID(Guid argLensId, Guid argLensRevisionID)
        {
            // The two keys are written one after the other, each as its own change.
            Settings.SetValue(nameof(LensId), argLensId);
            Settings.SetValue(nameof(LensRevisionID), argLensRevisionID);
        }

        /// <summary>
        /// Written by AdjustLensValidOnlyUIProperties, which stores whether the image is a raw
        /// file.
        /// </summary>
        public bool LensGeometricAberrationValid => GetValue<bool>();

        /// <summary>
        /// The id of the variant's current LCC; LCCSideCar and GetSerializedLCCIds read it.
        /// </summary>
        public McSideCarID Lccid => GetValue<McSideCarID>();

        /// <summary>
        /// Null when there is no id or the profile for that id is not in memory.
        /// </summary>
        public McLCCProfile LCCSideCar => Lccid != null && m_lccSideCars.TryGetValue(Lccid, out McLCCProfile profile) ? profile : null;

        /// <summary>
        /// The engine's handle of the variant's LCC, given when the LCC is matched to the variant.
        /// </summary>
        public SafeLCCSideCarHandle LCCHandle { get; private set; }

        /// <summary>
        /// Empty when the current LCC is not in memory.
        /// </summary>
        public string LccDisplayName => LCCSideCar?.displayName ?? string.Empty;

        /// <summary>
        /// True only while the profile for the current Lccid is held in m_lccSideCars.
        /// </summary>
        public bool LensLccIsAnalyzed => LCCSideCar != null;

        public string LensLccBitmapHash => GetValue<string>();

        /// <summary>
        /// The engine's description of the variant's LCC; none without an LCC handle.
        /// </summary>
        public IC_LCCInfo? GetVariantLCCInfo()
        {
            var handle = LCCHandle;
            // No engine call is made without a valid handle.
            if (handle == null || handle.IsInvalid)
            {
                return null;
            }

            // Any result other than resOK gives null; the filled info is used only on success.
            return ImgCoreDll.IC_LCCGetInfo(handle, out IC_LCCInfo info) == IC_Result.resOK ? info : (IC_LCCInfo?)null;
        }

        /// <summary>
        /// 1 when argLccRef is the variant's LCC handle, 0 otherwise.
        /// </summary>
        public int MatchLcc(SafeLCCSideCarHandle argLccRef)
        {
            // Compares object references: a different wrapper around the same engine handle gives
            // 0.
            return argLccRef != null && ReferenceEquals(argLccRef, LCCHandle) ? 1 : 0;
        }

        /// <summary>
        /// Every LCC held in memory, current or not.
        /// </summary>
        public McSideCarID[] GetVariantLCCIds() => m_lccSideCars.Keys.ToArray();

        /// <summary>
        /// Only the current id, zero or one entry, whatever is held in memory.
        /// </summary>
        public IEnumerable<McSideCarID> GetSerializedLCCIds() => Lccid == null ? Enumerable.Empty<McSideCarID>() : new[] { Lccid };

        /// <summary>
        /// The serialized id, kept only when its profile is in memory: with Lccid X and memory {X,
        /// Y}, GetVariantLCCIds gives X and Y but this gives X; with memory empty it gives nothing.
        /// </summary>
        public IEnumerable<McSideCarID> GetLCCToPersist() => GetSerializedLCCIds().Where(m_lccSideCars.ContainsKey).ToArray();

        public McLCCProfile GetLCCSideCarGivenID(McSideCarID argId) => argId != null && m_lccSideCars.TryGetValue(argId, out McLCCProfile profile) ? profile : null;

        public void UnloadLCCFromMemory(McSideCarID argIdToUnload)
        {
            if (argIdToUnload != null)
            {
                m_lccSideCars.Remove(argIdToUnload);
            }
        }

        public McSideCarID[] GetVariantICCIds() => m_iccSideCars.Keys.ToArray();

        /// <summary>
        /// Unlike the LCC queries, serialized and to-persist ICC ids are both every id held in
        /// memory.
        /// </summary>
        public IEnumerable<McSideCarID> GetSerializedICCIds() => m_iccSideCars.Keys.ToArray();

        public IEnumerable<McSideCarID> GetICCToPersist() => m_iccSideCars.Keys.ToArray();

        public McICCProfile GetICCSideCarGivenID(McSideCarID argId) => argId != null && m_iccSideCars.TryGetValue(argId, out McICCProfile profile) ? profile : null;

        public void UnloadICCFromMemory(McSideCarID argIdToUnload)
        {
            if (argIdToUnload != null)
            {
                m_iccSideCars.Remove(argIdToUnload);
            }
        }

        /// <summary>
        /// The lens values of the variant, as the lens correction tools read them back: geometric
        /// aberration and light fall-off amounts.
        /// </summary>
        private static (LensCurveValue lensGeometricAberration, LensCurveValue lensLightFalloff) GetLensCurves(ICoreVariant argVariant, IPropertySet argLayer)
        {
            // The layer is read when given, the variant otherwise; the valid flags always come
            // from the variant, even for a layer.
            IReadOnlyPropertySet source = (IReadOnlyPropertySet)argLayer ?? argVariant;
            // 100 for a valid correction and 0 otherwise are passed as the fallback for a value
            // the source lacks.
            return (new LensCurveValue(source.GetValue(nameof(LensGeometricAberrationAmount), argVariant.LensGeometricAberrationValid ? 100f : 0f)),
                    new LensCurveValue(source.GetValue(nameof(LensLightFallOffAmount), argVariant.LensLightFallOffValid ? 100f : 0f)));
        }

        /// <summary>
        /// Carries one lens correction amount from GetLensCurves to FillLensCurves.
        /// </summary>
        private readonly struct LensCurveValue
        {
            public LensCurveValue(float argAmount) => amount = argAmount;

            public readonly float amount;
        }

        /// <summary>
        /// Sets the lens correction values of argDestLayerSet (the variant when null) that the lens
        /// of the image supports: a valid correction starts at full amount.
        /// </summary>
        public void FillLensCurves(bool argAdjustAllLensProperties, IPropertySet argDestLayerSet, bool argForceAllPropertiesAdjustment = false)
        {
            // The variant itself is the destination when no layer set is given.
            IPropertySet destination = argDestLayerSet ?? this;
            UpdatingDependentProperties = true;
            try
            {
                // Read before any write, so both amounts come from the destination's state as it
                // was on entry.
                var curves = GetLensCurves(this, argDestLayerSet);
                // Either flag forces the write; otherwise only a missing value is filled. With
                // both flags false and LensLightFallOffAmount already set, only the geometric
                // amount is written.
                if (argAdjustAllLensProperties || argForceAllPropertiesAdjustment || !destination.Contains(nameof(LensGeometricAberrationAmount)))
                {
                    destination.SetValue(nameof(LensGeometricAberrationAmount), curves.lensGeometricAberration.amount);
                }

                if (argAdjustAllLensProperties || argForceAllPropertiesAdjustment || !destination.Contains(nameof(LensLightFallOffAmount)))
                {
                    destination.SetValue(nameof(LensLightFallOffAmount), curves.lensLightFalloff.amount);
                }
            }
            finally
            {
                UpdatingDependentProperties = false;
            }
        }

        /// <summary>
        /// Clears the lens corrections the image cannot have.
        /// </summary>
        public void AdjustLensValidProperties()
        {
            // The valid flags are refreshed first because the two checks below read them; on a
            // non-raw image both become false and both amounts are unset.
            AdjustLensValidOnlyUIProperties();
            if (!LensGeometricAberrationValid)
            {
                Settings.UnsetValue(nameof(LensGeometricAberrationAmount));
            }

            if (!LensLightFallOffValid)
            {
                Settings.UnsetValue(nameof(LensLightFallOffAmount));
            }
        }

        /// <summary>
        /// Marks which lens corrections the image supports, for the tools to show.
        /// </summary>
        public void AdjustLensValidOnlyUIProperties()
        {
            // Both flags get the same value; the image supports both lens corrections or neither.
            bool supported = IsLensCorrectionSupported;
            Settings.SetValue(nameof(LensGeometricAberrationValid), supported);
            Settings.SetValue(nameof(LensLightFallOffValid), supported);
        }

        #endregion

        #region Process settings

        /// <summary>
        /// The engine's process settings for this variant: the engine's defaults filled from the
        /// variant's values, layers and crop (<see cref="ProcessSettingsFiller"/>).
        /// </summary>
        public IC_ProcessSettings GetICProcessSettings()
        {
            return GetICProcessSettings(out _);
        }

        public IC_ProcessSettings GetICProcessSettings(out List<int> argUsedRetouchingLayers, bool argDefaultDenoiseSettingsIfFileMissing = true)
        {
            // Starts from the engine's defaults; without an image these defaults are returned with
            // an empty list of used retouching layers.
            IC_ProcessSettings settings = ImageCoreProcessor.GetDefaultProcessSettings();
            argUsedRetouchingLayers = new List<int>();
            if (CoreImage != null)
            {
                // The filler reads the variant, its local adjustment and retouching layers and the
                // image, and reports which retouching layers it used.
                ProcessSettingsFiller.FillProcessSettings(ref settings, ProcessingEngine, CoreImage, this, LocalAdjustmentsLayers, RetouchingLayers,
                                                          argDefaultDenoiseSettingsIfFileMissing, out argUsedRetouchingLayers);
            }

            return settings;
        }

        public ICProcessSettings GetProcessSettings()
        {
            // The same settings as GetICProcessSettings, layers included, wrapped for callers that
            // take ICProcessSettings.
            IC_ProcessSettings settings = GetICProcessSettings();
            return new ICProcessSettings(ref settings);
        }

        /// <summary>
        /// The process settings of the variant's own values, without its layers; without the
        /// keystone correction when argIncludeKeystone is false.
        /// </summary>
        public ICProcessSettings GetProcessSettingsNoLocalAdjLayers(bool argIncludeKeystone = true)
        {
            IC_ProcessSettings settings = ImageCoreProcessor.GetDefaultProcessSettings();
            if (CoreImage != null)
            {
                // This overload takes the variant's values instead of the variant and its layers,
                // so neither kind of layer is applied.
                ProcessSettingsFiller.FillProcessSettings(ref settings, ProcessingEngine, GetValues(), CoreImage, false);
            }

            if (!argIncludeKeystone)
            {
                // Cleared after filling, so the default overrides whatever keystone the filler
                // set.
                settings.geometryKeystone = default;
            }

            return new ICProcessSettings(ref settings);
        }

        /// <summary>
        /// Runs the drawing that each local adjustment layer has buffered, through the given
        /// executor, on the process settings of this variant.
        /// </summary>
        public void PerformBufferedLocalAdjustmentsDrawingOperations(Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingDrawingOperation)
        {
            var layers = LocalAdjustmentsLayers;
            var imageHandle = CoreImage?.Handle?.Handle;
            // Without layers or a native image handle there is nothing to draw on, and nothing is
            // computed.
            if (layers == null || imageHandle == null)
            {
                return;
            }

            // Computed once and passed by ref to each layer in turn, so a change one layer makes
            // to the settings is seen by the next.
            IC_ProcessSettings settings = GetICProcessSettings();
            foreach (CoreLocalAdjustmentsLayer layer in layers)
            {
                // Layers with no buffered operations are skipped, so no index lookup is made for
                // them.
                if (layer.HasBufferedDrawingOperations())
                {
                    int layerIndex = ((IReadOnlyLocalAdjustmentsLayerCollection)layers).IndexOf(layer, false);
                    layer.PerformBufferedDrawingOperations(imageHandle, layerIndex, argExecuteBlockingDrawingOperation, ref settings);
                }
            }
        }

        /// <summary>
        /// The variant's values are reported one by one as they change (through the document's
        /// variant); there is nothing more to send here.
        /// </summary>
        public void ReportVariantAnalytics()
        {
        }

        /// <summary>
        /// The variant's metadata as an XMP packet: rating and colour tag, the IPTC values and the
        /// keywords the mode lets through.
        /// </summary>
        public string SerializeVariantInfoAsXmp(MetadataIncludeKeywordsMode argIncludeKeywordsMode = MetadataIncludeKeywordsMode.All, IEnumerable<string> argKeywordWhitelist = null,
                                                bool argMetadataIncludeRatingAndColorTag = true, bool argMetadataIncludeCopyright = true, bool argMetadataIncludeGps = true,
                                                bool argMetadataIncludeCameraData = true, bool argMetadataIncludeAllOther = true)
        {
            // The RDF, XMP, Dublin Core and Photoshop namespaces the XMP standard uses; the
            // prefixes are declared on the description element.
            var rdf = System.Xml.Linq.XNamespace.Get("http://www.w3.org/1999/02/22-rdf-syntax-ns#");
            var xmp = System.Xml.Linq.XNamespace.Get("http://ns.adobe.com/xap/1.0/");
            var dc = System.Xml.Linq.XNamespace.Get("http://purl.org/dc/elements/1.1/");
            var photoshop = System.Xml.Linq.XNamespace.Get("http://ns.adobe.com/photoshop/1.0/");
            var description = new System.Xml.Linq.XElement(rdf + "Description", new System.Xml.Linq.XAttribute(rdf + "about", string.Empty),
                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "xmp", xmp.NamespaceName),
                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "dc", dc.NamespaceName),
                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "photoshop", photoshop.NamespaceName));

            // Wraps items in an unordered rdf:Bag, one rdf:li each; used for the keywords.
            System.Xml.Linq.XElement Bag(System.Xml.Linq.XName argName, IEnumerable<string> argItems) =>
                new System.Xml.Linq.XElement(argName, new System.Xml.Linq.XElement(rdf + "Bag", argItems.Select(i => new System.Xml.Linq.XElement(rdf + "li", i))));
            // A language alternative with a single x-default entry; XNamespace.Xml writes the
            // attribute as xml:lang.
            System.Xml.Linq.XElement Alt(System.Xml.Linq.XName argName, string argText) =>
                new System.Xml.Linq.XElement(argName, new System.Xml.Linq.XElement(rdf + "Alt",
                    new System.Xml.Linq.XElement(rdf + "li", new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xml + "lang", "x-default"), argText)));

            if (argMetadataIncludeRatingAndColorTag)
            {
                // Written whenever the flag is on, a rating of 0 included.
                description.Add(new System.Xml.Linq.XElement(xmp + "Rating", Rating));
            }

            // Skipped when the notice is empty, even with the flag on.
            if (argMetadataIncludeCopyright && !string.IsNullOrEmpty(IptcCopyrightNotice))
            {
                description.Add(Alt(dc + "rights", IptcCopyrightNotice));
            }

            if (argMetadataIncludeAllOther)
            {
                // Each value is written only when it is not empty; the creator goes into an
                // ordered rdf:Seq of one entry.
                if (!string.IsNullOrEmpty(IptcCreator)) description.Add(new System.Xml.Linq.XElement(dc + "creator", new System.Xml.Linq.XElement(rdf + "Seq", new System.Xml.Linq.XElement(rdf + "li", IptcCreator))));
                if (!string.IsNullOrEmpty(IptcHeadline)) description.Add(new System.Xml.Linq.XElement(photoshop + "Headline", IptcHeadline));
                if (!string.IsNullOrEmpty(IptcDescription)) description.Add(Alt(dc + "description", IptcDescription));
                if (!string.IsNullOrEmpty(IptcImageCity)) description.Add(new System.Xml.Linq.XElement(photoshop + "City", IptcImageCity));
                if (!string.IsNullOrEmpty(IptcImageCountry)) description.Add(new System.Xml.Linq.XElement(photoshop + "Country", IptcImageCountry));
            }

            // Export mode writes only the keywords the whitelist lets through.
            IEnumerable<string> keywords = argIncludeKeywordsMode == MetadataIncludeKeywordsMode.Export && argKeywordWhitelist != null
                ? Keywords.Where(argKeywordWhitelist.Contains)
                : Keywords;
            // No keywords left means no dc:subject element at all.
            if (keywords.Any())
            {
                description.Add(Bag(dc + "subject", keywords));
            }

            var meta = System.Xml.Linq.XNamespace.Get("adobe:ns:meta/");
            // The description goes inside rdf:RDF inside x:xmpmeta, which declares the x and rdf
            // prefixes.
            var xmpmeta = new System.Xml.Linq.XElement(meta + "xmpmeta",
                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "x", meta.NamespaceName),
                new System.Xml.Linq.XAttribute(System.Xml.Linq.XNamespace.Xmlns + "rdf", rdf.NamespaceName),
                new System.Xml.Linq.XElement(rdf + "RDF", description));
            // Written on one line; XElement.ToString adds no XML declaration.
            return xmpmeta.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        #endregion

        #region Stored values
        /// <summary>
        /// Each stored property reads and writes under its own name through CallerMemberName, so
        /// renaming one changes the key it uses and breaks its link to the registry names in
        /// s_propertyKeys. ResetAutoCropSettings unsets this one.
        /// </summary>
        public LastAutoCropPadding LastAutoCropPadding
        {
            get => GetValue<LastAutoCropPadding>();
            set => SetValue(value);
        }

        /// <summary>
        /// UpdateCommentCounter writes this as a new dictionary each time, keyed by collection id.
        /// </summary>
        public Dictionary<String,Int32> CommentCount
        {
            get => GetValue<Dictionary<String,Int32>>();
            set => SetValue(value);
        }

        /// <summary>
        /// ColorProfileMetadata is built from this profile.
        /// </summary>
        [Category("Base Characteristics")]
        public McICCProfile ColorProfile
        {
            get => GetValue<McICCProfile>();
            set => SetValue(value);
        }

        [Category("Base Characteristics")]
        public TechnicalProcessingMethod TechnicalProcessingMethod
        {
            get => GetValue<TechnicalProcessingMethod>();
            set => SetValue(value);
        }

        /// <summary>
        /// The black and white values, like the other numeric properties, are stored as given; any
        /// range limits are kept by the store or by callers.
        /// </summary>
        [Category("Black & White")]
        public float BwYellow
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwGreen
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwBlue
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwCyan
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwMagenta
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwRed
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwLightHue
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwLightSaturation
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwDarkHue
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Black & White")]
        public float BwDarkSaturation
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// A flag stored apart from the channel values above.
        /// </summary>
        [Category("Black & White")]
        public bool BwEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Base Characteristics")]
        public FilmCurve FilmCurve
        {
            get => GetValue<FilmCurve>();
            set => SetValue(value);
        }

        /// <summary>
        /// The exposure group's values live under their property names like the rest of this
        /// region.
        /// </summary>
        [Category("Exposure")]
        public float Exposure
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Exposure")]
        public float Contrast
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Exposure")]
        public float Brightness
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Exposure")]
        public float Saturation
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Dynamic Recovery")]
        public float ShadowRecovery
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Dynamic Recovery")]
        public float HighlightRecovery
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Dynamic Recovery")]
        public float WhiteRecovery
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Dynamic Recovery")]
        public float BlackRecovery
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// SetCustomWhiteBalance writes temperature and tint together; this colour value is stored
        /// apart from them.
        /// </summary>
        [Category("White Balance")]
        public ColorRGB WhiteBalance
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        /// <summary>
        /// Written by SetCustomWhiteBalance together with WhiteBalanceTint.
        /// </summary>
        [Category("White Balance")]
        public float WhiteBalanceTemperature
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("White Balance")]
        public float WhiteBalanceTint
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Color Balance")]
        public ColorRGB ColorBalance
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Color Balance")]
        public ColorRGB ColorBalanceShadow
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Color Balance")]
        public ColorRGB ColorBalanceMidtone
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Color Balance")]
        public ColorRGB ColorBalanceHighlight
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Dehaze")]
        public float DehazeAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Dehaze")]
        public ColorRGB DehazeColor
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        /// <summary>
        /// Kept under its own key, apart from DehazeColor.
        /// </summary>
        [Category("Dehaze")]
        public ColorRGB CalculatedDehazeColor
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Dehaze")]
        public ColorRGB DehazeLevelLow
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Dehaze")]
        public ColorRGB DehazeLevelHigh
        {
            get => GetValue<ColorRGB>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float MidtoneR
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float MidtoneG
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float MidtoneB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float MidtoneRGB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float ShadowR
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float ShadowG
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float ShadowB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float ShadowRGB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float HighlightR
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float HighlightG
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float HighlightB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float HighlightRGB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetShadowR
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetShadowG
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetShadowB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetShadowRGB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetHighlightR
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetHighlightG
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetHighlightB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Levels")]
        public float TargetHighlightRGB
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// Curve points as arrays of PointF, stored as whole values.
        /// </summary>
        [Category("Curves")]
        public PointF[] GradationCurveRed
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Curves")]
        public PointF[] GradationCurveGreen
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Curves")]
        public PointF[] GradationCurveBlue
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Curves")]
        public PointF[] GradationCurveY
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Curves")]
        public PointF[] GradationCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float UnsharpMaskAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float UnsharpMaskRadius
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float UnsharpMaskThreshold
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float UnsharpMaskHalo
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public UsmMethod UnsharpMaskMethod
        {
            get => GetValue<UsmMethod>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float ColorNoiseReductionAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float NoiseReductionAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float CleanNoiseAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public int SurfaceSmoothnessAmount
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        [Category("Details")]
        public int NoiseDetailsAmount
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        [Category("Details")]
        public DenoiseMethod DenoiseMethod
        {
            get => GetValue<DenoiseMethod>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float AIDenoiseAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// Stored under its own name; unlike its neighbours it has no category attribute.
        /// </summary>
        public string ConnectorsAction
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float FilmGrainAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float FilmGrainDensity
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float FilmGrainGranularity
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public FilmGrainType FilmGrainType
        {
            get => GetValue<FilmGrainType>();
            set => SetValue(value);
        }

        /// <summary>
        /// Read by RotateLeft, RotateRight and UpdateOrientation; the setter stores any value, and
        /// only the two rotate methods apply the modulo.
        /// </summary>
        [Category("Composition")]
        public float Rotation
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        public float RotationAdjustmentWithFlip
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        public CanvasFlip Flip
        {
            get => GetValue<CanvasFlip>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float Clarity
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float ClarityStructure
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public ClarityMethod ClarityMethod
        {
            get => GetValue<ClarityMethod>();
            set => SetValue(value);
        }

        [Category("Details")]
        public float MoireAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Details")]
        public int MoirePattern
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        [Category("Details")]
        public ColorCorrectionList AdvancedColorCorrections
        {
            get => GetValue<ColorCorrectionList>();
            set => SetValue(value);
        }

        [Category("Details")]
        public ColorCorrectionList MaxSmoothColorCorrections
        {
            get => GetValue<ColorCorrectionList>();
            set => SetValue(value);
        }

        [Category("Details")]
        public ColorCorrectionList SkinColorCorrections
        {
            get => GetValue<ColorCorrectionList>();
            set => SetValue(value);
        }

        public MultiColor PickedBasicColor
        {
            get => GetValue<MultiColor>();
            set => SetValue(value);
        }

        public MultiColor PickedMaxSmoothColor
        {
            get => GetValue<MultiColor>();
            set => SetValue(value);
        }

        [Category("Details")]
        public ColorCorrectionList BasicColorCorrection
        {
            get => GetValue<ColorCorrectionList>();
            set => SetValue(value);
        }

        public int SelectedSkinColorCorrection
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int SelectedAdvancedColorCorrection
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int SelectedMaxSmoothColorCorrection
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int SelectedBasicColorCorrection
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public int ColorTagId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        /// <summary>
        /// The getter and setter must pass the same explicit key, because the stored name differs
        /// from the property name; the other IPTC properties with explicit keys follow the same
        /// rule.
        /// </summary>
        [Category("Metadata")]
        public String IptcContentCategory
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContentCategoryProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContentCategoryProperty);
        }

        [Category("Metadata")]
        public String IptcGettyOriginalFileName
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcGettyParentMEID
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Composition")]
        public float RotationAdjustment
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        public CropRectangle CropRawUnconstrained
        {
            get => GetValue<CropRectangle>();
            set => SetValue(value);
        }

        public String CropAspectRatioName
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        /// <summary>
        /// Written to the XMP packet as the single entry of dc:creator.
        /// </summary>
        [Category("Metadata")]
        public String IptcCreator
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContactCreatorProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContactCreatorProperty);
        }

        [Category("Metadata")]
        public String IptcCreatorTitle
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContactCreatorTitleProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContactCreatorTitleProperty);
        }

        [Category("Metadata")]
        public String IptcContactAddress
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcContactCity
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcContactState
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcContactPostcode
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContactPostCodeProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContactPostCodeProperty);
        }

        [Category("Metadata")]
        public String IptcContactCountry
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcPhones
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContactPhonesProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContactPhonesProperty);
        }

        [Category("Metadata")]
        public String IptcEmails
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContactEmailProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContactEmailProperty);
        }

        [Category("Metadata")]
        public String IptcWebSites
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContactWebSiteProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContactWebSiteProperty);
        }

        /// <summary>
        /// Written to the XMP packet as photoshop:Headline.
        /// </summary>
        [Category("Metadata")]
        public String IptcHeadline
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContentHeadlineProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContentHeadlineProperty);
        }

        /// <summary>
        /// Written to the XMP packet as the x-default entry of dc:description.
        /// </summary>
        [Category("Metadata")]
        public String IptcDescription
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContentDescriptionProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContentDescriptionProperty);
        }

        [Category("Metadata")]
        public String IptcDescriptionWriter
        {
            get => GetValue<String>(VariantPropertyStrings.IptcContentDescriptionWriterProperty);
            set => SetValue(value, VariantPropertyStrings.IptcContentDescriptionWriterProperty);
        }

        public DateTime LastMetadataModificationDate
        {
            get => GetValue<DateTime>();
            set => SetValue(value);
        }

        public DateTime RAWMetadataModificationDate
        {
            get => GetValue<DateTime>();
            set => SetValue(value);
        }

        public DateTime XMPMetadataModificationDate
        {
            get => GetValue<DateTime>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcImageDateCreated
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcImageIntellectualGenre
        {
            get => GetValue<String>(VariantPropertyStrings.IptcImageIntelGenreProperty);
            set => SetValue(value, VariantPropertyStrings.IptcImageIntelGenreProperty);
        }

        [Category("Metadata")]
        public String IptcImageLocation
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        /// <summary>
        /// Written to the XMP packet as photoshop:City.
        /// </summary>
        [Category("Metadata")]
        public String IptcImageCity
        {
            get => GetValue<String>(VariantPropertyStrings.IptcImageCityProperty);
            set => SetValue(value, VariantPropertyStrings.IptcImageCityProperty);
        }

        [Category("Metadata")]
        public String IptcImageState
        {
            get => GetValue<String>(VariantPropertyStrings.IptcImageStateProperty);
            set => SetValue(value, VariantPropertyStrings.IptcImageStateProperty);
        }

        /// <summary>
        /// Written to the XMP packet as photoshop:Country; stored under its own property name.
        /// </summary>
        [Category("Metadata")]
        public String IptcImageCountry
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcImageCountryCode
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcStatusTitle
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcStatusJobID
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcStatusInstructions
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcStatusProvider
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcStatusSource
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Metadata")]
        public String IptcCopyrightNotice
        {
            get => GetValue<String>(VariantPropertyStrings.IptcStatusCopyRightNoticeProperty);
            set => SetValue(value, VariantPropertyStrings.IptcStatusCopyRightNoticeProperty);
        }

        [Category("Metadata")]
        public String IptcUsageTerms
        {
            get => GetValue<String>(VariantPropertyStrings.IptcStatusUsageTermsProperty);
            set => SetValue(value, VariantPropertyStrings.IptcStatusUsageTermsProperty);
        }

        /// <summary>
        /// ApertureText prefers this value over the image's text when it is above 0.
        /// </summary>
        [Category("Lens selection")]
        public float Aperture
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// FocalLengthText prefers this value over the image's text when it is above 0.
        /// </summary>
        [Category("Lens selection")]
        public float FocalLength
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens selection")]
        public float Shift
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens selection")]
        public float ShiftDirection
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens selection")]
        public float Tilt
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens selection")]
        public float TiltDirection
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens selection")]
        public ImmutablePoint LensShiftXY
        {
            get => GetValue<ImmutablePoint>();
            set => SetValue(value);
        }

        public CanvasClip AllowDistortedCorners
        {
            get => GetValue<CanvasClip>();
            set => SetValue(value);
        }

        public bool AllowCropOutsideOfImage
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensGeometricAberrationCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        /// <summary>
        /// Filled by FillLensCurves and unset by AdjustLensValidProperties when the geometric
        /// correction is not valid.
        /// </summary>
        [Category("Lens correction")]
        public float LensGeometricAberrationAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public SetCropType LensGeometricAberrationType
        {
            get => GetValue<SetCropType>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float LensGeometricAberrationScale
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensColorCastValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensColorCast
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float LensVignettingAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensVignettingEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public VignettingCenter LensVignettingCenter
        {
            get => GetValue<VignettingCenter>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public VignettingShape LensVignettingShape
        {
            get => GetValue<VignettingShape>();
            set => SetValue(value);
        }

        /// <summary>
        /// GetProcessSettingsNoLocalAdjLayers can leave the keystone out of the process settings
        /// entirely.
        /// </summary>
        [Category("Lens correction")]
        public float KeystoneAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneAspect
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneFocalLength
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneTiltX
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneTiltY
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneH
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneV
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float KeystoneSkew
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        public PointF[] KeystoneRawPoints
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        /// <summary>
        /// Changed by Promote, Demote and Pick, and written to the XMP packet as xmp:Rating.
        /// </summary>
        [Category("Metadata")]
        public int Rating
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool ChromaticAberrationValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool ChromaticAberrationEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensDiffractionCorrectionEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public ChromaticAberration ChromaticAberrationCustom
        {
            get => GetValue<ChromaticAberration>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public ChromaticAberration ChromaticAberrationLens
        {
            get => GetValue<ChromaticAberration>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public ChromaticAberrationOrigin ChromaticAberrationOrigin
        {
            get => GetValue<ChromaticAberrationOrigin>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public String ChromaticAberrationCustomName
        {
            get => GetValue<String>();
            set => SetValue(value);
        }

        [Category("Purple Fringing")]
        public float PurpleFringingAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool PurpleFringingValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Set by AdjustLensValidOnlyUIProperties, and read by GetLensCurves to pick the fall-off
        /// amount's fallback.
        /// </summary>
        [Category("Lens correction")]
        public bool LensLightFallOffValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensLightFallOffCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        /// <summary>
        /// Filled by FillLensCurves and unset by AdjustLensValidProperties when fall-off correction
        /// is not valid.
        /// </summary>
        [Category("Lens correction")]
        public float LensLightFallOffAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensLccLightFalloff
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float LensLccLightFalloffAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensLccDustRemovalEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensLccLightFalloffValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensLccDustRemovalValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensRadialBlurValid
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public float LensRadialBlurAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensRadialBlurRadialCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensRadialBlurTransverseCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensChromaFringingBlueShiftCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensChromaFringingBlueRaCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensChromaFringingBlueStrengthCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensChromaFringingRedShiftCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensChromaFringingRedRaCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public PointF[] LensChromaFringingRedStrengthCurve
        {
            get => GetValue<PointF[]>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public bool LensOpticCenterEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [Category("Lens correction")]
        public ImmutablePoint LensOpticCenter
        {
            get => GetValue<ImmutablePoint>();
            set => SetValue(value);
        }

        /// <summary>
        /// An immutable list, so a change stores a new list instead of editing the stored one.
        /// </summary>
        [Category("Spot removal")]
        public ImmutableList<SpotRemovalList.Spot> SpotRemovalList
        {
            get => GetValue<ImmutableList<SpotRemovalList.Spot>>();
            set => SetValue(value);
        }

        [Category("Spot removal")]
        public int SelectedSpot
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        [Category("Local Adjustments")]
        public float LayerOpacity
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// Written by UpdateOrientation from the image dimensions and the rotation.
        /// </summary>
        public Orientation Orientation
        {
            get => GetValue<Orientation>();
            set => SetValue(value);
        }
        #endregion
    }
}
