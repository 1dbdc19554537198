/*
 * Adds two hooks for entries that inspect a destination variant before a paste and adjust it
 * afterwards, given the paste operation type.
 */
namespace ALLATO.Core.Adjustments.Entries;

public abstract class AdjustmentsClipboardEntryWithPostProcessing : AdjustmentsClipboardEntry {
  protected AdjustmentsClipboardEntryWithPostProcessing(string argName)
    : base(argName) {
  }

  public abstract void GetVariantStatusBeforeApply(ICoreVariant argDestVar);

  public abstract void NormalizeVariantStatusAfterApply(ICoreVariant destVar, AdjustmentsClipboard.PasteOperation argOperationType);
}
