/*
 * Builds the clipboard entry list for a local adjustment layer and pre-checks the entries whose
 * properties differ from the layer defaults. CreateEntryListFromLayer adds white balance if it is
 * missing, converts the set into entries, fills the white balance entry, then calls
 * AssignIsCheckedOnEntriesIfNonDefault, which judges each property through isPropertySetToDefault
 * and its helpers.
 */
using System.Collections;

using ALLATO.Common.ColorProfiles;
using ALLATO.Core.Adjustments.Entries;
using ALLATO.Core.LocalAdjustments;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardEntryListFactory
    {
        private readonly IColorProfileLibrary m_colorProfileLibrary;
        
        public AdjustmentsClipboardEntryListFactory(IColorProfileLibrary argColorProfileLibrary)
        {
            m_colorProfileLibrary = argColorProfileLibrary;
        }

        public AdjustmentsClipboardEntryList CreateEntryListFromLayer(ICoreVariant argVariant, IPropertySet argLayerPropertySet, MaskRegenerationManagers argAiMaskingManager, bool argIncludeBrushSettings = false)
        {
            IPropertySet layer = argLayerPropertySet;
            // Without white balance, a merged copy adds the variant's white balance values, and
            // the caller's set is left unchanged.
            if (!argLayerPropertySet.Contains(PropertyNames.WhiteBalance))
            {
                layer = new PropertySet();
                layer.SetValues(argLayerPropertySet.GetValues());
                layer.SetValues(argVariant.GetValues(PropertyNames.WhiteBalance));
            }

            AdjustmentsClipboardEntryList entries = AdjustmentsClipboard.PropertySetToAdjustmentsClipboardEntryList(layer, argVariant.ProcessingEngine, true,
                                                                                                                    false, true, false, m_colorProfileLibrary, argAiMaskingManager, argIncludeBrushSettings);

            AdjustmentsClipboardEntry wbEntry = entries.Find(argEntry => argEntry.Name.Equals(PropertyNames.WhiteBalance));
            //No need to do the isChecked postprocessing for WB as it's considered a global var and not displayed in the UI.  
            wbEntry.Copy(argVariant, layer);

            // The original set is passed rather than the merged copy, so white balance taken from
            // the variant counts as absent and therefore as default.
            AssignIsCheckedOnEntriesIfNonDefault(argVariant, argLayerPropertySet, entries);

            return entries;
        }

        public static void AssignIsCheckedOnEntriesIfNonDefault(ICoreVariant argVariant, IPropertySet argLayerPropertySet, AdjustmentsClipboardEntryList argEntriesToAssignOn)
        {
            PropertySet def = new PropertySet();
            // def holds the default of every property that a local adjustment layer supports, and
            // it is the baseline for the comparison below.
            argVariant.ResetLocalAdjustmentsLayerToDefaults(LocalAdjustmentsSupport.AllAdjustmentLayerSupportedProperties.Keys, def);

            // Iterate on all tools
            foreach (AdjustmentsClipboardEntry entry in argEntriesToAssignOn)
            {
                entry.IsChecked = false;

                // Iterate on properties for the tool 
                // If one of the property is not default, mark the tool as IsChecked
                // Fusion brush returns 0 properties, set checked for brush settings
                // See #33012
                foreach (string property in entry.AffectedProperties)
                {
                    // Once any property differs, the entry stays checked. Brush-settings entries
                    // are checked on their first property, and an entry with no affected
                    // properties stays unchecked.
                    entry.IsChecked = entry.IsBrushSettingsRelated || (entry.IsChecked || !isPropertySetToDefault(property, argLayerPropertySet, def));
                }
            }
        }

        private static bool isPropertySetToDefault(string argProperty, IPropertySet argLayer, IPropertySet argDefaultLayer)
        {
            // A missing property, or one holding NoValue, counts as default.
            if (!TryGetPropertyValueForLayer(argProperty, argLayer, out var argPropertyValue))
            {
                // If the property is not in the preset, it's considered default.
                return true;
            }

            // A property absent from def falls back to the zero value of the stored value's type,
            // so a double at 0.5 is compared with 0.0 and found non-default.
            object? defaultValue = argPropertyValue == null
                ? null
                : GetDefault(argPropertyValue.GetType());
            if (!TryGetPropertyValueForLayerWithDefaultValue(argProperty, argDefaultLayer, out var defaultPropertyValue, defaultValue))
            {
                // A property that is present in def but holds NoValue is treated as changed.
                return false;
            }

            if (argPropertyValue is ICollection collection && defaultPropertyValue is ICollection defaultCollection)
            {
                return CollectionHelpers.Equals(collection, defaultCollection);
            }

            if (argPropertyValue == null)
            {
                // A null stored value matches only a null default.
                return argPropertyValue == defaultPropertyValue;
            }

            // Boxed Equals needs matching types, so an int 0 against a double 0.0 is not default.
            return argPropertyValue.Equals(defaultPropertyValue);
        }

        private static bool TryGetPropertyValueForLayer(string argProperty, IPropertySet argLayer, out object? argPropertyValue)
        {
            argPropertyValue = null;

            if (!argLayer.Contains(argProperty))
            {
                return false;
            }

            var value = argLayer.GetValueUntyped(argProperty);
            if (value == PropertySet.NoValue)
            {
                return false;
            }
            argPropertyValue = value;
            return true;
        }

        private static bool TryGetPropertyValueForLayerWithDefaultValue(string argProperty, IPropertySet argLayer, out object? argPropertyValue, object? argDefaultValue)
        {
            // Set the value to a default first
            argPropertyValue = argDefaultValue;

            if (!argLayer.Contains(argProperty))
            {
                return true;
            }

            // The helper resets the out value before reading, which replaces the type default with
            // the stored value, or with null when the value is NoValue.
            return TryGetPropertyValueForLayer(argProperty, argLayer, out argPropertyValue);
        }

        private static object? GetDefault(System.Type argType)
        {
            // If the object is 'Nullable', the default value will be null.
            if (argType.IsValueType)
            {
                // This gives false for bool or 0 for int, and reference types get null.
                return System.Activator.CreateInstance(argType);
            }

            return null;
        }
    }
}
