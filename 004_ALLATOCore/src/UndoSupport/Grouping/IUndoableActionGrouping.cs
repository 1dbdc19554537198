namespace ALLATO.Core.UndoSupport.Grouping {
    /// <summary>
    /// Represents an <see cref="IUndoableAction"/> that can be appended with other <see cref="IUndoableAction"/>
    /// </summary>
    internal interface IUndoableActionGrouping : IGroupingActionCounter, IUndoableAction {
        /// <summary>
        /// Adds another <see cref="IUndoableAction"/> to the grouping.
        /// </summary>
        /// <param name="argAction">The action.</param>
        void Add( IUndoableAction argAction );
    }
}
