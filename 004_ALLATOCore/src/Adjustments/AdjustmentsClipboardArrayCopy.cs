/*
 * Holds a private copy of one array-valued property, named by the key given at construction, so it
 * can be copied from a variant or property set and pasted into others. Copy stores a duplicate of
 * the array found under the key, and each paste writes another fresh duplicate, so the source, the
 * clipboard and every target hold separate arrays. A paste does nothing until a copy has found a
 * non-null array.
 */
using System;
using System.Collections.Generic;

namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardArrayCopy<T> : AdjustmentsClipboardEntry
        where T : struct
    {
        private T[] array;
        private string key;

        public AdjustmentsClipboardArrayCopy(string property, bool featureEnabled)
            : base(property, featureEnabled)
        {
            key = property;
        }

        public override IEnumerable<string> AffectedProperties
        {
            get
            {
                return new string[]{key};
            }
        }

        public override void Copy(ICoreVariant v)
        {
            Copy((IPropertySet)v);
            // Runs after the property-set copy, so for a variant the default flag follows whether
            // its Settings contain the key, replacing the flag set by the lookup.
            IsDefaultValue = !v.Settings.Contains(key, false);
        }

        public override void Copy(ICoreVariant variant, IPropertySet ps)
        {
            Copy(ps);
        }

        public override void PasteToStylePropertySet(IPropertySet targetLayer)
        {
            Paste(targetLayer);
        }

        public override void PasteToStyleLayer(ICoreVariant readOnlyVariant, IPropertySet targetLayer)
        {
            Paste(targetLayer);
        }

        public override void Paste(ICoreVariant v)
        {
            Paste((IPropertySet)v);
        }

        private void Paste(IPropertySet ps)
        {
            if (array != null && ps != null)
            {

                T[] pastedArray = new T[array.Length];
                array.CopyTo(pastedArray, 0);
                ps.SetValue(key, pastedArray);
            }
        }

        private void Copy(IPropertySet ps)
        {
            if (ps != null)
            {
                T[] storedArray;

                // A missing key marks the entry as default, and a failed lookup clears the
                // previously copied array.
                IsDefaultValue = !ps.TryGetValue(key, out storedArray);
                array = null;
                if (storedArray != null)
                {
                    array = new T[storedArray.Length];
                    storedArray.CopyTo(array, 0);
                }
            }
        }
    }
}
