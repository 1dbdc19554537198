/*
 * Base for clipboard entries. Each entry names the property keys it covers and captures values
 * from a variant or from a property set through the two Copy overloads. It writes them back
 * through one of three paste routes: style property set, style layer or variant. IsChecked raises
 * PropertyChanged, while IsActive changes silently. DefaultCopy supplies the shared rule that an
 * absent key means default.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ALLATO.Framework.Extensions;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Adjustments.Entries;

using GARTARO.ResharperAnnotations;

public abstract class AdjustmentsClipboardEntry : INotifyPropertyChanged {
  private bool m_isActive = true;
  private bool m_isChecked;

  public string Name { get; }

  public virtual EntryType EntryType => EntryType.Property;

  public bool IsActive {
    get {
      return m_isActive;
    }
    set {
      if (m_isActive == value) {
        return;
      }

      m_isActive = value;
    }
  }

  [NotNull]
  public abstract IEnumerable<string> AffectedProperties { get; }

  public bool IsElligableForAutoSelection { get; protected set; } = true;

  /// <summary>
  /// False when the licence in force lacks the entry's feature; the clipboard then leaves it out.
  /// </summary>
  public bool FeatureEnabled { get; set; } = true;

  protected AdjustmentsClipboardEntry(string argName) {
    Name = argName;
  }

  public override string ToString() {
    return Name;
  }

  public bool IsChecked {
    get {
      return m_isChecked;
    }
    set {
      if (m_isChecked == value) {
        return;
      }

      m_isChecked = value;
      // Only an actual change raises the event; setting the same value does nothing.
      PropertyChanged.RaiseEvent(this, new PropertyChangedEventArgs(nameof(IsChecked)));
    }
  }

  public virtual bool IsDefaultValue { get; set; }

  public bool IsBrushSettingsRelated { get; set; }

  public abstract void Copy(ICoreVariant argV);

  public abstract void Copy(ICoreVariant argV, IReadOnlyPropertySet argPs);

  /// <summary>
  /// Entries that do not go into styles (smart adjustments) leave the style untouched.
  /// </summary>
  public virtual void PasteToStylePropertySet(IPropertySet argTargetLayer, bool argAddStandAloneStyleData) { }

  public virtual void PasteToStyleLayer(ICoreVariant argReadOnlyVariant, IPropertySet argTargetLayer, AdjustmentsClipboard.PasteOperation argOperation = AdjustmentsClipboard.PasteOperation.CopyApply) { }

  public abstract void Paste(ICoreVariant argV, AdjustmentsClipboard.PasteOperation argOperation);

  public event PropertyChangedEventHandler? PropertyChanged;

  public virtual bool SupportsLocalAdjustments {
    get {
      // True only when every affected key appears in the local-adjustment support table. An entry
      // with no affected keys counts as supported, since All is true on an empty sequence.
      return AffectedProperties.All(p => LocalAdjustments.LocalAdjustmentsSupport.AllAdjustmentLayerSupportedProperties.ContainsKey(p));
    }
  }

  protected static bool DefaultCopy<T>(IReadOnlyPropertySet argPs, string argKey, out T argValue) {
    // Returns true when the key is absent, meaning the entry is treated as default. The out value
    // is whatever TryGetValue produced.
    return !argPs.TryGetValue(argKey, out argValue);
  }
}
