using System;
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.UndoSupport
{
    /// <summary>
    /// The generic undoable value action. This class is a generic undoable action that can be used for setting values.
    /// Can be used i.e. from <see cref="IUndoManager.Do"/> method.
    /// </summary>
    /// <typeparam name="TValue">TValue is the value type of the property on the target object</typeparam>
    public class GenericUndoableValueAction<TValue>(
        [NotNull] Action<TValue> argDo,
        [NotNull] Action<TValue> argUndo,
        TValue argValue,
        [CanBeNull] string? argUndoActionName)
        : IUndoableAction
    {
        /// <summary>
        /// A null or empty name falls back to the fixed default.
        /// </summary>
        public string Name { get; } = string.IsNullOrEmpty(argUndoActionName) ? "GenericUndoableAction" : argUndoActionName;
        /// <summary>
        /// Always true. The undo delegate alone must reverse the do delegate.
        /// </summary>
        public bool CanUndo => true;

        public void Do() => m_do.Invoke(m_value);

        /// <summary>
        /// Undo gets the same value as Do, so the undo delegate must know the prior state on its
        /// own, for example from a closure.
        /// </summary>
        public void Undo() => m_undo.Invoke(m_value);

        [NotNull]
        private readonly Action<TValue> m_do = argDo;

        [NotNull]
        private readonly Action<TValue> m_undo = argUndo;

        private readonly TValue m_value = argValue;
    }
}
