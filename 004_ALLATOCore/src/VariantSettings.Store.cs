#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Retouching;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.ModelEntities;
using ALLATO.PluginContracts.Serialization;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
    /// <summary>
    /// The store of a variant's values. Its own values are the adjustments (what was set on the
    /// variant); beside them it keeps the defaults layer, the combined layer the database holds,
    /// the styles in effect, the local adjustment and retouching layers, and the model engine's
    /// variant (<see cref="McVariant"/>) for the layers, styles and process history. Changes of
    /// undoable values go through the undo manager unless undo is disabled; layout suspension
    /// gathers many changes into one count of what they affect.
    /// </summary>
    public partial class VariantSettings : PropertySet
    {
        private readonly PropertySet m_defaults = new PropertySet();
        private readonly WithoutUndoView m_withoutUndo;
        private StyleCollection m_styles = new StyleCollection();
        private int m_layoutSuspensions;
        private int m_undoDisabled;
        private int m_writingWithoutUndo;
        private VariantSettingsLayer.PropertyAffects m_affectsWhileSuspended;
        private ILocalAdjustmentsLayerCollection m_localAdjustmentsLayers;
        private IRetouchingLayerCollection m_retouchingLayers;
        private string m_annotations;

        public VariantSettings()
            : this(new McVariant())
        {
        }

        public VariantSettings(McVariant argMcVariant)
        {
            McVariant = argMcVariant ?? new McVariant();
            m_withoutUndo = new WithoutUndoView(this);
            m_styles = new StyleCollection(McVariant.Styles ?? new McStyleList(), StyleOrigins.ContainedInVariant, 0);
            var layer = new McVariantLayerWrapper(McVariant.Layer);
            foreach (string key in layer.GetSetKeys())
            {
                base.SetValue(key, layer.GetValueUntyped(key));
            }

            PropertyChangedOldNewVal += (argSender, argName, argOld, argNew) => CountChange(Variant.WhatDoesThePropertyAffect(argName));
        }

        /// <summary>
        /// The model engine's variant that holds the layers, styles and process history.
        /// </summary>
        public McVariant McVariant { get; private set; }

        public IUndoManager UndoManager { get; set; }

        public CoProcessingEngine ProcessingEngine { get; set; } = ProcessingEngineHelper.CurrentVersionEngine;

        /// <summary>
        /// True once all values are in (a store filled in one go is fully loaded).
        /// </summary>
        public bool IsFullyLoaded { get; set; } = true;

        /// <summary>
        /// Set while a change that came from cloud sync is applied, so that it is not sent back.
        /// </summary>
        public bool SuppressSyncPropertyChangeHandler { get; set; }

        public ProcessCounters Counters { get; private set; } = new ProcessCounters();

        public bool LayoutSuspended => m_layoutSuspensions > 0;

        /// <summary>
        /// Properties of another application, kept as its serialized text until it is imported.
        /// </summary>
        public string OfflineProperties { get; set; }

        public string ProductId { get; set; }

        /// <summary>
        /// The id of the variant these settings belong to (Guid.Empty until one is given).
        /// </summary>
        public Guid UUID
        {
            get => GetValue(nameof(UUID), Guid.Empty);
            set => SetValueWithoutUndo(nameof(UUID), value);
        }

        public DateTime LastMetadataModificationDate
        {
            get => GetValue(nameof(LastMetadataModificationDate), default(DateTime));
            set => SetValueWithoutUndo(nameof(LastMetadataModificationDate), value);
        }

        public DateTime RAWMetadataModificationDate
        {
            get => GetValue(nameof(RAWMetadataModificationDate), default(DateTime));
            set => SetValueWithoutUndo(nameof(RAWMetadataModificationDate), value);
        }

        public DateTime XMPMetadataModificationDate
        {
            get => GetValue(nameof(XMPMetadataModificationDate), default(DateTime));
            set => SetValueWithoutUndo(nameof(XMPMetadataModificationDate), value);
        }

        /// <summary>
        /// The image whose side car locations the LCC of these settings is read from.
        /// </summary>
        public ICoreImage LccImage { get; private set; }

        public void SetLccHandlerIfNotSet(ICoreImage argImage)
        {
            LccImage ??= argImage;
        }

        #region Values and undo

        private bool UndoActive => UndoManager != null && m_undoDisabled == 0 && m_writingWithoutUndo == 0;

        public void DisableUndo()
        {
            m_undoDisabled++;
        }

        public void EnableUndo()
        {
            if (m_undoDisabled > 0)
            {
                m_undoDisabled--;
            }
        }

        private void WithoutUndo(Action argAction)
        {
            m_writingWithoutUndo++;
            try
            {
                argAction();
            }
            finally
            {
                m_writingWithoutUndo--;
            }
        }

        private void SetValueWithoutUndo<TValue>(string argKey, TValue argValue)
        {
            WithoutUndo(() => base.SetValue(argKey, argValue));
        }

        public override void SetValue<TValue>(string argKey, TValue argValue)
        {
            if (UndoActive && UndoKeySupport.KeyIsUndoable(argKey))
            {
                UndoManager.Do(new SetValueAction<TValue>(m_withoutUndo, argKey, argValue));
                return;
            }

            base.SetValue(argKey, argValue);
        }

        public void SetValue<TValue>(string argKey, TValue argValue, bool argNoUndo)
        {
            if (argNoUndo)
            {
                SetValueWithoutUndo(argKey, argValue);
            }
            else
            {
                SetValue(argKey, argValue);
            }
        }

        public override void SetValues(IReadOnlyPropertySet argValues)
        {
            if (UndoActive && argValues.GetSetKeys().Any(UndoKeySupport.KeyIsUndoable))
            {
                UndoManager.Do(new SetValuesAction(m_withoutUndo, argValues));
                return;
            }

            base.SetValues(argValues);
        }

        public void SetAdjustmentsNotUndo(IReadOnlyPropertySet argValues)
        {
            WithoutUndo(() => base.SetValues(argValues));
        }

        public override void UnsetValue(string argKey)
        {
            if (UndoActive && Contains(argKey) && UndoKeySupport.KeyIsUndoable(argKey))
            {
                UndoManager.Do(new UnsetValuesAction(m_withoutUndo, argKey));
                return;
            }

            base.UnsetValue(argKey);
        }

        public void UnsetValue(IEnumerable<string> argKeys, bool argNoUndo = false)
        {
            string[] keys = argKeys.Where(Contains).ToArray();
            if (keys.Length == 0)
            {
                return;
            }

            if (!argNoUndo && UndoActive && keys.Any(UndoKeySupport.KeyIsUndoable))
            {
                UndoManager.Do(new UnsetValuesAction(m_withoutUndo, keys));
                return;
            }

            WithoutUndo(() =>
            {
                foreach (string key in keys)
                {
                    base.UnsetValue(key);
                }
            });
        }

        public void ClearNoUndo()
        {
            WithoutUndo(() => base.Clear());
        }

        /// <summary>
        /// Whether argKey is set on the variant (an adjustment); with argIncludeDefaults true, a value of the
        /// defaults layer counts too.
        /// </summary>
        public bool Contains(string argKey, bool argIncludeDefaults)
        {
            return Contains(argKey) || (argIncludeDefaults && m_defaults.Contains(argKey));
        }

        /// <summary>
        /// The default of argKey (the defaults layer's value), the type's default when it has none.
        /// </summary>
        public T GetDefaultValue<T>(string argKey)
        {
            return m_defaults.GetValue<T>(argKey);
        }

        public IReadOnlyPropertySet GetDefaults(bool argIncludeSideCarBuffers)
        {
            return m_defaults.GetValues();
        }

        /// <summary>
        /// Sets the defaults layer's values (a key holding <see cref="PropertySet.NoValue"/> is
        /// unset) and raises the change of each key.
        /// </summary>
        public void SetDefaults(IReadOnlyPropertySet argValues, bool argUndoable)
        {
            if (argValues == null)
            {
                return;
            }

            foreach (string key in argValues.GetSetKeys())
            {
                object oldValue = m_defaults.GetValueUntyped(key);
                object value = argValues.GetValueUntyped(key);
                if (value == NoValue)
                {
                    m_defaults.UnsetValue(key);
                }
                else
                {
                    m_defaults.SetValue(key, value);
                }

                OnChanged(key, oldValue, m_defaults.GetValueUntyped(key));
            }
        }

        public IReadOnlyPropertySet GetAdjustments(bool argIncludeSideCarBuffers)
        {
            return GetValues();
        }

        public IReadOnlyPropertySet GetAdjustmentsValues(bool argIncludeSideCarBuffers)
        {
            return GetValues();
        }

        /// <summary>
        /// The combined layer: the adjustments over the defaults.
        /// </summary>
        public IReadOnlyPropertySet GetCombined(bool argIncludeSideCarBuffers)
        {
            return CombineValues(m_defaults, this);
        }

        /// <summary>
        /// The combined layer (the values in effect, as the database keeps them) becomes the
        /// variant's values.
        /// </summary>
        public void SetCombined(IReadOnlyPropertySet argCombined)
        {
            if (argCombined != null)
            {
                WithoutUndo(() => base.SetValues(argCombined));
            }
        }

        /// <summary>
        /// Raises the change of argChange.Key as if its value had been set.
        /// </summary>
        public void TriggerPropertyChangedEvent(ChangeDescriptor argChange)
        {
            OnChanged(argChange.Key, argChange.OldVal, argChange.NewVal);
        }

        /// <summary>
        /// The values as an IPropertySet whose changes are not recorded for undo (what the undo
        /// actions change).
        /// </summary>
        private sealed class WithoutUndoView : IPropertySet
        {
            private readonly VariantSettings m_owner;

            public WithoutUndoView(VariantSettings argOwner)
            {
                m_owner = argOwner;
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                add => m_owner.PropertyChanged += value;
                remove => m_owner.PropertyChanged -= value;
            }

            public void SetValue<TValue>(string argKey, TValue argValue) => m_owner.WithoutUndo(() => m_owner.SetValue(argKey, argValue));

            public void SetValues(IReadOnlyPropertySet argValues) => m_owner.WithoutUndo(() => m_owner.SetValues(argValues));

            public void UnsetValue(string argKey) => m_owner.WithoutUndo(() => m_owner.UnsetValue(argKey));

            public void Clear() => m_owner.ClearNoUndo();

            public IReadOnlyPropertySet GetValues(params string[] argKeys) => m_owner.GetValues(argKeys);

            public bool Contains(string argKey) => m_owner.Contains(argKey);

            public ReadOnlyCollection<string> GetSetKeys() => m_owner.GetSetKeys();

            public bool IsEmpty => m_owner.IsEmpty;

            public TValue GetValue<TValue>(string argKey) => m_owner.GetValue<TValue>(argKey);

            public TValue GetValue<TValue>(string argKey, TValue argDefault) => m_owner.GetValue(argKey, argDefault);

            public object GetValueUntyped(string argKey) => m_owner.GetValueUntyped(argKey);

            public object GetValueUntyped(string argKey, object argDefault) => m_owner.GetValueUntyped(argKey, argDefault);

            public bool TryGetValue<TValue>(string argKey, out TValue argValue) => m_owner.TryGetValue(argKey, out argValue);
        }

        #endregion

        #region Annotations

        /// <summary>
        /// A copy of the annotations (each read gives a new one); empty when there are none.
        /// </summary>
        public Annotations Annotations => m_annotations == null ? new Annotations() : Annotations.DeserializeFromString(m_annotations);

        public void SetAnnotationsNoUndo(Annotations argAnnotations)
        {
            string old = m_annotations;
            m_annotations = argAnnotations?.SerializeToString();
            OnChanged(nameof(Annotations), old, m_annotations);
        }

        #endregion

        #region Layers

        public ILocalAdjustmentsLayerCollection LocalAdjustmentsLayers
        {
            get => m_localAdjustmentsLayers ??= LocalAdjustmentsLayersOf(McVariant.LALayers);
            set
            {
                var old = m_localAdjustmentsLayers;
                m_localAdjustmentsLayers = value;
                OnChanged(nameof(LocalAdjustmentsLayers), old, value);
            }
        }

        public int SelectedLayerIndex
        {
            get => ((IModifiableLocalAdjustmentsLayerCollection)LocalAdjustmentsLayers).SelectedLayerIndex;
            set => ((IModifiableLocalAdjustmentsLayerCollection)LocalAdjustmentsLayers).SelectedLayerIndex = value;
        }

        public IRetouchingLayerCollection RetouchingLayers
        {
            get => m_retouchingLayers ??= RetouchingLayersOf(McVariant.RetLayers);
            set
            {
                var old = m_retouchingLayers;
                m_retouchingLayers = value;
                OnChanged(nameof(RetouchingLayers), old, value);
            }
        }

        /// <summary>
        /// The layers the engine's variant holds (as read from a settings file), each local
        /// adjustment layer with the mask its id names.
        /// </summary>
        private LocalAdjustmentsLayerCollection LocalAdjustmentsLayersOf(McLocalAdjustmentsList argLayers)
        {
            var layers = new LocalAdjustmentsLayerCollection(UndoManager);
            for (int i = 0; i < argLayers.Length(); i++)
            {
                argLayers.GetItem(i).TryGetGuid((int)EnumMcAdjustmentPropertyName.Mask, out Guid maskId);
                var mask = LocalAdjustmentsMask.CreateMaskFromGuid(maskId);
                layers.AddWithNoUndo(CoreLocalAdjustmentsLayerFactory.CreateWithProperties(mask, new McLocalAdjustmentsLayerWrapper(argLayers.GetItem(i)), UndoManager), true);
            }

            return layers;
        }

        private RetouchingLayerCollection RetouchingLayersOf(McRetouchingLayerList argLayers)
        {
            var layers = new RetouchingLayerCollection(UndoManager);
            for (int i = 0; i < argLayers.Length(); i++)
            {
                layers.AddWithNoUndo(CoreRetouchingLayerFactory.CreateRetouchingLayerWithProperties(new McRetouchingLayerWrapper(argLayers.GetItem(i)), UndoManager));
            }

            return layers;
        }

        #endregion

        #region Styles

        /// <summary>
        /// Copies of the styles in effect, in their order (copies keep their UUID and database ids).
        /// </summary>
        public List<Style> GetStylesDeepCopy(bool argIncludeSideCars = false)
        {
            return m_styles.Select(s => new Style(s)).ToList();
        }

        /// <summary>
        /// Puts argStyle on top of the styles in effect and sets the values it holds (all but its
        /// own name, id, source, modified flag and engine) on the variant.
        /// </summary>
        public void AddStyle(IStyle argStyle, bool argAlertVariantListChanged, bool argQuiet = false)
        {
            m_styles.Add(new Style(argStyle));
            WithoutUndo(() =>
            {
                foreach (string key in StyleValueKeys(argStyle))
                {
                    base.SetValue(key, argStyle.GetValueUntyped(key));
                }
            });
            if (!argQuiet)
            {
                OnChanged(VariantPropertyStrings.Style, null, argStyle);
            }
        }

        /// <summary>
        /// Takes argStyle out of the styles in effect; each value it set goes back to that of the
        /// topmost remaining style that sets it, or is unset.
        /// </summary>
        public void RemoveStyle(IStyle argStyle, bool argAlertVariantListChanged)
        {
            var styles = m_styles.ToList();
            int index = styles.FindIndex(s => s.UUID == argStyle.UUID);
            if (index < 0)
            {
                return;
            }

            m_styles.RemoveAt(index);
            styles.RemoveAt(index);
            WithoutUndo(() =>
            {
                foreach (string key in StyleValueKeys(argStyle))
                {
                    var remaining = styles.LastOrDefault(s => s.Contains(key));
                    if (remaining != null)
                    {
                        base.SetValue(key, remaining.GetValueUntyped(key));
                    }
                    else
                    {
                        base.UnsetValue(key);
                    }
                }
            });
            OnChanged(VariantPropertyStrings.Style, argStyle, null);
        }

        private static IEnumerable<string> StyleValueKeys(IStyle argStyle) =>
            argStyle.GetSetKeys().Except(StyleBase.SpecialStyleProperties).ToArray();

        public void SetStyles(IEnumerable<IStyle> argStyles, bool argQuiet)
        {
            m_styles.Clear();
            foreach (var style in argStyles ?? Enumerable.Empty<IStyle>())
            {
                m_styles.Add(new Style(style));
            }

            if (!argQuiet)
            {
                OnChanged(VariantPropertyStrings.Style, null, null);
            }
        }

        /// <summary>
        /// Marks the style with argUuid as changed since it was applied.
        /// </summary>
        public void SetStyleModified(Guid argUuid)
        {
            foreach (var style in m_styles.Where(s => s.UUID == argUuid))
            {
                style.IsModified = true;
            }
        }

        /// <summary>
        /// True when a local adjustment layer came from the style argStyleVariantLayer describes
        /// (the layer carries the style's UUID).
        /// </summary>
        public bool VariantHasLayersFromStyle(IReadOnlyPropertySet argStyleVariantLayer)
        {
            var uuid = argStyleVariantLayer?.GetValue<Guid>("UUID") ?? Guid.Empty;
            return uuid != Guid.Empty && LocalAdjustmentsLayers.OfType<IReadOnlyPropertySet>().Any(l => l.GetValue<Guid>("UUID") == uuid);
        }

        #endregion

        #region The engine's variant

        /// <summary>
        /// A copy of the engine's variant with the values of these settings in its layer (those
        /// the layer can hold), the local adjustment and retouching layers and the styles in effect.
        /// </summary>
        public McVariantManagedHandle GetMcVariantDeepCopy(bool argIncludeSideCarBuffers = false)
        {
            var copy = McVariant.GetDeepCopy();
            LocalAdjustmentsLayers.CopyInsideMcVariant(copy);
            RetouchingLayers.CopyInsideMcVariant(copy);
            var layer = new McVariantLayerWrapper(copy.Layer);
            foreach (string key in GetSetKeys())
            {
                object value = GetValueUntyped(key);
                if (value != null)
                {
                    layer.SetValue(key, value);
                }
            }

            copy.SetStyles(m_styles.McList.DeepCopy());
            // The layer holds only the values it has ids for; the copy's full values are kept
            // beside it, for SetMcRepresentation to restore them all.
            s_valuesOfCopies.Add(copy, new CopiedValues(GetValues(), GetStylesDeepCopy()));
            return copy;
        }

        /// <summary>
        /// The values and styles of a copy of the engine variant, beside it.
        /// </summary>
        private sealed class CopiedValues
        {
            public CopiedValues(IReadOnlyPropertySet argValues, List<Style> argStyles)
            {
                Values = argValues;
                Styles = argStyles;
            }

            public IReadOnlyPropertySet Values { get; }

            public List<Style> Styles { get; }
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<McVariantManagedHandle, CopiedValues> s_valuesOfCopies =
            new System.Runtime.CompilerServices.ConditionalWeakTable<McVariantManagedHandle, CopiedValues>();

        /// <summary>
        /// Takes over argHandle as the engine's variant: the values of argModifiedKeys as its layer
        /// holds them (unset when it holds none) and, when styles changed, its styles.
        /// </summary>
        public void SetMcRepresentation(McVariantManagedHandle argHandle, IEnumerable<string> argModifiedKeys, bool argStyleAddedOrRemoved = false, bool quiet = false)
        {
            McVariant.SetFrom(argHandle);
            s_valuesOfCopies.TryGetValue(argHandle, out CopiedValues copied);
            IReadOnlyPropertySet layer = copied?.Values ?? new McVariantLayerWrapper(argHandle.Layer);
            WithoutUndo(() =>
            {
                foreach (string key in argModifiedKeys ?? Enumerable.Empty<string>())
                {
                    if (layer.Contains(key))
                    {
                        base.SetValue(key, layer.GetValueUntyped(key));
                    }
                    else if (Contains(key))
                    {
                        base.UnsetValue(key);
                    }
                }
            });
            if (argStyleAddedOrRemoved)
            {
                if (copied != null)
                {
                    m_styles = new StyleCollection();
                    foreach (var style in copied.Styles)
                    {
                        m_styles.Add(new Style(style));
                    }
                }
                else
                {
                    m_styles = new StyleCollection(argHandle.GetStyles() ?? new McStyleList(), StyleOrigins.ContainedInVariant, 0);
                }

                if (!quiet)
                {
                    OnChanged(VariantPropertyStrings.Style, null, null);
                }
            }
        }

        #endregion

        #region Layout and process counters

        public void SuspendLayout()
        {
            m_layoutSuspensions++;
        }

        public void ResumeLayout()
        {
            ResumeLayout(Variant.PropertyAffects.Nothing);
        }

        /// <summary>
        /// Ends one suspension; the last one counts the largest of argAffects and what the changes
        /// made while suspended affect.
        /// </summary>
        public void ResumeLayout(VariantSettingsLayer.PropertyAffects argAffects)
        {
            if (m_layoutSuspensions == 0)
            {
                return;
            }

            if (argAffects > m_affectsWhileSuspended)
            {
                m_affectsWhileSuspended = argAffects;
            }

            if (--m_layoutSuspensions == 0)
            {
                var affects = m_affectsWhileSuspended;
                m_affectsWhileSuspended = Variant.PropertyAffects.Nothing;
                IncrementCounters(affects);
            }
        }

        private void CountChange(VariantSettingsLayer.PropertyAffects argAffects)
        {
            if (m_layoutSuspensions > 0)
            {
                if (argAffects > m_affectsWhileSuspended)
                {
                    m_affectsWhileSuspended = argAffects;
                }
            }
            else
            {
                IncrementCounters(argAffects);
            }
        }

        /// <summary>
        /// Makes the views render again as if values affecting argAffects had changed.
        /// </summary>
        public void ForceViewReset(VariantSettingsLayer.PropertyAffects argAffects)
        {
            IncrementCounters(argAffects);
            OnChanged(nameof(Counters), null, Counters);
        }

        public void IncrementHighResCounter()
        {
            Counters = new ProcessCounters(Counters.HighResCounter + 1, Counters.LowResCounter, Counters.SyncCounter);
        }

        public void IncrementLowResCounter()
        {
            Counters = new ProcessCounters(Counters.HighResCounter, Counters.LowResCounter + 1, Counters.SyncCounter);
        }

        public void IncrementSyncCounter()
        {
            Counters = new ProcessCounters(Counters.HighResCounter, Counters.LowResCounter, Counters.SyncCounter + 1);
        }

        /// <summary>
        /// Every change needs a sync; detail needs a new high-resolution render; colour and
        /// geometry need both renders.
        /// </summary>
        private void IncrementCounters(VariantSettingsLayer.PropertyAffects argAffects)
        {
            IncrementSyncCounter();
            if (argAffects >= Variant.PropertyAffects.Detail)
            {
                IncrementHighResCounter();
            }

            if (argAffects >= Variant.PropertyAffects.Color)
            {
                IncrementLowResCounter();
            }
        }

        #endregion
    }
}
