using ALLATO.Core.UndoSupport.Grouping;
using System.ComponentModel;

namespace ALLATO.Core.UndoSupport {
   /// <summary>
   /// An object that manages pairs of Undo/Redo action objects.
   /// </summary>
   public interface IUndoManager : IGroupingUndoManager, INotifyPropertyChanged {
      /// <summary>
      /// True when Redo operations are possible. Will cause exceptions when false is accessed.
      /// </summary>
      bool CanRedo { get; }
      /// <summary>
      /// True when Undo operations are possible. Will cause exceptions when false is accessed.
      /// </summary>
      bool CanUndo { get; }
      /// <summary>
      ///   Gets a value indicating whether undo manager is in the process of redoing a re-doable action. Useful for determining whether this undo action is caused by undoing or by redoing.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is redoing; otherwise, <c>false</c>.
      /// </value>
      bool IsRedoing { get; }
      /// <summary>
      ///   Gets a value indicating whether undo manager is in the process of undoing a undo action. Useful for determining if a re-doable action was caused by undoing or by redoing.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is undoing; otherwise, <c>false</c>.
      /// </value>
      bool IsUndoing { get; }
      /// <summary>
      /// Try variants can be read at any time, unlike CanRedo and CanUndo, whose comments warn that
      /// reading them when false throws.
      /// </summary>
      bool TryCanRedo { get; }
      bool TryCanUndo { get; }
      /// <summary>
      /// Try variants give the name of the next action without requiring a guard check first.
      /// </summary>
      string TryGetRedoActionName { get; }
      string TryGetUndoActionName { get; }
      
      /// <summary>
      /// Records the action so it can be undone later.
      /// </summary>
      void Do( IUndoableAction argAction );
      /// <summary>
      ///   Redos the most recent action. This method can also be called through the WPF Command "EditRedo".
      /// </summary>
      void Redo();
      /// <summary>
      /// Resets the whole object to it's default empty state.
      /// </summary>
      void Reset();
      /// <summary>
      ///   Undoes the most recent action. This method can be called from the WPF Command "EditUndo".
      /// </summary>
      /// <param name="argAllowRedo">if set to <c>true</c> allows prepares redoable actions, otherwise the undone actions will be cleared.</param>
      void Undo( bool argAllowRedo = true );

      /// <summary>
      /// With argUndoCurrentGrouping true, an open grouping can be undone as a unit.
      /// </summary>
      void Undo( bool argUndoCurrentGrouping, bool argAllowRedo = true );

      /// <summary>
      /// Actions done inside the returned scope are performed and not recorded.
      /// </summary>
      IGroupingScope NoUndoScope( string argName = null );
   }
}
