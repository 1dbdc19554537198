namespace ALLATO.Core
{
    /// <summary>
    /// Undo actions are performed to the data structure, gathered by the <see cref="UndoManager"/>.
    /// As an example, undo actions could include Rating an image, or renaming a collection.
    /// </summary>
    public abstract class Action
    {
        /// <summary>
        /// Perform the action
        /// </summary>
        public abstract void Do();
        /// <summary>
        /// Undo the action
        /// </summary>
        public abstract void Undo();
        /// <summary>
        /// Provides a name of the action. Can be used for UI purpose to name the action.
        /// </summary>
        public virtual string Name { get { return ToString(); } }
        /// <summary>
        /// Determines whether the action can be undone
        /// </summary>
        public virtual bool CanUndo { get { return true; } }
    }
}
