/*
 * Lets an object expose an undo manager that can be read and replaced.
 */
namespace ALLATO.Core
{
    public interface IUndo
    {
        UndoManager UndoManager { get; set; }
    }
}
