namespace ALLATO.Core.UndoSupport {
   /// <summary>
   /// An object that can be undone or redone. The object contains all information for the
   /// undo and redo operations, and undoing or redoing is it's responsibility.
   /// </summary>
   public interface IUndoableAction {
      /// <summary>
      /// Performs the action. This will be called when the action is undone, not
      /// only when it is first created. The first call to Do can be skipped.
      /// </summary>
      /// <remarks>The undone action can be re-done if its state is preserved in the Undo call. If the first
      /// execution of the action is controlled by the UndoManager (e.g. UndoManager executes the action for the first time) then it won't necessarily require an additional call to Do. It is up to the caller to decide.
      /// </remarks>
      void Do();
      /// <summary>
      /// Reverses the actions done by Do. Should not affect skipped actions (for actions
      /// that are skipped the first time Do is called).
      /// </summary>
      /// <remarks>Implementations of this method should preserve state of performed action so that the action can be re-done later if necessary.</remarks>
      void Undo();
      /// <summary>
      /// Shown in the UI as the name of the undo or redo item.
      /// </summary>
      string Name { get; }
      /// <summary>
      /// Lets the manager tell whether this action can be reversed.
      /// </summary>
      bool CanUndo { get; }
   }
}
