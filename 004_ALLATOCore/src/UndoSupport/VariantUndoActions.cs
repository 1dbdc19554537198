/*
 * Provides undoable actions on a variant's settings: one moves background adjustments into a new
 * local-adjustments layer, and the others apply a style. Each action deep-copies the native
 * variant (McVariantManagedHandle) before changing it, and on undo restores that copy through
 * SetMcRepresentation. The style action also keeps a second copy taken after its first apply, so a
 * later Do restores that copy instead of applying the style again. The variant subclass uses two
 * virtual hooks to refresh lens data when the style sets any lens key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ALLATO.Common;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.StylesSupport;
using ALLATO.Localization;
using ALLATO.Framework;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ModelCoreWrapper;
using GARTARO.ResharperAnnotations;
namespace ALLATO.Core.UndoSupport;

#region  LocalAdjustmentsAction, local adjustment layer undo actions

/// <summary>
/// An undo action that moves the background adjustments into a new layer in local adjustments.
/// </summary>
public class MoveBackgroundAdjustmentsToNewLayerAction : UndoableAction
{
    /// <summary>
    /// Create the action
    /// </summary>
    /// <param name="argOwner"> The settings that owns the local adjustment layer</param>
    /// <param name="argMcVariant"> The corresponding variant</param>
    /// <param name="argLayers">The local adjustments layers to add to</param>
    /// <param name="argNewLayer">The layer to add</param>
    public MoveBackgroundAdjustmentsToNewLayerAction(VariantSettings argOwner,
        McVariant argMcVariant,
        ILocalAdjustmentsLayerCollection argLayers,
        CoreLocalAdjustmentsLayer argNewLayer)
    {
        m_owner = argOwner;
        m_mcVariant = argMcVariant;
        m_layers = argLayers;
        m_newLayer = argNewLayer;
        // The new layer's slot is fixed when the action is built, as the layer count at that
        // moment; for example, three existing layers give index 3. Undo removes the layer at this
        // same index.
        m_insertAtIndex = argLayers.Count;
    }

    public override string Name => Localize.COMMAND_MOVE_BACKGROUND_ADJUSTMENTS_TO_NEW_LAYER;

    /// <summary>
    /// The snapshot fields are filled only when Do gets past the layer-limit check, so a refused Do
    /// leaves the action not undoable.
    /// </summary>
    public override bool CanUndo => m_mcVariantDeepCopy is not null && m_setKeys is not null && m_layers is not null;

    public override void Do()
    {
        // When the limit is reached, Do logs and returns before any snapshot is taken, so no layer
        // is added and CanUndo stays false.
        if (!m_layers.CanMoreLayersBeAdded(1)) //used as protection to not create more than allowed number of layers.
        {
            ALLATO.Framework.Log.LogLineApplication("Prevented creation of more than max local adjustments layers");
            return;
        }

        try
        {
            // The snapshot has to be taken before MoveBackgroundAdjustmentsToNewLayer changes the
            // native variant.
            m_mcVariantDeepCopy = m_owner.GetMcVariantDeepCopy(true);
            m_setKeys = m_owner.GetSetKeys();
            // The layer's native dictionary is passed by reference because the move can replace
            // it; the result is written back to the layer right after.
            McLocalAdjustmentsLayer? localAdjustmentsLayer = m_newLayer.McDictionary as McLocalAdjustmentsLayer;
            McVariantManagedHandle copiedVariant = m_mcVariant.MoveBackgroundAdjustmentsToNewLayer(ref localAdjustmentsLayer);
            m_newLayer.McDictionary = localAdjustmentsLayer;
            // Only the layer list and the selected index are pushed from the moved copy into the
            // settings.
            string[] settings = [nameof(m_owner.LocalAdjustmentsLayers), nameof(m_owner.SelectedLayerIndex)];
            m_owner.SetMcRepresentation(copiedVariant, settings);
        }
        catch (Exception e)
        {
            Log.LogLineAndDebugFail("MoveBackgroundAdjustmentsToNewLayerAction do failed when moving adjustments from background to new layer: " + e);
        }
        // Adding the layer sits in its own try block, so a failure while moving still lets the
        // layer be added, and each failure is logged separately.
        try
        {
            // The selection is saved before adding so that Undo can put it back; it stays -1 if
            // this step is never reached.
            m_selectedIndexBeforeAdding = m_layers.SelectedLayerIndex;
            m_layers.AddWithNoUndo(m_newLayer, false, m_insertAtIndex);
        }
        catch (Exception e)
        {
            Log.LogLineAndDebugFail("MoveBackgroundAdjustmentsToNewLayerAction do failed when adding the new layer: " + e);
        }
    }

    public override void Undo()
    {
        if (!CanUndo)
        {
            return;
        }
        try
        {
            // The pre-Do snapshot goes back first, and the snapshot fields are then cleared so a
            // second Undo returns early. After that, the managed layer at the saved index is
            // removed and the old selection is set again.
            m_owner.SetMcRepresentation(m_mcVariantDeepCopy!, m_setKeys!);
            m_mcVariantDeepCopy = null;
            m_setKeys = null;
            m_layers.RemoveAtNoUndo(m_insertAtIndex);
            m_layers.SelectedLayerIndex = m_selectedIndexBeforeAdding;
        }
        catch (Exception e)
        {
            Log.LogLineAndDebugFail("MoveBackgroundAdjustmentsToNewLayerAction undo failed: " + e);
        }
    }

    private readonly VariantSettings m_owner;
    private readonly McVariant m_mcVariant;
    private McVariantManagedHandle? m_mcVariantDeepCopy;
    private ReadOnlyCollection<string>? m_setKeys;
    private readonly CoreLocalAdjustmentsLayer m_newLayer;
    private readonly ILocalAdjustmentsLayerCollection m_layers;
    private readonly int m_insertAtIndex;
    private int m_selectedIndexBeforeAdding = -1;
}

#endregion

#region StyleActions

/// <summary>
/// This undo action will add a style to a settings with undo support.
/// This action will not undo background settings! This means that OwnRepresentation properties and history will
/// not be undone if the OwnRepresentation property were set.
/// </summary>
public class AddStyleAction(VariantSettings argSettings, IStyle argStyle, bool argAlertVariantListChanged = true, bool argQuiet = false) : UndoableAction
{
    /// <summary>
    /// The undo name is the style's StyleName value, or an empty string when the style has none.
    /// </summary>
    public override string Name => m_style.GetValue<string>("StyleName") ?? string.Empty;

    public override void Do()
    {
        // Layout stays suspended for the whole apply. It is resumed in finally, even when applying
        // throws, with the largest effect among the style's keys.
        m_settings.SuspendLayout();
        try
        {
            //store values before adding style.
            m_undoValues = m_settings.GetMcVariantDeepCopy(true);

            // The undo copy above is retaken on every Do. m_doValues is null only on the first Do;
            // each later Do restores the copy taken after that first apply instead of calling
            // AddStyle again.
            if (m_doValues is not null) //set the stack of values.
            {
                SetStylesStack(m_doValues);
            }
            else
            {
                // A style that holds an in-memory LCC sidecar has its LensLccBitmapHash set to an
                // empty string before it is applied.
                if (m_style.Contains("LCCSideCarInMemory"))
                {
                    m_style.SetValue("LensLccBitmapHash", string.Empty);
                }

                m_settings.AddStyle(m_style, m_alertVariantListChanged, m_quiet); //Add style and let the settings object handle the work.

                UpdateAfterAddStyle();

                //Store values only after the style has been applied.
                m_doValues = m_settings.GetMcVariantDeepCopy(true);
            }
        }
        finally
        {
            VariantSettingsLayer.PropertyAffects type = GetMaxAffectFromStyle(m_style);
            m_settings.ResumeLayout(type);
        }
    }

    /// <summary>
    /// The effect level is computed over every key the style sets, plus LocalAdjustmentsLayers when
    /// the style carries layers, and the highest level is returned.
    /// </summary>
    public static VariantSettingsLayer.PropertyAffects GetMaxAffectFromStyle(IStyle argStyle)
    {
        var styleKeys = argStyle.GetSetKeys().ToList();

        if (argStyle.IsStyleWithLayers())
        {
            styleKeys.Add(nameof(Variant.LocalAdjustmentsLayers));
        }

        return styleKeys.Select(Variant.WhatDoesThePropertyAffect).Max();
    }

    public override void Undo()
    {
        // Undo restores the copy taken at the start of the latest Do, so Do must have run first.
        SetStylesStack(m_undoValues!);
    }

    private void SetStylesStack(McVariantManagedHandle argValues)
    {
        // DisableUndo and EnableUndo bracket the write, with EnableUndo in finally so that a
        // restore which throws cannot leave the settings disabled.
        m_settings.DisableUndo();
        try
        {
            // Only the keys the style sets are written from the copy, and PostSetStyleStack runs
            // after each such restore, whether it comes from Undo or from a repeated Do.
            m_settings.SetMcRepresentation(argValues, m_styleKeys, true, quiet: false);
            PostSetStyleStack();
        }
        finally
        {
            m_settings.EnableUndo();
        }
    }

    /// <summary>
    /// Override to extend the behaviour when the style is applied.
    /// </summary>
    protected virtual void UpdateAfterAddStyle() { }

    /// <summary>
    /// Runs after every snapshot restore, while UpdateAfterAddStyle runs only after the first real
    /// AddStyle call.
    /// </summary>
    protected virtual void PostSetStyleStack() { }


    /// <summary>
    /// The keys are read from the style once, when the action is built, and are reused for every
    /// restore and by the subclass's lens check.
    /// </summary>
    protected IEnumerable<string> m_styleKeys = argStyle.GetSetKeys();
    protected IStyle m_style = argStyle;
    private VariantSettings m_settings = argSettings;
    private McVariantManagedHandle? m_undoValues;
    private McVariantManagedHandle? m_doValues;
    private readonly bool m_quiet = argQuiet;
    private readonly bool m_alertVariantListChanged = argAlertVariantListChanged;
}

/// <summary>
/// This undo action adds a style to a variant and updates the lens curves of the variant
/// when the style sets any lens related property.
/// </summary>
internal class AddVariantStyleAction : AddStyleAction
{
    public AddVariantStyleAction(ICoreVariant argVariant, IStyle argStyle, bool argAlertVariantListChanged = true, bool argQuiet = false)
        : base(argVariant.Settings, argStyle, argAlertVariantListChanged, argQuiet)
    {
        m_variant = argVariant;
        // Base field initializers run before this body, so m_styleKeys is already set here. The
        // flag is true when any name in LensProperties is among the style's keys; for example, a
        // style that sets Aperture turns it on.
        m_areCurvesTouched = LensProperties.Any(argKey => m_styleKeys.Contains(argKey));
    }

    protected override void PostSetStyleStack()
    {
        // After a restore, lens UI properties are readjusted through
        // AdjustLensValidOnlyUIProperties only when the style set a lens key.
        if (m_areCurvesTouched)
        {
            m_variant.AdjustLensValidOnlyUIProperties();
        }
    }

    protected override void UpdateAfterAddStyle()
    {
        if (m_areCurvesTouched)
        {
            // isOtherLens is true only when the style carries a LensId that differs from the
            // variant's own; a style without a LensId counts as the same lens.
            bool isOtherLens = m_style.Contains("LensId") && m_style.GetValue<Guid>("LensId") != m_variant.LensId;
            m_variant.FillLensCurves(isOtherLens, m_variant, true);
        }
    }

    /// <summary>
    /// These are the keys whose presence in a style marks the lens curves as touched; a key matches
    /// only by exact name.
    /// </summary>
    public static readonly IEnumerable<string> LensProperties = new[]
    {
        "LensGeometricAberrationCurve",
        "LensGeometricAberrationScale",
        "LensGeometricAberrationType",
        "LensLightFallOffCurve",
        "LensRadialBlurRadialCurve",
        "LensRadialBlurTransverseCurve",
        "LensChromaFringingRedShiftCurve",
        "LensChromaFringingRedRaCurve",
        "LensChromaFringingRedStrengthCurve",
        "LensChromaFringingBlueShiftCurve",
        "LensChromaFringingBlueRaCurve",
        "LensChromaFringingBlueStrengthCurve",
        "ChromaticAberrationOrigin",
        "ChromaticAberrationLens",
        "LensOpticCenterEnabled",
        "LensOpticCenter",
        "LensGeometricAberrationAmount",
        "LensLightFallOffAmount",
        "LensRadialBlurAmount",
        "ChromaticAberrationEnabled",
        "LensColorCast",
        "LensLccLightFalloff",
        "LensLccDustRemovalEnabled",
        "PurpleFringingValid",
        "ChromaticAberrationValid",
        "LensGeometricAberrationValid",
        "LensLightFallOffValid",
        "LensRadialBlurValid",
        "LensColorCastValid",
        "LensLccLightFalloffValid",
        "LensLccDustRemovalValid",
        "LensId",
        "LCCSideCarInMemory",
        "Aperture",
        "FocalLength",
        "Shift",
        "ShiftDirection",
        "Tilt",
        "TiltDirection",
        "LensShiftXY"
    };

    private readonly ICoreVariant m_variant;
    private readonly bool m_areCurvesTouched;
}

#endregion
