using ALLATO.Common;

namespace ALLATO.Core
{
    /// <summary>
    /// Which values are recorded for undo when they change: a registered variant property when the
    /// settings layer marks it undoable; any other key (layers, styles, keys of other property
    /// sets) always.
    /// </summary>
    public static class UndoKeySupport
    {
        public static bool KeyIsUndoable(string argKey)
        {
            return !Variant.TryGetPropertyKey(argKey, out ulong key) || VariantSettingsLayer.IsUndoableProperty(key);
        }
    }
}
