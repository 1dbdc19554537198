using System;
using System.Linq;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
    /// <summary>
    /// Sets values on a layer's property store; undo puts back what those keys held before (keys
    /// that were unset are unset again). The store is looked up at each step, so the action
    /// follows the layer's slot when the layer object has been replaced meanwhile.
    /// </summary>
    public class SetLayerPropertiesAction : UndoableAction
    {
        private readonly IReadOnlyPropertySet m_values;
        private readonly Func<IPropertySet> m_getTarget;
        private IReadOnlyPropertySet m_oldValues;

        public SetLayerPropertiesAction(IReadOnlyPropertySet argValues, Func<IPropertySet> argGetTarget)
        {
            m_values = argValues.GetValues();
            m_getTarget = argGetTarget;
        }

        public override void Do()
        {
            IPropertySet target = m_getTarget();
            m_oldValues = target.GetValues(m_values.GetSetKeys().ToArray());
            target.SetValues(m_values);
        }

        public override void Undo()
        {
            m_getTarget().SetValues(m_oldValues);
        }
    }

    /// <summary>
    /// Sets one value on a layer's property store, undoably (see <see cref="SetLayerPropertiesAction"/>).
    /// </summary>
    public class SetLayerPropertyValueAction<TValue> : UndoableAction
    {
        private readonly string m_key;
        private readonly TValue m_value;
        private readonly Func<IPropertySet> m_getTarget;
        private IReadOnlyPropertySet m_oldValues;

        public SetLayerPropertyValueAction(string argKey, TValue argValue, Func<IPropertySet> argGetTarget)
        {
            m_key = argKey;
            m_value = argValue;
            m_getTarget = argGetTarget;
        }

        public override void Do()
        {
            IPropertySet target = m_getTarget();
            m_oldValues = target.GetValues(m_key);
            target.SetValue(m_key, m_value);
        }

        public override void Undo()
        {
            m_getTarget().SetValues(m_oldValues);
        }
    }
}
