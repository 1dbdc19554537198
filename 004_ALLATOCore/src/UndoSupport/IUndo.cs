using ALLATO.Core.UndoSupport.Grouping;

namespace ALLATO.Core.UndoSupport {
   /// <summary>
   /// An object that is able to support Undo/Redo capabilities etc.
   /// </summary>
   public interface IUndo {
      /// <summary>
      /// Settable so the object can be moved to another manager.
      /// </summary>
      IUndoManager UndoManager { get; set; }
   }
}
