using System;
using System.Collections.Generic;
using System.Linq;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.StylesSupport;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.UndoSupport;

/// <summary>
/// This undo action removes a style from a settings object's style stack; the counterpart of
/// <see cref="AddStyleAction"/>: the first Do removes it and keeps the settings before and after,
/// redo and undo put those back.
/// </summary>
public class RemoveStyleAction(VariantSettings argSettings, IStyle argStyle, bool argAlertVariantListChanged = true, bool argInUndoableGroup = false, bool argRemoveLaLayers = true) : UndoableAction
{
    public override string Name => m_style.GetValue<string>("StyleName") ?? string.Empty;

    public override void Do()
    {
        m_settings.SuspendLayout();
        try
        {
            m_undoValues = m_settings.GetMcVariantDeepCopy(true);
            if (m_doValues is not null)
            {
                SetStylesStack(m_doValues);
            }
            else
            {
                m_settings.RemoveStyle(m_style, m_alertVariantListChanged);
                UpdateAfterRemoveStyle();
                m_doValues = m_settings.GetMcVariantDeepCopy(true);
            }
        }
        finally
        {
            m_settings.ResumeLayout(AddStyleAction.GetMaxAffectFromStyle(m_style));
        }
    }

    public override void Undo()
    {
        SetStylesStack(m_undoValues!);
    }

    private void SetStylesStack(McVariantManagedHandle argValues)
    {
        m_settings.DisableUndo();
        try
        {
            m_settings.SetMcRepresentation(argValues, m_styleKeys, true, quiet: false);
            PostSetStyleStack();
        }
        finally
        {
            m_settings.EnableUndo();
        }
    }

    /// <summary>
    /// Runs once, after the first removal.
    /// </summary>
    protected virtual void UpdateAfterRemoveStyle() { }

    /// <summary>
    /// Runs after every snapshot restore, on both undo and redo.
    /// </summary>
    protected virtual void PostSetStyleStack() { }

    protected IEnumerable<string> m_styleKeys = argStyle.IsStyleWithLayers()
        ? argStyle.GetSetKeys().Concat(new[] { nameof(Variant.LocalAdjustmentsLayers) }).ToList()
        : argStyle.GetSetKeys();
    protected IStyle m_style = argStyle;
    protected readonly bool m_inUndoableGroup = argInUndoableGroup;
    protected readonly bool m_removeLaLayers = argRemoveLaLayers;
    private readonly VariantSettings m_settings = argSettings;
    private McVariantManagedHandle? m_undoValues;
    private McVariantManagedHandle? m_doValues;
    private readonly bool m_alertVariantListChanged = argAlertVariantListChanged;
}

/// <summary>
/// Removes a style from a variant: with <c>removeLaLayers</c> also the local adjustment layers
/// the style added (those carrying its UUID), each removal recorded for undo when
/// <c>undoable</c>; with <c>removeProperties</c> also the style's adjustment values from the
/// variant's own values. Lens values are refreshed when the style set any of them.
/// </summary>
internal class RemoveVariantStyleAction : RemoveStyleAction
{
    private readonly ICoreVariant m_variant;
    private readonly bool m_undoable;
    private readonly bool m_removeProperties;
    private readonly bool m_areCurvesTouched;

    public RemoveVariantStyleAction(ICoreVariant argVariant, IStyle argStyle, bool undoable, bool inUndoableGroup = false, bool removeLaLayers = true, bool removeProperties = false)
        : base(argVariant.Settings, argStyle, true, inUndoableGroup, removeLaLayers)
    {
        m_variant = argVariant;
        m_undoable = undoable;
        m_removeProperties = removeProperties;
        m_areCurvesTouched = AddVariantStyleAction.LensProperties.Any(k => m_styleKeys.Contains(k));
    }

    protected override void UpdateAfterRemoveStyle()
    {
        if (m_removeLaLayers)
        {
            Guid uuid = m_style.UUID;
            var layers = m_variant.LocalAdjustmentsLayers;
            foreach (CoreLocalAdjustmentsLayer layer in layers.Where(l => l.GetValue<Guid>("UUID") == uuid).ToList())
            {
                if (m_undoable)
                {
                    layers.Remove(layer, m_variant.CoreImage);
                }
                else
                {
                    layers.RemoveAtNoUndo(layers.IndexOf(layer, true));
                }
            }
        }
        if (m_removeProperties)
        {
            m_variant.Settings.UnsetValue(m_style.GetSetKeys().Except(StyleBase.SpecialStyleProperties).ToList(), true);
        }
        PostSetStyleStack();
    }

    protected override void PostSetStyleStack()
    {
        if (m_areCurvesTouched)
        {
            m_variant.AdjustLensValidOnlyUIProperties();
        }
    }
}
