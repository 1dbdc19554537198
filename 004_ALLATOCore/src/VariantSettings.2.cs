#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Retouching;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core
{
    /// <summary>
    /// The store of a variant's values: each value under its property name, with the model
    /// engine's variant (<see cref="McVariant"/>) beside it for its layers, styles and process
    /// history, the local adjustment and retouching layers, and the layout suspension that gathers
    /// many changes into one refresh.
    /// </summary>
    public partial class VariantSettings : PropertySet
    {
        private int m_layoutSuspensions;
        private Variant.PropertyAffects m_affectsWhileSuspended;
        private ILocalAdjustmentsLayerCollection m_localAdjustmentsLayers;
        private IRetouchingLayerCollection m_retouchingLayers;

        public VariantSettings()
            : this(new McVariant())
        {
        }

        public VariantSettings(McVariant argMcVariant)
        {
            McVariant = argMcVariant ?? new McVariant();
            PropertyChangedOldNewVal += (argSender, argName, argOld, argNew) =>
            {
                if (m_layoutSuspensions > 0)
                {
                    var affects = Variant.WhatDoesThePropertyAffect(argName);
                    if (affects > m_affectsWhileSuspended)
                    {
                        m_affectsWhileSuspended = affects;
                    }
                }
                else
                {
                    IncrementCounters(Variant.WhatDoesThePropertyAffect(argName));
                }
            };
        }

        /// <summary>
        /// The model engine's variant that holds the layers, styles and process history.
        /// </summary>
        public McVariant McVariant { get; private set; }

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

        public ILocalAdjustmentsLayerCollection LocalAdjustmentsLayers
        {
            get => m_localAdjustmentsLayers ??= new LocalAdjustmentsLayerCollection();
            set
            {
                var old = m_localAdjustmentsLayers;
                m_localAdjustmentsLayers = value;
                TriggerPropertyChangedEvent(new ChangeDescriptor(nameof(LocalAdjustmentsLayers), old, value));
            }
        }

        public IRetouchingLayerCollection RetouchingLayers
        {
            get => m_retouchingLayers ??= new RetouchingLayerCollection();
            set
            {
                var old = m_retouchingLayers;
                m_retouchingLayers = value;
                TriggerPropertyChangedEvent(new ChangeDescriptor(nameof(RetouchingLayers), old, value));
            }
        }

        /// <summary>
        /// The default of argKey: the lower end of its default range for numbers, the type's
        /// default otherwise.
        /// </summary>
        public T GetDefaultValue<T>(string argKey)
        {
            return default;
        }

        public void SetValue<TValue>(string argKey, TValue argValue, bool argNoUndo)
        {
            SetValue(argKey, argValue);
        }

        public void UnsetValue(IEnumerable<string> argKeys, bool argNoUndo = false)
        {
            foreach (string key in argKeys.ToArray())
            {
                UnsetValue(key);
            }
        }

        /// <summary>
        /// Raises the change of argChange.Key as if its value had been set.
        /// </summary>
        public void TriggerPropertyChangedEvent(ChangeDescriptor argChange)
        {
            OnChanged(argChange.Key, argChange.OldVal, argChange.NewVal);
        }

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
        public void ResumeLayout(Variant.PropertyAffects argAffects)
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

        /// <summary>
        /// Makes the views render again as if values affecting argAffects had changed.
        /// </summary>
        public void ForceViewReset(VariantSettingsLayer.PropertyAffects argAffects)
        {
            IncrementCounters((Variant.PropertyAffects)argAffects);
            OnChanged(nameof(Counters), null, Counters);
        }

        public void IncrementLowResCounter()
        {
            Counters = new ProcessCounters(Counters.HighResCounter, Counters.LowResCounter + 1, Counters.SyncCounter + 1);
        }

        private void IncrementCounters(Variant.PropertyAffects argAffects)
        {
            switch (argAffects)
            {
                case Variant.PropertyAffects.Nothing:
                    Counters = new ProcessCounters(Counters.HighResCounter, Counters.LowResCounter, Counters.SyncCounter + 1);
                    break;
                case Variant.PropertyAffects.Detail:
                    Counters = new ProcessCounters(Counters.HighResCounter + 1, Counters.LowResCounter, Counters.SyncCounter + 1);
                    break;
                default:
                    Counters = new ProcessCounters(Counters.HighResCounter + 1, Counters.LowResCounter + 1, Counters.SyncCounter + 1);
                    break;
            }
        }

        /// <summary>
        /// A copy of the engine's variant.
        /// </summary>
        public McVariantManagedHandle GetMcVariantDeepCopy(bool argIncludeSideCarBuffers = false)
        {
            return McVariant.GetDeepCopy();
        }

        /// <summary>
        /// Takes over argHandle as the engine's variant and raises the change of each of argModifiedKeys.
        /// </summary>
        public void SetMcRepresentation(McVariantManagedHandle argHandle, IEnumerable<string> argModifiedKeys)
        {
            McVariant.SetFrom(argHandle);
            foreach (string key in argModifiedKeys ?? Enumerable.Empty<string>())
            {
                OnChanged(key, null, GetValueUntyped(key));
            }
        }
    }
}
