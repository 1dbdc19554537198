/*
 * Holds one image variant's editing settings, split across partial class files. Most properties
 * read and write a property bag through GetValue and SetValue, and many float setters first pass
 * the value through ClampToRange. The local adjustment and retouching layer collections sit in
 * Settings, and their change events are forwarded into Settings' own change events. The reset
 * methods open an undo group and often suspend layout before removing layers, styles and stored
 * values. They then end the group and resume layout in a finally block, passing what the reset
 * properties affect.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.Ranges;
using ALLATO.Core.Resources;
using ALLATO.Core.Retouching;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using Log = ALLATO.Framework.Log;
using ModelEntities_PropertyRange = ALLATO.Common.ImageCore.PropertyRange;
using TraceLevel = ALLATO.Framework.Log.TraceLevel;
using TraceTag = ALLATO.Framework.Log.TraceTag;
using ClarityMethod = GARTARO.ModelCoreWrapper.ClarityMethod;
using ALLATO.Core.Correspondence;

namespace ALLATO.Core
{
    public sealed partial class Variant : ProxyPropertySet, ICoreVariant
    {
        #region Properties

        #region IPC

        /// <summary>
        /// The list is immutable, so a change must assign a new list through the setter; changing
        /// items in place would bypass SetValue.
        /// </summary>
        [Category("Correspondence")]
        public ImmutableList<CorrespondingPoint> CorrespondingPoints
        {
            get => GetValue<ImmutableList<CorrespondingPoint>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Unlike the point list, this counter and the selection below are plain auto-properties,
        /// kept outside the property bag that GetValue and SetValue use.
        /// </summary>
        public int CorrespondingPointsLastUsedId { get; set; }

        public int CorrespondingPointsLastSelectedPoint { get; set; }

        #endregion IPC

        #region LocalAdjustmentLayers

        /// <summary>
        /// Moves the forwarding of PropertyChanged from the previously watched collection to the
        /// given one, so at most one collection is forwarded at a time.
        /// </summary>
        private void ListenToLocalAdjustmentsLayers(ILocalAdjustmentsLayerCollection layers)
        {
            // Unsubscribing first stops the old collection from raising change events on this
            // variant once it has been replaced.
            if (m_localAdjustmentsLayersCurrentlyMonitoredForPropertyChangedEvents != null)
            {
                m_localAdjustmentsLayersCurrentlyMonitoredForPropertyChangedEvents.PropertyChanged -= LocalAdjustmentsLayers_PropertyChanged;
            }

            // With a null argument, no new subscription is made, and the stored reference below
            // becomes null.
            if (layers != null)
            {
                // Before subscribing, the collection returned by LocalAdjustmentsLayers is given
                // this variant and its UndoManager as owner.
                LocalAdjustmentsLayers.UpdateOwningVariantInformation(this, UndoManager);
                layers.PropertyChanged += LocalAdjustmentsLayers_PropertyChanged;
            }

            // Stored last, so the next call knows which collection to unsubscribe from.
            m_localAdjustmentsLayersCurrentlyMonitoredForPropertyChangedEvents = layers;
        }

        /// <summary>
        /// Re-raises any layer change as a change of the variant's Settings, carrying the same
        /// property name.
        /// </summary>
        private void LocalAdjustmentsLayers_PropertyChanged(object? argSender, PropertyChangedEventArgs argEventArgs)
        {
            Settings.TriggerPropertyChangedEvent(new ChangeDescriptor(argEventArgs.PropertyName));
        }

        /// <summary>
        /// Reads and writes go straight to Settings; the variant keeps no copy of the collection.
        /// </summary>
        [Category("Local Adjustments")]
        public ILocalAdjustmentsLayerCollection LocalAdjustmentsLayers
        {
            get => Settings.LocalAdjustmentsLayers;
            set
            {
                Settings.LocalAdjustmentsLayers = value;
                // After the collection is replaced, a "Mask" change is raised so listeners of the
                // mask refresh along with the layers.
                Settings.TriggerPropertyChangedEvent(new ChangeDescriptor("Mask"));
            }
        }

        #endregion LocalAdjustmentLayers

        #region RetouchingLayers

        [Category("Retouching")]
        public IRetouchingLayerCollection RetouchingLayers
        {
            get => Settings.RetouchingLayers;
            set => Settings.RetouchingLayers = value;
        }

        /// <summary>
        /// Same pattern as ListenToLocalAdjustmentsLayers: drop the old subscription, register
        /// owner and undo manager, subscribe to the new collection and remember it.
        /// </summary>
        private void ListenToRetouchingLayers(IRetouchingLayerCollection argLayers)
        {
            if (m_retouchingLayersCurrentlyMonitoredForPropertyChangedEvents != null)
            {
                m_retouchingLayersCurrentlyMonitoredForPropertyChangedEvents.PropertyChanged -= RetouchingLayers_PropertyChanged;
            }

            if (argLayers != null)
            {
                RetouchingLayers.UpdateOwningVariantInformation(this, UndoManager);
                argLayers.PropertyChanged += RetouchingLayers_PropertyChanged;
            }

            m_retouchingLayersCurrentlyMonitoredForPropertyChangedEvents = argLayers;
        }

        private void RetouchingLayers_PropertyChanged(object? argSender, PropertyChangedEventArgs argEventArgs)
        {
            // Events without a property name are dropped here instead of being forwarded.
            if (argEventArgs.PropertyName != null)
            {
                Settings.TriggerPropertyChangedEvent(new ChangeDescriptor(argEventArgs.PropertyName));
            }
        }

        #endregion RetouchingLayers

        #region RetouchingGeneral

        /// <summary>
        /// Like most floats below, the setter clamps with the range looked up under the property's
        /// own name, which nameof keeps in step with the name.
        /// </summary>
        public float RetouchingOpacity
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(RetouchingOpacity), value));
        }

        public float BlemishRemovalAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BlemishRemovalAmount), value));
        }

        public float DarkCirclesReductionAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(DarkCirclesReductionAmount), value));
        }

        public float FaceSculptingContouring
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(FaceSculptingContouring), value));
        }

        public float SkinEveningAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(SkinEveningAmount), value));
        }

        public float SkinEveningTexture
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(SkinEveningTexture), value));
        }

        public float BodySkinEveningAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinEveningAmount), value));
        }

        public float BodySkinEveningTexture
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinEveningTexture), value));
        }

        /// <summary>
        /// The two stray hair amounts are stored as given, without ClampToRange.
        /// </summary>
        public float StrayHairRemovalInnerAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        public float StrayHairRemovalOuterAmount
        {
            get => GetValue<float>();
            set => SetValue(value);
        }

        /// <summary>
        /// Stored as a property-bag value; use SetStrayHairProtectionMaskUUID to clear it or to
        /// choose whether the change goes on the undo stack.
        /// </summary>
        public Guid StrayHairProtectionMaskUUID
        {
            get => GetValue<Guid>();
            set => SetValue(value);
        }

        public Guid BlemishProtectionMaskUUID
        {
            get => GetValue<Guid>();
            set => SetValue(value);
        }

        public bool IncludeNeckInBlemishRemoval
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IncludeNeckInSkinEvening
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        #endregion RetouchingGeneral

        #region RetouchingTeethWhitening

        public float TeethWhiteningDesaturation
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(TeethWhiteningDesaturation), value));
        }

        public float TeethWhiteningBrightness
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(TeethWhiteningBrightness), value));
        }

        #endregion RetouchingTeethWhitening

        #region RetouchingEyeBrightening

        public float EyeBrightLeftIrisAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(EyeBrightLeftIrisAmount), value));
        }

        public float EyeBrightLeftScleraAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(EyeBrightLeftScleraAmount), value));
        }

        public float EyeBrightRightIrisAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(EyeBrightRightIrisAmount), value));
        }

        public float EyeBrightRightScleraAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(EyeBrightRightScleraAmount), value));
        }

        public float EyeBrightBothIrisAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(EyeBrightBothIrisAmount), value));
        }

        public float EyeBrightBothScleraAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(EyeBrightBothScleraAmount), value));
        }

        #endregion RetouchingEyeBrightening

        #region RetouchingSkinReTone

        public float AllSkinToneTemperature
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(AllSkinToneTemperature), value));
        }

        public float AllSkinToneTint
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(AllSkinToneTint), value));
        }

        public float AllSkinToneSaturation
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(AllSkinToneSaturation), value));
        }

        public float AllSkinToneLightness
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(AllSkinToneLightness), value));
        }

        public float FaceSkinToneTemperature
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(FaceSkinToneTemperature), value));
        }

        public float FaceSkinToneTint
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(FaceSkinToneTint), value));
        }

        public float FaceSkinToneSaturation
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(FaceSkinToneSaturation), value));
        }

        public float FaceSkinToneLightness
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(FaceSkinToneLightness), value));
        }

        public float BodySkinToneTemperature
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinToneTemperature), value));
        }

        public float BodySkinToneTint
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinToneTint), value));
        }

        public float BodySkinToneSaturation
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinToneSaturation), value));
        }

        public float BodySkinToneLightness
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinToneLightness), value));
        }

        public float AllSkinToneUniformityAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(AllSkinToneUniformityAmount), value));
        }

        public float FaceSkinToneUniformityAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(FaceSkinToneUniformityAmount), value));
        }

        public float BodySkinToneUniformityAmount
        {
            get => GetValue<float>();
            set => SetValue(ClampToRange(nameof(BodySkinToneUniformityAmount), value));
        }

        /// <summary>
        /// The nullable chroma and its default are stored as given; no range is applied to a colour
        /// value.
        /// </summary>
        public ColorRGB? AllSkinToneUniformityChroma
        {
            get => GetValue<ColorRGB?>();
            set => SetValue(value);
        }

        public ColorRGB? AllSkinToneUniformityChromaDefault
        {
            get => GetValue<ColorRGB?>();
            set => SetValue(value);
        }

        #endregion RetouchingSkinReTone

        #region Miscellanious Test Properties

        /// <summary>
        /// Sixteen float slots in the "Tests" category, each stored in the property bag with no
        /// clamping.
        /// </summary>
        [Category("Tests")]
        public float Test1 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test2 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test3 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test4 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test5 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test6 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test7 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test8 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test9 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test10 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test11 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test12 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test13 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test14 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test15 { get => GetValue<float>(); set => SetValue(value); }

        [Category("Tests")]
        public float Test16 { get => GetValue<float>(); set => SetValue(value); }

        #endregion Miscellanious Test Properties

        #endregion Properties

        #region Methods

        /// <summary>
        /// A null Guid removes the stored value instead of storing an empty one; argNoUndo is
        /// passed through to Settings in both cases.
        /// </summary>
        public void SetStrayHairProtectionMaskUUID(Guid? argNewGuid, bool argNoUndo)
        {
            if (!argNewGuid.HasValue)
            {
                Settings!.UnsetValue([nameof(StrayHairProtectionMaskUUID)], argNoUndo);
                return;
            }

            // The nullable Guid is passed as it is; at this point it always holds a value.
            Settings!.SetValue(nameof(StrayHairProtectionMaskUUID), argNewGuid, argNoUndo);
        }

        /// <summary>
        /// Same rules as SetStrayHairProtectionMaskUUID, applied to the blemish protection mask.
        /// </summary>
        public void SetBlemishProtectionMaskUUID(Guid? argNewGuid, bool argNoUndo)
        {
            if (!argNewGuid.HasValue)
            {
                Settings!.UnsetValue([nameof(BlemishProtectionMaskUUID)], argNoUndo);
                return;
            }

            Settings!.SetValue(nameof(BlemishProtectionMaskUUID), argNewGuid, argNoUndo);
        }

        /// <summary>
        /// Asks Settings to force a view reset for the given kind of effect; no value is changed
        /// here.
        /// </summary>
        public void ResetView(VariantSettingsLayer.PropertyAffects argAffects)
        {
            Settings.ForceViewReset(argAffects);
        }

        /// <summary>
        /// Resets only properties, which have non-default values.
        /// Also resets local adjustment and retouching layers.
        /// Resets styles as well.
        /// </summary>
        [SuppressMessage("Maintainability", "CA1508:Avoid dead conditional code", Justification = "Check bug #15442")]
        public void ResetProperties()
        {
            // Here a null UndoManager is tolerated; both the layer resets and the value reset then
            // run without an undo group.
            UndoManager?.BeginUndoGroupingKeepAll(I18N.RESET_TO_DEFAULTS);
            try
            {
                // The layers are reset inside this one group, so a single undo reverts layers and
                // values together.
                ResetLocalAdjustmentLayersNoUndo();
                ResetRetouchingLayersNoUndo();
                // Only keys that are both adjusted and counted as modifications are reset; other
                // stored keys stay.
                var toRemove = GetAdjustedKeys()
                    .Intersect(PropertiesAffectingIsModified)
                    .ToArray();
                // When nothing qualifies, the reset overload is not called at all, so no layout
                // suspend/resume or undo group is opened for it.
                if (toRemove.Any())
                {
                    // false means an active local adjustment layer is not skipped: if one exists,
                    // the values are reset on that layer instead of on the variant.
                    ResetProperties(false, toRemove);
                }
            }
            finally
            {
                // Ends the group in finally, so an exception in a reset still leaves the undo
                // manager balanced.
                UndoManager?.EndUndoGrouping();
            }
        }

        /// <summary>
        /// Resets the passed property to its default value and manages the undo stack.
        /// Also removes the layer from the styles in effect.
        /// </summary>
        public void ResetProperties(string argPropertyName, bool argIgnoreActiveLayer = false)
        {
            // Only swaps the argument order to reach the params overload with a single name.
            ResetProperties(argIgnoreActiveLayer, argPropertyName);
        }

        /// <summary>
        /// Resets the passed properties to their default value and manages the undo stack.
        /// Also removes the layer from the styles in effect.
        /// </summary>
        public void ResetProperties(bool argIgnoreActiveLayer, params string[] argPropertyNames)
        {
            // File manipulation is not prevented on this path.
            ResetProperties(argIgnoreActiveLayer, false, argPropertyNames);
        }

        /// <summary>
        /// Like ResetProperties(), but geometry properties keep their values. For example, if the
        /// adjusted and modified keys are KeystoneH and another key, and KeystoneH is in
        /// PropertiesAffectingGeometry, only the other key is reset.
        /// </summary>
        public void ResetNonGeometricProperties()
        {
            // Layout is suspended before the undo group opens and resumed after it ends, so the
            // two calls nest in reverse order.
            Settings?.SuspendLayout();
            UndoManager?.BeginUndoGroupingKeepAll(I18N.RESET_TO_DEFAULTS);
            try
            {
                ResetLocalAdjustmentLayersNoUndo();
                ResetRetouchingLayersNoUndo();
                var toRemove = GetAdjustedKeys()
                    .Intersect(PropertiesAffectingIsModified)
                    .Except(PropertiesAffectingGeometry)
                    .ToArray();
                if (toRemove.Any())
                {
                    ResetProperties(false, toRemove);
                }
            }
            finally
            {
                UndoManager?.EndUndoGrouping();
                Settings?.ResumeLayout();
            }
        }

        /// <summary>
        /// Resets the passed properties to their default value and manages the undo stack.
        /// Also removes the layer from the styles in effect.
        /// </summary>
        public void ResetProperties(bool argIgnoreActiveLayer, bool argPreventFilesManipulation, params string[] argPropertyNames)
        {
            // Layout stays suspended through all resets and is resumed once in finally, with the
            // largest effect among the names.
            Settings.SuspendLayout();
            UndoManager?.BeginUndoGroupingKeepAll(I18N.RESET_VALUES);
            try
            {
                // Resetting "Style" removes each style returned by GetStylesDeepCopy(false)
                // through RemoveVariantStyleAction, also removing its properties; this needs an
                // UndoManager.
                if (argPropertyNames.Contains(nameof(Style)) && UndoManager != null)
                {
                    foreach (var item in Settings.GetStylesDeepCopy(false))
                    {
                        var action = new RemoveVariantStyleAction(this, item, true, removeProperties: true);
                        if (UndoManager != null)
                        {
                            UndoManager.Do(action);
                        }
                        else
                        {
                            action.Do();
                        }
                    }
                }

                // Geometric values are reset by assigning zero through their setters, not by
                // unsetting them.
                if (argPropertyNames.Contains(nameof(RotationAdjustmentWithFlip)))
                {
                    RotationAdjustmentWithFlip = 0;
                }
                if (argPropertyNames.Contains(nameof(KeystoneH)))
                {
                    KeystoneH = 0;
                }
                if (argPropertyNames.Contains(nameof(KeystoneV)))
                {
                    KeystoneV = 0;
                }
                // Either tilt name clears the raw keystone points, which resets both tilts
                // together.
                if (argPropertyNames.Contains(nameof(KeystoneTiltX)) || argPropertyNames.Contains(nameof(KeystoneTiltY)))
                {
                    KeystoneRawPoints = null;
                }

                // This path runs only when the lens aberration amount is the sole name, e.g. a
                // one-name array. The amount is then recomputed from GetLensCurves instead of
                // being unset.
                if (argPropertyNames.Contains(nameof(LensGeometricAberrationAmount)) && argPropertyNames.Length == 1)
                {
                    var oValid = GetLensCurves(this, null);

                    // NOTE: use setters because they will call "fix" routines
                    LensGeometricAberrationAmount = oValid.lensGeometricAberration.amount;

                    // The early return still runs the finally block, so layout resumes and the
                    // undo group ends, but RemoveStylesNotInEffect is skipped.
                    return;
                }

                // Same single-name rule for the light fall-off amount, taken from the
                // lensLightFalloff part of the same curves.
                if (argPropertyNames.Contains(nameof(LensLightFallOffAmount)) && argPropertyNames.Length == 1)
                {
                    var oValid = GetLensCurves(this, null);

                    // NOTE: use setters because they will call "fix" routines
                    LensLightFallOffAmount = oValid.lensLightFalloff.amount;

                    return;
                }

                // see architecture notes: "Local Adjustments: An Overview"
                var activeLayer = LocalAdjustmentsLayers.ActiveLayer;

                // When a local adjustment layer is active and not ignored, the names are reset on
                // that layer, and the variant's own values stay as they are.
                if (!argIgnoreActiveLayer && activeLayer != null)
                {
                    ResetLocalAdjustmentsLayerToDefaults(argPropertyNames, activeLayer);
                }
                else
                {
                    // Without an active layer, the names are removed from Settings so that they go
                    // back to their defaults.
                    Settings.UnsetValue(argPropertyNames);

                    // Resetting the lens shift also recomputes the lens curves through
                    // FillLensCurves.
                    if (argPropertyNames.Contains(nameof(LensShiftXY)))
                    {
                        FillLensCurves(true, this, false);
                    }
                }
                // Styles whose values no longer hold after the reset are dropped from the variant.
                StyleSetter.RemoveStylesNotInEffect(this);
            }
            finally
            {
                // Geometry is the fallback when no names were passed.
                var affects = PropertyAffects.Geometry;
                if (argPropertyNames != null && argPropertyNames.Any())
                {
                    // Max compares the PropertyAffects values, so the highest-valued effect among
                    // the names decides what layout recomputes. For example, one geometric name
                    // among colour names gives whichever of the two has the larger value.
                    affects = argPropertyNames.Max(p => WhatDoesThePropertyAffect(p));
                }
                Settings.ResumeLayout(affects);
                UndoManager?.EndUndoGrouping();
            }
        }

        /// <summary>
        /// Resets the given names on one local adjustment layer. A null layer does nothing, and a
        /// null name list acts as empty.
        /// </summary>
        public void ResetLocalAdjustmentsLayerToDefaults(IEnumerable<string> argPropertiesToReset, IPropertySet? argLaLayer)
        {
            if (argLaLayer == null) return;

            // Names are handled one by one; names with no special case are unset on the layer.
            foreach (var property in argPropertiesToReset ?? [])
            {
                switch (property)
                {
                    // The unsharp mask, clarity and moire values copy the variant's current value
                    // onto the layer, not the default.
                    case nameof(UnsharpMaskRadius):
                    case nameof(UnsharpMaskThreshold):
                    case nameof(UnsharpMaskHalo):
                        argLaLayer.SetValue(property, Settings!.GetValue<float>(property));
                        break;
                    case nameof(ClarityMethod):
                        argLaLayer.SetValue(property, Settings!.GetValue<ClarityMethod>(property));
                        break;
                    case nameof(MoirePattern):
                        argLaLayer.SetValue(property, Settings!.GetValue<int>(property));
                        break;
                    // The colour balance and highlight values take the registered default from
                    // Settings.
                    case nameof(ColorBalance):
                    case nameof(ColorBalanceShadow):
                    case nameof(ColorBalanceMidtone):
                    case nameof(ColorBalanceHighlight):
                        argLaLayer.SetValue(property, Settings!.GetDefaultValue<ColorRGB>(property));
                        break;
                    case nameof(HighlightRGB):
                    case nameof(TargetHighlightRGB):
                    case nameof(HighlightR):
                    case nameof(HighlightG):
                    case nameof(HighlightB):
                    case nameof(TargetHighlightR):
                    case nameof(TargetHighlightG):
                    case nameof(TargetHighlightB):
                        argLaLayer.SetValue(property, Settings!.GetDefaultValue<float>(property));
                        break;
                    // The basic colour correction gets the default eight-slice list, and the
                    // selected index is set from that same list. This happens even though
                    // SelectedBasicColorCorrection on its own is left unchanged.
                    case nameof(BasicColorCorrection):
                        var list = ToolDefaults.ColorEditor.Default8SliceBasicCorrection;
                        argLaLayer.SetValue(nameof(BasicColorCorrection), list);
                        argLaLayer.SetValue(nameof(SelectedBasicColorCorrection), ToolDefaults.ColorEditor.GetDefaultBasicCorrectionIndex(list));
                        break;
                    // Layer opacity goes back to full, 100.
                    case nameof(CoreLocalAdjustmentsLayer.LayerOpacity):
                        argLaLayer.SetValue(property, 100.0f);
                        break;
                    // Each gradation curve becomes the identity line from (0,0) to (1,1). A new
                    // array is built per layer, so layers never share one curve array.
                    case nameof(ICoreVariant.GradationCurve):
                        argLaLayer.SetValue(nameof(ICoreVariant.GradationCurve), new PointF[] { new PointF(0f, 0f), new PointF(1f, 1f) });
                        break;
                    case nameof(ICoreVariant.GradationCurveRed):
                        argLaLayer.SetValue(nameof(ICoreVariant.GradationCurveRed), new PointF[] { new PointF(0f, 0f), new PointF(1f, 1f) });
                        break;
                    case nameof(ICoreVariant.GradationCurveGreen):
                        argLaLayer.SetValue(nameof(ICoreVariant.GradationCurveGreen), new PointF[] { new PointF(0f, 0f), new PointF(1f, 1f) });
                        break;
                    case nameof(ICoreVariant.GradationCurveBlue):
                        argLaLayer.SetValue(nameof(ICoreVariant.GradationCurveBlue), new PointF[] { new PointF(0f, 0f), new PointF(1f, 1f) });
                        break;
                    case nameof(ICoreVariant.GradationCurveY):
                        argLaLayer.SetValue(nameof(ICoreVariant.GradationCurveY), new PointF[] { new PointF(0f, 0f), new PointF(1f, 1f) });
                        break;
                    // Listed on purpose so the default branch below does not unset it.
                    case nameof(ICoreVariant.SelectedBasicColorCorrection):
                        //keep the selected correction unchanged during a reset to defaults
                        break;
                    default:
                        argLaLayer.UnsetValue(property);
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps the layer reset in its own undo group; unlike ResetProperties, this uses
        /// UndoManager without a null check and without try/finally.
        /// </summary>
        public void ResetLocalAdjustmentLayers()
        {
            UndoManager.BeginUndoGroupingKeepAll(I18N.RESET_VALUES);
            ResetLocalAdjustmentLayersNoUndo();
            UndoManager.EndUndoGrouping();
        }
        /// <summary>
        /// Removes each non-null layer from the collection together with CoreImage. It opens no
        /// undo group of its own, so callers group it with their other changes.
        /// </summary>
        private void ResetLocalAdjustmentLayersNoUndo()
        {
            ILocalAdjustmentsLayerCollection laCollection = LocalAdjustmentsLayers;
            foreach (CoreLocalAdjustmentsLayer layer in laCollection.Where((layer) => layer != null))
            {
                laCollection.Remove(layer, CoreImage);
            }
            // Removing layers can leave styles that no longer match the variant, so those are
            // dropped as well.
            StyleSetter.RemoveStylesNotInEffect(this);
        }

        /// <summary>
        /// Undo-grouped counterpart of ResetRetouchingLayersNoUndo, with the same grouping as
        /// ResetLocalAdjustmentLayers.
        /// </summary>
        public void ResetRetouchingLayers()
        {
            UndoManager.BeginUndoGroupingKeepAll(I18N.RESET_VALUES);
            ResetRetouchingLayersNoUndo();
            UndoManager.EndUndoGrouping();
        }
        private void ResetRetouchingLayersNoUndo()
        {
            // After clearing, the selection index is set to -1, which leaves no layer selected.
            RetouchingLayers.Clear();
            RetouchingLayers.SelectedLayerIndex = -1;
        }

        /// <summary>
        /// Looks up the range registered under the name in RangeDefinitions; the result is
        /// nullable.
        /// </summary>
        public static ModelEntities_PropertyRange? GetDefaultPropertyRange(string argPropertyName)
        {
            return RangeDefinitions.GetDefaultPropertyRange(argPropertyName);
        }


        /// <summary>
        /// True as soon as Settings holds any key listed in MetaDataPropertiesAndIds. Having no
        /// such key, or Settings not being ready, gives false.
        /// </summary>
        public bool IsMetadataModified
        {
            get
            {
                try
                {
                    // Any stops at the first matching key, so later keys are not checked.
                    if (VariantPropertyStrings.MetaDataPropertiesAndIds.Keys.Any(property => Settings!.Contains(property)))
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException from Settings is logged as an uninitialised
                    // Settings and turned into false, not rethrown.
                    Log.LogLine(TraceLevel.Error, TraceTag.CORE_VARIANT_MODIFIED, "Error: Variant.IsModified failed because the Variant.Settings was yet uninitialized");
                }

                return false;
            }
        }

        #endregion Methods
    }
}
