/*
 * Wraps a pair of delegates as an IUndoableAction so an undo step can be built from lambdas: Do
 * and Undo just invoke the stored delegates, and the action always reports that it can be undone.
 */
using ALLATO.Core.UndoSupport;
using GARTARO.ResharperAnnotations;
using System;

namespace ALLATO.Core;

/// <summary>
/// Generic undo action. Enables you to create undo actions from lamdas.
/// </summary>
public class GenericUndoableAction : IUndoableAction
{
    [NotNull]
    private readonly Action m_do;
    [NotNull]
    private readonly Action m_undo;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0290:Use primary constructor")]
    public GenericUndoableAction([NotNull] Action argDo,
                                 [NotNull] Action argUndo,
                                 [CanBeNull] string argUndoActionName = null)
    {
        m_do   = argDo;
        m_undo = argUndo;

        // A null or empty name falls back to a fixed default, so Name is never null or empty.
        if (string.IsNullOrEmpty(argUndoActionName))
        {
            Name = "GenericUndoableAction";
        }
        else
        {
            Name = argUndoActionName;
        }
    }

    public string Name { get; }
    public bool CanUndo => true;

    public void Do()
    {
        m_do();
    }

    public void Undo()
    {
        m_undo();
    }
}
