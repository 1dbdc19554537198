/*
 * Models one local-adjustments layer: its settings sit in an undoable property set backed by an
 * McLocalAdjustmentsLayerWrapper, and its LocalAdjustmentsMask holds the mask and its submasks.
 * When a ParentVariant is attached, SetValue and SetValues find this layer in the variant's list
 * by mask GUID and route writes through the undo manager. Mask edits go through
 * PerformUndoableMaskContentChange, which puts an undo point, any needed rasterization and the
 * edit into one undo group. The layer subscribes to the current mask's events, re-subscribes when
 * the Mask property changes, and re-raises mask notifications as its own property changes.
 */
using ImgCore;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using ALLATO.Core.CrossPlatformWrapping;
using ALLATO.Core.LocalAdjustments.Drawing;
using ALLATO.Core.LocalAdjustments.Mask;
using ALLATO.Core.LocalAdjustments.UndoSupport;
using ALLATO.Core.LocalAdjustments.Wrapper.Interfaces;
using ALLATO.Core.Messaging.ModelMessages;
using ALLATO.Core.Resources;
using ALLATO.Core.UndoSupport;
using ALLATO.Core.UndoSupport.Grouping;
using ALLATO.Core.LocalAdjustments.Wrapper;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.Framework.Messaging;
using ALLATO.Framework.UserAnalytics;
using ALLATO.ImageCoreWrapper;
using ALLATO.Common;
using ALLATO.Common.ImageCore;
using ALLATO.ImageCoreWrapper.CoordinateSystem;
using ALLATO.ImageCoreWrapper.LocalAdjustments;
using ALLATO.Localization;
using ALLATO.ModelEntities;
using GARTARO.ModelCoreWrapper;
using GARTARO.MC2ICWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows;
using Submask = ALLATO.Core.LocalAdjustments.Wrapper.Interfaces.Submask;

namespace ALLATO.Core.LocalAdjustments;

using I18N = ALLATO.Core.Resources.I18N;

/// <summary>
/// The mask is stored under the "Mask" key like any other setting. The layer select point, kept for
/// non-repair layers, is moved alongside mask edits so the layer keeps a valid anchor point.
/// </summary>
public class CoreLocalAdjustmentsLayer : UndoPropertySet, ICoreLocalAdjustmentsLayer, IProcessSettingsLocalAdjustmentsLayer
{
    /// <summary>
    /// True only while a constructor runs. OnPropertyChanged checks it so that HookUpMask is
    /// skipped while SetInitialMask wires the first mask by hand.
    /// </summary>
    private readonly bool m_initializing;

    /// <summary>
    /// The mask whose events this layer is subscribed to. HookUpMask compares it with the stored
    /// mask to detect a swap and to know which mask to unsubscribe from.
    /// </summary>
    [CanBeNull] private LocalAdjustmentsMask m_hookedUpMask;

    /// <summary>
    /// UI expansion state kept outside the property set. It is not stored, not undoable and not
    /// copied by FastClone or DuplicateLayer.
    /// </summary>
    private bool m_layerExpanded;

    [CanBeNull] private ICoreVariant m_parentVariant;

    /// <summary>
    /// Stays -1 until a caller assigns an id. It is a plain field, so it is not part of the
    /// property set, undo or change notification.
    /// </summary>
    private long m_databaseId = -1L;

    #region Constructors

    /// <summary>
    /// Builds a layer from stored properties plus a mask. Everything happens inside NoUndoScope, so
    /// loading a layer leaves no undo entries. SetValues runs first so that SetInitialMask can copy
    /// an already loaded Name onto the mask.
    /// </summary>
    internal CoreLocalAdjustmentsLayer(LocalAdjustmentsMask argMask,
                                       [NotNull] IReadOnlyPropertySet argProperties,
                                       [NotNull] IUndoManager argUndoManager)
        : base(new McLocalAdjustmentsLayerWrapper(), argUndoManager)
    {
        m_initializing = true;
        using (argUndoManager.NoUndoScope())
        {
            //Set Fixed properties from the input property set
            SetValues(argProperties);

            //Set Mask and that the layer arrays are updated
            SetInitialMask(argMask);

            // Sets LayerEnabled to true only when the loaded properties have no LayerEnabled
            // value, so a stored false is kept.
            EnsureLayerEnabledIsSetToTrueForMacCompatability();

            // Applied after SetValues, so a MatchLook value in argProperties is always overwritten
            // with false.
            MatchLook = false;
        }

        m_initializing = false;
    }

    /// <summary>
    /// Same as the other constructor but with no stored properties, so the layer starts with only
    /// the mask, LayerEnabled true and MatchLook false.
    /// </summary>
    internal CoreLocalAdjustmentsLayer(LocalAdjustmentsMask argMask,
                                       [NotNull] IUndoManager argUndoManager) : base(new McLocalAdjustmentsLayerWrapper(), argUndoManager)
    {
        m_initializing = true;
        using (argUndoManager.NoUndoScope())
        {
            //Set Mask and that the layer arrays are updated
            SetInitialMask(argMask);

            EnsureLayerEnabledIsSetToTrueForMacCompatability();

            MatchLook = false;
        }

        m_initializing = false;
    }

    /// <summary>
    /// Delegates to the wrapper to tell whether a settings key belongs to local-adjustment layers.
    /// </summary>
    public static bool IsLaKey(string argKey)
    {
        return McLocalAdjustmentsLayerWrapper.IsLaKey(argKey);
    }

    /// <summary>
    /// Delegates to the wrapper's check for layer keys that are not tied to the mask or brush.
    /// </summary>
    public static bool IsLaKeyAndNonMaskBased(string argKey)
    {
        return McLocalAdjustmentsLayerWrapper.IsLaKeyAndNonMaskOrBrushRelated(argKey);
    }
    #endregion

    /// <summary>
    /// Direct cast of properties, which both constructors create as an
    /// McLocalAdjustmentsLayerWrapper. Setting it replaces the whole underlying layer dictionary.
    /// </summary>
    internal IMcDictionary McDictionary
    {
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        get =>
            ((McLocalAdjustmentsLayerWrapper)properties).McLayer;
        set =>
            ((McLocalAdjustmentsLayerWrapper)properties).McLayer = value;
    }

    public const string LayerTypeProperty = "LayerType";
    public const string CloneLayerMethodProperty = "CloneMethod";
    public const string LocalAdjustmentsMaskProperty = "Mask";
    public const string LayerNameProperty = "Name";
    public const string LayerEnabledProperty = "LayerEnabled";
    public const string LayerOpacityProperty = "LayerOpacity";
    public const string LayerSelectPointProperty = "LayerSelectPoint";
    public const string LayerMatchLookProperty = "MatchLook";

    /// <summary>
    /// Decided by the mask's type, not by a layer property, so it follows whatever mask is
    /// currently stored.
    /// </summary>
    public bool IsCloneOrHealLayer => Mask.IsRepairMask();

    public string Name
    {
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        get =>
            GetValue<string>(LayerNameProperty);
        // Writes the name to the property set and mirrors it onto the mask, so both carry the same
        // name.
        set
        {
            SetValue(LayerNameProperty, value);
            Mask.Name = value;
        }
    }

    /// <summary>
    /// Reads the raw stored value, not the Mask getter, so a missing mask yields an empty list
    /// instead of triggering the repair or throw in Mask.
    /// </summary>
    public List<string> SubmaskNames => GetValue<LocalAdjustmentsMask>(LocalAdjustmentsMaskProperty)?.SubmaskNames ?? [];

    public List<SubmaskInformation> SubmasksInformation => GetValue<LocalAdjustmentsMask>(LocalAdjustmentsMaskProperty)?.SubmasksInformation ?? [];

    /// <summary>
    /// argUiIndex counts from the top of the UI list, while the model stores submasks in reverse
    /// order. Nothing happens when the index is out of range or no undo manager is set.
    /// </summary>
    public void RenameSubmask(int argUiIndex,
                              string argNewName)
    {
        var submasks = Mask.Submasks.ToArray();
        if (submasks.Length == 0) return;

        // Reverses the index. With 3 submasks, UI index 0 maps to model index 2 and UI index 2
        // maps to model index 0.
        var modelIndex = submasks.Length - 1 - argUiIndex;
        if (modelIndex < 0 || modelIndex >= submasks.Length) return;

        var existingMetadata = submasks[modelIndex];

        if (UndoManager != null)
        {
            // An absent name is recorded as an empty string, so undo restores an empty name.
            LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(existingMetadata, "SubmaskName", out string existingName);

            var action = new RenameSubmaskAction(Mask, modelIndex, existingName ?? string.Empty, argNewName);
            UndoManager.Do(action);
        }
    }

    public int SelectedSubmaskIndex
    {
        get => Mask.SelectedSubmaskIndex;
        set
        {
            // Skips equal values so that no notifications are raised. Both the index and the Mask
            // property are announced because the selection lives on the mask.
            if (Mask.SelectedSubmaskIndex == value) return;

            Mask.SelectedSubmaskIndex = value;
            OnPropertyChanged(nameof(SelectedSubmaskIndex));
            OnPropertyChanged(LocalAdjustmentsMaskProperty);
        }
    }

    /// <summary>
    /// Stored masks are expected never to be null. Reading a null mask is reported to analytics.
    /// </summary>
    public LocalAdjustmentsMask Mask
    {
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        get
        {
            LocalAdjustmentsMask mask = GetValue<LocalAdjustmentsMask>(LocalAdjustmentsMaskProperty);
            if (mask == null)
            {
                UserAnalyticsMonitor.TrackFeature("MaskCorrupted|Get", "NullMask");
                // With a parent variant, an empty mask compatible with the variant's image
                // replaces the missing one. It goes through the setter, so it is stored and hooked
                // up before being returned.
                if (ParentVariant != null)
                {
                    Log.LogLineAndDebugFail("CoreLocalAdjustmentsLayer Mask was null, replacing it with an empty mask");
                    LocalAdjustmentsMask emptyMask = LocalAdjustmentsMask.CreateMaskCompatibleWithImage(ParentVariant.CoreImage, CoreCloneMethod.None, null);
                    Mask = emptyMask;
                    return emptyMask;
                }
                // Without a parent variant there is no image to size a replacement mask, so the
                // read fails.
                throw new NullReferenceException("Mask was null in CoreLocalAdjustmentsLayer and no parent variant found to create a new");
            }
            return mask;
        }
        set
        {
            if (value == null)
            {
                UserAnalyticsMonitor.TrackFeature("MaskCorrupted|Set", "NullMask");
                // Null is rejected before storing, so the stored mask only becomes null by other
                // routes, such as direct property-set writes.
                throw new ArgumentNullException("Layer mask should never be null");
            }

            SetValue(LocalAdjustmentsMaskProperty, value);
            // Raising the Mask property change is what runs HookUpMask, moving event subscriptions
            // to the new mask.
            MaskContentChanged();
        }
    }

    public IRepairMask MaskForRepair => Mask;

    public bool LayerEnabled
    {
        get
        {
            // An unset value counts as enabled.
            if (!TryGetValue(LayerEnabledProperty, out bool val))
                val = true;
            return val;
        }
        set =>
            SetValue(LayerEnabledProperty, value);
    }


    /// <summary>
    /// Raises PropertyChanged only when the value actually changes.
    /// </summary>
    public bool LayerExpanded
    {
        get => m_layerExpanded;
        set
        {
            if (m_layerExpanded != value)
            {
                m_layerExpanded = value;
                OnPropertyChanged(nameof(LayerExpanded));
            }
        }
    }

    public float LayerOpacity
    {
        get =>
            GetValue<float>(LayerOpacityProperty);
        set =>
            SetValue(LayerOpacityProperty, value);
    }

    public Guid BrushStyleUUID
    {
        get =>
            GetValue<Guid>("BrushStyleUUID");
        set =>
            SetValue("BrushStyleUUID", value);
    }

    public string BrushStyleName
    {
        get =>
            GetValue<string>("BrushStyleName");
        set =>
            SetValue("BrushStyleName", value);
    }

    /// <summary>
    /// The brush and eraser size, hardness, opacity and flow getters pass NaN as the fallback, so
    /// callers can tell an unset value from a real one. The boolean settings use the plain
    /// GetValue.
    /// </summary>
    public float BrushSize
    {
        get =>
            GetValue("BrushSize", float.NaN);
        set =>
            SetValue("BrushSize", value);
    }

    public float BrushHardness
    {
        get =>
            GetValue("BrushHardness", float.NaN);
        set =>
            SetValue("BrushHardness", value);
    }

    public float BrushOpacity
    {
        get =>
            GetValue("BrushOpacity", float.NaN);
        set =>
            SetValue("BrushOpacity", value);
    }

    public float BrushFlow
    {
        get =>
            GetValue("BrushFlow", float.NaN);
        set =>
            SetValue("BrushFlow", value);
    }

    public bool BrushAirBrush
    {
        get =>
            GetValue<bool>("BrushAirBrush");
        set =>
            SetValue("BrushAirBrush", value);
    }

    public bool BrushUsePenPressure
    {
        get =>
            GetValue<bool>("BrushUsePenPressure");
        set =>
            SetValue("BrushUsePenPressure", value);
    }

    public bool BrushAutoMask
    {
        get =>
            GetValue<bool>("BrushAutoMask");
        set =>
            SetValue("BrushAutoMask", value);
    }


    /// <summary>
    /// The eraser settings mirror the brush settings under their own keys, so brush and eraser keep
    /// separate values.
    /// </summary>
    public float EraserSize
    {
        get =>
            GetValue("EraserSize", float.NaN);
        set =>
            SetValue("EraserSize", value);
    }

    public float EraserHardness
    {
        get =>
            GetValue("EraserHardness", float.NaN);
        set =>
            SetValue("EraserHardness", value);
    }

    public float EraserOpacity
    {
        get =>
            GetValue("EraserOpacity", float.NaN);
        set =>
            SetValue("EraserOpacity", value);
    }

    public float EraserFlow
    {
        get =>
            GetValue("EraserFlow", float.NaN);
        set =>
            SetValue("EraserFlow", value);
    }

    public bool EraserAirBrush
    {
        get =>
            GetValue<bool>("EraserAirBrush");
        set =>
            SetValue("EraserAirBrush", value);
    }

    public bool EraserUsePenPressure
    {
        get =>
            GetValue<bool>("EraserUsePenPressure");
        set =>
            SetValue("EraserUsePenPressure", value);
    }

    public bool EraserAutoMask
    {
        get =>
            GetValue<bool>("EraserAutoMask");
        set =>
            SetValue("EraserAutoMask", value);
    }


    /// <summary>
    /// Read through Mask. MaskPropertyChanged and HookUpMask re-raise these names when the mask
    /// reports a change or is swapped.
    /// </summary>
    public bool HasLumaMask =>
        Mask.HasLumaMask;

    public bool IsLumaMask =>
        Mask.IsLumaMask;

    public LocalAdjustmentsMask.GeneratedMaskContentsType GeneratedMaskContents =>
        Mask.GeneratedMaskContents;

    public bool MatchLook
    {
        get
        {
            // An unset value counts as false.
            if (!TryGetValue(LayerMatchLookProperty, out bool matchLook))
                return false;
            return matchLook;
        }
        set =>
            SetValue(LayerMatchLookProperty, value);
    }

    public long DatabaseId
    {
        get => m_databaseId;
        set => m_databaseId = value;
    }

    /// <summary>
    /// PointF.Empty marks a layer with no select point. The mask methods below test IsEmpty to
    /// decide when to place one.
    /// </summary>
    public PointF LayerSelectPoint
    {
        get =>
            GetValue<PointF>(LayerSelectPointProperty);
        private set =>
            SetValue(LayerSelectPointProperty, value);
    }

    /// <summary>
    /// A disabled layer reports every property as unavailable. Otherwise support is decided by the
    /// layer's Method and the engine.
    /// </summary>
    public bool IsPropertyAvailable(string argPropertyName, CoProcessingEngine argEngine)
    {
        return LayerEnabled && LocalAdjustmentsSupportVerification.IsPropertySupported(argPropertyName, Method, argEngine);
    }

    private void EnsureLayerEnabledIsSetToTrueForMacCompatability()
    {
        // TryGetValue reports whether the key is present at all, whatever its value, so only a
        // missing key leads to the default of true.
        bool layerAlreadySetToFalse = TryGetValue(LayerEnabledProperty, out bool _);
        if (!layerAlreadySetToFalse)
        {
            LayerEnabled = true;
        }
    }

    #region Undoable property modifications

    /// <summary>
    /// With no parent variant, the base class handles the write. Otherwise the write goes to the
    /// layer in the variant's list whose mask GUID matches this layer's mask.
    /// </summary>
    public override void SetValues(IReadOnlyPropertySet argValues)
    {
        if (ParentVariant == null)
        {
            base.SetValues(argValues);
            return;
        }

        // The lookup is by mask GUID, so it depends on Mask returning a mask whose GUID is shared
        // with the listed layer.
        int index = Array.FindIndex(ParentVariant.LocalAdjustmentsLayers.ToArray(), l => l.Mask.GUID == Mask.GUID);

        // A layer not yet in the variant's list is written directly, without undo.
        if (index == -1)
        {
            properties.SetValues(argValues);
            return;
        }

        if (UndoManager != null)
        {
            // The action looks the target layer up again by index each time it runs, so it acts on
            // whatever layer sits at that index at do or undo time.
            UndoManager.Do(new SetLayerPropertiesAction(argValues, () => ParentVariant.LocalAdjustmentsLayers[index].properties));
            return;
        }

        ParentVariant.LocalAdjustmentsLayers[index].properties.SetValues(argValues);
    }

    /// <summary>
    /// Follows the same routing as SetValues, but only keys that UndoKeySupport marks as undoable
    /// create an undo action.
    /// </summary>
    public override void SetValue<TValue>(string argKey, TValue argValue)
    {
        if (ParentVariant == null)
        {
            base.SetValue(argKey, argValue);
            return;
        }

        int index = Array.FindIndex(ParentVariant.LocalAdjustmentsLayers.ToArray(), l => l.Mask.GUID == Mask.GUID);
        if (index == -1)
        {
            properties.SetValue(argKey, argValue);
            return;
        }

        if (UndoManager != null && UndoKeySupport.KeyIsUndoable(argKey))
        {
            UndoManager.Do(new SetLayerPropertyValueAction<TValue>(argKey,
                                                                   argValue,
                                                                   () => ParentVariant.LocalAdjustmentsLayers[index].properties));
            return;
        }

        // Used for keys that cannot be undone, or when there is no undo manager. The value goes
        // straight into the listed layer's property set.
        ParentVariant.LocalAdjustmentsLayers[index].properties.SetValue(argKey, argValue);
    }

    /// <summary>
    /// With a parent variant, the value goes straight into this layer's own property set, skipping
    /// both the index lookup and undo. Without one, it falls back to the base SetValue.
    /// </summary>
    public void SetValueNoUndo<TValue>(string argKey, TValue argValue)
    {
        if (ParentVariant == null)
        {
            base.SetValue(argKey, argValue);
            return;
        }

        properties.SetValue(argKey, argValue);
    }

    /// <summary>
    /// Writes the mask directly into the property set, skipping the overridden SetValue and the
    /// MaskContentChanged call that the Mask setter makes.
    /// </summary>
    internal void SetMaskNoUndo(LocalAdjustmentsMask argMask)
    {
        if (argMask == null)
        {
            throw new ArgumentNullException("Layer mask should never be null");
        }

        properties.SetValue(LocalAdjustmentsMaskProperty, argMask);
    }

    #endregion

    #region Mask related operations

    /// <summary>
    /// Records the layer's current mask state as one named undo group. It only does this when the
    /// undo manager supports grouping, and does nothing otherwise.
    /// </summary>
    public void CreateMaskUndoPoint(string argUndoActionName, [NotNull] ICoreVariant argVariant)
    {
        if (UndoManager is not IGroupingUndoManager iGroupingUndoManager)
            return;

        using (iGroupingUndoManager.UndoGroupingKeepAllScope(argUndoActionName))
        {
            // Repair layers have no select point, so only adjustment layers record it.
            if (!IsCloneOrHealLayer)
                SetLayerSelectPoint(LayerSelectPoint, argVariant.CoreImage);

            var layers = argVariant.LocalAdjustmentsLayers;
            // The mask state action is keyed by this layer's position in the variant. When the
            // layer is not in the list, no mask state is recorded.
            int undoAffectedLayerIndex = layers?.IndexOf(this, true) ?? -1;
            if (undoAffectedLayerIndex > -1)
                UndoManager.Do(new UndoableMaskStateAction(argUndoActionName, argVariant, undoAffectedLayerIndex, null));
        }
    }

    /// <summary>
    /// Rasterizes the selected submask, or the main mask when argAffectMainMaskIfNoSubmaskSelected
    /// is true and no submask is selected, as one undo step.
    /// </summary>
    public void RasterizeMask(ICoreVariant argVariant, bool argAffectMainMaskIfNoSubmaskSelected)
    {
        PerformUndoableMaskContentChange(m => m?.RasterizeMask(argAffectMainMaskIfNoSubmaskSelected), argVariant,
                                         I18N.RASTERIZE_MASK, false, null);
    }

    public void InvertMask([NotNull] ICoreVariant argVariant)
    {
        // Only layers of Method None with an image can be inverted. Clone and heal layers are left
        // untouched.
        if (Method != CoreCloneMethod.None || argVariant?.CoreImage == null)
            return;

        PerformUndoableMaskContentChange(m =>
        {
            if (m == null)
                return;

            m.Invert();

            // Inverting can make a mask non-empty, so an adjustment-layer mask with no select
            // point gets one at the crop center.
            if (m.TryGetMaskType(out CoreCloneMethod maskType) && maskType.IsAdjustmentLayerMask())
            {
                if (LayerSelectPoint.IsEmpty)
                    SetLayerSelectPointInCropCenter(argVariant);
            }
        }, argVariant, I18N.INVERT_MASK, false, null);
    }

    /// <summary>
    /// Passes true for rasterization, so a parametric mask is rasterized first, unless
    /// argApproveRasterizationCallback returns false, which cancels the whole fill.
    /// </summary>
    public void FillMask(ICoreVariant argVariant, Func<bool> argApproveRasterizationCallback)
    {
        if (Method != CoreCloneMethod.None || argVariant?.CoreImage == null)
            return;

        PerformUndoableMaskContentChange(m =>
        {
            if (m == null)
                return;

            m.Fill();

            if (m.TryGetMaskType(out CoreCloneMethod maskType) && maskType.IsAdjustmentLayerMask())
            {
                if (LayerSelectPoint.IsEmpty)
                    SetLayerSelectPointInCropCenter(argVariant);
            }
        }, argVariant, I18N.FILL_MASK, true, argApproveRasterizationCallback);
    }

    /// <summary>
    /// Fills at argDensity. Unlike the other overload, it places a missing select point without
    /// checking the mask type.
    /// </summary>
    public void FillMask(ICoreVariant argVariant, float argDensity, Func<bool> argApproveRasterizationCallback)
    {
        if (Method != CoreCloneMethod.None || argVariant?.CoreImage == null)
            return;

        PerformUndoableMaskContentChange(m =>
        {
            if (m == null)
                return;

            m.Fill(argDensity);

            if (LayerSelectPoint.IsEmpty)
                SetLayerSelectPointInCropCenter(argVariant);
        }, argVariant, I18N.FILL_MASK, true, argApproveRasterizationCallback);
    }

    public void ClearMask(ICoreVariant argVariant, IMessageBus argDocumentBus)
    {
        PerformUndoableMaskContentChange(m =>
        {
            if (m == null)
                return;

            m.Clear(true);

            // A cleared repair layer announces the clear on the document bus. An adjustment layer
            // drops its select point instead, unless a submask above index 0 is selected.
            if (IsCloneOrHealLayer)
                argDocumentBus?.Post(new MaskClearedMessage());
            else
                ClearLayerSelectPoint(argVariant?.CoreImage);
        }, argVariant, I18N.CLEAR_MASK, false, null);
    }

    /// <summary>
    /// Runs against ParentVariant, so nothing is added while the layer has no parent variant.
    /// </summary>
    public void AddSubmask(LocalAdjustmentsMaskHandle argSubmaskHandle,
                           Submask argSubmaskType,
                           IC_CompositeMaskBlendMode argMaskBlendMode,
                           LocalAdjustmentsMask.GeneratedMaskContentsType argGeneratedMaskContentsType,
                           LocalAdjustmentsMask.SkinMaskType argSkinMaskType,
                           IEnumerable<string> argLayerNames = null)
    {
        PerformUndoableMaskContentChange(m =>
        {
            if (m == null)
                return;

            // Checked before adding, so the mask knows whether the user renamed the layer. An
            // unrenamed layer gets the next free group-mask name from argLayerNames.
            bool layerNameWasRenamed = LayerNaming.WasLayerNameRenamed(Name);

            Mask.AddSubmask(argSubmaskHandle,
                            argSubmaskType,
                            argMaskBlendMode,
                            layerNameWasRenamed,
                            argGeneratedMaskContentsType,
                            argSkinMaskType);

            if (!layerNameWasRenamed && argLayerNames != null)
                Name = LayerNaming.NextLayerName(argLayerNames, Localize.GROUP_MASK_LAYER_NAME);
        }, ParentVariant, Localize.ADD_SUBMASK_ACTION_NAME, false, null);
    }

    /// <summary>
    /// After removal the selection is clamped to the remaining submasks and falls to -1 when none
    /// are left.
    /// </summary>
    public void RemoveSubmask(int argIndex)
    {
        PerformUndoableMaskContentChange(m =>
        {
            if (m == null)
                return;

            Mask.RemoveSubmask(argIndex);

            // For example, with 3 submasks and argIndex 2, 2 remain and the selection becomes
            // Math.Min(2, 1) = 1. Removing the only submask sets it to -1.
            int submaskCount = Mask.Submasks.Count();
            if (submaskCount > 0)
                SelectedSubmaskIndex = Math.Min(argIndex, submaskCount - 1);
            else
                SelectedSubmaskIndex = -1;

            OnPropertyChanged(nameof(SubmaskNames));
            OnPropertyChanged(nameof(SubmasksInformation));
        }, ParentVariant, Localize.DELETE_SUBMASK_ACTION_NAME, false, null);
    }

    public SubmaskList Submasks =>
        Mask?.Submasks;

    /// <summary>
    /// Returns null when no submask is selected (index -1) or the index is past the end.
    /// </summary>
    public LocalAdjustmentsMaskHandle SelectedSubmask
    {
        get
        {
            if (Submasks == null)
                return null;
            if (SelectedSubmaskIndex > -1 && SelectedSubmaskIndex < Submasks.Count())
                return Submasks.ElementAt(SelectedSubmaskIndex);
            return null;
        }
    }

    /// <summary>
    /// The shared path for undoable mask edits: undo point, optional rasterization, edit and change
    /// notification, in that order, inside one undo group. A null argVariant makes it do nothing.
    /// </summary>
    private void PerformUndoableMaskContentChange([InstantHandle] Action<LocalAdjustmentsMask> argAction,
                                                  [CanBeNull] ICoreVariant argVariant,
                                                  string argUndoActionName,
                                                  bool argRasterizationNeededIfParametricMask,
                                                  [CanBeNull] Func<bool> argApproveRasterizationCallback)
    {
        if (argVariant == null)
            return;

        LocalAdjustmentsMask mask = Mask;
        bool rasterizationWillBePerformed = false;
        // Rasterization is only considered for parametric masks when the caller asks for it.
        // Returning before BeginUndoGroupingKeepAll means a declined request leaves no empty undo
        // group.
        if (argRasterizationNeededIfParametricMask && mask.IsParametricMask())
        {
            if (argApproveRasterizationCallback != null && !argApproveRasterizationCallback())
                return;

            rasterizationWillBePerformed = true;
        }
        UndoManager?.BeginUndoGroupingKeepAll(argUndoActionName);

        // The snapshot is taken inside the group and before rasterizing, so one undo restores the
        // parametric mask as it was before the edit.
        CreateMaskUndoPoint(argUndoActionName, argVariant);
        if (rasterizationWillBePerformed)
        {
            mask.RasterizeMask(false);
        }

        // Mask is read again rather than reusing the local, so the action receives whatever mask
        // is stored after rasterization.
        argAction(Mask);

        UndoManager?.EndUndoGrouping();
        // Notifies after the group is closed, so listeners see the finished edit.
        MaskContentChanged();
    }

    public bool IsParametric => Mask.IsParametricMask();

    /// <summary>
    /// The undo-free counterpart of FillMask. It places a missing select point without undo and
    /// does no rasterization.
    /// </summary>
    public void FillMaskNoUndo(ICoreVariant argVariant)
    {
        var coreImage = argVariant?.CoreImage;
        if (Method != CoreCloneMethod.None || argVariant == null || coreImage == null || Mask == null)
            return;

        Mask.Fill();

        if (Mask.TryGetMaskType(out CoreCloneMethod maskType) && maskType.IsAdjustmentLayerMask())
        {
            if (LayerSelectPoint.IsEmpty)
                SetLayerSelectPointInCropCenter(argVariant, false);
        }

        MaskContentChanged();
    }

    public bool CreateFeatherMaskUndo(ICoreImage argOwningImage)
    {
        return Mask.CreateFeatherMaskUndo();
    }

    /// <summary>
    /// A negative argRadius takes the else branch, and ApplyFeatherMaskNoUndo then ignores it, so
    /// negative radii change nothing.
    /// </summary>
    public void ApplyFeatherMask(ICoreImage argOwningImage, float argRadius)
    {
        if (UndoManager != null && argRadius >= 0)
        {
            UndoManager.BeginUndoGroupingKeepAll(I18N.FEATHER_MASK);

            if (!IsCloneOrHealLayer)
                SetLayerSelectPoint(LayerSelectPoint, argOwningImage, false);

            // The mask handle from before feathering is kept in the action so that undo can
            // restore it.
            ImgCore.LocalAdjustmentsMaskHandle maskHandleFromBeforeFeather = Mask.GetOriginalMaskHandleFromBeforeFeather();
            UndoManager.Do(new FeatherMaskAction(argOwningImage, this, argRadius, maskHandleFromBeforeFeather));

            UndoManager.EndUndoGrouping();
        }
        else
        {
            ApplyFeatherMaskNoUndo(argOwningImage, argRadius);
        }
    }

    /// <summary>
    /// Applies the feather and announces the mask change. Called directly when there is no undo
    /// manager.
    /// </summary>
    internal void ApplyFeatherMaskNoUndo(ICoreImage argOwningImage, float argRadius)
    {
        if (argRadius >= 0)
        {
            Mask.ApplyFeatherMask(argOwningImage, argRadius);
            MaskContentChanged();
        }
    }

    /// <summary>
    /// Previews feathering on the mask without committing it and without raising a mask change.
    /// </summary>
    public void FeatherMaskPreview(float argRadius)
    {
        if (argRadius >= 0)
        {
            Mask.FeatherPreview(argRadius);
        }
    }

    /// <summary>
    /// Drops a pending feather on the mask and raises a mask change so views refresh.
    /// </summary>
    public void CancelFeatherMask()
    {
        Mask.CancelFeather();
        MaskContentChanged();
    }

    /// <summary>
    /// Restores argOriginalMaskHandle on the mask.
    /// </summary>
    internal void FeatherMaskUndo(ICoreImage argOwningImage, LocalAdjustmentsMaskHandle argOriginalMaskHandle)
    {
        Mask.UndoFeatherMask(argOwningImage, argOriginalMaskHandle);
    }

    /// <summary>
    /// Builds a refine operation over this layer's mask. argMaskIndexInProcSettings selects this
    /// mask within argProcessSettings.
    /// </summary>
    public IMaskOperation<float> CreateRefineMaskOperation(ICoreImage argOwningImage, ref IC_ProcessSettings argProcessSettings, int argMaskIndexInProcSettings)
    {
        return RefineMaskOperation.Create(argOwningImage, ref argProcessSettings, Mask, argMaskIndexInProcSettings);
    }

    public void AddOperationToUndo(ICoreImage argOwningImage, IMaskOperation argOperation, string argOperationName)
    {
        // Wraps the mask operation in an IgnoreFirstDoAction before it goes into the named undo
        // group.
        var ignoreFirstDo = new IgnoreFirstDoAction(argOwningImage, argOperation, argOperationName, true);
        AddOperationToUndo(ignoreFirstDo, argOwningImage, argOperationName);
    }

    public void AddOperationToUndo<T>(ICoreImage argOwningImage, IMaskOperation<T> argOperation, T argParam, string argOperationName)
    {
        var ignoreFirstDo = new IgnoreFirstDoAction<T>(argOwningImage, argOperation, argParam, argOperationName, true);
        AddOperationToUndo(ignoreFirstDo, argOwningImage, argOperationName);
    }

    /// <summary>
    /// Expects a non-null UndoManager, which it uses without checking. The select point call and
    /// the action share one undo group named argOperationName.
    /// </summary>
    private void AddOperationToUndo(IUndoableAction argAction, ICoreImage argOwningImage, string argOperationName)
    {
        UndoManager.BeginUndoGroupingKeepAll(argOperationName);

        if (!IsCloneOrHealLayer)
            SetLayerSelectPoint(LayerSelectPoint, argOwningImage, false);

        UndoManager.Do(argAction);

        UndoManager.EndUndoGrouping();
    }

    /// <summary>
    /// Copies the source layer's mask into this layer as one undo step. Both layers must have
    /// Method None, or it logs and stops.
    /// </summary>
    public void CopyMaskFromOtherAdjustmentLayer(CoreLocalAdjustmentsLayer argSourceLayer, ICoreVariant argVariant)
    {
        if (Method != CoreCloneMethod.None)
        {
            Log.LogLineAndDebugFail("It is not possible to copy a mask to a layer of type: " + Method);
            return;
        }

        if (argSourceLayer.Method != CoreCloneMethod.None)
        {
            Log.LogLineAndDebugFail("It is not possible to copy a mask from a layer of type: " + argSourceLayer.Method);
            return;
        }

        var sourceMask = argSourceLayer.Mask;
        var rasterizedMaskHandle = sourceMask.GetHandle();
        // The source is rasterized only when it has a handle and both layers already have
        // submasks, which is the case where the copy is merged into a submask below.
        if (sourceMask.GetHandle() != null && sourceMask.Submasks.Count() > 0 && Mask.Submasks.Count() > 0)
            //Gives a rasterized copy so that later drag updates won't affect this mask.
            ImgCoreDll.IC_MaskRasterize(sourceMask.GetHandle(), out rasterizedMaskHandle);

        if (rasterizedMaskHandle == null)
        {
            Log.LogLineAndDebugFail("Source mask handle is NULL, when CopyMaskFromOtherAdjustmentLayer");
            return;
        }
        if (argVariant.CoreImage == null)
        {
            Log.LogLineAndDebugFail("Cannot set mask selection points due to argVariant.CoreImage is NULL, when CopyMaskFromOtherAdjustmentLayer");
            return;
        }
        CoreCloneMethod maskType = argSourceLayer.Method;
        if (maskType != CoreCloneMethod.None)
        {
            Log.LogLineAndDebugFail("Source layer method is " + maskType +
                                    " It is not possible to copy from a different layer method than localAdjustment! when CopyMaskFromOtherAdjustmentLayer");
            return;
        }

        CreateMaskUndoPoint(I18N.MASK_COPY, argVariant);
        var rasterizedMask = rasterizedMaskHandle;
        if (rasterizedMask == null)
        {
            Log.LogLineAndDebugFail("Cannot set mask selection points due to source layer mask handle is null");
            return;
        }
        LocalAdjustmentsMask newMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(rasterizedMask, LocalAdjustmentsMask.GeneratedMaskContentsType.None);
        // When this layer has submasks, only the selected submask is replaced, with submask 0 used
        // when none is selected. The other submasks keep their contents.
        LocalAdjustmentsMaskHandle[] currentSubmasks = Mask.Submasks.ToArray();
        if (currentSubmasks != null && currentSubmasks.Count() > 0)
        {
            int selectedSubmaskIndex = Mask.SelectedSubmaskIndex == -1 ? 0 : Mask.SelectedSubmaskIndex;
            ImgCoreDll.IC_MaskCompositionGet(currentSubmasks[selectedSubmaskIndex], out var existingComposition);
            ImgCoreDll.IC_MaskCompositionGet(rasterizedMask, out var sourceComposition);

            // The existing submask name is kept and written back onto the replacement submask.
            LocalAdjustmentsMaskHandleMetadataHelper.TryGetMetadataValue(currentSubmasks[selectedSubmaskIndex], "SubmaskName", out string existingSubmaskName);
            // Equal compositions let the source handle be used as-is. Otherwise
            // IC_MaskCompositionSet makes a new handle carrying the existing composition, so the
            // submask keeps its blend settings.
            if (existingComposition.Equals(sourceComposition))
            {
                currentSubmasks[selectedSubmaskIndex] = rasterizedMask;
            }
            else
            {
                ImgCoreDll.IC_MaskCompositionSet(rasterizedMask, out var compositionMask, ref existingComposition);
                currentSubmasks[selectedSubmaskIndex] = compositionMask;
            }

            LocalAdjustmentsMaskHandleMetadataHelper.UpdateMetadataValue(currentSubmasks[selectedSubmaskIndex], "SubmaskName", existingSubmaskName);

            // The submasks are combined into a new composite, which replaces the mask handle. When
            // the build yields no composite, the mask keeps its old handle.
            ImgCoreDll.IC_MaskCompositeBuild(currentSubmasks.ToArray(), out var compositeMask);
            if (compositeMask != null)
                Mask.SetHandle(compositeMask, false, Mask.GeneratedMaskContents, Mask.SkinMaskOptions);
        }
        else
        {
            // With no submasks, the whole mask is replaced by the cloned source through the
            // setter, which re-hooks events.
            Mask = newMask;
        }

        Mask.Name = sourceMask.Name;
        OnPropertyChanged(nameof(SubmaskNames));
        LayerExpanded = true;

        // The source's select point is only taken when this layer has none.
        UpdateSelectionPointAfterCopyFromAdjustmentLayer(argSourceLayer);
    }


    private void UpdateSelectionPointAfterCopyFromAdjustmentLayer(CoreLocalAdjustmentsLayer argSourceLayer)
    {
        if (LayerSelectPoint.IsEmpty)
        {
            LayerSelectPoint = argSourceLayer.LayerSelectPoint;
        }
    }

    #endregion

    #region Protected implementations

    /// <summary>
    /// After construction, every change to the Mask property re-checks which mask is hooked up
    /// before the base class notifies listeners.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs argE, bool argSetAsDirty = true)
    {
        if (!m_initializing && argE.PropertyName == LocalAdjustmentsMaskProperty)
            HookUpMask();

        base.OnPropertyChanged(argE, argSetAsDirty);
    }

    /// <summary>
    /// Called only from constructors, while m_initializing is true. It sets m_hookedUpMask and
    /// registers events itself, because OnPropertyChanged skips HookUpMask during construction.
    /// </summary>
    [MemberNotNull(nameof(m_hookedUpMask))]
    private void SetInitialMask(LocalAdjustmentsMask argMask)
    {
        Mask = argMask;
        m_hookedUpMask = argMask;

        RegisterMask(argMask);

        if (!Name.IsNullOrEmpty())
        {
            Mask.Name = Name;
        }
    }

    private void HookUpMask()
    {
        LocalAdjustmentsMask mask = Mask;
        // Compared by reference, so re-announcing the same mask, as MaskContentChanged does,
        // leaves the subscriptions as they are.
        if (m_hookedUpMask == mask)
            return;

        var oldMask = m_hookedUpMask;
        if (oldMask != null)
            DeregisterMask(oldMask);

        m_hookedUpMask = mask;
        RegisterMask(mask);

        // The new mask may differ in luma and generated contents, so these derived properties are
        // re-raised.
        OnPropertyChanged(nameof(HasLumaMask));
        OnPropertyChanged(nameof(IsLumaMask));
        OnPropertyChanged(nameof(GeneratedMaskContents));
    }

    private void DeregisterMask(LocalAdjustmentsMask oldMask)
    {
        // The mask's parent is cleared only if it still points to this layer's variant, so a mask
        // that was re-parented elsewhere keeps its parent.
        if (oldMask.ParentVariant == ParentVariant)
            oldMask.ParentVariant = null;
        oldMask.MaskContentChangedEvent -= MaskContentChanged;
        oldMask.SubmasksChangedEvent -= SubmasksChanged;
        oldMask.SelectedIndexChanged -= SubmaskSelectedIndexChanged;
        oldMask.PanningInProgressEvent -= MaskPanningInProgress;
        oldMask.PropertyChanged -= MaskPropertyChanged;
    }

    /// <summary>
    /// Gives the mask this layer's parent variant and subscribes every handler that DeregisterMask
    /// removes, so the two must be kept in step.
    /// </summary>
    private void RegisterMask(LocalAdjustmentsMask argNewMask)
    {
        argNewMask.ParentVariant = ParentVariant;
        argNewMask.MaskContentChangedEvent += MaskContentChanged;
        argNewMask.SubmasksChangedEvent += SubmasksChanged;
        argNewMask.SelectedIndexChanged += SubmaskSelectedIndexChanged;
        argNewMask.PanningInProgressEvent += MaskPanningInProgress;
        argNewMask.PropertyChanged += MaskPropertyChanged;
    }

    /// <summary>
    /// Re-raises mask property changes under this layer's names. A mask method change is announced
    /// as LayerType, and names not listed are dropped.
    /// </summary>
    private void MaskPropertyChanged(object argSender, PropertyChangedEventArgs argE)
    {
        switch (argE.PropertyName)
        {
            case nameof(LocalAdjustmentsMask.HasLumaMask):
                OnPropertyChanged(nameof(HasLumaMask));
                break;
            case nameof(LocalAdjustmentsMask.IsLumaMask):
                OnPropertyChanged(nameof(IsLumaMask));
                break;
            case nameof(LocalAdjustmentsMask.GeneratedMaskContents):
                OnPropertyChanged(nameof(GeneratedMaskContents));
                break;
            case CloneLayerMethodProperty:
                OnPropertyChanged(LayerTypeProperty);
                break;
            case nameof(LocalAdjustmentsMask.SubmaskNames):
                OnPropertyChanged(nameof(SubmaskNames));
                break;
            case nameof(LocalAdjustmentsMask.SubmasksInformation):
                OnPropertyChanged(nameof(SubmasksInformation));
                break;
        }
    }

    public void UpdateArrowsBuffered(MaskArrowUpdateMode argUpdateMode)
    {
        Mask.UpdateArrowsBuffered(argUpdateMode);
    }

    /// <summary>
    /// Sets the point to empty through the undoable SetLayerSelectPoint.
    /// </summary>
    private void ClearLayerSelectPoint([NotNull] ICoreImage argCoreImage)
    {
        if (Mask.SelectedSubmaskIndex > 0)  // We cannot remove LayerSelectPoint if we have more submasks as UI and validation depends on that a submask has a valid LayerSelectPoint
            return;
        SetLayerSelectPoint(PointF.Empty, argCoreImage);
    }

    /// <summary>
    /// Repair layers never get a select point. An equal point is skipped unless argForceUndoPoint
    /// is set, and argUndoable false or no undo manager writes it directly.
    /// </summary>
    public void SetLayerSelectPoint(PointF argPoint, [NotNull] ICoreImage argImage, bool argForceUndoPoint = false, bool argUndoable = true)
    {
        if (IsCloneOrHealLayer)
        {
            Log.LogLineAndDebugFail("Warning: SetLayerSelectPoint() Should never be called on a repair layer");
            return;
        }

        PointF oldPoint = LayerSelectPoint;

        if (argPoint.Equals(oldPoint) && !argForceUndoPoint)
            return;

        if (UndoManager is { } && argUndoable)
        {
            UndoManager.Do(new UndoAbleSetLayerSelectPointAction(this, oldPoint, argPoint, argImage));
        }
        else
        {
            SetLayerSelectPointNoUndo(argPoint);
        }
    }

    public void SetLayerSelectPoint(RawCoordinate argPoint, [NotNull] ICoreImage argImage, bool argForceUndoPoint = false)
    {
        SetLayerSelectPoint(argPoint.ToDrawingPointF(), argImage, argForceUndoPoint);
    }

    /// <summary>
    /// Skips the write when the point is unchanged, which avoids a redundant property change.
    /// </summary>
    public void SetLayerSelectPointNoUndo(PointF argPoint)
    {
        if (argPoint != LayerSelectPoint)
            LayerSelectPoint = argPoint;
    }

    /// <summary>
    /// Places the select point at the center of the constrained crop rectangle in raw coordinates,
    /// so it lies inside the visible image. Only adjustment-layer masks are handled.
    /// </summary>
    private void SetLayerSelectPointInCropCenter([NotNull] ICoreVariant argVariant, bool argUndoable = true)
    {
        VariantGeometryTransformer geometry = VariantGeometryTransformer.FromVariant(argVariant);
        CropRectangle crop = geometry.CropRawConstrained;
        PointF cropCenter = crop.Center;

        if (Method.IsAdjustmentLayerMask())
        {
            SetLayerSelectPoint(cropCenter, argVariant?.CoreImage, argUndoable: argUndoable);
        }
        else
        {
            Log.LogLineAndDebugFail("Mask CoreCloneMethod unhandled by SetLayerSelectPointInCropCenter()");
        }
    }

    /// <summary>
    /// Announcing the Mask property is what drives HookUpMask and view refreshes.
    /// </summary>
    protected virtual void MaskContentChanged()
    {
        OnPropertyChanged(LocalAdjustmentsMaskProperty);
    }

    /// <summary>
    /// A change to the submask list can alter names, information and the selection, so all three
    /// are raised.
    /// </summary>
    protected virtual void SubmasksChanged()
    {
        OnPropertyChanged(nameof(SubmaskNames));
        OnPropertyChanged(nameof(SubmasksInformation));
        OnPropertyChanged(nameof(SelectedSubmaskIndex));
    }

    protected virtual void SubmaskSelectedIndexChanged()
    {
        OnPropertyChanged(nameof(SelectedSubmaskIndex));
    }

    /// <summary>
    /// Does nothing when a select point already exists.
    /// </summary>
    public void CreateLayerSelectPointIfMissing(ICoreImage argImage)
    {
        if (!LayerSelectPoint.IsEmpty)
            return;

        // Use any point in the mask to ensure it is cropped correctly later on
        RawCoordinate maskPoint = Mask.GetArbitraryPointInMask();
        // An empty point means the mask had nothing to take a point from, so the select point
        // stays unset.
        if (maskPoint.IsEmpty)
        {
            Log.LogLineAndDebugFail("Warning. Could not set LayerSelectPoint from drawing path as firstDrawingPoint was missing. Path drawing was expected to have happened before invoking CreateLayerSelectPointIfMissing");
            return;
        }

        SetLayerSelectPoint(maskPoint, argImage);
    }

    /// <summary>
    /// Moves the select point, with undo, to the position reported while the mask is panned. Repair
    /// layers ignore it.
    /// </summary>
    protected virtual void MaskPanningInProgress(object argSender, LocalAdjustmentsMask.PanningDoneEventArgs argE)
    {
        if (!IsCloneOrHealLayer)
            SetLayerSelectPoint(new RawCoordinate(argE.RawPosX, argE.RawPosY), argE.Img);
    }

    #endregion

    #region Linear Gradient

    /// <summary>
    /// The gradient start point, or PointF.Empty when the mask has no linear gradient.
    /// </summary>
    public PointF LinearGradient0PctPoint
    {
        get
        {
            IC_LinearGradientParameters? parameters = GetLinearGradientParameters();
            if (parameters == null)
                return PointF.Empty;
            return parameters.Value.start.ToPointF();
        }
    }

    /// <summary>
    /// The gradient stop point, or PointF.Empty when the mask has no linear gradient.
    /// </summary>
    public PointF LinearGradient100PctPoint
    {
        get
        {
            IC_LinearGradientParameters? parameters = GetLinearGradientParameters();
            if (parameters == null)
                return PointF.Empty;
            return parameters.Value.stop.ToPointF();
        }
    }

    /// <summary>
    /// Falls back to 0.5 when the mask has no linear gradient.
    /// </summary>
    public float LinearGradientFalloff
    {
        get
        {
            IC_LinearGradientParameters? parameters = GetLinearGradientParameters();
            if (parameters == null)
                return 0.5f;

            return parameters.Value.midpoint;
        }
    }

    private IC_LinearGradientParameters? GetLinearGradientParameters()
    {
        return Mask.GetMaskLinearGradient();
    }
    #endregion

    #region MaskArrow api

    /// <summary>
    /// Mask and null-reference errors are logged and reported as 0 arrows instead of being thrown.
    /// </summary>
    public int GetMaskArrowsCount()
    {
        try
        {
            return Mask.GetArrowsCount();
        }
        catch (LocalAdjustmentsMaskException ex)
        {
            Log.LogLineAndDebugFail("GetMaskArrows() caught exception " + ex.Message);
            return 0;
        }
        catch (NullReferenceException ex)
        {
            Log.LogLineAndDebugFail("GetMaskArrows() caught exception " + ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Returns an empty array instead of throwing on the same two exception types.
    /// </summary>
    public MaskArrow[] GetMaskArrows()
    {
        try
        {
            return Mask.GetArrows();
        }
        catch (LocalAdjustmentsMaskException ex)
        {
            Log.LogLineAndDebugFail("GetMaskArrows() caught exception " + ex.Message);
            return new MaskArrow[] { };
        }
        catch (NullReferenceException ex)
        {
            Log.LogLineAndDebugFail("GetMaskArrows() caught exception " + ex.Message);
            return new MaskArrow[] { };
        }
    }

    /// <summary>
    /// Unlike the two methods above, a missing arrow throws, with the arrow id and mask GUID in the
    /// message.
    /// </summary>
    public MaskArrow GetMaskArrow(MaskArrowId id)
    {
        Mask.TryGetArrow(id, out MaskArrow result);
        return result ?? throw new Exception($"Failed to get arrow: {id} for mask: {Mask.GUID}");
    }

    /// <summary>
    /// The undoable path records the arrow's current source coordinate for undo. If the arrow is
    /// not found there, nothing moves.
    /// </summary>
    public void MoveSourceOfArrowBuffered(MaskArrowId argCurrentlyDraggedArrow,
                                          RawCoordinate argNewCoordinate,
                                          bool argUndoable,
                                          ICoreImage argImage,
                                          bool argIsFinal = false)
    {
        var undoManager = UndoManager;
        if (argUndoable && undoManager != null)
        {
            if (Mask.TryGetArrow(argCurrentlyDraggedArrow, out MaskArrow mark))
            {
                undoManager.Do(new UndoAbleSetSourceAction(this,
                                                           argCurrentlyDraggedArrow,
                                                           mark.SourceCoordinate,
                                                           argNewCoordinate,
                                                           argImage,
                                                           argIsFinal));
            }
        }
        else
        {
            Mask.MoveSourceOfArrow(argCurrentlyDraggedArrow, argNewCoordinate, argIsFinal);
        }
    }

    #endregion

    /// <summary>
    /// Copies every stored setting except the mask, plus a mutable clone of the mask, into a new
    /// layer bound to argUndoManagerForTheClone. LayerExpanded, DatabaseId and ParentVariant are
    /// not carried over.
    /// </summary>
    public CoreLocalAdjustmentsLayer FastClone(IUndoManager argUndoManagerForTheClone, string argCaller)
    {
        string[] keysWithoutMask = GetSetKeys().Where(k => k != LocalAdjustmentsMaskProperty).ToArray();

        // Pending buffered drawing is logged and reported to analytics, but the clone still goes
        // ahead.
        if (Mask.HasBufferedDrawingOperations())
        {
            Log.LogLineAndDebugFail(Log.TraceLevel.Log, Log.TraceTag.LocalAdjustments, "Drawing buffer has to be empty before cloning. Call PerformBufferedDrawingOperations(). Note: It is accepable to have an ongoing draw path in progress though.");
            MaskAnalyticsReporter.Instance.TrackEditFailedByCloneLayerWhileDrawingBufferNotEmpty(argCaller, Mask.IsDrawingInProgress);
        }

        LocalAdjustmentsMask clonedMask = Mask.Clone("FastClone").GetAsMutableMask(argCaller);

        return new CoreLocalAdjustmentsLayer(clonedMask, GetValues(keysWithoutMask), argUndoManagerForTheClone);
    }

    /// <summary>
    /// Like FastClone, but the mask is rebuilt from a cloned handle that keeps the generated
    /// contents and skin options. The new layer is then renamed.
    /// </summary>
    public CoreLocalAdjustmentsLayer DuplicateLayer(IUndoManager argUndoManager, string argLayerName)
    {
        string[] keysWithoutMask = GetSetKeys().Where(k => k != LocalAdjustmentsMaskProperty).ToArray();

        LocalAdjustmentsMask mask = Mask;
        var newMask = LocalAdjustmentsMask.CloneHandleAndCreateMaskFromThat(mask.GetHandle(), mask.GeneratedMaskContents, mask.SkinMaskOptions);
        // The new layer has no parent variant yet, so the Name initializer writes through the base
        // setter and also renames the new mask.
        return new CoreLocalAdjustmentsLayer(newMask, GetValues(keysWithoutMask), argUndoManager)
        {
            Name = argLayerName
        };
    }

    /// <summary>
    /// Reads the type from the mask, logs when it cannot be read, and falls back to None.
    /// </summary>
    public CoreCloneMethod Method
    {
        get
        {
            if (Mask.TryGetMaskType(out CoreCloneMethod m))
                return m;
            Log.LogLineAndDebugFail(
                $"{nameof(Method)} returns {CoreCloneMethod.None} because mask type could not be retreived from mask");
            return CoreCloneMethod.None;
        }
    }

    public bool HasBufferedDrawingOperations() => Mask.HasBufferedDrawingOperations();

    /// <summary>
    /// Hands the mask's buffered drawing to the mask together with the image handle, the
    /// blocking-execution callback and the process settings.
    /// </summary>
    public void PerformBufferedDrawingOperations(ImgCore.ImageCoreImageHandle argImgHandle, int argMaskIndexInProcSettings, Action<Action, ExecuteBlockingDrawOperationParameters> argExecuteBlockingAction, ref IC_ProcessSettings argIcProcSett)
    {
        Mask.PerformBufferedDrawingOperations(argImgHandle, argExecuteBlockingAction, argMaskIndexInProcSettings, ref argIcProcSett);
    }

    public ICoreVariant ParentVariant
    {
        get => m_parentVariant;

        // The new parent is passed on to the hooked-up mask, so mask and layer share one variant.
        internal set
        {
            m_parentVariant = value;
            m_hookedUpMask?.IfNotNull(m => m.ParentVariant = ParentVariant);
        }
    }

    /// <summary>
    /// The parent is set before the undo manager, so the mask is re-parented first.
    /// </summary>
    public void UpdateOwningVariantInformation(ICoreVariant argCoreVariant, IUndoManager argUndoManager)
    {
        ParentVariant = argCoreVariant;
        UndoManager = argUndoManager;
    }

    /// <summary>
    /// Replaces the main mask with one derived from color corrections. It returns
    /// resInvalidParameter when there is no parent image, and throws when the mask has no handle.
    /// </summary>
    public IC_Result CreateMaskFromColorCorrections(ref IC_ProcessSettings argSettings)
    {
        LocalAdjustmentsMaskHandle temp;

        LocalAdjustmentsMaskHandle originalMaskHandle = Mask.GetHandle();
        if (originalMaskHandle == null)
            throw new NullReferenceException("Mask handle null when " + nameof(CreateMaskFromColorCorrections));

        var parentImage = ParentVariant?.CoreImage;
        if (parentImage == null)
            return IC_Result.resInvalidParameter;

        // The lambda works on a local copy because C# lambdas cannot capture ref parameters, so
        // argSettings itself is not changed.
        IC_ProcessSettings icSettingsLocalCopy = argSettings;
        var result = originalMaskHandle.PerformOperationOnMainMask(nameof(CreateMaskFromColorCorrections), out temp,
                                                                   (IC_Result (LocalAdjustmentsMaskHandle argInput, out LocalAdjustmentsMaskHandle argOutput) =>
                                                                   {
                                                                       argOutput = argInput;
                                                                       ImageCoreImageHandle imgHandle = parentImage.Handle?.Handle;
                                                                       if (imgHandle == null)
                                                                       {
                                                                           Log.LogLineAndDebugFail("Image handle was null when creating a mask from color correction");
                                                                           return IC_Result.resError;
                                                                       }

                                                                       return ImgCoreDll.IC_MaskFromColorCorrections(argInput, imgHandle, ref icSettingsLocalCopy);
                                                                   }));

        // A successful call that produced no handle returns resOK and leaves the mask untouched.
        if (result != IC_Result.resOK || temp == null)
            return result;

        // The new handle carries no generated contents and default skin options. The select point
        // is then moved to the crop center.
        Mask.SetHandle(temp, false, LocalAdjustmentsMask.GeneratedMaskContentsType.None, new LocalAdjustmentsMask.SkinMaskType());

        //Default temp pos to main image crop center
        SetLayerSelectPointInCropCenter(ParentVariant);

        originalMaskHandle.IsDirty = true;
        return IC_Result.resOK;
    }

    /// <summary>
    /// Fills argLayerSettings from the underlying layer dictionary through IcSettingsFillerWrapper.
    /// </summary>
    public void GetMaskSettings(ref IC_LocalAdjustCfg argLayerSettings, bool argPreparingSettingsForUpdateApi)
    {
        IcSettingsFillerWrapper.GetMaskSettings(McDictionary as McLocalAdjustmentsLayer, ref argLayerSettings, argPreparingSettingsForUpdateApi);
    }
}
