using System.Collections.Generic;
using System.Linq;
using GARTARO.ResharperAnnotations;
using ALLATO.Common.ColorProfiles;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.StylesSupport;
using ALLATO.Core.UndoSupport;

namespace ALLATO.Core.Adjustments
{
    /// <summary>Coordinates copying and pasting of the style stack of Variants</summary>
    public class AdjustmentsClipboardStyleStackEntry : AdjustmentsClipboardEntry
    {
        /// <summary>The style stack stored by this entry when copying from Variants</summary>
        private List<Style> m_styleStack;

        private readonly string m_key;

        /// <summary>The set of entries to include in pasting operations</summary>
        public HashSet<string> CheckedEntries;
        private readonly IColorProfileLibrary m_ccLib;

        /// <summary>A reference to the style undo manager for pasting styles to. May be <see langword="null"/>.</summary>
        public IUndoManager StyleUndoManager { get; set; }

        /// <summary>Constructor</summary>
        /// <remarks>The entry itself must be added to <see cref="AdjustmentsClipboard"/> </remarks>
        /// <param name="argKey">The property key for the property the entry contains.</param>
        /// <param name="argCcLib">The Color profile library needed when copying from or pasting to rendering-relevant property sets.</param>
        public AdjustmentsClipboardStyleStackEntry( string argKey, IColorProfileLibrary argCcLib): base( argKey)
        {
            m_key = argKey;
            m_ccLib = argCcLib;
        }

        /// <inherit />
        public override IEnumerable<string> AffectedProperties => new[] { m_key };

        /// <inherit />
        public override void Copy( ICoreVariant argV )
        {
            // The copy is deep, so later changes to the source variant's styles do not affect the
            // saved stack.
            m_styleStack = argV.Settings.GetStylesDeepCopy(true);
            // If the copy is null this evaluates to false, so the entry is not treated as default.
            IsDefaultValue = m_styleStack?.Count == 0;
        }

        /// <inherit />
        public override void Copy( ICoreVariant argV, IReadOnlyPropertySet argPs )
        {
        }

        /// <inherit />
        public override void PasteToStylePropertySet( IPropertySet argTargetLayer, bool argAddStandAloneStyleData )
        {
        }

        /// <inherit />
        public override void PasteToStyleLayer( ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
        }

        /// <inherit />
        public override void Paste( ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation)
        {
            // An empty or never-copied stack pastes nothing and leaves the destination's styles
            // alone.
            if (m_styleStack == null || m_styleStack.Count == 0)
            {
                return;
            }

            // A deep snapshot of the destination's stack, used only to find a style already
            // applied with the same UUID.
            List<Style> styleStack = argV.Settings.GetStylesDeepCopy(true);
            foreach (Style styleToFilter in m_styleStack)
            {
                bool filteredSomething;

                Style newStyle = FilterStyleProperties(argV, styleToFilter, CheckedEntries, out filteredSomething);
                // Styles left with only special bookkeeping keys after filtering would add
                // nothing, so they are skipped.
                if (newStyle.GetSetKeys().Except(StyleBase.SpecialStyleProperties).Any())
                {
                    // When the style is already applied, it is removed first and reapplied with
                    // the clipboard values merged in, so it is not stacked twice.
                    Style oldStyle = styleStack.FirstOrDefault(a => a.UUID == newStyle.UUID);
                    if (oldStyle != null)
                    {
                        // Set the style without undoability as it will be recorded as setting styles anyway.
                        StyleSetter.SetStyle(oldStyle, false, StyleSetter.SetAction.Remove, StyleUndoManager, string.Empty, m_ccLib, false, true, null, LayerSelectorStyleLayer.Instance, true, argV);

                        // copy the setting for the style which were copied to the clipboard in the new style 
                        oldStyle.SetValues(newStyle);

                        newStyle = oldStyle;
                    }

                    if (filteredSomething)
                    {
                        if (!styleToFilter.IsModified)
                        {
                            // If the original style is modified and the clip style does not modify any fields,
                            // the setting of attributes will have cleared the modified flag. These must be removed.
                            IReadOnlyList<string> keys = newStyle.GetSetKeys();
                            // The modified flag is left out when comparing keys, so only real
                            // adjustment keys decide whether the style counts as modified.
                            string[] modifiedFlagKeys = { "StyleModified" };
                            string[] oldModifiedKeys = keys.Except(modifiedFlagKeys).ToArray();
                            // The style counts as modified if the clip style sets any key the
                            // existing style did not already set.
                            bool needUndo = styleToFilter.GetSetKeys().Except(oldModifiedKeys).Except(modifiedFlagKeys).Any();
                            newStyle.IsModified = needUndo;
                        }
                        else
                        {
                            // if the original style is modified and the clip style modifies at least one field,
                            // the new style is modifed (ie. any other fields what were modified in the template, are preserved).
                            newStyle.IsModified = true;
                        }
                    }

                    // Adds either the merged existing style or the filtered new style to the top
                    // of the destination's stack.
                    StyleSetter.SetStyle(newStyle, false, StyleSetter.SetAction.AddToStack, StyleUndoManager, string.Empty, m_ccLib, false, false, null, LayerSelectorStyleLayer.Instance, true, argV);
                }
            }
        }

        /// <summary>
        /// Removes all unchecked values from the style which is being pasted.
        /// </summary>
        /// <param name="argV">Variant to which we are currently pasting the style.</param>
        /// <param name="argStyleToFilter">The style which is being pasted.</param>
        /// <param name="argCheckedEntries">The set of checked entries, to filter away all other values.</param>
        /// <param name="argFilteredAwaySomething">Whether any unchecked value has been filtered away</param>
        /// <returns>The filtered style.</returns>
        [NotNull]
        private Style FilterStyleProperties(ICoreVariant argV, Style argStyleToFilter, HashSet<string> argCheckedEntries, out bool argFilteredAwaySomething)
        {
            // Works on a copy so the clipboard's saved style stays intact for later pastes.
            Style filteredStyle = new Style(argStyleToFilter);
            if (argCheckedEntries == null)
            {
                // With no checked set nothing is removed, yet the flag still reports filtering so
                // that the modified-state logic in Paste runs.
                argFilteredAwaySomething = true;
                return filteredStyle;
            }

            // Clears every regular key and keeps only the special properties. The checked entries
            // then rewrite their own keys from the original style.
            foreach (string key in filteredStyle.GetSetKeys().Except(StyleBase.SpecialStyleProperties))
            {
                filteredStyle.UnsetValue(key);
            }

            AdjustmentsClipboardEntryList allProperties = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(argStyleToFilter, argStyleToFilter.ProcessingEngine, false, true, false, true, m_ccLib);
            AdjustmentsClipboardEntry[] entries = allProperties.Where(e => argCheckedEntries.Contains(e.Name)).ToArray();

            // Any clipboard entry built from the style that is not checked counts as filtered
            // away.
            argFilteredAwaySomething = (entries.Length != allProperties.Count);

            foreach (AdjustmentsClipboardEntry entry in entries)
            {
                // Entries read from the original style, so PasteToStyleLayer writes the original
                // values into the filtered copy.
                entry.PasteToStyleLayer(argV, filteredStyle, AdjustmentsClipboard.PasteOperation.Clone);
            }
            return filteredStyle;
        }
    }
}
