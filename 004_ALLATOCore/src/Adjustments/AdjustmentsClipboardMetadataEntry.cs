/*
 * Simple entry for metadata keys. The property-set copy reads Key through DefaultCopy, and both
 * style pastes write Value under Key unconditionally, even when it is the default.
 */
namespace ALLATO.Core.Adjustments
{
    public class AdjustmentsClipboardMetadataEntry<T> : AdjustmentsClipboardSimpleEntry<T>
    {
        public AdjustmentsClipboardMetadataEntry(string key) : base(key) { }

        public AdjustmentsClipboardMetadataEntry(string key, bool forceUnchecked) : base(key, forceUnchecked) { }

        public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
        {
            // The out argument fills the inherited Value field directly, and DefaultCopy's return
            // value becomes the default flag.
            IsDefaultValue = DefaultCopy(argPs, Key, out Value);
        }

        public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        {
            argTargetLayer.SetValue(Key, Value);
        }

        public override void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        {
            argTargetLayer.SetValue(Key, Value);
        }
    }
}
