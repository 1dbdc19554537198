/*
 * Names the two directions of an undo history step: Undo and Redo.
 */
namespace ALLATO.Core;

public enum DoAction
{
    Undo = 0,
    Redo = 1,
}
