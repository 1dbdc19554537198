using GARTARO.ResharperAnnotations;

namespace ALLATO.Core;

/// <summary>
/// Defines the things that are passed in the UndoRedoMessageEventArgs
/// UndoRedoMessage dataType
/// </summary>
/// <param name="Action">Whether it was a redo or undo or exception action</param>
/// <param name="Message">The string message with details</param>
public sealed record UndoRedoMessage(DoAction Action, string Message);
