/*
 * Copies a variant's whole style stack and pastes it into another variant, keeping only the
 * entries listed in CheckedEntries. Copy(ICoreVariant) takes a deep copy of the styles and links
 * to each one the local adjustment layers whose UUID matches it. Paste rebuilds each style from
 * its filtered entries and replaces any destination style with the same UUID. It then sets the
 * style's modified flag and adds it to the stack through StyleSetter. The property-set overload of
 * Copy and PasteToStyleLayer only carry the style UUID of one local adjustment layer, and
 * PasteToStylePropertySet writes nothing.
 */
using System.Linq;

using ALLATO.Common.ColorProfiles;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Core.StylesSupport;
using ALLATO.ModelEntities;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.Adjustments.Entries;

public class AdjustmentsClipboardStyleStackEntry : AdjustmentsClipboardEntry
{
    /// <summary>
    /// The key is passed to the base and also kept, because it is the only name AffectedProperties
    /// reports.
    /// </summary>
    public AdjustmentsClipboardStyleStackEntry([NotNull] string argKey, [NotNull] IColorProfileLibrary argCcLib) : base(argKey)
    {
        m_key = argKey;
        m_ccLib = argCcLib;
    }

    /// <summary>
    /// Passed to StyleSetter for both the removal and the addition made in Paste.
    /// </summary>
    public IUndoManager StyleUndoManager { get; set; }

    public override IEnumerable<string> AffectedProperties => new[] { m_key };

    private List<Style> m_styleStack;
    private readonly string m_key;
    private Guid m_LocalAdjustmentLayerStyleUUID;
    /// <summary>
    /// Names of the clipboard entries to keep when pasting; when null, FilterStyleProperties keeps
    /// the whole style and counts it as filtered.
    /// </summary>
    public HashSet<string> CheckedEntries;
    private readonly IColorProfileLibrary m_ccLib;

    public override void Copy(ICoreVariant argV)
    {
        m_styleStack = argV.Settings.GetStylesDeepCopy(true);
        SetLocalAdjustmentLayersOnStyles(m_styleStack, argV);
        
        // Default only for an empty stack; a null result gives null == 0, which is false, so it is
        // not default.
        IsDefaultValue = m_styleStack?.Count == 0;
    }

    public override void Copy(ICoreVariant argSourceVariant, IReadOnlyPropertySet argPs)
    {
        // Keeps just the style UUID that this local adjustment layer points at; PasteToStyleLayer
        // writes it back unchanged.
        m_LocalAdjustmentLayerStyleUUID = argPs.GetValue<Guid>("UUID");
    }

    public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
    {
        // NOTE: We no longer allow pasting of style layers.
    }


    public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
    {
        argTargetLayer.SetValue<Guid>("UUID", m_LocalAdjustmentLayerStyleUUID);
    }

    public override void Paste(ICoreVariant argDestinationVariant, AdjustmentsClipboard.PasteOperation argOperation)
    {
        // Nothing was copied, or the stack was empty, so the destination is left as it is.
        if(m_styleStack == null || m_styleStack.Count == 0)
            return;

        // The destination's styles, with their local adjustment layers linked, are only used to
        // find a style with the same UUID.
        var destStyles = argDestinationVariant.Settings.GetStylesDeepCopy(true);
        SetLocalAdjustmentLayersOnStyles(destStyles, argDestinationVariant);

        foreach(var pastedStyle in m_styleStack)
        {
            var isFilteredValues = false;

            // Create a new style filtering out all parameters that should not be pasted
            var newStyle = FilterStyleProperties(argDestinationVariant, pastedStyle, CheckedEntries, out isFilteredValues);

            // if after checks style has any properties that can pasted or has any local adjustments
            if(newStyle.GetSetKeys().Except(StyleBase.SpecialStyleProperties).Any() || newStyle.LocalAdjDescriptors.Count > 0)
            {
                //check for already present style and update it 
                var circleToBeUpdatedStyle = destStyles.FirstOrDefault(a => a.UUID == newStyle.UUID);
                
               // A matching style is removed from the destination, given the filtered values, and
               // reused as the object that AddStyle puts back on the stack.
               if(circleToBeUpdatedStyle != null)
                {
                    StyleSetter.RemoveStyle(circleToBeUpdatedStyle, StyleUndoManager, string.Empty,true, null, false, false, new ICoreVariant[] { argDestinationVariant });
                    circleToBeUpdatedStyle.SetValues(newStyle);
                    newStyle = circleToBeUpdatedStyle;
                }

                // Do not update the style modified flag if all the properties of the
                // style as part of the stack are still set on the filtered style
                if(isFilteredValues)
                {
                    // Example: an unmodified source style with keys Exposure, Contrast and
                    // StyleModified keeps only Exposure after filtering, so Contrast is left over
                    // and IsModified becomes true; if every key survives, it stays false.
                    if(pastedStyle.IsModified == false)
                    {
                        var setKeys = newStyle.GetSetKeys();
                        string[] skipKeys = { "StyleModified" };
                        var newSetKeys = setKeys.Except(skipKeys).ToArray();

                        var equalValues =
                            !pastedStyle.GetSetKeys()
                                .Except(newSetKeys)
                                .Except(skipKeys)
                                .Any();

                        newStyle.IsModified = !equalValues;
                    }
                    else
                        newStyle.IsModified = true;
                }
             
                // Skipped styles, which are left with only special keys and no local adjustment
                // layers, never get here.
                StyleSetter.AddStyle(newStyle, StyleSetter.ApplyStyleAction.AddToStack, StyleUndoManager, string.Empty,
                                     m_ccLib,false, false, null, LayerSelectorStyleLayer.Instance, null, null, null, true, false, false, null, null, new ICoreVariant[] { argDestinationVariant });
            }
        }
    }

    /// <summary>
    /// Replaces each style's LocalAdjDescriptors with the variant's layers whose "UUID" equals the
    /// style's UUID; a style with no such layer gets an empty list.
    /// </summary>
    public void SetLocalAdjustmentLayersOnStyles(List<Style> argStyles, ICoreVariant argSourceVariant)
    {
        foreach(var pastedStyle in argStyles)
        {
            var localadjlayerlist = new List<LocalAdjLayerInStyleDescriptor>();

            var pastedStyleUUID = pastedStyle.UUID;
            foreach(var localAdjustmentslayer in argSourceVariant.LocalAdjustmentsLayers)
            {
                // pasted stack has layer which uses the style
                if(localAdjustmentslayer.GetValue<Guid>("UUID") == pastedStyleUUID)
                {
                    var descriptor = new LocalAdjLayerInStyleDescriptor();
                    descriptor.LocalAdjLayerPropertySet = localAdjustmentslayer;
                    localadjlayerlist.Add(descriptor);
                }
            }
            pastedStyle.LocalAdjDescriptors = localadjlayerlist;
        }
    }

    [NotNull]
    private Style FilterStyleProperties(ICoreVariant argV, Style argStyleToFilter, HashSet<string> argCheckedEntries,out bool argFilteredAwaySomething)
    {
        // Works on a copy, so the source style in the stack is not altered.
        var newStyle = new Style(argStyleToFilter);

        if(argCheckedEntries == null)
        {
            argFilteredAwaySomething = true;
            return newStyle;
        }

        // Remove all properties on the new style.
        var propertyNamesToRemove = newStyle.GetSetKeys().Except(StyleBase.SpecialStyleProperties);
        // Special style properties stay, so the style's identity survives while its other values
        // are cleared.
        foreach(var propertyName in propertyNamesToRemove)
        {
            newStyle.UnsetValue(propertyName);
        }

        // Splits the original, unfiltered style into clipboard entries so that each checked entry
        // can be written back one by one.
        var adjustments = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(
            argStyleToFilter, argStyleToFilter.ProcessingEngine, false, true, false, true, m_ccLib, null, false);

        // Set the checked properties.
        var adjsToPaste = adjustments.Where(e => argCheckedEntries.Contains(e.Name)).ToArray();

        // Example: five entries with three checked gives 3 != 5, so the flag is true.
        argFilteredAwaySomething = adjsToPaste.Length != adjustments.Count;
        
        foreach(var adjustment in adjsToPaste)
            adjustment.PasteToStyleLayer(argV, newStyle, AdjustmentsClipboard.PasteOperation.Clone);

        return newStyle;
    }
}
