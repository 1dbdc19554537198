/*
 * Undoable action that applies a property set to a variant's defaults and on undo restores only
 * the keys that set touched, refreshing its stored values each time so Do and Undo can alternate.
 */
using System.Linq;
using ALLATO.Core.Resources;
using ALLATO.ModelEntities;


namespace ALLATO.Core.UndoSupport
{
    public class SetDefaultsAction : UndoableAction
    {
        VariantSettings set;
        string[] keys;
        IReadOnlyPropertySet values;
        IReadOnlyPropertySet undoValues;

        public SetDefaultsAction(ICoreVariant v, IReadOnlyPropertySet values)
        {
            set = v.Settings;
            this.values = values;

            // The key list is fixed here, and every later snapshot in Do and Undo reads only these
            // keys.
            keys = values.GetSetKeys().ToArray();
        }

        public override void Do()
        {
            // The snapshot is taken at Do time rather than in the constructor, so each redo saves
            // the defaults as they are then.
            undoValues = set.GetDefaults(true).GetValues(keys);
            set.SetDefaults(values, false);
        }

        public override void Undo()
        {
            // We must update because values could have been [possibly explicitly] removed.
            values = set.GetDefaults(true).GetValues(keys);
            set.SetDefaults(undoValues, false);
        }

        public override string Name
        {
            [CoverageExclude]
            get { return I18N.SET_DEFAULTS; }
        }
    }
}
