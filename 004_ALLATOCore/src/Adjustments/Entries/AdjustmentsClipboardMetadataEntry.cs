/*
 * A clipboard entry for one keyed value. It copies the value from a property set and writes it
 * back under the same key on either kind of style paste.
 */
using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments.Entries
{
  public class AdjustmentsClipboardMetadataEntry<T> : AdjustmentsClipboardSimpleEntry<T>
  {
    public AdjustmentsClipboardMetadataEntry(string key)
        : base(key)
    {
    }

    public AdjustmentsClipboardMetadataEntry(string key, bool forceUnchecked)
        : base(key, forceUnchecked)
    {
    }

    public override void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs)
    {
      // IsDefaultValue takes DefaultCopy's result for the key, and the value it outputs is stored
      // in every case.
      IsDefaultValue = DefaultCopy(argPs, Key, out T value);
      Value = value;
    }

    public override void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData)
        => argTargetLayer.SetValue(Key, Value);

    public override void PasteToStyleLayer(ICoreVariant? argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation)
        => argTargetLayer.SetValue(Key, Value);
  }
}
